/*
 * Lets the user pick one of a server's active sessions and watch it in a SessionViewer. The
 * constructor builds a top bar, a status line and a black screen panel holding the viewer, then
 * fills the session list. FillSessionList reads the server's XML list into "id  host  LU" items
 * and preselects the id saved as MonitorStartName. StartMonitor saves the chosen id and connects
 * the viewer to it. After that, the viewer's change events update the status line and refit the
 * screen, and closing the form disconnects the viewer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace OBVOZA
{
    /// <summary>
    /// "Start a Monitor" on a server: pick one of its live sessions and follow its screen; what is
    /// typed into the screen is sent to the session with the AID key (Enter, F1-F12, Esc = Clear).
    /// The last session monitored is kept as the settings' MonitorStartName.
    /// </summary>
    public class SessionMonitor : Form
    {
        private FVTermServer server;
        private IMonitorSettings settings;
        private ComboBox cbSessions;
        private Button btnList;
        private Button btnMonitor;
        private Panel pnlScreen;
        private SessionViewer sv;
        private Label lblStatus;

        public SessionMonitor(FVTermServer server, IMonitorSettings settings)
        {
            this.server = server;
            this.settings = settings;
            Text = "Session Monitor @ " + server.IPAddress;
            ClientSize = new Size(700, 470);

            Panel pnlTop = new Panel();
            pnlTop.Dock = DockStyle.Top;
            pnlTop.Height = 32;
            Label lblSession = new Label();
            lblSession.Text = "Session:";
            lblSession.Location = new Point(6, 9);
            lblSession.AutoSize = true;
            cbSessions = new ComboBox();
            cbSessions.Location = new Point(66, 5);
            cbSessions.Width = 380;
            btnList = new Button();
            btnList.Text = "Refresh List";
            btnList.Location = new Point(454, 4);
            btnList.Width = 100;
            btnList.Click += delegate { FillSessionList(); };
            btnMonitor = new Button();
            btnMonitor.Text = "Monitor";
            btnMonitor.Location = new Point(560, 4);
            btnMonitor.Click += delegate { StartMonitor(); };
            pnlTop.Controls.AddRange(new Control[] { lblSession, cbSessions, btnList, btnMonitor });

            lblStatus = new Label();
            lblStatus.Dock = DockStyle.Bottom;
            lblStatus.Height = 20;

            pnlScreen = new Panel();
            pnlScreen.Dock = DockStyle.Fill;
            pnlScreen.BackColor = Color.Black;
            sv = new SessionViewer();
            sv.Location = new Point(0, 0);
            sv.changeEvent += new ScreenChangeEvent(sv_changeEvent);
            pnlScreen.Controls.Add(sv);
            pnlScreen.Resize += delegate { FitScreen(); };

            // The Fill panel is added first because WinForms docks the last-added controls first:
            // the top bar and status line take their edges and the screen gets what is left.
            Controls.Add(pnlScreen);
            Controls.Add(lblStatus);
            Controls.Add(pnlTop);
            AcceptButton = btnMonitor;
            FillSessionList();
        }

        private void FitScreen()
        {
            // As wide as the panel allows, unless its height is shorter (a cell is twice as high as wide)
            int width = Math.Min(pnlScreen.ClientSize.Width, (pnlScreen.ClientSize.Height - 4) * sv.screenCols / (sv.screenRows * 2) + 4);
            // A panel 100 pixels wide or less leaves the viewer's last size in place.
            if (width > 100)
                sv.activeThumbSizeInfo = new FVTerminal.ThumbSizeInfo(sv.screenRows, sv.screenCols, width);
        }

        /// <summary>
        /// The server's active sessions, from its session list ("Identifier  host  LU").
        /// </summary>
        private void FillSessionList()
        {
            cbSessions.Items.Clear();
            XmlDocument doc = server.GetHttpXmlDoc("http://" + server.IPAddress + ":" + server.Port + "/list/1..9999/activeOnly/F");
            // The list was cleared above, so a failed request leaves it empty and shows the
            // server's error text instead.
            if (doc == null)
            {
                lblStatus.Text = server.ExceptionInfo;
                return;
            }
            foreach (XmlNode session in doc.DocumentElement.ChildNodes)
            {
                string id = OBVOZAObj.getAttribute(session, "Identifier");
                // Child nodes without an Identifier are skipped.
                if (id != "")
                    cbSessions.Items.Add(id + "  " + OBVOZAObj.getElementValue(session, "Host") + "  " + OBVOZAObj.getElementValue(session, "LU"));
            }
            // The first item is the default; a later match with the saved id overrides it.
            if (cbSessions.Items.Count > 0)
                cbSessions.SelectedIndex = 0;
            foreach (string item in cbSessions.Items)
                if (item.Split(' ')[0] == settings.MonitorStartName)
                    cbSessions.SelectedItem = item;
            lblStatus.Text = cbSessions.Items.Count + " active session(s)";
        }

        private void StartMonitor()
        {
            // Items hold "id  host  LU", so the first space-separated word is the id; a typed id
            // works too. With nothing chosen it returns before saving anything.
            string id = cbSessions.Text.Trim().Split(' ')[0];
            if (id == "")
                return;
            // Saved before connecting, so the id is remembered even when the connect fails.
            settings.MonitorStartName = id;
            if (sv.Connect(server, id))
            {
                Text = "Session Monitor @ " + server.IPAddress + " - Session " + id;
                sv.Focus();
            }
            else
                lblStatus.Text = sv.ExceptionInfo;
        }

        void sv_changeEvent(SessionViewer sender, ChangeEventArgs e)
        {
            // A viewer error takes precedence over a pending send or a normal update.
            if (sv.ExceptionInfo != null)
                lblStatus.Text = sv.ExceptionInfo;
            else if (e.aidPending)
                lblStatus.Text = "Sending...";
            else
                lblStatus.Text = "Screen " + sv.screenName + "   update " + sv.updateCount;
            // FitScreen reads the viewer's current row and column counts, so it runs again after
            // every change.
            FitScreen();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            sv.Disconnect();
            base.OnFormClosed(e);
        }
    }
}
