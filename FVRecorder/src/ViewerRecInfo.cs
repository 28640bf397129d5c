/*
 * Displays and edits the name, short description and comment of a screen shown in a SessionViewer.
 * When given a RecScreen it views a stored screen: it switches between a one-line name strip and
 * full editable details, and pushes edits to the server through the Save button. Without a
 * RecScreen it acts as the entry panel during recording, prefilled from the viewer's recording
 * screen name. CalculateVisibility decides which controls show and the control's height, and runs
 * again whenever displayDetails changes. The buttons either drive the viewer directly or raise
 * InfoEvent for the owner.
 */
using System;
using System.Windows.Forms;
using OBVOZA;

namespace FVRecorder
{
    public partial class ViewerRecInfo : UserControl
    {
        /// <summary>
        /// Pixel heights the control takes; 126 matches the full designer layout, with the comment
        /// box visible.
        /// </summary>
        public const int nameOnlyHeight = 26;
        public const int withShortDescHeight = 48; 
        public const int withCommentHeight = 126;

        private delegate void NoParmDelegate();

        SessionViewer viewer;
        public event RecInfoEvent InfoEvent;
        public int virtualTop = 0;

        private bool m_displayDetails = false;
        public bool displayDetails
        {
            get
            {
                return m_displayDetails;
            }
            set
            {
                if (m_displayDetails != value)
                {
                    m_displayDetails = value;
                    // Only a real change re-lays out the control, so assigning the current value
                    // costs nothing.
                    CalculateVisibility();
                }
            }
        }

        Main parent;
        bool viewMode = false;
        RecScreen parentScreen;
        bool autoMode;

        public string screenName
        {
            get
            {
                return txtScreenName.Text;
            }
        }

        public string shortDesc
        {
            get
            {
                return txtShortDesc.Text;
            }
        }

        public string comment
        {
            get
            {
                return dspComment.Text;
            }
        }

        public ViewerRecInfo()
        {
            InitializeComponent();
        }

        public ViewerRecInfo(Main parent, SessionViewer viewer, bool autoMode, RecScreen parentScreen)
        {
            this.parent = parent;
            this.parentScreen = parentScreen;
            this.autoMode = autoMode;
            if (parentScreen != null)
                displayDetails = parentScreen.parent.displayScreenDetails;
            viewMode = (parentScreen != null);
            this.Visible = false;
            InitializeComponent();

            this.viewer = viewer;
            // The control starts collapsed; details appear only when displayDetails is later set
            // to true.
            displayDetails = false;
            lblScreenName.Text = viewer.screenName;
            CalculateVisibility();
        }

        private void CalculateVisibility()
        {
            if (!viewMode)
            {
                // This guard covers calls made before the constructor has assigned viewer.
                if (viewer == null) return;
                // In recording mode the text boxes stay editable and the display-only labels and
                // viewer tools are hidden.
                txtScreenName.Text = viewer.RecScreenName;
                dspShortDesc.Hide();
                lblScreenName.Hide();
                dspComment.ReadOnly = false;
                btnAnimate.Hide();
                cbAttrs.Hide();
            }
            else
            {
                lblKeyInfo.Hide();
                if (displayDetails)
                {
                    lblScreenName.Text = "Name:";
                    txtScreenName.Text = viewer.screenName;
                    txtShortDesc.Text = viewer.screenShortDesc;
                    dspComment.Text = viewer.screenComment;

                    txtScreenName.Show();
                    lblShortDesc.Show();
                    txtShortDesc.Show();
                    lblComment.Show();
                    dspComment.Show();
                    dspComment.ReadOnly = false;
                    dspComment.Cursor = Cursors.IBeam;
                    dspComment.Enabled = true;

                    this.Height = withCommentHeight;
                }
                else
                {
                    lblScreenName.Text = viewer.screenName;
                    txtScreenName.Hide();
                    lblShortDesc.Hide();
                    txtShortDesc.Hide();
                    lblComment.Hide();
                    dspComment.Hide();
                    this.Height = nameOnlyHeight;
                }

            }

            btnAutoStartHere.Visible = autoMode;
            // This must come last, because the Text assignments above have already made Save
            // visible in view mode.
            btnSave.Visible = false;
        }

        public void RefreshEntry()
        {
            // Marshals the call onto the UI thread when invoked from another thread, then
            // re-enters on that thread.
            if (this.InvokeRequired)
            {
                NoParmDelegate d = new NoParmDelegate(RefreshEntry);
                Invoke(d);
            }
            else
            {
                // Clears the previous screen's entry so the next recorded screen starts blank,
                // apart from its default name.
                dspComment.Text = "";
                txtShortDesc.Text = "";
                txtScreenName.Text = viewer.RecScreenName;
                if (parent.settings.InfoAutoFocus)
                    this.Focus();
            }
        }

        private void cbAttrs_CheckedChanged(object sender, EventArgs e)
        {
            viewer.flgDrawAttrs = cbAttrs.Checked;
            viewer.Refresh();
        }

        private void FireInfoEvent(string type)
        {
            if (InfoEvent != null)
            {
                // The event carries the viewer and a type string; "AutoStartHere" is the only type
                // raised here.
                RecInfoArgs args = new RecInfoArgs(viewer, type);
                InfoEvent(this, args);
            }
        }

        private void btnAnimate_Click(object sender, EventArgs e)
        {
            viewer.AnimateChanges(200, 100);
        }

        private void btnAutoStartHere_Click(object sender, EventArgs e)
        {
            FireInfoEvent("AutoStartHere");
        }

        private void ViewerRecInfo_Enter(object sender, EventArgs e)
        {
            if (txtScreenName.Visible)
                txtScreenName.Focus();
        }

        private void ViewerRecInfo_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl-T hands keyboard focus back to the viewer, leaving information entry for
            // terminal mode.
            if (e.KeyCode == Keys.T && (e.Modifiers & Keys.Control) != 0)
            {
                viewer.Focus();
            }
        }

        private void details_TextChanged(object sender, EventArgs e)
        {
            // In recording mode typing never offers Save; only a stored screen can be saved.
            if (viewMode)
                btnSave.Visible = true;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The stored screen is identified by recording name and screen timestamp; the viewer's
            // recognition text is sent back unchanged with the edited fields.
            parent.server.UpdateRecScreenDetails(
               parentScreen.parent.recordingName, parentScreen.screenTS,
               txtScreenName.Text, txtShortDesc.Text, viewer.screenRecogText,
               dspComment.Text);
            btnSave.Visible = false;
        }

        private void dspComment_MouseDown(object sender, MouseEventArgs e)
        {
            // cause an exit of edit change, causing an update of
            // both this text box and the next higher one and the
            // on of our parent.
            dspComment.Focus();
            // Moving focus away and back makes the box leave and re-enter edit, as the comment
            // above describes.
            txtShortDesc.Focus();
            dspComment.Focus();
        }


        private void txtScreenName_MouseDown(object sender, MouseEventArgs e)
        {
            // cause an exit of edit change, causing an update of
            // both this text box and the next higher one and the
            // on of our parent.
            txtScreenName.Focus();
            // Same focus round-trip as in dspComment_MouseDown.
            txtShortDesc.Focus();
            txtScreenName.Focus();
        }

        private void txtShortDesc_MouseDown(object sender, MouseEventArgs e)
        {
            // cause an exit of edit change, causing an update of
            // both this text box and the next higher one and the
            // on of our parent.
            txtShortDesc.Focus();
            // Same focus round-trip, going through txtScreenName instead.
            txtScreenName.Focus();
            txtShortDesc.Focus();
        }
    }
}
