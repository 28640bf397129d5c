/*
 * Serves as the recordings form and as the RecordingOpener that viewers use to reach its settings
 * and server. The constructor creates both before building any controls, so they exist even when
 * the form is never shown. OnLoad fills the recording, host and auto-start lists. The buttons lead
 * to opening recordings, managing auto-starts and starting sessions, and running an auto-start and
 * recording both end in OpenLiveSession. The auto-start list is reread from settings after each
 * add or delete.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OBVOZA;

namespace FVRecorder
{
    /// <summary>
    /// The recordings manager: lists the server's recordings (filtered by "prefix*suffix"), opens
    /// one or several merged, keeps the auto-start definitions (add, delete, run) and starts live
    /// recording sessions. Built without being shown, it only supplies the server and settings to a
    /// viewer opened from the command line.
    /// </summary>
    public class Main : Form, RecordingOpener
    {
        /// <summary>
        /// Public so that dialogs such as AutoConfirm can read and change the recorder settings
        /// through this form.
        /// </summary>
        public FVRegistry settings;
        public FVTermServer server;

        private TextBox txtFilter;
        private ComboBox cbHost;
        private RecListView recList;
        private ListBox lbAutoStarts;

        public Main()
        {
            settings = new FVRegistry();
            // The server is built from the settings' server address and admin port, so settings
            // must be created first.
            server = new FVTermServer(settings.FVServer, settings.AdminPort);
            InitializeComponent();
        }

        public FVRegistry RecSettings { get { return settings; } }

        string m_recordingToOpen;
        public string RecordingToOpen
        {
            get { return m_recordingToOpen; }
            set { m_recordingToOpen = value; }
        }

        List<string> m_recordingsToOpen;
        public List<string> RecordingsToOpen
        {
            get { return m_recordingsToOpen; }
            set { m_recordingsToOpen = value; }
        }

        /// <summary>
        /// The list is added first so that it fills only the space left after the top bar and the
        /// right panel take their edges.
        /// </summary>
        private void InitializeComponent()
        {
            Text = "Privitec Viewer Recordings Manager" + (Program.activeRecFolder == null ? "" : " - " + Program.activeRecFolder);
            ClientSize = new Size(920, 440);

            FlowLayoutPanel pnlTop = new FlowLayoutPanel();
            pnlTop.Dock = DockStyle.Top;
            pnlTop.Height = 32;
            pnlTop.Controls.Add(NewLabel("Filter:"));
            txtFilter = new TextBox();
            txtFilter.Width = 120;
            txtFilter.Text = settings.RecordingNameFilter;
            pnlTop.Controls.Add(txtFilter);
            pnlTop.Controls.Add(NewButton("Apply", delegate { ApplyFilter(); }));
            pnlTop.Controls.Add(NewButton("Open", delegate { OpenSelected(false); }));
            pnlTop.Controls.Add(NewButton("Open Merged", delegate { OpenSelected(true); }));
            pnlTop.Controls.Add(NewLabel("   Host:"));
            cbHost = new ComboBox();
            cbHost.Width = 120;
            cbHost.Text = settings.ActiveHost;
            pnlTop.Controls.Add(cbHost);
            pnlTop.Controls.Add(NewButton("Record", delegate { StartRecording(); }));

            Panel pnlAuto = new Panel();
            pnlAuto.Dock = DockStyle.Right;
            // sized before its anchored children are placed
            pnlAuto.Size = new Size(250, ClientSize.Height - pnlTop.Height);
            Label lblAuto = NewLabel("Auto-Start Definitions");
            lblAuto.Location = new Point(6, 4);
            lbAutoStarts = new ListBox();
            lbAutoStarts.Location = new Point(6, 24);
            lbAutoStarts.Size = new Size(238, 330);
            lbAutoStarts.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Button btnAdd = NewButton("Add...", delegate { AddAutoStart(); });
            Button btnDelete = NewButton("Delete", delegate { DeleteAutoStart(); });
            Button btnRun = NewButton("Run", delegate { RunAutoStart(); });
            btnAdd.Location = new Point(6, 370);
            btnDelete.Location = new Point(88, 370);
            btnRun.Location = new Point(170, 370);
            foreach (Button b in new Button[] { btnAdd, btnDelete, btnRun })
                b.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            pnlAuto.Controls.AddRange(new Control[] { lblAuto, lbAutoStarts, btnAdd, btnDelete, btnRun });

            recList = new RecListView();
            recList.Dock = DockStyle.Fill;
            recList.DoubleClick += delegate { OpenSelected(false); };

            Controls.Add(recList);
            Controls.Add(pnlAuto);
            Controls.Add(pnlTop);
        }

        private static Label NewLabel(string text)
        {
            Label l = new Label();
            l.Text = text;
            l.AutoSize = true;
            // The top margin of 8 moves each label down inside the flow panel row.
            l.Margin = new Padding(3, 8, 3, 0);
            return l;
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button b = new Button();
            b.Text = text;
            b.AutoSize = true;
            b.Click += click;
            return b;
        }

        /// <summary>
        /// Done here rather than in the constructor, so a Main that is never shown never asks the
        /// server for recordings or hosts.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            recList.RefreshList(server, settings.RecordingNameFilter);
            if (server.Hosts != null)
                foreach (FVHost host in server.Hosts)
                    cbHost.Items.Add(host.Name);
            FillAutoStarts();
        }

        private void ApplyFilter()
        {
            // The filter is saved before the refresh, so the next run starts with the same filter.
            settings.RecordingNameFilter = txtFilter.Text;
            recList.RefreshList(server, txtFilter.Text);
        }

        private void FillAutoStarts()
        {
            lbAutoStarts.Items.Clear();
            lbAutoStarts.Items.AddRange(settings.AutoStartNames);
        }

        private void OpenSelected(bool merged)
        {
            if (recList.selectedRecordingNames.Count == 0)
                return;
            ViewRecording vr;
            // A merged view is built only when two or more recordings are selected; with one
            // selected, Open Merged behaves like Open. ViewRecording can be cancelled while it is
            // being built, in which case nothing is shown.
            if (merged && recList.selectedRecordingNames.Count > 1)
                vr = new ViewRecording(this, server, new List<string>(recList.selectedRecordingNames), false);
            else
                vr = new ViewRecording(this, server, recList.selectedRecordingName, false);
            if (!vr.Cancelled)
                vr.Show();
        }

        /// <summary>
        /// The selected recording opens for the choice of its screen ("Auto-Start Here").
        /// </summary>
        private void AddAutoStart()
        {
            if (recList.selectedRecordingName == null)
            {
                MessageBox.Show("Select the recording the auto-start replays first", "Add Auto-Start");
                return;
            }
            // The true flag opens the recording for choosing a screen, as a modal dialog. The
            // auto-start list is reloaded only when that dialog returns OK.
            ViewRecording vr = new ViewRecording(this, server, recList.selectedRecordingName, true);
            if (!vr.Cancelled && vr.ShowDialog(this) == DialogResult.OK)
                FillAutoStarts();
        }

        private void DeleteAutoStart()
        {
            if (lbAutoStarts.SelectedItem != null)
            {
                // The entry is deleted by its displayed name, so the list must show exactly the
                // names settings holds.
                settings.DeleteAutoStart((string)lbAutoStarts.SelectedItem);
                FillAutoStarts();
            }
        }

        private void RunAutoStart()
        {
            if (lbAutoStarts.SelectedItem == null)
                return;
            // The host name and options come from the stored definition, not from the Host box.
            AutoStarter starter = new AutoStarter(server, this, (string)lbAutoStarts.SelectedItem);
            OpenLiveSession(starter.hostName, starter.hostConnectionOptions, starter);
        }

        private void StartRecording()
        {
            // The typed host becomes the active host before the session starts. The options are
            // the stored ActiveHostOptions, which this form does not edit.
            settings.ActiveHost = cbHost.Text;
            OpenLiveSession(settings.ActiveHost, settings.ActiveHostOptions, null);
        }

        /// <summary>
        /// A recorded session on the host, with the screen info strip when information entry is on
        /// (Ctrl-I enters it, Ctrl-T goes back to the terminal); closing the window ends the
        /// session.
        /// </summary>
        public Form OpenLiveSession(string hostName, string options, IAutoStarter starter)
        {
            Form f = new Form();
            f.Text = "Recording Session - " + hostName;
            SessionViewer sv = new SessionViewer();
            ViewerRecInfo vri = null;
            int top = 0;
            // When information entry is on, the info strip sits at the top and the screen is
            // placed below it by the strip's height.
            if (settings.InfoEntryActive)
            {
                vri = new ViewerRecInfo(this, sv, false, null);
                vri.Visible = true;
                f.Controls.Add(vri);
                top = vri.Height;
            }
            sv.Location = new Point(0, top);
            // The screen is scaled for 24 rows by 80 columns at 800 pixels wide before the window
            // is sized from it.
            sv.activeThumbSizeInfo = new FVTerminal.ThumbSizeInfo(24, 80, 800);
            f.ClientSize = new Size(sv.Width, top + sv.Height);
            f.Controls.Add(sv);
            sv.changeEvent += delegate(SessionViewer sender, ChangeEventArgs e)
            {
                // The entry is not refreshed while an AID is pending. The title is updated through
                // BeginInvoke, which queues the change on the window's thread.
                if (vri != null && !e.aidPending)
                    vri.RefreshEntry();
                if (sv.ExceptionInfo != null)
                    f.BeginInvoke((MethodInvoker)delegate { f.Text = "Recording Session - " + hostName + ": " + sv.ExceptionInfo; });
            };
            sv.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                // Ctrl-I moves focus to the info strip, and only when the strip exists.
                if (vri != null && e.KeyCode == Keys.I && e.Control)
                    vri.Focus();
            };
            f.FormClosed += delegate { sv.Disconnect(); };
            // The window is shown before the session starts, so a start failure appears in its
            // title. The window is returned either way.
            f.Show();
            if (!sv.StartSession(server, hostName, options, true, starter))
                f.Text = "Recording Session - " + hostName + ": " + sv.ExceptionInfo;
            sv.Focus();
            return f;
        }
    }
}
