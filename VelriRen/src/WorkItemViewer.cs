/*
 * A Windows Forms control that draws the work items found in a partner log viewer's lines as a
 * vertically stacked, scrollable list of striped boxes. Setting PartnerLogViewer builds the item
 * list and marks the layout stale. The next paint then measures every item, sets VirtualHeight,
 * maps the scroll bar position to a pixel offset (lastTop) and draws only the boxes that overlap
 * the view. Mouse handlers turn client coordinates into content coordinates with that same offset.
 * They use the item under the pointer to show a tooltip, expand or collapse an item, select it and
 * raise lineSelected, or offer its text for copying from a context menu.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelriRen
{
    public partial class WorkItemViewer : UserControl
    {
        /// <summary>
        /// The scroll bar range is capped at 32767. Content taller than this is scaled through
        /// scrollFactor instead of being given a larger range.
        /// </summary>
        private const int maxScrollHeight = Int16.MaxValue;

        /// <summary>
        /// Pixels of content per scroll bar unit. It is 1.0 unless the content exceeds the cap.
        /// </summary>
        private double scrollFactor = 1.0;
        /// <summary>
        /// The scroll position as a fraction from 0 to 1 of the scroll maximum. It lets the
        /// position be restored when the range changes.
        /// </summary>
        private double scrollAt;
        /// <summary>
        /// The pixel offset of the view's top within the content, set on each paint and added to
        /// mouse Y to get content coordinates.
        /// </summary>
        private int lastTop;
        private int m_virtualHeight;
        private ItemViewerOptions m_options;
        public static ItemViewerOptions activeOptions;
        List<FVWorkItem> items;
        private LogViewer m_logViewer;
        /// <summary>
        /// False whenever item sizes must be recomputed before the next paint.
        /// </summary>
        private bool logIsSized = false;
        public static Image plusPointer;
        public static Image minusPointer;

        /// <summary>
        /// The index range of the items drawn in the last paint. The right-click hit test only
        /// searches this range, and an empty range (min above max) skips it.
        /// </summary>
        private int minPainted;
        private int maxPainted;

        private FVWorkItem activeClickObject;
        private ItemClickTypeEnum activeClickType;

        private string activeTipText;
        private int tipTextX;
        private int tipTextY;

        private FVWorkItem selected;

        private DateTime lastClick = DateTime.MinValue;

        public event LogLineSelected lineSelected;

        private ContextMenu mnuRClick;
        private MenuItem mnuCCopy;
        private string CCopyText;

        /// <summary>
        /// The styles make all drawing happen in OnPaintBackground into a double buffer.
        /// InitializeComponent must run before the pointer images are read from imgPointers. The
        /// static activeOptions and pointer images are overwritten by each new viewer.
        /// </summary>
        public WorkItemViewer()
        {
            m_options = new ItemViewerOptions();
            activeOptions = m_options;
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            InitializeComponent();
            plusPointer = imgPointers.Images[0];
            minusPointer = imgPointers.Images[1];
            vScrollBar.ValueChanged += vScrollBar_ValueChanged;
        }

        /// <summary>
        /// Setting this shows the scroll bar only when the content is taller than the control. It
        /// then rebuilds the scroll range and keeps the same relative position. For example,
        /// scrollAt 0.5 with Maximum 32767 gives Value 16383.
        /// </summary>
        public int VirtualHeight
        {
            get { return m_virtualHeight; }
            set
            {
                m_virtualHeight = value;
                vScrollBar.Visible = (Height < m_virtualHeight);
                if (vScrollBar.Visible)
                {
                    if (maxScrollHeight < m_virtualHeight)
                    {
                        vScrollBar.Maximum = maxScrollHeight;
                        // For example, 100000 px of content in a 418 px view gives 100000
                        // / 32767 ≈ 3.05 pixels per scroll unit.
                        scrollFactor = (double)m_virtualHeight / (double)maxScrollHeight;
                    }
                    else
                    {
                        vScrollBar.Maximum = m_virtualHeight;
                        scrollFactor = 1.0;
                    }
                    // A page in scroll units is about 137 with height 418 and factor 3.05. A line
                    // step is 1/25 of a page, at least 1.
                    vScrollBar.LargeChange = (Int32)((double)Height / scrollFactor);
                    vScrollBar.SmallChange = Math.Max(1, (Int32)((double)vScrollBar.LargeChange / 25.0));
                    vScrollBar.Value = (Int32)((double)vScrollBar.Maximum * scrollAt);
                }
                else
                {
                    // With no scroll bar the view always starts at the top of the content.
                    vScrollBar.Value = 0;
                }
            }
        }

        public ItemViewerOptions Options
        {
            get { return m_options; }
        }

        /// <summary>
        /// Assigning a viewer that has lines rebuilds the items from its log path and lines and
        /// scrolls back to the top. It also empties the painted range (0 to -1) so a right-click
        /// before the next paint finds nothing, and forces a relayout. Assigning null or a viewer
        /// without lines keeps the current items.
        /// </summary>
        public LogViewer PartnerLogViewer
        {
            get { return m_logViewer; }
            set
            {
                m_logViewer = value;
                if (m_logViewer != null && m_logViewer.lines != null)
                {
                    items = LogLine.FindWorkItems(m_logViewer.LogFilePath, m_logViewer.lines);
                    scrollAt = 0;
                    minPainted = 0;
                    maxPainted = -1;
                    logIsSized = false;
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Paging and arrow keys move by LargeChange or SmallChange. The value is kept between 0
        /// and Maximum minus one page, so the last page of content stays in view.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.PageDown)
            {
                vScrollBar.Value = Math.Min(vScrollBar.Value + vScrollBar.LargeChange, vScrollBar.Maximum - vScrollBar.LargeChange);
            }
            else if (e.KeyCode == Keys.PageUp)
            {
                vScrollBar.Value = Math.Max(vScrollBar.Value - vScrollBar.LargeChange, 0);
            }
            else if (e.KeyCode == Keys.Down)
            {
                vScrollBar.Value = Math.Min(vScrollBar.Value + vScrollBar.SmallChange, vScrollBar.Maximum - vScrollBar.LargeChange);
            }
            else if (e.KeyCode == Keys.Up)
            {
                vScrollBar.Value = Math.Max(vScrollBar.Value - vScrollBar.SmallChange, 0);
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Each wheel notch scrolls a whole page, clamped the same way as the keys. Nothing happens
        /// when there are no items or no scroll bar.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (items == null || !vScrollBar.Visible)
            {
                return;
            }
            if (e.Delta > 0)
            {
                if (vScrollBar.Value > 0)
                {
                    vScrollBar.Value = Math.Max(0, vScrollBar.Value - vScrollBar.LargeChange);
                }
            }
            else
            {
                if (vScrollBar.Value < vScrollBar.Maximum)
                {
                    vScrollBar.Value = Math.Min(vScrollBar.Maximum - vScrollBar.LargeChange, vScrollBar.Value + vScrollBar.LargeChange);
                }
            }
        }

        private void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            // Records the position as a fraction so VirtualHeight can restore it after a resize
            // changes the range.
            this.scrollAt = (double)vScrollBar.Value / (double)vScrollBar.Maximum;
            Invalidate();
        }

        /// <summary>
        /// Makes two passes over the items. The first finds the widest type column across all items
        /// and stores it in the shared options before any box is sized. The second passes each item
        /// the running sum of the earlier box heights as its top, so the boxes stack. The returned
        /// total is the content height used for VirtualHeight.
        /// </summary>
        private Int32 ResizeView(PaintEventArgs e, Int32 width)
        {
            Single yPos = 0;
            m_options.activeTypeWidth = 0;
            logIsSized = true;
            SizeF worksz;
            foreach (FVWorkItem item in items)
            {
                worksz = item.CalculateTypeSize(e, width); //do it first to calc the max type width
                m_options.activeTypeWidth = Math.Max(m_options.activeTypeWidth, worksz.Width);
            }
            foreach (FVWorkItem item in items)
            {
                SizeF sz = item.CalculateBoxSize(e, width, yPos, false);
                //drawing position      
                yPos += sz.Height;
            }
            return (Int32)yPos;
        }

        /// <summary>
        /// A resize can change text wrapping, so the layout is marked stale and recomputed on the
        /// next paint.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            logIsSized = false;
            base.OnResize(e);
            Invalidate();
        }

        /// <summary>
        /// All painting happens here. When there are no items, a message is shown instead of the
        /// list.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            RectangleF bounds;
            if (m_options == null)
            {
                return;
            }
            if (items == null || items.Count == 0)
            {
                bounds = new RectangleF(Width / 2 - 200, 20, 400, 200);
                e.Graphics.FillRectangle(Options.Bar0Brush, 0, 0, Width, Height);
                e.Graphics.DrawString("No issues found in log file...", m_options.StateFont, m_options.StateBrush, bounds);
                return;
            }
            if (!logIsSized)
            {
                // The scroll bar's width is left out so that the boxes do not run under it.
                VirtualHeight = ResizeView(e, Width - vScrollBar.Width);
            }

            e.Graphics.FillRectangle(Brushes.LightGray, 0, 0, Width, Height);
            // Converts scroll units back to pixels. For example, Value 1000 with factor 3.05 gives
            // a top of 3050.
            lastTop = (Int32)(vScrollBar.Value * scrollFactor);
            // Shifts drawing up by lastTop so items can be painted at their content coordinates.
            Matrix m = new Matrix(1, 0, 0, 1, 0, (lastTop * -1));
            e.Graphics.Transform = m;
            minPainted = Int32.MaxValue;
            maxPainted = Int32.MinValue;
            for (Int32 i = 0; i < items.Count; i++)
            {
                FVWorkItem item = items[i];
                // Draws an item only if its box overlaps the band from lastTop to lastTop plus
                // Height, and records its index in the painted range.
                if ((item.BoxRect.Y < (lastTop + Height)) && ((item.BoxRect.Y + item.BoxRect.Height) > lastTop))
                {
                    // The stripe colour alternates with the item index, so the colours stay fixed
                    // while scrolling.
                    System.Drawing.SolidBrush bBrush = ((i & 1) == 0) ? Options.Bar1Brush : Options.Bar0Brush;
                    minPainted = Math.Min(minPainted, i);
                    maxPainted = Math.Max(maxPainted, i);
                    e.Graphics.FillRectangle(bBrush, 0, item.BoxRect.Top, Width, item.BoxRect.Height + 1);
                    item.PaintBox(e);
                }
            }
            // The tip is drawn last so it sits above the boxes. The clip rectangle is in content
            // coordinates and leaves out the scroll bar.
            if (activeTipText != null)
            {
                DrawTipText(e, new Rectangle(0, lastTop, this.Width - vScrollBar.Width, Height));
            }
        }

        /// <summary>
        /// Sizes the tip box in three measurements. The first finds the widest single word plus 15,
        /// so no word is broken. The second measures the whole text at that width, and the box is
        /// widened to three quarters of width plus height. For example, 60 wide by 200 tall gives
        /// 195. The third re-measures the text at the new width to get the final height.
        /// </summary>
        private void DrawTipText(PaintEventArgs e, Rectangle clipRect)
        {
            Rectangle r;
            Single h;
            Single w;
            SizeF tipSz = new SizeF(200, 1000);
            StringFormat sf = new StringFormat();
            string[] words;
            Single minw;
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;

            words = activeTipText.Split(' ');
            minw = 0;
            foreach (string word in words)
            {
                tipSz = new SizeF(800, 200);
                tipSz = e.Graphics.MeasureString(word, m_options.BodyFont, tipSz, sf);
                minw = Math.Max(minw, tipSz.Width + 15);
            }
            tipSz = new SizeF(minw, 1000);
            tipSz = e.Graphics.MeasureString(activeTipText, m_options.BodyFont, tipSz, sf);
            tipSz.Width = Math.Max((tipSz.Width + tipSz.Height) / 4 * 3, minw);
            tipSz.Height = 1000;
            tipSz = e.Graphics.MeasureString(activeTipText, m_options.BodyFont, tipSz, sf);
            
            // The box is centred vertically on the pointer, raised 10 pixels, and placed 20 pixels
            // to the right of the pointer. It moves to the left side if it would pass the
            // control's right edge.
            h = (Int32)(tipTextY - tipSz.Height / 2 - 10);
            if (tipTextX + tipSz.Width > this.Width)
            {
                w = (Int32)(tipTextX - 20 - tipSz.Width);
            }
            else
            {
                w = (Int32) (tipTextX + 20);
            }
            // Keeps the box 5 pixels inside the top or bottom of the visible band.
            if (h + tipSz.Height > clipRect.Bottom)
            {
                h = (Int32) (clipRect.Bottom - 5 - tipSz.Height);
            }
            else if(h < clipRect.Top)
            {
                h = (Int32) (clipRect.Top + 5);
            }
            // The outer rectangle adds room for the rounded box's shadow and padding. The text
            // rectangle below removes the shadow and moves down 3 pixels.
            r = new Rectangle((Int32)w, (Int32)h, (Int32)(tipSz.Width + RoundedBox._shadowOffSet + 4), (Int32)(tipSz.Height + RoundedBox._shadowOffSet + 20));

            RoundedBox.PaintBackground(e.Graphics, r, Color.FromArgb(255, 250, 148), Color.FromArgb(255, 244, 197), Color.Black, 1);
            r.Y += 3;
            r.Width -= RoundedBox._shadowOffSet;
            r.Height -= RoundedBox._shadowOffSet;
            e.Graphics.DrawString(activeTipText, m_options.BodyFont, m_options.BodyBrush, r, sf);
        }

        private void SetTipText(string tipText, Int32 x, Int32 y)
        {
            // A repaint is requested when a tip appears, disappears or moves. A change of text
            // alone at the same position does not invalidate.
            Boolean Repaint = (((activeTipText == null) && (tipText != null)) || ((activeTipText != null) && (tipText == null)) || (x != tipTextX) || y != tipTextY);
            activeTipText = tipText;
            tipTextX = x;
            tipTextY = y;
            if (Repaint)
            {
                Invalidate();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Int32 X = e.X;
            // Only Y is offset, because the paint transform translates vertically only.
            Int32 Y = e.Y + lastTop;

            if (items == null)
            {
                return;
            }
            Boolean foundObject = false;
            // Only the first item whose box contains the point is asked for its click type and tip
            // text.
            foreach (FVWorkItem item in items)
            {
                if (item.BoxRect.Contains(X, Y))
                {
                    String tiptext;
                    activeClickType = item.MouseOver(X, Y, out tiptext);
                    SetTipText(tiptext, X, Y);
                    // Only expand/collapse and select areas become click targets. Any other type
                    // leaves foundObject false.
                    switch (activeClickType)
                    {
                        case ItemClickTypeEnum.ExpandContract:
                            activeClickObject = item;
                            Cursor = Cursors.Hand;
                            foundObject = true;
                            break;
                        case ItemClickTypeEnum.ItemSelect:
                            activeClickObject = item;
                            Cursor = Cursors.Hand;
                            foundObject = true;
                            break;
                    }
                    break;
                }
            }
            // When the pointer leaves a click target, the cursor is reset and the tip cleared.
            // This also clears any tip just set for a non-clickable area.
            if (!foundObject && (activeClickObject != null))
            {
                activeClickObject = null;
                Cursor = Cursors.Arrow;
                SetTipText(null, 0, 0);
            }
        }

        /// <summary>
        /// A left click acts on the target found by the last mouse move, not by a new hit test.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            lastClick = DateTime.Now;
            base.OnMouseDown(e);
            if ((e.Button == MouseButtons.Left) && activeClickObject != null)
            {
                switch (activeClickType)
                {
                    case ItemClickTypeEnum.ExpandContract:
                        if (activeClickObject.IsExpanded)
                        {
                            activeClickObject.IsExpanded = false;
                        }
                        else
                        {
                            activeClickObject.IsExpanded = true;
                        }
                        // Expanding or collapsing changes the item's height, so the layout must be
                        // remeasured.
                        logIsSized = false;
                        Invalidate();
                        break;
                    case ItemClickTypeEnum.ItemSelect:
                        // Only one item is selected at a time. The previous selection is cleared
                        // before the new item is marked and its timestamp is sent to lineSelected
                        // subscribers.
                        if (selected != null)
                        {
                            selected.IsSelected = false;
                        }
                        selected = activeClickObject;
                        activeClickObject.IsSelected = true;
                        if (lineSelected != null)
                        {
                            lineSelected(activeClickObject.lineTimeStamp);
                        }
                        Invalidate();
                        break;
                }
            }
            if (e.Button == MouseButtons.Right)
            {
                Int32 X = e.X;
                Int32 Y = e.Y + lastTop;
                CCopyText = null;
                if (items == null)
                {
                    return;
                }
                // Searches only the items drawn in the last paint, since only those can be under
                // the pointer.
                for (Int32 i = minPainted; i <= maxPainted; i++)
                {
                    FVWorkItem item = items[i];
                    if (item.BoxRect.Contains(X, Y))
                    {
                        CCopyText = item.ClipCopyText;
                        break;
                    }
                }
                if (CCopyText != null)
                {
                    // The menu and its Click handler are created once and then reused, so the
                    // handler is attached only once.
                    if (mnuRClick == null)
                    {
                        mnuRClick = new ContextMenu();
                        mnuCCopy = new MenuItem("&Copy to Clipboard");
                        mnuRClick.MenuItems.Add(mnuCCopy);
                        mnuCCopy.Click += mnuCCopy_Click;
                    }
                    mnuRClick.Show(this, new Point(e.X, e.Y));
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Copies the text captured at the time of the right-click that opened the menu.
        /// </summary>
        void mnuCCopy_Click(object sender, EventArgs e)
        {
            Clipboard.SetDataObject(this.CCopyText);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Clears the click target and the tip so neither remains after the pointer leaves the
        /// control.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (activeClickObject != null)
            {
                Cursor = Cursors.Arrow;
            }
            activeClickObject = null;
            SetTipText(null, 0, 0);
        }
    }
}
