/*
 * Fetches one or more recordings from the terminal server as XML, groups their lines into one
 * RecScreen control per screen, and stacks all screens in a single scrolled panel. Each
 * constructor calls init, which loads the first recording through GetRecording. GetRecording turns
 * lines into screens via AddRecScreen, and ReSortAllRecScreens orders them, gives each a virtual
 * top and fills the panel. ReflowControls and ResizeSessionPanel recompute heights and the scroll
 * range, and each paint calls AdjustVisibleControls to show only the screens inside the window at
 * the current scroll offset. The menu handlers push display options into every screen, and search
 * walks the panel's controls with one wrap-around.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Web;

using FVTerminal;

using OBVOZA;

namespace FVRecorder
{
    public partial class ViewRecording : Form, RecordingOpener
    {

        // The mutex makes sure there are no overlaps.
        Mutex resizeMutex;

        /// <summary>
        /// Average screen height, which sets the scroll steps: 3000 pixels over 10 screens gives
        /// 300, so LargeChange is 120 and SmallChange is 4.
        /// </summary>
        int screenHeight;
        /// <summary>
        /// A new ResizeSessionPanel call sets this before waiting on the mutex, so a resize loop
        /// already running sees it and stops early.
        /// </summary>
        bool cancelResize;
        /// <summary>
        /// Created only by the first re-sort done in merge mode; it stays null while a single
        /// recording is shown.
        /// </summary>
        RecMergeHeader rmh;
        public List<RecordingInfo> recInfos;

        /// <summary>
        /// GetRecording sets this to 0 when loading a single recording and to 5 when merging.
        /// </summary>
        private int m_mergedRightMargin = 5;
        public int mergedRightMargin
        {
            get { return m_mergedRightMargin; }
            set { m_mergedRightMargin = value;  }
        }

        /// <summary>
        /// Cache key for totalBandWidth; -1 forces the first read to compute the sum.
        /// </summary>
        private int m_lastRecInfoCount = -1;
        private int m_totalBandWidth;
        public int totalBandWidth
        {
            // With fewer than two recordings there is nothing merged, so the width is 0. Otherwise
            // the sum is cached per recording count: widths 100, 120 and 80 give 300 until a
            // recording is added.
            get {
                if (recInfos.Count < 2)
                    return 0;
                if (m_lastRecInfoCount == recInfos.Count)
                    return m_totalBandWidth;
                m_lastRecInfoCount = recInfos.Count;
                m_totalBandWidth = 0;
                foreach (RecordingInfo ri in recInfos)
                    m_totalBandWidth += ri.totalBandWidth;
                return m_totalBandWidth;
            }
        }

        /// <summary>
        /// Screens from every loaded recording, in load order until ReSortAllRecScreens sorts them.
        /// </summary>
        public List<RecScreen> recScreens;
        Main parent;
        FVTermServer server;
        public string recordingName;
        public bool asAutoSelection;
        XmlDocument doc;
        public bool Cancelled;
        public bool ChangesAreAnimated = true;
        /// <summary>
        /// Thumbnail sizing taken from the first screen built in a re-sort and shared by all the
        /// others. GetRecording resets it so the next re-sort measures it again.
        /// </summary>
        private ThumbSizeInfo activeTSI;
        public bool AutoDisplayChanges;
        public bool displayScreenDetails;

        /// <summary>
        /// Running virtual top used while ReSortAllRecScreens stacks screens.
        /// </summary>
        int nextTop;

        /// <summary>
        /// InitializeComponent must run before GetRecording, which fills pnlSessions. In list mode
        /// (multiMode) the recording is loaded as a merge with the re-sort deferred; in single mode
        /// it is sorted at once.
        /// </summary>
        void init(Main parent, FVTermServer server, string recordingName, bool asAutoSelection, bool multiMode)
        {
            resizeMutex = new Mutex();
            recScreens = new List<RecScreen>();
            recInfos = new List<RecordingInfo>();
            this.parent = parent;
            this.server = server;
            this.recordingName = recordingName;
            this.asAutoSelection = asAutoSelection;
            InitializeComponent();
            RecTextSearch.searchResultOffset = 0;
            Text = "View Recording " + recordingName;

            if (GetRecording(recordingName, multiMode, ! multiMode) == false)
                Cancelled = true;
            else
                Cancelled = false;
            // Menu check marks mirror the fields; only animation starts on.
            tsKeysAnimate.Checked = ChangesAreAnimated;
            tsKeysAutoDisplay.Checked = AutoDisplayChanges;
            tsDisplayDetails.Checked = displayScreenDetails;
        }
 		
        /// <summary>
        /// recordingNames must hold at least one name, because index 0 is read without a check.
        /// </summary>
        public ViewRecording(Main parent, FVTermServer server, List<string> recordingNames, bool asAutoSelection)
        {
            // In list mode the recordings are loaded without a re-sort; one re-sort follows the
            // loop.
            init(parent, server, recordingNames[0], asAutoSelection, true);

            // A later name that fails to load shows its message and is skipped, since the return
            // value is ignored here.
            for (int i = 1; i < recordingNames.Count; i++)
                GetRecording(recordingNames[i], true, false);
            // ReSortAllRecScreens reads recInfos[0], so it runs only if at least one recording
            // loaded.
            if (recInfos.Count > 0)
                ReSortAllRecScreens(true);
        }

        public ViewRecording(Main parent, FVTermServer server, string recordingName, bool asAutoSelection)
        {
            init(parent, server, recordingName, asAutoSelection, false);
        }

        public ViewRecording()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event-handler form of OnKeyDown, letting key events raised on other controls drive this
        /// form's scrolling.
        /// </summary>
        public  void sv_KeyDown(object sender, KeyEventArgs  e)
        {
            OnKeyDown(e);
        }

    	/// <summary>
    	/// PageDown and PageUp move by LargeChange, and the arrow keys by SmallChange. Downward
    	/// moves stop at Maximum - LargeChange, which equals the total screen height because
    	/// ReflowControls adds LargeChange to Maximum. Example: total 3000 with LargeChange 120
    	/// gives Maximum 3120 and a ceiling of 3000.
    	/// </summary>
    	protected override void OnKeyDown(KeyEventArgs  e)
	    {
            if (e.KeyCode == Keys.Next)
                vScrollScreens.Value = Math.Min(vScrollScreens.Value + vScrollScreens.LargeChange, vScrollScreens.Maximum - vScrollScreens.LargeChange);
            else    if (e.KeyCode == Keys.Prior)
                vScrollScreens.Value = Math.Max(vScrollScreens.Value - vScrollScreens.LargeChange,0);
            else    if (e.KeyCode == Keys.Down)
                vScrollScreens.Value = Math.Min(vScrollScreens.Value + vScrollScreens.SmallChange, vScrollScreens.Maximum - vScrollScreens.LargeChange);
            else    if (e.KeyCode == Keys.Up)
                vScrollScreens.Value = Math.Max(vScrollScreens.Value - vScrollScreens.SmallChange, 0);
            base.OnKeyDown(e);
            // Setting Value from code raises no Scroll event, so the repaint that repositions the
            // screens is requested here.
            Invalidate();
        }

        public void sv_MouseWheel(object sender, MouseEventArgs  e)
        {
            OnMouseWheel(e);
        }

        /// <summary>
        /// Each wheel event moves one LargeChange whatever the size of Delta, clamped to the same
        /// range as the keys.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs  e)
	    {
            if (e.Delta > 0)
            {
                if (vScrollScreens.Value > 0)
                    vScrollScreens.Value = Math.Max(0, vScrollScreens.Value - vScrollScreens.LargeChange);
            }
            else
                if (vScrollScreens.Value < vScrollScreens.Maximum)
                    vScrollScreens.Value = Math.Min(vScrollScreens.Maximum - vScrollScreens.LargeChange, vScrollScreens.Value + vScrollScreens.LargeChange);
            Invalidate();
	    }

        /// <summary>
        /// Every resize recomputes screen heights and the scroll range.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ReflowControls();
        }

        // Mono raises no resize when the form is first shown; the scroll steps need one.
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            ReflowControls();
        }

        protected void ReflowControls()
        {
            // Keeps the merge header as wide as the form.
            if (this.rmh != null)
                this.rmh.Width = this.Width;
            int totalHeight = ResizeSessionPanel(pnlSessions);

            vScrollScreens.LargeChange = (int) (screenHeight * 0.4);
            // Adding LargeChange lets Value reach totalHeight, so the last screen can scroll to
            // the top of the view.
            vScrollScreens.Maximum = totalHeight + vScrollScreens.LargeChange;
            vScrollScreens.Minimum = 0;
            // One arrow step is a 25th of a page, and never less than 1 pixel.
            vScrollScreens.SmallChange = Math.Max(1,(int) (vScrollScreens.LargeChange / 25.0));
            Refresh();
        }

        /// <summary>
        /// Only the first screen computes its thumbnail size with DoResize(true); every later
        /// screen reuses it, so all screens share one size. Virtual tops are reassigned in panel
        /// order. The return value is the sum of heights, which ReflowControls uses as the scroll
        /// extent.
        /// </summary>
        public int ResizeSessionPanel(Panel pnlSessions)
        {
            cancelResize = true;
            resizeMutex.WaitOne(5000, true);
            cancelResize = false;

            double totalHeight = 0;
            int nextVirtualTop = 0;
            try
            {
                ThumbSizeInfo tsi = null;

                pnlSessions.SuspendLayout();

                // The foreach casts every control to RecScreen; ReSortAllRecScreens adds only
                // RecScreens to this panel.
                foreach (RecScreen rs in pnlSessions.Controls)
                {
                    if (this.cancelResize)
                        break;

                    rs.virtualTop = nextVirtualTop;

                    if (tsi == null)
                    {
                        tsi = rs.DoResize(true);
                    }
                    else
                        rs.tsi = tsi;

                    int h = rs.CalculatedHeight;
                    nextVirtualTop += h;
                    totalHeight += h;
                }
                // When there are no screens the height falls back to 10, which avoids dividing by
                // a zero control count and keeps LargeChange from being 0.
                if (totalHeight > 0)
                    screenHeight = (int) (totalHeight / pnlSessions.Controls.Count);
                else
                    screenHeight = 10;
            }
            finally
            {
                pnlSessions.ResumeLayout(true);
                resizeMutex.ReleaseMutex();
            }
           return nextVirtualTop;
        }

        /// <summary>
        /// Runs on every Invalidate from scrolling, so the screens are repositioned before each
        /// paint.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            AdjustVisibleControls(vScrollScreens.Value);
            base.OnPaint(e);
        }

        public int viewWidth
        {
            get {  return pnlSessions.ClientRectangle.Width; }
        }

        /// <summary>
        /// changesLines is copied because GetRecording clears and reuses the same list for the next
        /// screen. Without the copy, every screen would share the last screen's changes. The info
        /// text is split into lines on '\n'.
        /// </summary>
        void AddRecScreen(RecordingInfo recInfo, XmlElement screenLine, XmlElement attrsLine, List<XmlElement> changesLines, XmlElement infoLine, XmlElement aidLine, int step)
        {
            string attrsEncoded = null;
            string[] info = null;
            if (attrsLine != null)
                attrsEncoded = attrsLine.InnerText;
            if (infoLine != null)
                info = infoLine.InnerText.Split('\n');

            List <XmlElement> copyOfChanges = new List<XmlElement>(changesLines);
            RecScreen rs = new RecScreen(parent, this, recInfo, screenLine, attrsEncoded, copyOfChanges, info, aidLine, step);
            recScreens.Add(rs);
        }

        /// <summary>
        /// Opens AutoConfirm for this recording; OK closes the viewer with an OK result.
        /// </summary>
        public void vri_InfoEvent(ViewerRecInfo sender, RecInfoArgs e)
        {
            AutoConfirm ac = new AutoConfirm(this.recordingName, e.viewer, this.server, this.parent);
            DialogResult result = ac.ShowDialog();
            if (result == DialogResult.OK)
            {
                this.DialogResult = result;
                Close();
            }
        }

        /// <summary>
        /// Requests "&lt;name&gt;.rec/text" from the server with the "viewrec" command. It returns
        /// false and sets DialogResult to Cancel when no document comes back or it has no Line
        /// elements. A non-merge load first discards the recordings already held.
        /// </summary>
        private bool GetRecording(string getRecordingName, bool merge, bool lastRecording)
        {
            List<XmlElement> changesLines = new List<XmlElement>();
            XmlElement currentScreen = null;
            XmlElement currentAttrs = null;
            XmlElement currentInfo = null;
            XmlElement currentAID = null;

            string recFolderGetArg = Program.recFolderGetArg;
            doc = server.SessionCommand("viewrec", getRecordingName + ".rec/text", recFolderGetArg);

            if (doc == null || doc.DocumentElement == null)
            {
                MessageBox.Show("Unknown error retrieving recording--please try again...", "Unable to Read " + recordingName);
                this.DialogResult = DialogResult.Cancel;
                return false;
            }
            XmlElement xmlLines = (XmlElement)doc.DocumentElement.SelectSingleNode("Lines");
            XmlNodeList xLines = xmlLines.SelectNodes("Line");
            if (xLines.Count == 0)
            {
                MessageBox.Show("Recording file not found or Empty...", "Unable to Read " + recordingName);
                this.DialogResult = DialogResult.Cancel;
                return false;
            }
            if (merge == false)
            {
                recInfos.Clear();
                mergedRightMargin = 0;
            }
            else
            {
                mergedRightMargin = 5;
                foreach (RecordingInfo ri in recInfos)
                    ri.singleton = false;
            }
            // The id is the list index before the add, so recordings get ids 0, 1, 2 in load
            // order.
            RecordingInfo rx = new RecordingInfo(this, getRecordingName, merge, recInfos.Count);
            recInfos.Add(rx);
            activeTSI = null;
            int step = 1;
            // Line types form a small state machine. SCN:IN starts a screen and flushes the
            // previous one, while RecFlds, RecChanges, RecInfo and AID:OUT attach to the current
            // screen. TS and unlisted types are ignored. Example: SCN:IN A, RecChanges x, AID:OUT
            // y, SCN:IN B makes A step 1 with changes [x] and AID y; B becomes step 2 at the end.
            foreach (XmlElement line in xLines)
            {
                string lineType = line.Attributes["Type"].Value;
                switch (lineType)
                {
                    case "TNCommand":
                        rx.IsVT = true;
                        break;
                    case "TS":
                        break;
                    case "SCN:IN":
                        if (currentScreen != null)
                        {
                            AddRecScreen(rx, currentScreen, currentAttrs, changesLines, currentInfo, currentAID, step++);
                        }
                        currentScreen = line;
                        currentAttrs = null;
                        changesLines.Clear();
                        currentInfo = null;
                        currentAID = null;
                        break;
                    case "RecFlds":
                        currentAttrs = line;
                        break;
                    case "RecChanges":
                        changesLines.Add(line);
                        break;
                    case "RecInfo":
                        currentInfo = line;
                        break;
                    case "AID:OUT":
                        currentAID = line;
                        // An AID of "[exiting]" closes the screen at once. Lines up to the next
                        // SCN:IN then belong to no screen.
                        if (line.InnerText == "[exiting]" && currentScreen != null)
                        {
                            AddRecScreen(rx, currentScreen, currentAttrs, changesLines, currentInfo, currentAID, step++);
                            currentScreen = null;
                        }
                        break;
                }
            }
            // Flushes the last screen, which no later SCN:IN closed.
            if (currentScreen != null)
            {
                AddRecScreen(rx, currentScreen, currentAttrs, changesLines, currentInfo, currentAID, step++);
            }
            if (lastRecording)
                ReSortAllRecScreens(merge);

            return true;
        }
        /// <summary>
        /// Rebuilds the panel from scratch, with screens ordered by RecScreen's own comparison. It
        /// marks where each recording's run of screens starts and ends, and stacks the screens
        /// hidden, at cumulative virtual tops.
        /// </summary>
        void ReSortAllRecScreens(bool merge)
        {
            pnlSessions.SuspendLayout();
            pnlSessions.Controls.Clear();
            recScreens.Sort();
            nextTop = 0;
            double totalHeight = 0;
            RecordingInfo lastRecInfo = recInfos[0];
            RecScreen lastRS = null;

            int bandLocation = 0;
            // Each recording's band location is chained from the previous recording's result.
            foreach (RecordingInfo ri in recInfos)
            {
                ri.ScreenCount = 0;
                bandLocation = ri.CalcBandLocation(bandLocation);
            }

            for (int i = 0; i < recScreens.Count; i++)
            {
                RecScreen rs = recScreens[i];
                rs.recInfo.ScreenCount++;

                    rs.virtualTop = nextTop;

                // A screen is a top when its recording differs from the previous screen's, and the
                // first screen is always a top. The previous screen is a bottom when the recording
                // changes. Example: A1, A2, B1, A3 makes A1 a top, A2 a bottom, and B1 and A3 both
                // top and bottom.
                if (rs.recInfo.id != lastRecInfo.id)
                {
                    rs.IsTop = true;
                    lastRecInfo = rs.recInfo;
                }
                else
                    rs.IsTop = false;
                if (lastRS != null)
                {
                    if (rs.recInfo.id != lastRS.recInfo.id)
                        lastRS.IsBottom = true;
                    else
                        lastRS.IsBottom = false;
                }
                else
                    rs.IsTop = true;
                lastRS = rs;

                rs.Width = pnlSessions.ClientSize.Width;

                // Only the first screen builds its children (without details) and supplies the
                // shared thumbnail size.
                if (activeTSI == null)
                {
                    rs.CreateChildren(false);
                    activeTSI = rs.sv.activeThumbSizeInfo;
                }
                else
                    rs.tsi = activeTSI;

                // Screens start hidden; AdjustVisibleControls shows those in view.
                rs.Visible = false;
                pnlSessions.Controls.Add(rs);

                int height = rs.CalculatedHeight;
                nextTop += height;
                totalHeight += height;
            }
            if (recScreens.Count > 0)
                recScreens[recScreens.Count - 1].IsBottom = true;
            if (totalHeight > 0)
                screenHeight = (int)(totalHeight / pnlSessions.Controls.Count);
            else
                screenHeight = 10;
            pnlSessions.ResumeLayout(true);
            ReflowControls(); // recomputes the scroll range from the laid-out screens
            // The merge header is created once, 24 pixels down, below the menu strip. The panel
            // and scroll bar are pushed below it, then a resize is forced with the new geometry.
            if (merge)
            {
                if (rmh == null)
                {
                    rmh = new RecMergeHeader(this);
                    this.Controls.Add(rmh);
                    rmh.Left = 0;
                    rmh.Top = 24;
                    rmh.Width = this.Width;
                }
                rmh.CalculateHeight();
                pnlSessions.Top = rmh.Height + 24;
                vScrollScreens.Top = pnlSessions.Top;
                OnResize(new EventArgs());
            }
        }

        /// <summary>
        /// A screen is shown if any part of it overlaps the panel after the scroll offset is
        /// subtracted. Example: panel height 460 and scroll 1000. A screen at virtual top 1300 with
        /// height 300 shows at Top 300, while one at 1500 gets 500, which is not below 460, so it
        /// is hidden.
        /// </summary>
        void AdjustVisibleControls(int scrollAt)
        {
            int height = pnlSessions.Height;
            int l = scrollAt;

            for (int i = 0; i < pnlSessions.Controls.Count; i++)
            {
                RecScreen c = pnlSessions.Controls[i] as RecScreen;
                if (c != null)
                {
                    int cTop = c.virtualTop;
                    cTop -= l;
                    if (cTop < height && cTop + c.CalculatedHeight > 0)
                    {
                        c.Visible = true;
                        c.Top = cTop;
                    } else
                        c.Visible = false;
                }
            }
        }

        private void vScrollScreens_Scroll(object sender, ScrollEventArgs e)
        {
            Invalidate();
        }

        private void searchInRecordingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A new search window is opened on each click; its search event is routed to
            // SearchForText.
            recTextForm = new RecTextSearch();
		    recTextForm.searchEvent += new SearchRequested(recTextForm_searchEvent);
            recTextForm.Show();
        }

        RecTextSearch recTextForm;

        void recTextForm_searchEvent(object sender, SearchInfoArgs e)
        {
            SearchForText(e);
        }

        /// <summary>
        /// Matching is case-insensitive because the query is lowercased before ContainsText. The
        /// scan starts at searchOffset and, if that was past 0, wraps once to 0. A full pass from 0
        /// with no hit returns false. A hit stores its index in searchOffset and scrolls that
        /// screen to the top of the view.
        /// </summary>
        public bool SearchForText(SearchInfoArgs searchArgs)
        {
            if (pnlSessions == null || pnlSessions.Controls == null)
                return false;
            // An offset past the end restarts at 0. An offset equal to the count scans nothing and
            // wraps.
            if (searchArgs.searchOffset > pnlSessions.Controls.Count)
                searchArgs.searchOffset = 0;

            string lowerCaseString = searchArgs.searchText.ToLower();
            while (true)
            {
                int originalOffset = searchArgs.searchOffset;
                for (int i = searchArgs.searchOffset; i < pnlSessions.Controls.Count; i++)
                {
                    RecScreen rs = pnlSessions.Controls[i] as RecScreen;
                    if (rs != null)
                    {
                        if (rs.ContainsText(lowerCaseString))
                        {
                            searchArgs.found = true;
                            searchArgs.searchOffset = i;
                            vScrollScreens.Value = rs.virtualTop;
                            Invalidate();
                            return true;
                        }
                    }
                }
                if (originalOffset == 0)
                    break;
                searchArgs.searchOffset = 0;
            }
            return false;
        }

        private void repeatSearchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The search arguments come from RecTextSearch's own state, and are handed back to it
            // after the search.
            SearchInfoArgs args = RecTextSearch.CreateSearchInfoArgs();
            SearchForText(args);
            RecTextSearch.CheckSearchInfoArgs(args);
        }

        /// <summary>
        /// Every screen rebuilds its children with or without details and is marked for resizing.
        /// Because heights may change, a forced resize then recomputes virtual tops and the scroll
        /// range.
        /// </summary>
        private void tsDisplayDetails_Click(object sender, EventArgs e)
        {
            displayScreenDetails = tsDisplayDetails.Checked;
            foreach (RecScreen rs in pnlSessions.Controls)
            {
                rs.CreateChildren(displayScreenDetails);
                if (rs.vri != null)
                {
                    rs.vri.displayDetails = displayScreenDetails;
                    rs.needResize = true;
                    rs.vri.Invalidate();
                }
                rs.sv.Invalidate();
                rs.Invalidate();
            }
            Invalidate();
            OnResize(new EventArgs());
            Refresh();
        }

        private void tsKeysAutoDisplay_Click(object sender, EventArgs e)
        {
            this.AutoDisplayChanges = tsKeysAutoDisplay.Checked;
            foreach (RecScreen rs in pnlSessions.Controls)
            {
                // A screen's view can be null, so screens without one are skipped.
                if (rs.sv != null)
                    rs.sv.DisplayChanges = this.AutoDisplayChanges;
            }
            Invalidate();
            Refresh();
        }

        private void tsKeysAnimate_Click(object sender, EventArgs e)
        {
            this.ChangesAreAnimated = tsKeysAnimate.Checked;
            foreach (RecScreen rs in pnlSessions.Controls)
            {
                // Only the flag is pushed; no repaint is requested.
                if (rs.sv != null)
                    rs.sv.ChangesAreAnimated = tsKeysAnimate.Checked;
            }
        }

        private void addAnotherRecordingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // This form is passed as the RecordingOpener, and after OK the chosen name is read
            // from RecordingToOpen. It is loaded as a merge and re-sorted at once.
            SelectRecording sr = new SelectRecording(server, this);
            sr.Text = "Select Recording to Merge";
            DialogResult result = sr.ShowDialog();
            if (result == DialogResult.OK)
                GetRecording(RecordingToOpen, /* merging */ true, true);
        }

        string m_recordingToOpen;
        public string RecordingToOpen
        {
            get { return m_recordingToOpen; }
            set { m_recordingToOpen = value; }
        }

        List<string> m_recordingsToOpen;
        public List<string> RecordingsToOpen
        {
            get { return m_recordingsToOpen;  }
            set { m_recordingsToOpen = value; }
        }

        /// <summary>
        /// Read through the parent form's settings.
        /// </summary>
        public FVRegistry RecSettings { get { return parent.RecSettings; } }
    }
}
