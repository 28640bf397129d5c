/*
 * Draws one small colored tile per session in a wrapped grid with a vertical scroll bar. A status
 * string drives it: each character's digit picks one of five pre-rendered tile images. Setting
 * SessionsStatus rebuilds or updates the QVSession array. Painting lays the tiles out when needed,
 * sets VirtualHeight to configure the scroll bar, draws only the tiles in the visible band, and
 * records which index range it painted. Mouse moves restart a 500 ms timer whose tick hit-tests
 * the tile under the pointer and raises sessionHovered. Clicks raise sessionClicked or open a
 * context menu that sends commands through the FVServer taken from Initialize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OBVOZA
{
    public partial class QListViewer : UserControl
    {
        /// <summary>
        /// Changing the width also resets wrappingWidth, the spacing between tile origins, to width
        /// plus 2; the default 19 gives 21. Assigning the current value changes nothing.
        /// </summary>
        public int iconWidth
        {
            get { return m_iconWidth; }
            set { if (m_iconWidth != value) { m_iconWidth = value; wrappingWidth = m_iconWidth + 2; } }
        }
        /// <summary>
        /// Keeps wrappingHeight at height plus 2 in the same way; the default 11 gives 13.
        /// </summary>
        public int iconHeight
        {
            get { return m_iconHeight; }
            set { if (m_iconHeight != value) { m_iconHeight = value; wrappingHeight = m_iconHeight + 2; } }
        }
        public int ActiveWidth { get { return this.Width + (this.vScrollBar.Visible ? this.vScrollBar.Width : 0); } }
        /// <summary>
        /// RefreshView receives the old and new strings before the field is overwritten, so it can
        /// compare their lengths to choose between rebuilding and updating. Assigning an equal
        /// string is ignored.
        /// </summary>
        public string SessionsStatus
        {
            get { return m_sessionsStatus; }
            set
            {
                if (value != m_sessionsStatus)
                {
                    RefreshView(m_sessionsStatus, value); m_sessionsStatus = value;
                }
            }
        }
        /// <summary>
        /// Total laid-out content height in pixels. The setter shows the scroll bar only when the
        /// content is taller than the control, and recomputes its range.
        /// </summary>
        public int VirtualHeight
        {
            get { return m_virtualHeight; }
            set
            {
                this.m_virtualHeight = value;
                vScrollBar.Visible = this.Height < m_virtualHeight;
                if (this.vScrollBar.Visible)
                {
                    // ScrollBar values are capped at maxScrollHeight, so taller content is scaled
                    // through scrollFactor. With content 100000 high and a control 400 high, the
                    // factor is 99600 / 32367, about 3.08, so scroll value 1000 maps to a content
                    // offset of about 3077.
                    if (maxScrollHeight < m_virtualHeight)
                    {
                        // Scrolling factor
                        vScrollBar.Maximum = maxScrollHeight; scrollFactor = (m_virtualHeight - this.Height) / (double)(maxScrollHeight - this.Height);
                    }
                    else
                    {
                        vScrollBar.Maximum = m_virtualHeight; scrollFactor = 1;
                    }
                    // One page in scroll units; in the example above, 400 / 3.08 is about 129.
                    // SmallChange is a twenty-fifth of that, but never below 1.
                    vScrollBar.LargeChange = (int)(this.Height / scrollFactor);
                    vScrollBar.SmallChange = Math.Max(1, (int)(this.vScrollBar.LargeChange / 25d));
                    // Restores the previous relative position after rescaling; scrollAt is a
                    // fraction from 0 to 1. Setting Value raises ValueChanged, which stores that
                    // fraction again.
                    vScrollBar.Value = (int)(vScrollBar.Maximum * this.scrollAt);
                }
                else { vScrollBar.Value = 0; }
            }
        }
        /// <summary>
        /// Content pixels per scroll-bar unit; it stays 1 unless the range had to be capped.
        /// </summary>
        double scrollFactor = 1;

        public const int iconWidthDefault = 19;
        public const int iconHeightDefault = 11;
        public const int padding = 1;
        private int m_iconWidth = QListViewer.iconWidthDefault, m_iconHeight = QListViewer.iconHeightDefault;

        /// <summary>
        /// Tile size plus a 2-pixel gap. The iconWidth and iconHeight setters keep these in step.
        /// </summary>
        public int wrappingWidth = QListViewer.iconWidthDefault + 2, wrappingHeight = QListViewer.iconHeightDefault + 2;
        private string m_sessionsStatus = "";
        private const int maxScrollHeight = 32767;
        /// <summary>
        /// Static, so every viewer shares the same images. The most recent UpdateBitMaps call sets
        /// their size for all instances. The list index equals a session's status digit.
        /// </summary>
        static List<Image> statusImages = null;

        public static Brush backBrush = new SolidBrush(Color.FromArgb(136, 135, 141));
        /// <summary>
        /// Replaced by UpdateBitMaps whenever the ID font size changes.
        /// </summary>
        public static Font iconFont = null;
        public static Brush iconTextBrush = new SolidBrush(Color.Black);
        public float sessionIDFontSize = 6;
        /// <summary>
        /// Builds five bitmaps of the same size, one per status code 0 to 4 in list order. Each is
        /// a solid fill whose four corner pixels use a darker shade.
        /// </summary>
        static void UpdateBitMaps(int iconWidth, int iconHeight, float sessionIDFontSize)
        {
            QListViewer.iconFont = new Font("Arial", sessionIDFontSize);

            statusImages = new List<Image>();
            Bitmap b = null;

            b = new Bitmap(iconWidth, iconHeight);
            using (Graphics g = Graphics.FromImage(b))
            {
                SolidBrush b1 = new SolidBrush(Color.FromArgb(197, 195, 204)), b2 = new SolidBrush(Color.FromArgb(180, 179, 187));
                g.FillRectangle(b1, new Rectangle(0, 0, iconWidth, iconHeight));
                // The four single-pixel corners drawn in the second brush soften the tile's
                // outline; the same pattern repeats for every status.
                g.FillRectangle(b2, new Rectangle(0, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(0, iconHeight - 1, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, iconHeight - 1, 1, 1));
            }
            statusImages.Add(b);

            // Starting
            b = new Bitmap(iconWidth, iconHeight);
            using (Graphics g = Graphics.FromImage(b))
            {
                SolidBrush b1 = new SolidBrush(Color.FromArgb(0, 145, 190)), b2 = new SolidBrush(Color.FromArgb(68, 140, 166));
                g.FillRectangle(b1, new Rectangle(0, 0, iconWidth, iconHeight));
                g.FillRectangle(b2, new Rectangle(0, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(0, iconHeight - 1, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, iconHeight - 1, 1, 1));
            }
            statusImages.Add(b);


            // Running
            b = new Bitmap(iconWidth, iconHeight);
            using (Graphics g = Graphics.FromImage(b))
            {
                SolidBrush b1 = new SolidBrush(Color.FromArgb(26, 193, 0)), b2 = new SolidBrush(Color.FromArgb(53, 179, 35));
                g.FillRectangle(b1, new Rectangle(0, 0, iconWidth, iconHeight));
                g.FillRectangle(b2, new Rectangle(0, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(0, iconHeight - 1, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, iconHeight - 1, 1, 1));
            }
            statusImages.Add(b);


            // Stopping
            b = new Bitmap(iconWidth, iconHeight);
            using (Graphics g = Graphics.FromImage(b))
            {
                SolidBrush b1 = new SolidBrush(Color.FromArgb(53, 179, 35)), b2 = new SolidBrush(Color.FromArgb(45, 130, 31));
                g.FillRectangle(b1, new Rectangle(0, 0, iconWidth, iconHeight));
                g.FillRectangle(b2, new Rectangle(0, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(0, iconHeight - 1, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, iconHeight - 1, 1, 1));
            }
            statusImages.Add(b);



            // Final IDLE
            b = new Bitmap(iconWidth, iconHeight);
            using (Graphics g = Graphics.FromImage(b))
            {
                SolidBrush b1 = new SolidBrush(Color.FromArgb(171, 199, 48)), b2 = new SolidBrush(Color.FromArgb(146, 167, 55));
                g.FillRectangle(b1, new Rectangle(0, 0, iconWidth, iconHeight));
                g.FillRectangle(b2, new Rectangle(0, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(0, iconHeight - 1, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, 0, 1, 1));
                g.FillRectangle(b2, new Rectangle(iconWidth - 1, iconHeight - 1, 1, 1));
            }
            statusImages.Add(b);

        }

        /// <summary>
        /// Last pointer position in control coordinates; the hover timer's tick reads it.
        /// </summary>
        System.Drawing.Point lastMouseAt = new System.Drawing.Point(-1, -1);
        /// <summary>
        /// Content-coordinate rectangle of the tile last reported as hovered. While the pointer
        /// stays inside it, no further hover events are raised.
        /// </summary>
        System.Drawing.Rectangle hoverActive = System.Drawing.Rectangle.Empty;
        System.DateTime lastClick = System.DateTime.MinValue;

        #region Events

        public event EventHandler sessionHovered;
        public event EventHandler sessionClicked;

        #endregion

        /// <summary>
        /// Double buffering with user painting in WM_PAINT lets the whole view be drawn in
        /// OnPaintBackground without flicker. ResizeRedraw repaints on every size change.
        /// </summary>
        public QListViewer()
        {
            this.SetStyle(ControlStyles.DoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            toolTipsActive = new List<QVToolTip>();
            InitializeComponent();

            // The 500 ms interval is the hover delay: the pointer has to rest this long before a
            // hover is reported.
            mouseTicker = new Timer();
            mouseTicker.Interval = 500;
            mouseTicker.Tick += new EventHandler(mouseTicker_Tick);
            vScrollBar.ValueChanged += new EventHandler(vScrollBar_ValueChanged);
        }


        /// <summary>
        /// Null until SessionsStatus is first set. Element i holds the session with ID i.
        /// </summary>
        QVSession[] sessions = null;

        Timer mouseTicker = null;
        List<QVToolTip> toolTipsActive = null;

        SessionQListView parentQListView;
        FVServer server;

        /// <summary>
        /// Copies the tile size, font size and ID display flag from the server; the size setters
        /// also update the wrapping sizes. Bitmaps are not built here but when the first status
        /// string arrives. The server field is set only here, and the context-menu commands rely on
        /// it.
        /// </summary>
        public void Initialize(SessionQListView parentQListView)
        {
            this.parentQListView = parentQListView;
            server = parentQListView.server;

            iconHeight = server.SessionIconHeight;
            iconWidth = server.SessionIconWidth;
            sessionIDFontSize = server.SessionIDFontSize;
            displaySessionID = server.DisplaySessionID;

            // Events subscribe....
            server.OnChanged += new FVServerChanged(server_OnChanged);
        }

        /// <summary>
        /// Compares each display setting with the server's value and applies any that differ. A
        /// change to any of them forces a full re-layout and repaint.
        /// </summary>
        void server_OnChanged(FVServer server, EventArgs e)
        {
            bool refitToView = false;

            if (this.iconHeight != server.SessionIconHeight)
            {
                refitToView = true; this.iconHeight = server.SessionIconHeight;
            }
            if (this.iconWidth != server.SessionIconWidth) 
            { 
                refitToView = true; this.iconWidth = server.SessionIconWidth; 
            }
            if (this.displaySessionID != server.DisplaySessionID) 
            { 
                refitToView = true;  this.displaySessionID = server.DisplaySessionID; 
            }
            if (this.sessionIDFontSize != server.SessionIDFontSize) 
            { 
                refitToView = true; this.sessionIDFontSize = server.SessionIDFontSize; 
            }

            if (refitToView)
            {
                // Tile sizes may have changed, so the layout is redone on the next paint.
                activeIconsPerRow = 0;
                // The static bitmaps and font are regenerated at the new size so the tiles match
                // the new grid spacing. Refresh then repaints at once, running ResizeView again.
                if (this.SessionsStatus != null) { UpdateBitMaps(iconWidth, iconHeight, sessionIDFontSize); }
                this.Refresh(); 

            }
        }

        /// <summary>
        /// A rollover tip replaces any existing rollover tips, while other tips accumulate. All of
        /// them are drawn at the end of the next paint.
        /// </summary>
        public void DisplayToolTip(QVSession session, bool rollover)
        {
            if (rollover) { CloseAllHoverTips(); }

            toolTipsActive.Add(new QVToolTip(session, this, rollover));
            this.Invalidate();
        }

        /// <summary>
        /// Each character's offset from '0' becomes a session status and image index; "0213" gives
        /// four sessions with statuses 0, 2, 1 and 3.
        /// </summary>
        private void RefreshView(string before, string after)
        {
            if (before == after) { return; }
            // A change in length rebuilds the array and resets activeIconsPerRow, forcing a new
            // layout. An equal length updates statuses in place and keeps tile positions. The
            // initial empty string counts as a length change.
            if (before == null || before.Length != after.Length)
            {
                // Create all sessions accordingly....
                UpdateBitMaps(iconWidth, iconHeight, this.sessionIDFontSize);
                sessions = new QVSession[after.Length];
                activeIconsPerRow = 0;
                for (int i = 0; i < after.Length; i++) 
                {
                    sessions[i] = new QVSession(i, after[i] - '0'); // Convert to 0-4
                }
                
            }
            else
            {
                for (int i = 0; i < after.Length; i++) 
                { 
                    sessions[i].status = after[i] - '0'; 
                }
            }

            this.Invalidate();
        }


        /// <summary>
        /// The fraction is kept so the VirtualHeight setter can restore the same relative position
        /// after the range is rescaled.
        /// </summary>
        void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            this.scrollAt = vScrollBar.Value / (double)vScrollBar.Maximum;
            this.Invalidate();
        }

        /// <summary>
        /// Assigns each session's upperLeft in content coordinates and returns the content height.
        /// The column count is the width divided by wrappingWidth; 648 / 21 gives 30.
        /// </summary>
        private int ResizeView()
        {
            if (sessions == null || sessions.Length == 0) { return 0; }

            int maxWidth = this.Width / wrappingWidth;

            // Check if resize solves it...
            int newWidthTotal = this.Height > (wrappingHeight * (int)Math.Ceiling((double)(sessions.Length / maxWidth))) ? this.Width : (this.Width - this.vScrollBar.Width);
            // When the rows at full width are too tall for the control, the scroll bar will take
            // up width, so the column count is recomputed from the narrower width.
            if (newWidthTotal != this.Width) { maxWidth = newWidthTotal / wrappingWidth; }

            // An unchanged column count means the positions still hold, so the stored height is
            // returned without laying out again.
            if (maxWidth == this.activeIconsPerRow) { return VirtualHeight; }

            const int vPadding = 2;
            const int hPadding = 2;

            // Layout starts 2 pixels in from the top-left. With a spacing of 21 by 13 and 30
            // columns, session 30 starts the second row at (2, 15).
            int nowX = hPadding, nowY = vPadding, n = 0;
            activeIconsPerRow = maxWidth;
            foreach (QVSession session in this.sessions)
            {
                session.upperLeft = new Point(nowX, nowY); nowX += wrappingWidth; n++;
                if (n >= maxWidth) { nowX = hPadding; nowY += wrappingHeight; n = 0; }
            }

            // A partly filled last row still needs its height. With 100 sessions in 30 columns,
            // rows start at 2, 15, 28 and 41; the last row holds 10 tiles, so 54 is returned.
            if (nowX != hPadding) { nowY += wrappingHeight; }


            return nowY;

        }

        /// <summary>
        /// Cleared on every resize. Painting calls ResizeView while it is false.
        /// </summary>
        bool viewIsSized = false;

        double scrollAt = 0;

        protected override void OnResize(System.EventArgs e)
        {
            this.viewIsSized = false;
            base.OnResize(e);
        }

        int activeIconsPerRow = 0;
        /// <summary>
        /// Content offset of the top of the view at the last paint. Mouse handlers add it to y to
        /// get content coordinates.
        /// </summary>
        public int lastTop = 0;
        int m_virtualHeight = 0;

        bool displaySessionID = false;
        /// <summary>
        /// Index range of the tiles drawn in the last paint. Hit tests scan only this range, so a
        /// tile can be clicked or hovered only after it has been painted.
        /// </summary>
        int minPainted = Int32.MaxValue, maxPainted = Int32.MinValue;

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                // When IDs are shown, the text is centered in the tile. Clearing LineLimit lets a
                // line that only partly fits still be drawn.
                StringFormat sf = displaySessionID ? StringFormat.GenericTypographic : null;
                if (sf != null) { sf.Alignment = StringAlignment.Center; sf.LineAlignment = StringAlignment.Center; sf.FormatFlags &= ~StringFormatFlags.LineLimit; }


                e.Graphics.FillRectangle(backBrush, 0, 0, this.Width, this.Height);

                // Going through the VirtualHeight setter, rather than the field, also reconfigures
                // the scroll bar for the new layout.
                if (!viewIsSized) { this.VirtualHeight = ResizeView(); }

                // Turns the scroll value into a content pixel offset and shifts drawing up by that
                // amount.
                lastTop = (int)(vScrollBar.Value * scrollFactor);
                Matrix m = new Matrix(1, 0, 0, 1, 0, -1 * lastTop);
                e.Graphics.Transform = m;

                minPainted = Int32.MaxValue; maxPainted = Int32.MinValue;
                for (int i = 0; i < sessions.Length; i++)
                {
                    QVSession session = sessions[i];
                    // A tile is drawn when it overlaps the band from lastTop to lastTop plus
                    // Height. With lastTop 100, a tile at y 90 is drawn because it ends at 101;
                    // one at y 87 ends at 98 and is skipped.
                    if ((session.upperLeft.Y < (lastTop + this.Height)) && (session.upperLeft.Y + iconHeight) > lastTop)
                    {
                        e.Graphics.DrawImage(statusImages[session.status], session.upperLeft);
                        if (sf != null)
                            e.Graphics.DrawString(session.sessionID.ToString(), iconFont, iconTextBrush, new RectangleF(session.upperLeft.X, session.upperLeft.Y, m_iconWidth, m_iconHeight), sf);

                        minPainted = Math.Min(minPainted, i); maxPainted = Math.Max(maxPainted, i);
                    }
                }

                // Tips are placed in view coordinates, so the scroll shift is taken off first.
                e.Graphics.ResetTransform();
                // Tips are drawn last so they lie over the tiles.
                foreach (QVToolTip tip in this.toolTipsActive) { tip.DrawSessionTipText(e); }
            }
            catch (System.Exception ex) { string err = ex.Message; }
        }

        /// <summary>
        /// Page Down and Page Up move by LargeChange, the arrow keys by SmallChange. Moving down
        /// stops at Maximum minus LargeChange, and moving up stops at 0.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Next)
            {
                vScrollBar.Value = Math.Min(vScrollBar.Value + vScrollBar.LargeChange, vScrollBar.Maximum - vScrollBar.LargeChange);
            }
            else if (e.KeyCode == Keys.Prior)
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
        /// Each wheel notch scrolls by a full LargeChange whatever the size of the delta, within
        /// the same limits as the keyboard.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (sessions == null) { return; }

            if (e.Delta > 0) { if (vScrollBar.Value > 0) { vScrollBar.Value = Math.Max(0, vScrollBar.Value - vScrollBar.LargeChange); } }
            else { if (vScrollBar.Value < vScrollBar.Maximum) { vScrollBar.Value = Math.Min(vScrollBar.Maximum - vScrollBar.LargeChange, vScrollBar.Value + vScrollBar.LargeChange); } }
        }

        /// <summary>
        /// Stopping the timer first makes it one-shot: a resting pointer is reported once, not
        /// every 500 ms.
        /// </summary>
        void mouseTicker_Tick(object sender, EventArgs e)
        {
            this.mouseTicker.Stop();
            this.MouseHovered(lastMouseAt.X, lastMouseAt.Y);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.CloseAllHoverTips();
            this.mouseTicker.Stop();
        }

        /// <summary>
        /// Each move restarts the countdown, so a hover is reported only after the pointer has been
        /// still for the full interval.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            lastMouseAt = new Point(e.X, e.Y);

            if (this.mouseTicker.Enabled) { this.mouseTicker.Stop(); }
            this.mouseTicker.Start();

            base.OnMouseMove(e);
        }

        /// <summary>
        /// Removes only rollover tips and leaves the others in place. It repaints only if something
        /// was removed.
        /// </summary>
        void CloseAllHoverTips()
        {
            List<QVToolTip> toRemove = new List<QVToolTip>();
            foreach (QVToolTip tip in this.toolTipsActive) { if (tip.rolloverTip) { toRemove.Add(tip); } }
            if (toRemove.Count == 0) { return; }
            foreach (QVToolTip tip in toRemove) { this.toolTipsActive.Remove(tip); }

            this.Invalidate();
        }

        /// <summary>
        /// Adds the scroll offset to convert the view y into content coordinates before
        /// hit-testing.
        /// </summary>
        void MouseHovered(int x, int y)
        {
            y += this.lastTop;

            if (this.hoverActive.Contains(x, y)) { return; }
            QVSession hoverSession = FindQVSession(x, y);
            if (hoverSession == null) { this.hoverActive = Rectangle.Empty; return; }

            this.hoverActive = new Rectangle(hoverSession.upperLeft, new Size(this.iconWidth, this.iconHeight));

            // Grab focus in the sessions view
            if (this.sessionHovered != null) { this.sessionHovered(hoverSession, new EventArgs()); }
        }

        /// <summary>
        /// Searches from the most recently added tip backwards, so the topmost tip wins where tips
        /// overlap.
        /// </summary>
        QVToolTip FindQVTip(int x, int y)
        {
            for (int i = this.toolTipsActive.Count - 1; i >= 0; i--)
            {
                if (this.toolTipsActive[i].rect.Contains(x, y)) { return this.toolTipsActive[i]; }
            }
            return null;
        }

        QVSession FindQVSession(int x, int y)
        {
            if (sessions == null) { return null; }
            Size sessionSize = new Size(this.iconWidth, this.iconHeight);
            // Scans only the range painted last time, capped at the array's end in case the array
            // shrank since that paint. Before any paint, minPainted is Int32.MaxValue and the loop
            // does not run.
            for (int i = minPainted; i <= Math.Min(maxPainted, sessions.Length - 1); i++)
            {
                QVSession s = sessions[i];
                if ((new Rectangle(s.upperLeft, sessionSize)).Contains(x, y)) { return s; }
            }
            return null;
        }

        /// <summary>
        /// The click is converted to content coordinates. Any button press closes the hover tips.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int x = e.X, y = e.Y + this.lastTop;
            lastClick = System.DateTime.Now;

            base.OnMouseDown(e);

            CloseAllHoverTips();
            if (e.Button == MouseButtons.Left)
            {
                QVSession session2 = FindQVSession(x, y);
                if (session2 == null) { return; }
                if (this.sessionClicked != null) { this.sessionClicked(session2, e); }
            }
            else if (e.Button == MouseButtons.Right)
            {
                QVSession session = FindQVSession(x, y);
                if (session == null) { return; }
                // Remembered for SessionMenuHandler, which runs after the menu closes.
                clickSession = session;

                // A new menu is built on each right-click. All items share one handler, which
                // dispatches on the item text.
                ContextMenu m = new ContextMenu();
                m.MenuItems.Add("View Session", new EventHandler(SessionMenuHandler));
                m.MenuItems.Add("Open Session", new EventHandler(SessionMenuHandler));
                m.MenuItems.Add("Stop Session", new EventHandler(SessionMenuHandler));
                m.MenuItems.Add("Restart Session", new EventHandler(SessionMenuHandler));
                m.MenuItems.Add("Start Session", new EventHandler(SessionMenuHandler));
                m.Show(this, new Point(e.X, e.Y));
            }
        }


        /// <summary>
        /// The case labels must match the menu item texts in OnMouseDown exactly; other texts do
        /// nothing. "Open Session" sends a start command and then displays the session. Refresh
        /// only repaints; tile colors change when SessionsStatus is set again.
        /// </summary>
        void SessionMenuHandler(object eventObj, EventArgs e)
        {
            MenuItem item = eventObj as MenuItem;
            string sID = clickSession.sessionID.ToString();
            if (item != null)
            {
                switch (item.Text)
                {
                    case "View Session":
                        this.server.DisplaySession(this.parentQListView.SnapIn.Console, sID); return;
                    case "Open Session":
                        this.server.SessionCommand("start", sID); this.Refresh();
                        this.server.DisplaySession(this.parentQListView.SnapIn.Console, sID); return;
                    case "Stop Session":
                        this.server.SessionCommand("stop", sID); this.Refresh(); return;
                    case "Restart Session":
                        this.server.SessionCommand("restart", sID); this.Refresh(); return;
                    case "Start Session":
                        this.server.SessionCommand("start", sID); this.Refresh(); return;
                }
            }
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
 	        base.OnMouseUp(e);
        }
    }
}
