/*
 * Displays a parsed log file as a vertically scrolling stack of LogLine boxes, painting only the
 * boxes that overlap the viewport on alternating bar backgrounds. Setting LogFilePath parses the
 * file and marks the layout stale. The next background paint runs ResizeLog, whose total height
 * goes to VirtualHeight, which sizes the scroll bar and sets scrollFactor. Scroll bar changes
 * update scrollAt and repaint, and each paint records lastTop and the painted index range that the
 * mouse handlers then use to hit-test in content coordinates. Tooltip text set during mouse moves
 * is drawn at the end of the same paint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VelriRen {
	//Base control for the Log Viewer. Handles all scrolling stuff, delegates painting and logic to LogLine.
	public class LogViewer : System.Windows.Forms.UserControl {
		/// <summary>
		/// Ceiling for the scroll bar's Maximum; taller content is reached by multiplying scroll
		/// values by scrollFactor.
		/// </summary>
		const int maxScrollHeight = 32767;
		public event SizeChangedEvent sizeChanged;
		/// <summary>
		/// Scroll position as a fraction of Maximum, so the VirtualHeight setter can restore the
		/// same relative position after a relayout changes Maximum.
		/// </summary>
		private double scrollAt;
		private double scrollFactor = 1;
		private DateTime lastClick = DateTime.MinValue;
		/// <summary>
		/// Content Y of the viewport top at the last paint; mouse handlers add it to e.Y to get
		/// content coordinates.
		/// </summary>
		private int lastTop;
		private int m_virtualHeight;
		private LogViewerOptions m_options;
		public List<LogLine> lines;
		private string m_logFilePath;
		/// <summary>
		/// False means line boxes must be laid out again at the next paint; a new file or a resize
		/// clears it.
		/// </summary>
		private bool logIsSized;
		private System.Drawing.Image marginPointer;
		/// <summary>
		/// With maxPainted, the index range of lines drawn in the last paint, which limits mouse
		/// hit-testing. LogFilePath sets 0 and -1, and a paint with nothing visible leaves MaxValue
		/// and MinValue, so the mouse loops run zero times.
		/// </summary>
		private int minPainted;
		private int maxPainted;
		private LogLine activeClickObject;
		private LogClickTypeEnum activeClickType;
		private string activeTipText;
		private int tipTextX;
		private int tipTextY;

		public int VirtualHeight {
			get {
				return m_virtualHeight;
			}
			set {
				m_virtualHeight = value;
				vScrollBar.Visible = Height < m_virtualHeight;
				if (vScrollBar.Visible) {
					int realHeight = Height;
					if (maxScrollHeight < m_virtualHeight) {
						// we need to use a smaller scroll height
						vScrollBar.Maximum = maxScrollHeight; // the largest value we can see
						// Maps content pixels onto the capped slider range. For example, with
						// virtual height 100000: 100000 / 32767 ≈ 3.05 content pixels per scroll
						// unit.
						scrollFactor = (double)m_virtualHeight / (double)maxScrollHeight; // adjust actual content to scrolling slider
					} else {
						// we can use the full height
						vScrollBar.Maximum = m_virtualHeight;
						scrollFactor = 1D;
					}
					// One screen of content expressed in scroll units. In the example above, with Height
					// 500, 500 / 3.05 gives about 163, and SmallChange is 163 / 25 = 6 (never below 1).
					vScrollBar.LargeChange = (int)((double)realHeight / scrollFactor);
					vScrollBar.SmallChange = Math.Max(1, (int)(vScrollBar.LargeChange / (double)25));
					// Restores the proportional position, e.g. scrollAt 0.5 with Maximum 32767
					// gives 16383. A changed Value raises ValueChanged, which recomputes scrollAt
					// and repaints.
					vScrollBar.Value = (int)((vScrollBar.Maximum * scrollAt));
				} else {
					vScrollBar.Value = 0;
				}
			}
		}

		public LogViewerOptions Options {
			get {
				return m_options;
			}
			set {
				this.m_options = value;
			}
		}

		public string LogFilePath {
			get {
				return m_logFilePath;
			}
			set {
				// Assigning the current path again does nothing, so reloading the same file needs
				// a different value first.
				if (m_logFilePath != value) {
					lines = null;
					scrollAt = 0;
					minPainted = 0;
					maxPainted = -1;
					if (m_options == null) {
						m_options = new LogViewerOptions();
					}
					m_logFilePath = value;
					lines = LogLine.ParseLogFile(m_logFilePath, m_options);
					// When parsing yields null, lines stays null and the paint shows the no-log
					// message instead of boxes.
					if (lines == null) {
						Invalidate();
						return;
					}
					logIsSized = false;
					Invalidate();
				}
			}
		}

		private ImageList imgPointers;
		private VScrollBar vScrollBar;

		private System.ComponentModel.IContainer components;

		public LogViewer() {
			// All drawing happens in OnPaintBackground, so UserPaint with AllPaintingInWmPaint
			// keeps it inside the double-buffered paint pass; ResizeRedraw repaints on every
			// resize.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Must follow InitializeComponent, which creates and fills imgPointers.
			marginPointer = imgPointers.Images[0];
			// add the event handlers
			vScrollBar.ValueChanged += new System.EventHandler(vScrollBar_ValueChanged);
		}

		/// <summary>
		/// Searches from searchOffset to the end, then wraps once to the start. For example, offset
		/// 50 with 100 lines and no hit in 50..99 sets the offset to 0 and scans 0..99. On a hit
		/// searchOffset holds the found index, so a repeat call with the same args finds the same
		/// line unless the offset is advanced. The matched line's top is scrolled to the viewport
		/// top by dividing its content Y by scrollFactor.
		/// </summary>
		public bool SearchForText(SearchInfoArgs searchArgs) {
			if (lines == null) return false;
			// An offset equal to Count is kept, so the first pass scans nothing and the search
			// wraps.
			if (searchArgs.searchOffset > lines.Count) searchArgs.searchOffset = 0;
			string searchText = searchArgs.searchText.ToLower();

			for (byte startAt = 0; startAt < 2; startAt++) {
				int startedAt = searchArgs.searchOffset;
				for (int i = searchArgs.searchOffset; i < lines.Count; i++) {
					if (lines[i].ContainsText(searchText)) {
						searchArgs.found = true;
						searchArgs.searchOffset = i;
						if (vScrollBar.Visible) vScrollBar.Value = (int)(lines[i].BoxRect.Top / scrollFactor);
						Invalidate();
						return true;
					}
				}
				// A pass that began at 0 already covered every line, so there is nothing to wrap
				// to.
				if (startedAt == 0) return false;
				searchArgs.searchOffset = 0;
			}
			return false;
		}

		/// <summary>
		/// Scrolls to the first line whose timestamp string matches exactly; without a match
		/// nothing changes.
		/// </summary>
		public void ScrollIntoView(string timeStampString) {
			foreach (LogLine line in lines) {
				if (line.timeStampString == timeStampString) {
					if (vScrollBar.Visible) vScrollBar.Value = (int)(line.BoxRect.Top / scrollFactor);
					Invalidate();
					break;
				}
			}
		}

		private void vScrollBar_ValueChanged(object sender, System.EventArgs e) {
			this.scrollAt = (double)vScrollBar.Value / (double)vScrollBar.Maximum;
			Invalidate();
		}

		/// <summary>
		/// Two passes are needed: the first finds the widest type column and span across all lines
		/// and stores them in the shared options, so the second can lay out every box with the same
		/// column widths. The second stacks boxes by passing the running height as each top. It
		/// returns the total height truncated to int.
		/// </summary>
		private int ResizeLog(System.Windows.Forms.PaintEventArgs e, int width) {
			//calculate width of all lines, so that things can line up nicely.
			float height = 0;
			this.m_options.activeSpanWidth = 0;
			this.m_options.activeTypeWidth = 0;

			logIsSized = true;
			for(int i = 0; i < lines.Count; i++) {
				LogLine line = (LogLine)lines[i];
				SizeF lineSize = line.CalculateTypeSize(e, width);
				m_options.activeTypeWidth = Math.Max(m_options.activeTypeWidth, lineSize.Width);
				m_options.activeSpanWidth = Math.Max(m_options.activeSpanWidth, line.SpanSize.Width);
			}
			
			for(int i = 0; i < lines.Count; i++) {
				LogLine line = (LogLine)lines[i];
				SizeF boxSize = line.CalculateBoxSize(e, width, height, false);
				height += boxSize.Height;
			}
			return (int)height;
		}
		
		/// <summary>
		/// Box layout depends on Width, so any resize forces ResizeLog at the next paint.
		/// </summary>
		protected override void OnResize(System.EventArgs e) {
			logIsSized = false;
			base.OnResize (e);
		}
		

		protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
			if (m_options == null) return;
			//Paint the background of the non-control area light gray.
			if (this.lines == null) {
				RectangleF noLog = new RectangleF(this.Width / 2 - 200, 50, 400, 200);
				e.Graphics.FillRectangle(Brushes.LightGray, 0, 0, this.Width, this.Height);
				e.Graphics.DrawString("No Log File is loaded--use File / Open to select a file...", m_options.StateFont, m_options.StateBrush, noLog);
				return;
			}
			e.Graphics.FillRectangle(Brushes.LightGray, 0, 0, this.Width, this.Height);
			if ((!logIsSized)) {
				this.VirtualHeight = this.ResizeLog(e, this.Width - this.vScrollBar.Width);
			}
			// For example, Value 6000 with scrollFactor 3.05 gives lastTop 18300. The matrix
			// shifts drawing up by that amount so lines are drawn at their content coordinates.
			this.lastTop = (int)(this.vScrollBar.Value * this.scrollFactor);
			Matrix matrix = new System.Drawing.Drawing2D.Matrix(1, 0, 0, 1, 0, -1 * lastTop);
			e.Graphics.Transform = matrix;
			minPainted = Int32.MaxValue;
			maxPainted = Int32.MinValue;
			for (int i = 0; i < lines.Count; i++) {
				LogLine line = (LogLine)lines[i];
				// Draws a line only if its box overlaps the viewport band from lastTop to lastTop
				// plus Height.
				if ((line.BoxRect.Y < (lastTop + this.Height)) && ((line.BoxRect.Y + line.BoxRect.Height) > lastTop)) {
					//if the box is in the visible rect, draw it, else ignore it.
					SolidBrush background = (i & 01) == 0 ? this.Options.Bar1Brush : this.Options.Bar0Brush;
					minPainted = Math.Min(minPainted, i);
					maxPainted = Math.Max(maxPainted, i);
					// The extra pixel covers the seam between adjacent boxes.
					e.Graphics.FillRectangle(background, 0, line.BoxRect.Top, this.Width, line.BoxRect.Height + 1);
					line.PaintBox(e);
				}
			}
			#region TipText
			//draw the tooltip text, if any
			if (activeTipText != null) {
				// The transform is still active, so the clip band is given in content coordinates,
				// matching tipTextY, which holds content Y.
				DrawTipText(e, new Rectangle(0, lastTop, this.Width - vScrollBar.Width, this.Height));
			}
			#endregion
		}

		/// <summary>
		/// Width is found in three measurements: the widest single word plus 15 sets a minimum; the
		/// whole text is measured at that width; then the width becomes three quarters of width
		/// plus height, at least the minimum, and the text is measured again. For example, a 120 by
		/// 60 result gives (120 + 60) / 4 * 3 = 135. The box sits 20 pixels right of the cursor, or
		/// left if it would pass the right edge, and is clamped inside the clip band vertically.
		/// </summary>
		private void DrawTipText(PaintEventArgs e, Rectangle clipRect) { //clipRect doesn't do much, but prevents text below the screen/above it
			//too-complicated size calculation to ensure that the text shows fully
			float left, top;
			SizeF desiredSize = new SizeF(200, 1000);
			Rectangle textRect;
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			//find the longest word in the tooltip text. We will wrap between these words. this could be change to "longest line"
			string[] words = activeTipText.Split(new char[] { ' ' });
			float minWidth = 0;
			foreach (string word in words) {
				desiredSize = new SizeF(800, 200);
				desiredSize = e.Graphics.MeasureString(word, m_options.BodyFont, desiredSize, format);
				minWidth = Math.Max(minWidth, desiredSize.Width + 15); //15, just fit-wise
			}
			//calculate the length of the string if it was on one line
			desiredSize = new SizeF(minWidth, 1000);
			desiredSize = e.Graphics.MeasureString(activeTipText, m_options.BodyFont, desiredSize, format);
			//turn that into a rectangle
			desiredSize.Width = Math.Max((desiredSize.Width + desiredSize.Height) / 4f * 3f, minWidth);
			desiredSize.Height = 1000;
			//Measure it again; this time the width will probably be correct (or increased to accomodate the longest "chunk")
			desiredSize = e.Graphics.MeasureString(activeTipText, m_options.BodyFont, desiredSize, format);

			top = tipTextY - desiredSize.Height / 2f - 10;
			if (tipTextX + desiredSize.Width > Width) {//if the tipText goes past the right edge of the control
				left = tipTextX - 20f - desiredSize.Width;
			} else {
				left = tipTextX + 20;
			}
			if (top + desiredSize.Height > clipRect.Bottom) {
				top = clipRect.Bottom - 5 - desiredSize.Height;
			} else if (top < clipRect.Top) {
				top = clipRect.Top + 5;
			}
			// The box is enlarged for the shadow and padding, and the shadow is then taken back
			// off the rectangle used for the text.
			textRect = new Rectangle((int)left, (int)top, (int)(desiredSize.Width + RoundedBox._shadowOffSet + 4), (int)(desiredSize.Height + RoundedBox._shadowOffSet + 20));
			RoundedBox.PaintBackground(e.Graphics, textRect, Color.FromArgb(255, 250, 148), Color.FromArgb(255, 244, 197), Color.Black, 1);
			textRect.Y += 3;
			textRect.Width -= RoundedBox._shadowOffSet;
			textRect.Height -= RoundedBox._shadowOffSet;

			e.Graphics.DrawString(activeTipText, m_options.BodyFont, m_options.BodyBrush, textRect, format);
		}

		/// <summary>
		/// Only a change of text repaints; a new position alone is stored and used at the next
		/// paint.
		/// </summary>
		private void SetTipText(string tipText, int x, int y) {
			if (this.activeTipText != tipText) {
				this.Invalidate();
			}
			this.activeTipText = tipText;
			this.tipTextX = x;
			this.tipTextY = y;
		}

		/// <summary>
		/// Keys.Next is Page Down and Keys.Prior is Page Up. Downward moves are capped at Maximum
		/// minus LargeChange, the last value that still shows a full page.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			if (!vScrollBar.Visible) {
				base.OnKeyDown (e);
				return;
			}
			if (e.KeyCode == Keys.Next) {
				vScrollBar.Value = Math.Min(vScrollBar.Value + vScrollBar.LargeChange, vScrollBar.Maximum - vScrollBar.LargeChange);
			} else if (e.KeyCode == Keys.Prior) {
				vScrollBar.Value = Math.Max(vScrollBar.Value - vScrollBar.LargeChange, 0);
			} else if (e.KeyCode == Keys.Down) {
				vScrollBar.Value = Math.Min(vScrollBar.Value + vScrollBar.SmallChange, vScrollBar.Maximum - vScrollBar.LargeChange);
			} else if (e.KeyCode == Keys.Up) {
				vScrollBar.Value = Math.Max(vScrollBar.Value - vScrollBar.SmallChange, 0);
			}
			base.OnKeyDown (e);
		}

		
		/// <summary>
		/// Each wheel event moves one page whatever the size of Delta, and the event is not passed
		/// to the base class.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e) {
			//Mouse wheel moves one page
			if (lines == null || !vScrollBar.Visible) return;
			if (e.Delta > 0) { //wheel is positive--move UP
				if (vScrollBar.Value > 0) {
					vScrollBar.Value = Math.Max(0, vScrollBar.Value - vScrollBar.LargeChange);
				}
			} else { //wheel is negative--move DOWN

				if (vScrollBar.Value < vScrollBar.Maximum) {
					vScrollBar.Value = Math.Min(vScrollBar.Maximum - vScrollBar.LargeChange, vScrollBar.Value + vScrollBar.LargeChange);
				}
			}
		}

		/// <summary>
		/// Lines before the one under the cursor within the painted range get ClearCursorArtifacts;
		/// the first line hit gets MouseOver, its tooltip is set, and the loop stops, so later
		/// lines are not visited. Every hit type except None repaints.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			int x = e.X;
			int y = e.Y + lastTop;
			if (lines == null) return;
			for (int i = minPainted; i <= maxPainted; i++) {
				LogLine line = (LogLine)lines[i];
				if (line.BoxRect.Contains(x, y)) {
					//cursor over box
					//detect hit test using box methods
					string tipText;
					activeClickType = line.MouseOver(x, y, out tipText);
					SetTipText(tipText, x, y);
					switch (activeClickType) {
						case LogClickTypeEnum.None: {
								break;
							}
						case LogClickTypeEnum.OverScreen: {
								this.Invalidate();
								break;
							}
						case LogClickTypeEnum.ShowScreenChange: {
								this.Invalidate();
								break;
							}
						case LogClickTypeEnum.OverSpan: {
								this.Invalidate();
								break;
							}
					}
					return;
				} else {
					//cursor not over box
					line.ClearCursorArtifacts();
				}
			}
		}
		private ContextMenu mnuRClick;
		private MenuItem mnuCCopy;
		private string CCopyText;

		/// <summary>
		/// A right-click takes the copy text of the line under the cursor; the menu is shown only
		/// when that text is not null. The menu is built on first use and reused afterwards.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			lastClick = DateTime.Now;
			base.OnMouseDown(e);
			if (e.Button == System.Windows.Forms.MouseButtons.Right) {
				int x = e.X;
				int y = e.Y + lastTop;
				this.CCopyText = null;
				if (lines == null) return;
				for (int i = minPainted; i <= maxPainted; i++) {
					LogLine line = (LogLine)lines[i];
					if (line.BoxRect.Contains(x, y)) {
						//cursor over box
						//find what was right-clicked by testing the line
						this.CCopyText = line.ClipCopyText;
						break;
					}
				}
				if (this.CCopyText != null) {
					if (this.mnuRClick == null) {
						this.mnuRClick = new ContextMenu();
						this.mnuCCopy = new MenuItem("&Copy to Clipboard");
						this.mnuRClick.MenuItems.Add(mnuCCopy);
						this.mnuCCopy.Click += new System.EventHandler(mnuCCopy_Click);
					}
					this.mnuRClick.Show(this, new Point(e.X, e.Y));
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Copies the text captured at the right-click that opened the menu.
		/// </summary>
		private void mnuCCopy_Click(object sender, System.EventArgs e) {
			Clipboard.SetDataObject(this.CCopyText);
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
		}

		/// <summary>
		/// The arrow cursor is restored only when a click object was set.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			if (activeClickObject != null) {
				this.Cursor = System.Windows.Forms.Cursors.Arrow;
			}
			activeClickObject = null;
		}
		#region  Designer generated code

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		/// <summary>
		/// The scroll bar is anchored top, bottom and right so it stays on the right edge and
		/// stretches with the control; the pointer image list is loaded from the control's
		/// resources.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LogViewer));
			this.imgPointers = new System.Windows.Forms.ImageList(this.components);
			this.vScrollBar = new System.Windows.Forms.VScrollBar();
			this.SuspendLayout();
			this.imgPointers.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgPointers.ImageStream")));
			this.imgPointers.TransparentColor = System.Drawing.Color.Transparent;
			this.imgPointers.Images.SetKeyName(0, "MarginPointer.gif");
			this.vScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.vScrollBar.Location = new System.Drawing.Point(630, 0);
			this.vScrollBar.Name = "vScrollBar";
			this.vScrollBar.Size = new System.Drawing.Size(18, 418);
			this.vScrollBar.TabIndex = 0;
			//
			//LogViewer
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6.0F, 13.0F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.vScrollBar);
			this.Name = "LogViewer";
			this.Size = new System.Drawing.Size(648, 418);
			this.ResumeLayout(false);

		}

		#endregion
	}

}
