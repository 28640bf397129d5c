/*
 * Runs one Program setup routine per button and reports its integer result, then re-reads the
 * FVTermInfo registry values so the text box shows what that step changed. The constructor builds
 * the layout and fills the text box once. GetInfo is the only registry read, used both for the
 * display and for the values the Set Access button passes on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FVIISApi
{
    /// <summary>
    /// Shown when FVIISApi runs without a command: drives the interactive setup steps of Program
    /// (query, create the folder, set up IIS, set folder access) and shows the FVTermInfo settings
    /// they read and write.
    /// </summary>
    public class SetupForm : Form
    {
        private TextBox txtInfo;
        private Label lblResult;

        public SetupForm()
        {
            Text = "FVTerm Internet Information Services Setup";
            ClientSize = new Size(520, 260);
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Top;
            buttons.Height = 36;
            // Each handler starts with a null message and passes it by ref, so the Program routine
            // can fill it and ShowResult can append it to the status label.
            AddButton(buttons, "Query IIS", delegate { string msg = null; ShowResult(Program.DoInsQuery(ref msg), msg); });
            AddButton(buttons, "Create Folder", delegate { string msg = null; ShowResult(Program.CreateFVTerm(ref msg), msg); });
            AddButton(buttons, "Setup IIS", delegate { string msg = null; ShowResult(Program.DoInsAction(ref msg, true), msg); });
            AddButton(buttons, "Set Access", delegate
            {
                // AppPath and AppPool are read from the registry at click time, so this uses
                // whatever the earlier steps stored. No result of the call is checked, so the
                // label always reports Done.
                Program.SetFVTermAccess(GetInfo("AppPath"), GetInfo("AppPool"), true);
                ShowResult(0, null);
            });
            lblResult = new Label();
            lblResult.Dock = DockStyle.Bottom;
            lblResult.Height = 40;
            txtInfo = new TextBox();
            txtInfo.Multiline = true;
            txtInfo.ReadOnly = true;
            txtInfo.Dock = DockStyle.Fill;
            // The Fill control is added first so that it is laid out last and takes only the space
            // the top and bottom controls leave.
            Controls.Add(txtInfo);
            Controls.Add(lblResult);
            Controls.Add(buttons);
            ShowInfo();
        }

        private void AddButton(Control parent, string text, EventHandler click)
        {
            Button btn = new Button();
            btn.Text = text;
            btn.AutoSize = true;
            btn.Click += click;
            parent.Controls.Add(btn);
        }

        private string GetInfo(string name)
        {
            // A new key is opened on every call. A missing FVTermInfo subkey or a value that is
            // not a string yields null, which ShowInfo prints as an empty value.
            using (RegistryKey rk = Program.GetRK(false))
            using (RegistryKey info = rk.OpenSubKey("FVTermInfo"))
            {
                return (info == null) ? null : info.GetValue(name) as string;
            }
        }

        private void ShowResult(int result, string message)
        {
            // For example, result 3 with message "x" gives "Failed (3): x", and result 0 with no
            // message gives "Done".
            lblResult.Text = (result == 0 ? "Done" : "Failed (" + result + ")") + (message == null ? "" : ": " + message);
            ShowInfo();
        }

        private void ShowInfo()
        {
            txtInfo.Text = "";
            // The four names are listed in this fixed order, one "name = value" line each.
            foreach (string name in new string[] { "AppName", "AppPath", "SiteName", "AppPool" })
                txtInfo.AppendText(name + " = " + GetInfo(name) + "\r\n");
        }
    }
}
