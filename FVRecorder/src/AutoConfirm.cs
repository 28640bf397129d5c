/*
 * Collects a name, a host and host options for a new auto-start. On OK it passes them, with the
 * recording name and this screen's time stamp, to main.settings.AddAutoStart. The constructor
 * takes the time stamp from the RecScreen that holds the viewer and pre-fills the fields from the
 * recorder settings. The dialog closes with OK only when the name is not blank.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OBVOZA;

namespace FVRecorder
{
    /// <summary>
    /// "Auto-Start Here": names an auto-start definition that replays the recording into a new
    /// session of the chosen host up to this screen, and stores it in the recorder's settings.
    /// </summary>
    public class AutoConfirm : Form
    {
        private string recName;
        private string screenTS;
        private Main main;
        private TextBox txtName;
        private ComboBox cbHost;
        private TextBox txtOptions;

        public AutoConfirm(string recName, SessionViewer viewer, FVTermServer server, Main main)
        {
            this.recName = recName;
            this.main = main;
            // The viewer must sit directly inside a RecScreen, or this cast throws. The time stamp
            // stored from it marks the screen where the replay stops.
            screenTS = ((RecScreen)viewer.Parent).screenTS;
            Text = "Auto-Start at Screen " + viewer.screenName;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 150);

            AddLabel("Auto-Start Name:", 12);
            txtName = new TextBox();
            txtName.Location = new Point(120, 10);
            txtName.Width = 250;
            // The default name is the recording name and the screen name joined by a space, so
            // "Orders" and "Menu" give "Orders Menu".
            txtName.Text = recName + " " + viewer.screenName;
            AddLabel("Host:", 42);
            cbHost = new ComboBox();
            cbHost.Location = new Point(120, 40);
            cbHost.Width = 250;
            // The host list stays empty when the server reports no hosts. The box text is still
            // set to the active host, and the user can type any name.
            if (server.Hosts != null)
                foreach (FVHost host in server.Hosts)
                    cbHost.Items.Add(host.Name);
            cbHost.Text = main.settings.ActiveHost;
            AddLabel("Options:", 72);
            txtOptions = new TextBox();
            txtOptions.Location = new Point(120, 70);
            txtOptions.Width = 250;
            txtOptions.Text = main.settings.ActiveHostOptions;
            Button btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.Location = new Point(214, 112);
            // OK has no DialogResult of its own, so the click handler decides whether the dialog
            // closes.
            btnOK.Click += new EventHandler(btnOK_Click);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(295, 112);
            Controls.AddRange(new Control[] { txtName, cbHost, txtOptions, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        private void AddLabel(string text, int y)
        {
            Label l = new Label();
            l.Text = text;
            l.Location = new Point(10, y + 3);
            l.AutoSize = true;
            Controls.Add(l);
        }

        void btnOK_Click(object sender, EventArgs e)
        {
            // A blank or all-space name leaves the dialog open with nothing stored and no message.
            if (txtName.Text.Trim() == "")
                return;
            // The host is taken as typed, so it may be a name that is not in the list. The name is
            // trimmed, but the options are stored as entered.
            main.settings.AddAutoStart(txtName.Text.Trim(), recName, cbHost.Text, txtOptions.Text, screenTS);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
