/*
 * Loads a schema file into a scrollable user control and draws its state boxes, curved connectors
 * from each state change to its target state, screen thumbnails, navigation pop-ups and hover
 * tips, and can also export the whole drawing as a series of JPEG pages. Setting SchemaFile runs
 * UpdateControl, which builds the TaskSchema and screen images and sets flags so the next OnPaint
 * lays out boxes and rebuilds the lists of state changes and clickable objects. OnMouseMove uses
 * those lists to record the object and click type under the pointer, and OnMouseDown acts on what
 * was recorded. Two worker threads animate screen magnification and smooth scrolling; they share
 * fields with the UI thread, and the magnifier stops as soon as magniScreen is cleared or
 * replaced.
 */
namespace VelriRen
{
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using System;
    using System.Drawing;
    using System.Threading;
    using System.IO;
    using System.Collections.Generic;

    public partial class SchemaViewer : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// When true, the next OnPaint rebuilds stateChanges, stateClickables and the connector
        /// length range; UpdateControl and expand/contract clicks set it.
        /// </summary>
        bool needChangeHarvest = true;
        /// <summary>
        /// Margins, in pixels, used for the last box layout; -1 never equals a real margin, so it
        /// forces OnPaint to run CalculateBoxSize and resize the control on the next paint.
        /// </summary>
        float lastLeftMargin = -1;
        float lastRightMargin = -1;
        /// <summary>
        /// Width at which SetMargins was last applied in OnPaint; -1 forces another call.
        /// </summary>
        int lastWidth = -1;
        /// <summary>
        /// Smallest vertical distance between a change icon and its target box, recomputed with
        /// maxChangeLength during each harvest in OnPaint.
        /// </summary>
        int minChangeLength = int.MaxValue;

        private SchemaOptions m_options;
        private List<string> m_activeOverrides;
        private string m_historyList;
        private List<SchemaType> historyPath;
        private string m_schemaFile;
        private TaskSchema schema;
        private List<SchemaType> stateChanges;
        private List<SchemaType> stateClickables;
        private Dictionary<string, ScreenImage> screenImages;
        /// <summary>
        /// Largest such distance; DrawConnector divides by it so the longest connector bulges
        /// furthest to the left.
        /// </summary>
        private int maxChangeLength;
        private Image marginPointer;
        /// <summary>
        /// Selected state change; while it is set it is drawn with the thick blue pen and every
        /// other connector in dark gray.
        /// </summary>
        private StateChange activeChange;
        /// <summary>
        /// Folder of the loaded schema file, passed to FarmScreens to locate screen images.
        /// </summary>
        private string schemaDirectory;
        /// <summary>
        /// Parent control cast to ScrollableControl; several methods refresh it before use so they
        /// can compare positions against the visible area through AutoScrollPosition.
        /// </summary>
        private ScrollableControl panel;

        /// <summary>
        /// Lets UpdateControl re-invoke itself on the UI thread.
        /// </summary>
        private delegate void VoidCaller();

        #region changeDisplay

        public static bool stateChangeDisplayTarget = false;
        #endregion changeDisplay

        public SchemaViewer()
        {
            // The following to set so that program can use DrawImage--see MSDN KB Article ID: 324567

            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // ResizeRedraw repaints on every resize, so OnPaint's lastWidth check can recompute
            // margins for the new width.
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // Empty collections let OnPaint and the mouse handlers run before any schema is
            // loaded; UpdateControl replaces them.
            stateChanges = new List<SchemaType>();
            screenImages = new Dictionary<string, ScreenImage>();

            InitializeComponent();

            // Must follow InitializeComponent, since imgPointers is created there.
            marginPointer = imgPointers.Images[0];
            activeChange = null;
        }

        #region JPGEncoder
        /// <summary>
        /// JPEG encoder cached by GetJPGCodecInfo after the first successful lookup.
        /// </summary>
        static System.Drawing.Imaging.ImageCodecInfo jpgici;

