/*
 * Shows one recorded screen, built from its XML screen line, its field-change lines, saved info
 * strings and AID line. The constructor loads only the SessionViewer. The info strip and layout
 * are created when a ThumbSizeInfo is assigned through tsi, either by the parent or by DoResize.
 * Layout_ places the strip and screen under the header and sets Height, and OnPaint draws the band
 * and header. CompareTo gives the order used for merged display.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using FVTerminal;
using OBVOZA;

namespace FVRecorder
{
    /// <summary>
    /// One step of a recording in the viewer: a header (step, screen name, AID key sent), the
    /// screen's info strip (ViewerRecInfo) and the screen itself (SessionViewer), beside the band
    /// of its recording when recordings are merged. Steps sort by their time stamp, so merged
    /// recordings interleave in the order they happened.
    /// </summary>
    public class RecScreen : Control, IComparable<RecScreen>
    {
        const int headerHeight = 20;
        const int maxThumbWidth = 720;

        public ViewRecording parent;
        public RecordingInfo recInfo;
        public SessionViewer sv;
        public ViewerRecInfo vri;
        public string screenTS;
        public int virtualTop;
        public bool IsTop;
        public bool IsBottom;
        public bool needResize;

        private Main main;
        private int step;
        private string aidText;
        private ThumbSizeInfo m_tsi;

        public RecScreen(Main main, ViewRecording parent, RecordingInfo recInfo, XmlElement scnLine, string attrsEncoded,
            List<XmlElement> changes, string[] info, XmlElement aidLine, int step)
        {
            this.main = main;
            this.parent = parent;
            this.recInfo = recInfo;
            this.step = step;
            // CompareTo compares this time stamp as an ordinal string.
            screenTS = scnLine.GetAttribute("TS");
            aidText = (aidLine == null ? "" : aidLine.InnerText);

            int rows, cols;
            // Missing or non-numeric Rows and Cols fall back to 24 by 80.
            if (!Int32.TryParse(scnLine.GetAttribute("Rows"), out rows)) rows = 24;
            if (!Int32.TryParse(scnLine.GetAttribute("Cols"), out cols)) cols = 80;
            List<FieldChange> typed = new List<FieldChange>();
            foreach (XmlElement line in changes)
            {
                string aid;
                // The AID read from each change line is discarded; only the field changes are
                // kept.
                typed.AddRange(FieldChange.FromXmlLine(line, out aid));
            }
            sv = new SessionViewer();
            sv.LoadScreen(scnLine.InnerText, attrsEncoded, rows, cols, typed);
            sv.DisplayChanges = parent.AutoDisplayChanges;
            sv.ChangesAreAnimated = parent.ChangesAreAnimated;
            // RecInfo holds the details saved with setrecinfo: name, description, recognition, comment
            sv.screenName = scnLine.GetAttribute("Name");
            // The saved info overrides the XML name only when its first entry is non-empty. With
            // five entries, entries 3 and 4 are joined by CRLF into the comment.
            if (info != null)
            {
                if (info.Length > 0 && info[0] != "") sv.screenName = info[0];
                if (info.Length > 1) sv.screenShortDesc = info[1];
                if (info.Length > 2) sv.screenRecogText = info[2];
                if (info.Length > 3) sv.screenComment = String.Join("\r\n", info, 3, info.Length - 3);
            }
            // Keys and the mouse wheel go to the parent's handlers, so every screen is navigated
            // by one shared viewer.
            sv.KeyDown += new KeyEventHandler(parent.sv_KeyDown);
            sv.MouseWheel += new MouseEventHandler(parent.sv_MouseWheel);
            Controls.Add(sv);
            BackColor = parent.BackColor;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public int CompareTo(RecScreen other)
        {
            // Screens are ordered by time stamp, then by recording id, then by step. Two screens
            // with the same stamp therefore put the lower recording id first.
            int c = String.CompareOrdinal(screenTS, other.screenTS);
            if (c == 0)
                c = recInfo.id - other.recInfo.id;
            if (c == 0)
                c = step - other.step;
            return c;
        }

        public ThumbSizeInfo tsi
        {
            get { return m_tsi; }
            // Assigning a size is what creates the info strip on first use and lays the control
            // out.
            set
            {
                m_tsi = value;
                if (vri == null)
                    CreateChildren(parent.displayScreenDetails);
                Layout_();
            }
        }

        /// <summary>
        /// Fits the screen into the viewer's width (at most maxThumbWidth) and returns that scale.
        /// </summary>
        public ThumbSizeInfo DoResize(bool force)
        {
            // The screen width is the view width minus the bands and 12, capped at 720. A view of
            // 1000 with bands 60 gives min(720, 928) = 720; a view of 500 gives 428.
            Width = parent.viewWidth;
            if (force || m_tsi == null)
                tsi = new ThumbSizeInfo(sv.screenRows, sv.screenCols,
                    Math.Min(maxThumbWidth, parent.viewWidth - parent.totalBandWidth - 12));
            return m_tsi;
        }

        /// <summary>
        /// When no size exists yet, DoResize assigns tsi, and the setter, finding the strip already
        /// made, runs Layout_. Either branch therefore ends in exactly one layout.
        /// </summary>
        public void CreateChildren(bool details)
        {
            if (vri == null)
            {
                vri = new ViewerRecInfo(main, sv, parent.asAutoSelection, this);
                vri.InfoEvent += new RecInfoEvent(parent.vri_InfoEvent);
                vri.Visible = true;
                Controls.Add(vri);
            }
            vri.displayDetails = details;
            if (m_tsi == null)
                DoResize(false);
            else
                Layout_();
        }

        private int ContentLeft
        {
            get { return parent.totalBandWidth + 4; }
        }

        private void Layout_()
        {
            // Cleared first because CalculatedHeight, read below, calls Layout_ again while
            // needResize is set.
            needResize = false;
            sv.activeThumbSizeInfo = m_tsi;
            if (vri != null)
                vri.Location = new Point(ContentLeft, headerHeight);
            sv.Location = new Point(ContentLeft, headerHeight + (vri == null ? 0 : vri.Height) + 2);
            Height = CalculatedHeight;
            Invalidate();
        }

        public int CalculatedHeight
        {
            get
            {
                if (needResize)
                    Layout_();
                // For example, header 20 + strip 40 + 2 + screen 300 + 8 = 370.
                return headerHeight + (vri == null ? 0 : vri.Height) + 2 + (m_tsi == null ? 0 : m_tsi.height) + 8;
            }
        }

        public bool ContainsText(string lowerCaseText)
        {
            // The caller must pass lower-case text. Screen text, name and comment are searched;
            // the short description and recognition text are not.
            return sv.ScreenText.ToLower().Contains(lowerCaseText)
                || (sv.screenName ?? "").ToLower().Contains(lowerCaseText)
                || (sv.screenComment ?? "").ToLower().Contains(lowerCaseText);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // A screen from a single, unmerged recording draws no band, and its header leaves out
            // the recording name.
            if (!recInfo.singleton)
            {
                // The recording's band, rounded where its run of screens begins and ends
                g.FillRectangle(recInfo.paintBrush, recInfo.xBand, 0, recInfo.bandWidth, Height);
                g.DrawLine(RecordingInfo.bandBorderPen, recInfo.xLeftBorder, 0, recInfo.xLeftBorder, Height);
                g.DrawLine(RecordingInfo.bandBorderPen, recInfo.xRightBorder, 0, recInfo.xRightBorder, Height);
                if (IsTop)
                {
                    g.DrawImage(recInfo.outerTop, recInfo.xLeftBorder, 0);
                    g.DrawImage(recInfo.outerTop, recInfo.xRightBorder - 5, 0);
                }
                if (IsBottom)
                {
                    g.DrawImage(recInfo.outerBottom, recInfo.xLeftBorder, Height - 6);
                    g.DrawImage(recInfo.outerBottom, recInfo.xRightBorder - 5, Height - 6);
                }
            }
            // For example: "Step 3  (Orders)", followed by "keys sent: " and the AID text when the
            // step sent any.
            string header = "Step " + step + (recInfo.singleton ? "" : "  (" + recInfo.recordingName + ")")
                + (aidText == "" ? "" : "    keys sent: " + aidText);
            g.DrawString(header, recInfo.RecFont, Brushes.Black, ContentLeft, 2);
        }
    }
}