        /// <summary>
        /// Saves with a single quality parameter (ExportJPGs passes 90); returns false and writes
        /// nothing when no JPEG encoder is installed, and disposes the parameter objects after the
        /// save.
        /// </summary>
        public static bool SaveJPG(Image image, string imageName, long qual)
        {
            bool retval = false;
            System.Drawing.Imaging.EncoderParameters eps = new System.Drawing.Imaging.EncoderParameters(1);
            // Save the bitmap as a JPEG file with the given quality level.
            eps.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qual);
            System.Drawing.Imaging.ImageCodecInfo ici = GetJPGCodecInfo();
            if (ici != null)
            {
                image.Save(imageName, ici, eps);
                retval = true;
            }
            eps.Param[0].Dispose();
            eps.Dispose();
            return retval;
        }
        /// <summary>
        /// Scans the installed encoders for MIME type image/jpeg and caches the first match; when
        /// none is found it returns null and scans again on the next call.
        /// </summary>
        public static System.Drawing.Imaging.ImageCodecInfo GetJPGCodecInfo()
        {
            if (jpgici == null)
            {
                System.Drawing.Imaging.ImageCodecInfo[] icis = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                for (int i = 0; i < icis.Length; i++)
                {
                    if (icis[i].MimeType == "image/jpeg")
                    {
                        jpgici = icis[i];
                        return jpgici;
                    }
                }
                return null;
            }
            else return jpgici;
        }
        #endregion JPGEncoder

        /// <summary>
        /// Write-only; the SchemaFile setter installs a default SchemaOptions when none has been
        /// set.
        /// </summary>
        public SchemaOptions Options {
            set { m_options = value; }
        }

        /// <summary>
        /// Setting a non-null path triggers a full reload through UpdateControl; setting null only
        /// stores it and leaves the current drawing on screen.
        /// </summary>
        public string SchemaFile
        {
            get { return m_schemaFile; }
            set
            {
                m_schemaFile = value;

                // nothing to load
                if (m_schemaFile == null) return;

                if (m_options == null) Options = new SchemaOptions();
                UpdateControl();
            }
        } // Public string SchemaFile

        /// <summary>
        /// Stored and returned unchanged by this control.
        /// </summary>
        public List<string> ActiveOverrides
        {
            get { return m_activeOverrides; }
            set { m_activeOverrides = value; }
        }

        #region UpdateControl
        /// <summary>
        /// Rebuilds everything for m_schemaFile; when called from another thread it re-runs itself
        /// on the UI thread through Invoke and returns.
        /// </summary>
        private void UpdateControl()
        {
            if (this.InvokeRequired)
            {
                VoidCaller v = new VoidCaller(UpdateControl);
                this.Invoke(v);
                return;
            }

            // Clearing magniScreen also ends a running ScreenMagnifier loop, which exits when the
            // field no longer matches its image.
            magniScreen = null;
            activeChange = null;

            // so as to make sure options uses this for base--starting point for Open dialog
            m_options.FileOpenFolder = schemaDirectory = Path.GetDirectoryName(m_schemaFile);

            stateChanges = new List<SchemaType>();
            // The schema is built from the file path and this control, then given the action,
            // condition and pointer image lists.
            schema = new TaskSchema(m_schemaFile, this);
            schema.FarmIcon(imgActions, imgConditions, imgPointers);

            screenImages = new Dictionary<string, ScreenImage>();

            // Margins are set before FarmScreens because screenThumbNailWidth is derived from
            // BlockRightMargin.
            m_options.SetMargins(this.Width);
            ScreenFarmControl screenFarm = new ScreenFarmControl();
            schema.FarmScreens(screenFarm, schemaDirectory, screenImages, screenThumbNailWidth);

            // These values force OnPaint to apply margins and lay out boxes again, and
            // needChangeHarvest forces connectors and clickables to be rebuilt.
            lastLeftMargin = lastRightMargin = -1;
            lastWidth = -1;

            needChangeHarvest = true;

            // Refresh paints synchronously, so layout is done before this returns.
            this.Refresh();
        }
        #endregion UpdateControl

        /// <summary>
        /// Only a changed value rebuilds historyPath through schema.FarmHistory and repaints;
        /// assigning the same string does nothing.
        /// </summary>
        public string HistoryList
        {
            get { return m_historyList; }
            set
            {
                if (m_historyList != value)
                {
                    m_historyList = value;
                    historyPath = new List<SchemaType>();
                    schema.FarmHistory(m_historyList, historyPath);
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Eighty percent of the strip right of the right block margin; for example Width 555 and
        /// BlockRightMargin 300 give (555 - 300) * 0.8 = 204 pixels.
        /// </summary>
        int screenThumbNailWidth {
            get { return (int)((this.Width - m_options.BlockRightMargin) * 0.8f); }
        }

        #region CloseThumbnails
        /// <summary>
        /// Clears the schema's images, closes each ScreenImage and drops the dictionary; afterwards
        /// OnPaint and OnMouseMove skip thumbnails until UpdateControl makes a new dictionary, and
        /// a second call returns early.
        /// </summary>
        public void CloseThumbnails() {
            if (schema != null)
                schema.ClearScreenImages();

            if (screenImages == null) {
                return;
            }
            foreach(ScreenImage image in screenImages.Values) {
                image.CloseImage();
            }
            screenImages.Clear();
            screenImages = null;
        }
        #endregion

        #region EventHandling
        /// <summary>
        /// Raised from OnMouseDown with the SchemaType under the pointer as sender and the
        /// MouseEventArgs.
        /// </summary>
        public event EventHandler leftClickOnState;
        public event EventHandler rightClickOnState;

        /// <summary>
        /// Adds the handler and replaces the hover text, so the most recent subscriber's text is
        /// the one kept.
        /// </summary>
        public void SubscribeToStateLeftClick(EventHandler handler, string mouseOverText) {
            leftClickOnState += handler;
            stateLeftClickText = mouseOverText;
        }

        public void SubscribeToStateRightClick(EventHandler handler, string mouseOverText) {
            rightClickOnState += handler;
            stateRightClickText = mouseOverText;
        }
        #endregion EventHandling

        #region MouseHandling
        /// <summary>
        /// Repaints only when the text changes; a new position alone is stored and used at the next
        /// paint.
        /// </summary>
        private void SetTipText(string tipText, int x, int y)
        {
            if (activeTipText != tipText) this.Invalidate();
            activeTipText = tipText;
            tipTextX = x;
            tipTextY = y;
        }
        /// <summary>
        /// Checks in priority order: an active margin drag, the margin grips, screen thumbnails,
        /// the navigation pop-up, then clickable objects; the first match returns, and otherwise
        /// hover and magnification state is cleared.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e); // raise event
            string tipText;

            if (draggingLeftMargin)
            {
                // The margin is stored as a fraction of width, e.g. X 111 on a 555-pixel control
                // gives 0.2; SetMargins then refreshes the pixel margin that drawing and hit tests
                // use.
                m_options.BlocksLeftMargin = (float)e.X / (float)this.Width;
                m_options.SetMargins(this.Width);
                this.Invalidate();
                return;
            }

            if (draggingRightMargin)
            {
                m_options.BlocksRightMargin = (float)e.X / (float)this.Width;
                m_options.SetMargins(this.Width);
                this.Invalidate();
                return;
            }
            #region Check Margins
            // The grip is the top 10 rows, from 10 pixels left of the margin up to the margin;
            // with BlockLeftMargin 200 that is X 190 to 200.
            if (e.Y < 10 && e.X >= m_options.BlockLeftMargin - 10 && e.X <= m_options.BlockLeftMargin)
            {
                overLeftMargin = true;
                this.Cursor = Cursors.VSplit;
                return;
            }
            // The cursor is reset only when leaving a grip, so cursors set by later branches are
            // not overwritten on every move.
            if (overLeftMargin) this.Cursor = Cursors.Arrow;
            overLeftMargin = false;
            if (e.Y < 10 && e.X >= m_options.BlockRightMargin - 10 && e.X <= m_options.BlockRightMargin)
            {
                overRightMargin = true;
                this.Cursor = Cursors.VSplit;
                return;
            }
            if (overRightMargin) this.Cursor = Cursors.Arrow;
            overRightMargin = false;
            #endregion

            bool gotScreen = false;
            #region Check Screen Thumbnail

            // A magnifier thread starts for a thumbnail under the pointer only when none is
            // running; OnPaint draws the growing image from bigScreenRect.
            if (screenImages != null)
            {
                foreach (ScreenImage image in screenImages.Values)
                {
                    if (image.imageFound && image.thumbRect.Contains(e.X, e.Y))
                    {
                        gotScreen = true;
                        if (magniScreen == null)
                        {
                            magniScreen = image;
                            ThreadStart go = new ThreadStart(ScreenMagnifier);
                            Thread magniThread = new Thread(go);
                            magniThread.Start();
                        }
                    }
                }
            }
            // Returning here keeps the magnification alive while the pointer stays on the
            // thumbnail.
            if (gotScreen) return;
            #endregion

            bool overNavigation = false;
            #region check navigation markers
            gotScreen = false;
            // Pointer coordinates are converted to be relative to the pop-up before asking it
            // which part is under the mouse.
            if (activeNavigation != null && activeNavigation.navRect.Contains(e.X, e.Y))
            {
                overNavigation = true;
                activeClickType = activeNavigation.MouseOver((int)(e.X - activeNavigation.navRect.X),
                    (int)(e.Y - activeNavigation.navRect.Y), out tipText);
                SetTipText(tipText, e.X, e.Y);

                switch (activeClickType)
                {
                    // Marks the close spot so the next left press dismisses the pop-up.
                    case ClickTypeEnum.CloseNavigation:
                        this.Cursor = Cursors.Hand;
                        closingNavigation = true;
                        gotScreen = true;
                        break;

                    // Magnifies the screen the pop-up reports under the pointer rather than a
                    // thumbnail of this control.
                    case ClickTypeEnum.ScreenMagnify:
                        gotScreen = true;
                        if (magniScreen == null)
                        {
                            magniScreen = activeNavigation.mouseOverChange;
                            ThreadStart go = new ThreadStart(ScreenMagnifier);
                            Thread magniThread = new Thread(go);
                            magniThread.Start();
                        }
                        break;
                }
            }
            #endregion

            #region Check Clickables
            // Skipped while over the pop-up; the first box containing the pointer wins, and any
            // click type other than the four below leaves gotScreen false, so the clearing block
            // runs.
            if (!gotScreen && !overNavigation && stateClickables != null)
            {
                foreach (SchemaType clickObj in stateClickables)
                {
                    if (clickObj.BoxRect.Contains(e.X, e.Y))
                    {
                        activeClickType = clickObj.MouseOver(e, out tipText);
                        SetTipText(tipText, e.X, e.Y);
                        switch (activeClickType)
                        {
                            case ClickTypeEnum.ClickEventSubscriber:
                                activeClickObject = clickObj;
                                this.Cursor = Cursors.Hand;
                                gotScreen = true;
                                break;

                            case ClickTypeEnum.ExpandContract:
                                activeClickObject = clickObj;
                                this.Cursor = Cursors.Hand;
                                gotScreen = true;
                                break;

                            case ClickTypeEnum.StateChange:
                                activeClickObject = clickObj;
                                this.Cursor = Cursors.Hand;
                                gotScreen = true;
                                break;

                            case ClickTypeEnum.Navigation:
                                activeClickObject = clickObj;
                                this.Cursor = Cursors.Hand;
                                gotScreen = true;
                                break;
                        }
                        break; // found clickable
                    }
                }

                if (gotScreen) return;
            }
            #endregion

            #region Clear Clickable if not over
            // The pointer is over nothing active, so hover state, cursor and tip are reset.
            if (!gotScreen && (activeClickObject != null || closingNavigation))
            {
                activeClickObject = null;
                closingNavigation = false;
                this.Cursor = Cursors.Arrow;
                activeTipText = null;
                this.Invalidate();
            }
            #endregion

            // Reaching here means the pointer is not on a thumbnail, so magnification stops unless
            // it is still over the pop-up's magnify spot.
            if ((!overNavigation || activeClickType != ClickTypeEnum.ScreenMagnify) && magniScreen != null)
            {
                magniScreen = null;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Runs on a worker thread: starts from the thumbnail rectangle, offset by the pop-up
        /// position when one is open, keeps it inside the visible panel, then every 30 ms grows it
        /// until it reaches the full image size.
        /// </summary>
        private void ScreenMagnifier()
        {
            if (magniScreen == null) return; // closed right away!

            panel =(ScrollableControl)(this.Parent);

            ScreenHandler thumbTrack = magniScreen;
            float maxWidth = thumbTrack.fullScreen.Width;
            float maxHeight = thumbTrack.fullScreen.Height;

            // this screen is in this control--after magnification,
            //  we will orient it the full screen to the proper direction.
            float top = thumbTrack.thumbRect.Top;
            float bottom = thumbTrack.thumbRect.Bottom;
            // The factor is applied to the already grown width and rises by 0.1 each pass, so
            // growth compounds; a 100-pixel thumbnail of an 800-pixel screen goes 110, 132, 171.6,
            // 240, 360, 576, then 922 exceeds 800 and snaps to full size.
            float scale = 1.1f;
            bool isNav = false;

            bigScreenRect =
                new RectangleF(thumbTrack.thumbRect.X,
                    thumbTrack.thumbRect.Y, thumbTrack.thumbRect.Width,
                    thumbTrack.thumbRect.Height);

            float right = thumbTrack.thumbRect.X + thumbTrack.thumbRect.Width;
            float navLeft = 0;

            if (activeNavigation != null)
            {
                top += activeNavigation.navRect.Top;
                bottom += activeNavigation.navRect.Top;

                // position starts with navigation form
                bigScreenRect.X += activeNavigation.navRect.X;
                bigScreenRect.Y += activeNavigation.navRect.Y;
                navLeft = bigScreenRect.X + thumbTrack.thumbRect.X;

                isNav = true;
            }

            // check objects in the Panel--not objects on the control which
            // may be scrolled out of view.
            if (bottom + panel.AutoScrollPosition.Y > panel.Height)
            {
                // AutoScrollPosition.Y is negative when scrolled, so this is the bottom of the
                // visible area less 5 pixels; the top follows the thumbnail height.
                bottom = panel.Height - panel.AutoScrollPosition.Y - 5;
                top = bottom - thumbTrack.thumbRect.Height;
            }
            else if (top + panel.AutoScrollPosition.Y < 0)
            {
                // Above the visible area, the top is moved to the current scroll offset.
                System.Drawing.Point curPos = panel.AutoScrollPosition;
                top = curPos.Y * -1;
                bottom = top + thumbTrack.thumbRect.Height;
            }

            bool atFullScale = false;
            // After this initial pause a brief hover that has already cleared magniScreen ends the
            // thread at the first check.
            System.Threading.Thread.Sleep(200);

            do
            {
                bool switchUp = false;
                System.Threading.Thread.Sleep(30);

                // check we are still active! (or aborted?)
                if (magniScreen == null || magniScreen != thumbTrack) return;

                float w = bigScreenRect.Width * scale;
                float h = bigScreenRect.Height * scale;

                // Within 5 pixels of the full width counts as done; the image then uses its true
                // width and height.
                if (w > maxWidth || (Math.Abs(w - maxWidth) < 5))
                {
                    w = maxWidth;
                    h = maxHeight;
                    atFullScale = true;
                }

                // When the grown image would pass the visible bottom, it is anchored there and
                // grows upward instead.
                if (top + h + panel.AutoScrollPosition.Y > panel.Height)
                {
                    switchUp = true;
                    bottom = panel.Height - panel.AutoScrollPosition.Y - 5;
                }

                scale += 0.1f;

                if (switchUp)
                {
                    // With a pop-up the left edge stays fixed; otherwise the right edge stays at
                    // the thumbnail's right so the image grows leftward.
                    if (isNav)
                        bigScreenRect = new RectangleF(navLeft, bottom - h, w, h);
                    else
                        bigScreenRect = new RectangleF(right - w, bottom - h, w, h);
                }
                else
                {
                    if (isNav)
                        bigScreenRect = new RectangleF(navLeft, top, w, h);
                    else
                        bigScreenRect = new RectangleF(right - w, top, w, h);
                }

                this.Invalidate();

            } while (!atFullScale);
        }

        protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
        {
            // Time between presses is measured before anything else and drives the 500 ms
            // double-click test for state changes.
            TimeSpan sinceLastClick = DateTime.Now - lastClick;
            lastClick = DateTime.Now;

            base.OnMouseDown(e); // raise event

            if (e.Button == MouseButtons.Left)
            {
                #region Check Draggers
                // A press on the close spot dismisses the pop-up and is consumed.
                if (closingNavigation)
                {
                    closingNavigation = false;
                    activeNavigation = null;
                    activeTipText = null;
                    this.Invalidate();
                    return;
                }

                // Hovering a grip turns into a drag that OnMouseMove follows until OnMouseUp or
                // OnMouseLeave ends it.
                if (overLeftMargin) draggingLeftMargin = true;
                else
                {
                    draggingLeftMargin = false;
                    if (overRightMargin) draggingRightMargin = true;
                    else draggingRightMargin = false;
                }

                if (draggingLeftMargin || draggingRightMargin)
                {
                    this.Invalidate();
                    return;
                }
                #endregion

                // Everything below needs the object recorded by the last mouse move.
                if (activeClickObject == null) return;

                switch (activeClickType)
                {
                    case ClickTypeEnum.CloseNavigation:
                    case ClickTypeEnum.TodoIcon:
                    case ClickTypeEnum.ScreenMagnify:
                        // do nothing
                        break;

                    case ClickTypeEnum.ClickEventSubscriber:
                        if (leftClickOnState != null) leftClickOnState(activeClickObject, e);
                        break;

                    // Expanding or collapsing changes the layout, so the harvest flag and margin
                    // reset force a fresh CalculateBoxSize and rebuild.
                    case ClickTypeEnum.ExpandContract:
                        if (activeClickObject.IsExpanded)
                            activeClickObject.IsExpanded = false;
                        else
                            activeClickObject.IsExpanded = true;

                        needChangeHarvest = true;
                        lastLeftMargin = lastRightMargin = -1;
                        this.Invalidate();
                        break;

                    case ClickTypeEnum.StateChange:
                        // A press within 500 ms of the previous one selects the change and scrolls
                        // its target state to the middle; otherwise pressing the selected change
                        // deselects it, and pressing any other selects it.
                        if (sinceLastClick.TotalMilliseconds < 500) {
                            activeChange = (StateChange)activeClickObject;
                            CenterState(activeChange.GetTargetState());
                        }
                        else if (activeChange != null &&
                            activeClickObject.GetType() == typeof(StateChange) &&
                            activeChange == (StateChange)activeClickObject) {
                            activeChange = null;
                        }
                        else {
                            activeChange = (StateChange)activeClickObject;
                        }
                        this.Invalidate();
                        break;

                    case ClickTypeEnum.Navigation:
                        // Pop-up width is the left margin minus 20, at least 200 but no more than
                        // X - 10; a margin of 150 gives 130, raised to 200, then with X 180
                        // lowered to 170.
                        StateChange nav = (StateChange)activeClickObject;
                        activeNavigation = nav.navigation;
                        float nw = m_options.BlockLeftMargin - 20;
                        nw = Math.Max(200, nw);
                        nw = Math.Min(nw, e.X - 10);
                        activeNavigation.ImageWidth = nw;
                        // move top depending on mouse position (but not off the control (top or bottom))
                        panel = (ScrollableControl)(this.Parent);
                        float nh = activeNavigation.imageSize.Height;
                        // The pop-up is centred vertically on the pointer, then kept within the
                        // visible panel; its left edge is always 10.
                        float ntop = e.Y - nh / 2;
                        float nbot = ntop + nh;
                        if (nbot + panel.AutoScrollPosition.Y > panel.Height)
                        {
                            nbot = panel.Height - panel.AutoScrollPosition.Y - 5;
                            ntop = nbot - nh;
                        }
                        if (ntop + panel.AutoScrollPosition.Y < 0)
                        {
                            ntop = panel.AutoScrollPosition.Y * -1;
                            nbot = ntop + nh;
                        }
                        activeNavigation.navRect = new RectangleF(10, ntop, activeNavigation.imageSize.Width, nh);
                        this.Invalidate();
                        break;
                }
            }
            else if (activeClickObject != null)
            {
                activeTipText = null;
                this.Invalidate();
                if (activeClickType == ClickTypeEnum.ClickEventSubscriber && rightClickOnState != null)
                    rightClickOnState(activeClickObject, e);
            }
        }

        private delegate void PointCaller(Point pt);

        /// <summary>
        /// Does nothing when the whole control fits in the panel; otherwise scrolls so the box
        /// middle lands at the panel middle, e.g. panel height 400 and a box at 900 with height 40
        /// give offset 920 - 200 = 720.
        /// </summary>
        private void CenterState(State targetState)
        {
            panel = (ScrollableControl)(this.Parent);
            if (panel.Height > this.Height) return;

            float middle = panel.Height / 2f;
            float boxMid = targetState.BoxRect.Top + targetState.BoxRect.Height / 2f;

            if (boxMid < middle)
                targetScrollPoint = new Point(0, 0);
            else
                targetScrollPoint = new Point(0, (int)(boxMid - middle));

            // Scroll offsets are kept positive, the negation of AutoScrollPosition; the animation
            // runs on a worker thread.
            startingScrollPoint = new Point(0, panel.AutoScrollPosition.Y * -1);
            ThreadStart go = new ThreadStart(Scroller);
            Thread slider = new Thread(go);
            slider.Start();
        }

        /// <summary>
        /// Each 30 ms step moves a growing fraction of the remaining distance, 1.5% then 3%, 4.5%
        /// and so on, truncated to whole pixels, and snaps to the target once under 2 pixels away;
        /// for 720 pixels the first steps are 10 and 21.
        /// </summary>
        private void Scroller()
        {
            float toFactor = 0.015f;

            do
            {
                float distance = targetScrollPoint.Y - startingScrollPoint.Y;

                // decided good enough
                if (Math.Abs(distance) < 2)
                {
                    SetPanelScroll(targetScrollPoint);
                    return;
                }

                float advance = (float)(distance * toFactor);
                toFactor += 0.015f;
                startingScrollPoint.Y += (int)advance;
                SetPanelScroll(startingScrollPoint);
                System.Threading.Thread.Sleep(30);
            }
            while (true);
        }

        /// <summary>
        /// Marshals to the UI thread when needed; AutoScrollPosition takes positive offsets when
        /// set although it reads back negative.
        /// </summary>
        private void SetPanelScroll(Point pt)
        {
            if (panel.InvokeRequired)
            {
                PointCaller p = new PointCaller(SetPanelScroll);
                this.Invoke(p, pt);
                return;
            }

            panel.AutoScrollPosition = pt;
        }

        /// <summary>
        /// Both points hold positive offsets; Scroller advances startingScrollPoint toward
        /// targetScrollPoint.
        /// </summary>
        private Point targetScrollPoint;
        private Point startingScrollPoint;

        /// <summary>
        /// Ending a drag repaints so the white guide line disappears.
        /// </summary>
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e); // raise event

            if (draggingRightMargin || draggingLeftMargin)
            {
                draggingRightMargin = draggingLeftMargin = false;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Leaving the control resets hover, drag and magnification state; clearing magniScreen
        /// also stops the magnifier thread.
        /// </summary>
        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e); // raise event

            // turn off ExpandContract icons
            closingNavigation = false;

            if (activeClickObject != null)
                this.Cursor = Cursors.Arrow;
            activeClickObject = null;

            if (overLeftMargin || overRightMargin) this.Cursor = Cursors.Arrow;
            overLeftMargin = overRightMargin = false;

            if (draggingRightMargin || draggingLeftMargin)
            {
                draggingRightMargin = draggingLeftMargin = false;
                this.Invalidate();
            }

            if (magniScreen != null)
            {
                magniScreen = null;
                this.Invalidate();
            }
        }

        private bool overLeftMargin = false;
        private bool draggingLeftMargin = false;
        private bool overRightMargin = false;
        private bool draggingRightMargin = false;

        public string stateLeftClickText = null;
        public string stateRightClickText = null;
        /// <summary>
        /// Written by OnMouseMove and acted on by OnMouseDown.
        /// </summary>
        private SchemaType activeClickObject = null;
        private ClickTypeEnum activeClickType;
        /// <summary>
        /// Set on the UI thread and polled by ScreenMagnifier to know when to stop.
        /// </summary>
        private ScreenHandler magniScreen = null;

        /// <summary>
        /// Open navigation pop-up, set by a Navigation press and cleared by its close spot.
        /// </summary>
        private Navigation activeNavigation = null;
        private bool closingNavigation = false;
        /// <summary>
        /// Written by the magnifier thread and drawn by OnPaint.
        /// </summary>
        private RectangleF bigScreenRect;
        private string activeTipText = null;
        private int tipTextX = 0;
        private int tipTextY = 0;
        /// <summary>
        /// MinValue means the first press can never count as a double click.
        /// </summary>
        private DateTime lastClick = DateTime.MinValue;

        #endregion MouseHandling

        #region Export

        /// <summary>
        /// States of the page-cutting loop in ExportJPGs.
        /// </summary>
        private enum ChopStateEnum { scanForFirstState, scanForChoppedState,
            simpleChop, stateTooHigh, stateTooBig,
            continueWithChoppedState, finished };

        /// <summary>
        /// Temporarily sets the width to the export page width, paints the whole control off
        /// screen, then cuts horizontal slices into files named folder, baseName and a running
        /// index; a SystemException ends the export quietly and the width is restored in finally.
        /// </summary>
        public void ExportJPGs(string toFolder, string baseName) {
            Graphics targetScreen = null;
            System.Windows.Forms.PaintEventArgs pe = null;
            Bitmap bmpOffScreen = null;
            int hold = this.Width;
            string files = toFolder + @"\" + baseName;
            try {
                int exportWidth = m_options.ExportPageWidth;
                int exportHeight = m_options.ExportPageHeight;
                this.Width = exportWidth;
                // Resetting these makes OnPaint apply margins for the export width and lay out
                // boxes again.
                lastWidth = -1; // force reset of margins
                lastLeftMargin = lastRightMargin = -1;

                // The extra 2000 rows leave room in case the layout done during OnPaint makes the
                // control taller.
                bmpOffScreen = new Bitmap(this.Width, this.Height + 2000);
                targetScreen = Graphics.FromImage(bmpOffScreen);
                pe = new System.Windows.Forms.PaintEventArgs(targetScreen, new Rectangle(0, 0, this.Width, this.Height + 2000));
                targetScreen.FillRectangle(Brushes.LightGray, 0, 0, this.Width, this.Height + 2000);
                this.OnPaint(pe);

                int lastCut = 0;
                int chopCount = 0;
                int fileName = 1;

                ChopStateEnum cutState = ChopStateEnum.scanForFirstState;

                State state = null;
                while (cutState != ChopStateEnum.finished) {

                    // Once every schema child has been examined the loop ends, and the remainder
                    // is written after it.
                    if (chopCount >= this.schema.Children.Count) {
                        cutState = ChopStateEnum.finished;
                    }

                    switch (cutState) {
                        // Non-State children are skipped; if the first state starts below the
                        // first page, whole pages are cut down to it, e.g. page 1000 and BoxTop
                        // 2500 give slices at 0 and 1000 and then 2000 to 2500.
                        case ChopStateEnum.scanForFirstState:
                            state = this.schema.Children[chopCount] as State;

                            // assume that boxes are in order
                            if (state == null) {
                                chopCount++;
                                break;
                            }

                            // if this state does not begin until next page or later,
                            // cut full pages down to it.

                            if (state.BoxTop > exportHeight) {
                                while (lastCut + exportHeight < state.BoxTop)
                                {
                                    fileName = ChopToJpg(bmpOffScreen, lastCut, this.Width, exportHeight, files, fileName);
                                    lastCut += exportHeight;
                                }
                                if (lastCut < state.BoxTop)
                                {
                                    fileName = ChopToJpg(bmpOffScreen, lastCut, this.Width, state.BoxTop - lastCut, files, fileName);
                                    lastCut = state.BoxTop;
                                }
                            }

                            cutState = ChopStateEnum.scanForChoppedState;
                            break;

                        // Advances through states until one whose bottom reaches the bottom of the
                        // current page.
                        case ChopStateEnum.scanForChoppedState:
                            state = this.schema.Children[chopCount] as State;

                            // assume that boxes are in order
                            if (state == null) {
                                chopCount++;
                                break;
                            }

                            // a state running past the page bottom is cut before it,
                            // unless it starts in the upper half of the page

                            if (state.BoxTop + state.BoxSize.Height >= lastCut + exportHeight) {
                                // With lastCut 0 and page 1000, a state at 300 with height 900
                                // starts in the upper half and is split across pages; one at 700
                                // causes a cut just above it.
                                if (state.BoxTop - lastCut < exportHeight / 2) {
                                    cutState = ChopStateEnum.stateTooHigh;
                                }
                                else
                                {
                                    cutState = ChopStateEnum.simpleChop;
                                }
                            }
                            else
                            {
                                chopCount++;
                            }
                            break;

                        // The page ends 8 pixels above the state, e.g. top 700 gives a 692-row
                        // slice; chopCount is not advanced, so the same state is checked against
                        // the new page.
                        case ChopStateEnum.simpleChop:
                            fileName = ChopToJpg(bmpOffScreen, lastCut, this.Width, state.BoxTop - lastCut - 8, files, fileName);
                            lastCut = state.BoxTop - 8;
                            cutState = ChopStateEnum.scanForChoppedState;
                            break;

                        // Writes a full page, then more while the state's bottom lies past the
                        // next page end, and checks the state again.
                        case ChopStateEnum.stateTooHigh:
                            fileName = ChopToJpg(bmpOffScreen, lastCut, this.Width, exportHeight, files, fileName);
                            lastCut += exportHeight;
                            // chop as many full pages as needed on this state
                            while (lastCut + exportHeight < state.BoxTop + state.BoxSize.Height) {
                                fileName = ChopToJpg(bmpOffScreen, lastCut, this.Width, exportHeight, files, fileName);
                                lastCut += exportHeight;
                            }
                            cutState = ChopStateEnum.scanForChoppedState;
                            break;
                    }
                }

                // Whatever lies between the last cut and the control height becomes the final
                // file.
                if (lastCut < this.Height) // last page
                {
                    ChopToJpg(bmpOffScreen, lastCut, this.Width, this.Height - lastCut, files, fileName);
                }
            }
            catch(SystemException)
            {}
            finally
            {
                if(targetScreen != null) targetScreen.Dispose();
                if(pe != null) pe.Dispose();
                if(bmpOffScreen != null) bmpOffScreen.Dispose();
                this.Width = hold;
            }
        }

        /// <summary>
        /// Copies rows top to top + height into a new bitmap, saves it as fileName plus index with
        /// quality 90, and returns the next index whether or not the save succeeded.
        /// </summary>
        private int ChopToJpg(Bitmap bmp, int top, int width, int height, string fileName, int fileIndex) {
            Rectangle cropAree = new Rectangle(0, top, width, height);
            using(Bitmap tmpBmp = new Bitmap(cropAree.Width, cropAree.Height))
            using(Graphics targ = Graphics.FromImage(tmpBmp))
            {
                targ.DrawImage(bmp, 0, 0, cropAree, GraphicsUnit.Pixel);
                SaveJPG(tmpBmp, string.Format("{0}{1}.jpg", fileName, fileIndex), 90);
                return fileIndex + 1;
            }
        }

        #endregion Export

        #region Paint
        /// <summary>
        /// Draws nothing without options, and a prompt sized to the parent without a schema;
        /// otherwise draws in order background, margin strip, drag guide, boxes, margin pointers,
        /// connectors, thumbnails, pop-up, magnified screen and tip, so later items cover earlier
        /// ones.
        /// </summary>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e); // raise event

            if (m_options == null) return;
            Pen plainActivePen = new Pen(Brushes.DarkBlue, 2);
            plainActivePen.CustomEndCap = new AdjustableArrowCap(3, 5, true);

            if (schema == null)
            {
                this.Width = this.Parent.ClientRectangle.Width;
                this.Height = this.Parent.Height;
                RectangleF rect = new RectangleF(this.Width / 2 - 200, 50, 400, 200);
                e.Graphics.DrawString("No Logic Schema is loaded--use File / Open to select a file...",
                    m_options.StateFont, this.m_options.StateBrush, rect);
                plainActivePen.Dispose();
                return;
            }

            e.Graphics.FillRectangle(Brushes.LightGray, 0, 0, this.Width, this.Height);

            Pen plainPen = new Pen(Brushes.DarkGray, 2);
            plainPen.CustomEndCap = new AdjustableArrowCap(3, 5, true);
            Pen reallyActivePen = new Pen(Brushes.Blue, 4);
            reallyActivePen.CustomEndCap = new AdjustableArrowCap(3, 5, true);

            // to cause margin to change when window changes size
            if (lastWidth != this.Width)
            {
                // The -1 reset in UpdateControl and ExportJPGs also lands here.
                lastWidth = this.Width;
                m_options.SetMargins(lastWidth);
            }

            Pen marginPen = new Pen(Brushes.LightGray, 3);
            marginPen.DashStyle = DashStyle.Dot;
            // Black lines at rows 0 and 5 enclose a white band with a dotted line, the area that
            // OnMouseMove's grip test covers.
            e.Graphics.DrawLine(Pens.Black, 0, 0, this.Width + 0, 0);
            e.Graphics.FillRectangle(Brushes.White, 0, 1, this.Width, 4);
            e.Graphics.DrawLine(marginPen, 0, 2, this.Width, 2);
            e.Graphics.DrawLine(Pens.Black, 0, 5, this.Width, 5);

            marginPen.Width = 1;
            marginPen.Brush = Brushes.White;
            // While dragging, a white guide line runs from row 7 to the bottom at the moving
            // margin.
            if (draggingLeftMargin)
                e.Graphics.DrawLine(marginPen, m_options.BlockLeftMargin, 7,
                    m_options.BlockLeftMargin, this.Height);
            else if (draggingRightMargin)
                e.Graphics.DrawLine(marginPen, m_options.BlockRightMargin, 7,
                    m_options.BlockRightMargin, this.Height);

            // When a margin changed, CalculateBoxSize sets the layout, the control height becomes
            // its height plus 20 and thumbnail widths are refreshed; PaintBox is used only when
            // the margins are unchanged.
            if (lastLeftMargin != m_options.BlockLeftMargin || lastRightMargin != m_options.BlockRightMargin)
            {
                SizeF dim = schema.CalculateBoxSize(e, 10, true);
                this.Height = (int)dim.Height + 20;
                this.lastRightMargin = m_options.BlockRightMargin;
                this.lastLeftMargin = m_options.BlockLeftMargin;

                if (screenImages != null)
                {
                    foreach (ScreenImage image in screenImages.Values)
                    {
                        image.thumbNailWidth = screenThumbNailWidth;

                    }
                }
            }
            else
                schema.PaintBox(e, true);

            // margin icons
            e.Graphics.DrawImage(this.marginPointer, m_options.BlockLeftMargin - 5, 0);
            e.Graphics.DrawImage(this.marginPointer, m_options.BlockRightMargin - 5, 0);

            if (needChangeHarvest)
            {
                // Rebuilds both lists and the sender slots, then finds the range of vertical
                // distances between each change icon's middle and its target top + 4, skipping
                // changes with no target.
                stateChanges = new List<SchemaType>();
                stateClickables = new List<SchemaType>();
                schema.inquiryIcons = imgInquiry;
                schema.FarmStateChanges(schema, stateChanges);
                schema.FarmClickables(stateClickables);
                schema.SetSenderSlots();
                needChangeHarvest = false;

                minChangeLength = int.MaxValue;
                maxChangeLength = 0;
                foreach (SchemaType schemaObj in stateChanges)
                {
                    SchemaType to = schemaObj.GetTargetState(schema);

                    if (to != null)
                    {
                        int fromLeftPoint = (int)(schemaObj.IconRect.Y + schemaObj.IconRect.Height * 0.5f);
                        int toLeftPoint = to.BoxTop + 4;

                        minChangeLength = Math.Min(minChangeLength, Math.Abs(fromLeftPoint - toLeftPoint));
                        maxChangeLength = Math.Max(maxChangeLength, Math.Abs(fromLeftPoint - toLeftPoint));
                    }
                }
            }

            // Unselected connectors are drawn first; the selected one is drawn last with the
            // 4-pixel pen so it sits on top.
            Pen statePen = activeChange == null ? plainActivePen : plainPen;

            if (stateChanges != null)
            {
                foreach (SchemaType schemaObj in stateChanges)
                {
                    if (schemaObj != activeChange)
                    {
                        SchemaType to = schemaObj.GetTargetState(schema);
                        if (to != null)
                            DrawConnector(e, schemaObj, to, statePen);
                    }
                }
            }

            if (activeChange != null)
                DrawConnector(e, activeChange, activeChange.GetTargetState(), reallyActivePen);

            if (screenImages != null)
            {
                foreach (ScreenImage image in screenImages.Values)
                {
                    image.DrawThumbNail(e, m_options.BlockRightMargin, this.Width - 10);
                }
            }

            if (activeNavigation != null)
            {
                e.Graphics.DrawImage(this.activeNavigation.navImage,
                    activeNavigation.navRect);
            }

            if (magniScreen != null)
            {
                e.Graphics.DrawImage(magniScreen.fullScreen, bigScreenRect);
            }

            if (activeTipText != null)
            {
                DrawTipText(e);
            }

            reallyActivePen.Dispose();
            plainActivePen.Dispose();
            plainPen.Dispose();
            marginPen.Dispose();
        }

        /// <summary>
        /// Sizes a tip box so no word is broken: the widest single word plus 15 is the minimum
        /// width, the whole text is measured at that width, then widened to three quarters of width
        /// plus height, e.g. 100 by 60 gives 120, and measured again for the height.
        /// </summary>
        private void DrawTipText(System.Windows.Forms.PaintEventArgs e)
        {
            SizeF dim = new SizeF(200, 1000);
            StringFormat fmt = new StringFormat();
            fmt.Alignment = StringAlignment.Center;
            fmt.LineAlignment = StringAlignment.Center;
            string[] words = activeTipText.Split(' ');
            float minWidth = 0;

            foreach(string word in words)
            {
                dim = new SizeF(800, 200);
                dim = e.Graphics.MeasureString(word, m_options.BodyFont, dim, fmt);
                minWidth = Math.Max(minWidth, dim.Width + 15);
            }

            panel = (ScrollableControl)(this.Parent);

            dim = new SizeF(minWidth, 1000);
            dim = e.Graphics.MeasureString(activeTipText, m_options.BodyFont, dim, fmt);

            dim.Width = Math.Max((dim.Width + dim.Height) / 4 * 3, minWidth);
            dim.Height = 1000;
            dim = e.Graphics.MeasureString(activeTipText, m_options.BodyFont, dim, fmt);

            // The box sits 20 pixels right of the pointer, or left of it when it would pass the
            // control edge, centred 10 pixels above the pointer and kept within the visible panel.
            float y = tipTextY - dim.Height / 2 - 10;
            float x;
            if (tipTextX + dim.Width > this.Width)
                x = tipTextX - 20 - dim.Width;
            else
                x = tipTextX + 20;

            // keep on control as seen above so it can be placed all the way to be grabbed with the mouse
            if (y + dim.Height + panel.AutoScrollPosition.Y > panel.Height)
            {
                y = panel.Height - panel.AutoScrollPosition.Y - 5 - dim.Height;
            }
            else if (y + panel.AutoScrollPosition.Y < 0)
            {
                y = panel.AutoScrollPosition.Y * -1;
            }

            // The rectangle adds the shadow offset and padding; the text area is then shifted down
            // and trimmed back so text stays off the shadow.
            Rectangle r = new Rectangle((int)x, (int)y,
                (int)dim.Width + RoundedBox._shadowOffSet + 4, (int)dim.Height + RoundedBox._shadowOffSet + 20);
            RoundedBox.PaintBackground(e.Graphics, r,
                Color.FromArgb(255, 250, 148), Color.FromArgb(255, 244, 197), Color.Black, 1);

            // push text into the visible portion of box.

            r.Y += 3;
            r.Width -= RoundedBox._shadowOffSet;
            r.Height -= RoundedBox._shadowOffSet;

            e.Graphics.DrawString(activeTipText, m_options.BodyFont, this.m_options.BodyBrush, r, fmt);
        }

        /// <summary>
        /// Draws a Bezier curve from the left of the change icon, at its middle minus 1, to the
        /// left of the target box, looping out into the left margin.
        /// </summary>
        private void DrawConnector(PaintEventArgs e, SchemaType schemaObj, SchemaType to, Pen statePen)
        {
            int fromLeftPoint = (int)(schemaObj.IconRect.Y + schemaObj.IconRect.Height * 0.5f) - 1;
            int toLeftPoint;
            // With several senders, end points are spread over the box height by sender slot;
            // height 84, 4 senders and slot 2 give 80 / 4 * 2 = 40, so the end is BoxTop + 44.
            if (to.StateSenders.Count == 1)
                toLeftPoint = to.BoxTop + 4;
            else
            {
                double availLength = to.BoxHeight - 4;
                toLeftPoint = to.BoxTop + 4 + (int)(availLength / to.StateSenders.Count * schemaObj.senderSlot);
            }

            // Longer connectors loop further left: with left margin 200, a ratio of 0.5 gives x =
            // 190 - 120 = 70, and a ratio of 1 gives -50, raised to the -5 floor.
            float length = (float)Math.Abs(fromLeftPoint - toLeftPoint) / (float)maxChangeLength;
            int semiCircLeft = (int)(m_options.BlockLeftMargin * .95f - length * m_options.BlockLeftMargin * 1.2);
            semiCircLeft = Math.Max(semiCircLeft, -5);

            Point pt1 = new Point((int)schemaObj.IconRect.X, fromLeftPoint);
            Point pt2 = new Point(semiCircLeft, fromLeftPoint);
            Point pt3 = new Point(semiCircLeft, toLeftPoint);
            Point pt4 = new Point(to.BoxRect.X, toLeftPoint);

            e.Graphics.DrawBezier(statePen, pt1, pt2, pt3, pt4);
        }
        #endregion Paint
    }
}
