/*
 * Loads the stored emulation and studio access codes and the cached maintenance details from the
 * registry, lets the user edit and save each code, checks a code through WSCalls against an as-of
 * date, and exports the result as a text license file. CheckState drives the buttons from whether
 * a box's text differs from the last saved code, so an edited code must be saved with Update
 * before its Check button works again. CheckMaint fills the detail labels, records which code it
 * checked in maintIsForStudio and enables export. Export then writes whatever the labels show.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

using FVLicense.FVAdmin;

namespace FVLicense
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Last value loaded or saved for each code. CheckState compares the box text against these
        /// to detect unsaved edits, and only the constructor and the Update handlers change them.
        /// </summary>
        private string activeEmulAccessCode = null;
        private string activeStudioAccessCode = null;

        public Form1()
        {
            InitializeComponent();

            // CheckMaint parses this box as the as-of date, so changing it lets a code be checked
            // against a date other than today.
            txtBuildDate.Text = DateTime.Now.ToString("yyyy-MM-dd");
            using (RegistryKey key = WSCalls.GetRK(false, false))
            {
                // A missing key yields an empty code rather than null.
                string str = key != null ? (key.GetValue("Access Code", "") as string) : "";
                this.txtAccessCode.Text = activeEmulAccessCode = str;

                this.dspCustName.Text = key.GetValue("MaintCustomer", null) as string;
                this.dspMaintExpires.Text = key.GetValue("MaintExpires", null) as string;
                this.dspMaintKey.Text = key.GetValue("MaintKey", null) as string;
                this.dspLicenseName.Text = key.GetValue("MaintServerName", null) as string;
                // Validity is shown only when a key is cached. An expiry text that fails to parse
                // gives False, and so does one that parses to a moment already past.
                if (!string.IsNullOrEmpty(this.dspMaintKey.Text))
                {
                    DateTime dt;
                    bool valid = DateTime.TryParse(this.dspMaintExpires.Text, out dt);
                    if (valid) valid = dt > DateTime.Now;
                    this.dspMaintValid.Text = valid ? "True" : "False";
                }
            }

            using (RegistryKey key = WSCalls.GetRK(true, false))
            {
                this.txtStudioAccessCode.Text = activeStudioAccessCode = key.GetValue("Access Code", "") as string;
            }

            // With both flags false nothing counts as changed. Both Update buttons start disabled,
            // and each Check button is enabled only when its box holds text.
            CheckState(false, false);
            // Export needs maintIsForStudio and the labels filled by a check, so it waits until
            // CheckMaint runs.
            this.btnExport.Enabled = false;
        }

        /// <summary>
        /// Only the second character decides. Any code whose second character is 'T' counts as a
        /// subscription, while null or one-character strings never do.
        /// </summary>
        private bool IsSubscriptionCode(string text)
        {
            return text != null && text.Length > 1 && text[1] == 'T';
        }

        /// <summary>
        /// Each flag allows the comparison for one box only. A box whose flag is false is handled
        /// as unchanged, so a call for one box resets the other box's buttons to the unchanged
        /// state.
        /// </summary>
        private void CheckState(bool emulBlur, bool studioBlur)
        {
            bool emulChanged = false;
            bool studioChanged = false;
            if (emulBlur)
                emulChanged = activeEmulAccessCode != txtAccessCode.Text;
            if (studioBlur)
                studioChanged = activeStudioAccessCode != txtStudioAccessCode.Text;

            // For an unsaved edit, the button caption follows the code type, checking is blocked,
            // and Update is offered.
            if (emulChanged)
            {
                this.btnCheckCode.Text = (IsSubscriptionCode(this.txtAccessCode.Text)) ? "Check Subscription" : "Check Maintenance";
                this.btnCheckCode.Enabled = false;
                this.btnEmulUpdate.Enabled = true;
            }
            else
            {
                this.btnCheckCode.Enabled = !string.IsNullOrEmpty(txtAccessCode.Text);
                this.btnEmulUpdate.Enabled = false;
            }
            if (studioChanged)
            {
                this.btnStudioMaint.Text = (IsSubscriptionCode(this.txtStudioAccessCode.Text)) ? "Check Subscription" : "Check Maintenance";
                this.btnStudioMaint.Enabled = false;
                this.btnStudioUpdate.Enabled = true;
            }
            else
            {
                this.btnStudioMaint.Enabled = !string.IsNullOrEmpty(txtStudioAccessCode.Text);
                this.btnStudioUpdate.Enabled = false;
            }
        }

        private void btnCheckCode_Click(object sender, EventArgs e)
        {
            this.CheckMaint(txtAccessCode.Text, false);
        }

        private void btnStudioMaint_Click(object sender, EventArgs e)
        {
            this.CheckMaint(txtStudioAccessCode.Text, true);
        }

        /// <summary>
        /// Records which code the last check used. Export reads it to pick the Type line and the
        /// box that supplies the Access Code.
        /// </summary>
        private bool maintIsForStudio = false;
        private void CheckMaint(string accessCode, bool forStudio)
        {
            bool isSubscription = IsSubscriptionCode(accessCode);
            string typStr = isSubscription ? "Subscription" : "Maintenance";
            WSCalls wscalls = new WSCalls();
            string msg = null;
            bool valid = false;
            MaintInfoEx mi = null;
            DateTime asOfDt = DateTime.Now;
            // If the text fails to parse, TryParse sets asOfDt to DateTime.MinValue, so the Now
            // value assigned above does not survive.
            DateTime.TryParse(this.txtBuildDate.Text, out asOfDt);
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                // accessCode is passed by ref, but any change the call makes stays in this local
                // and never reaches the text boxes.
                valid = wscalls.CheckAccessCode(forStudio, asOfDt, ref accessCode, out mi, out msg);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            this.dspMaintValid.Text = valid ? "True" : "False";
            // Resetting to "?" keeps a failed check from showing the previous code's details. The
            // labels are filled only when mi and its maintExpires are both non-null.
            this.dspCustName.Text = this.dspMaintExpires.Text = 
                this.dspMaintKey.Text = this.dspLicenseName.Text = "?";
            this.gbMaintInfo.Text = forStudio ? typStr + " Info for Studio Access Code" : typStr + " Info for Emulation Access Code";
            this.lblMaintSubExpires.Text = typStr + " Expires:";
            this.lblMainSubKey.Text = typStr + " Key:";
            if (mi != null && mi.maintExpires != null)
            {
                this.dspCustName.Text = mi.custName;
                this.dspMaintExpires.Text = mi.maintExpires;
                this.dspMaintKey.Text = mi.maintKey;
                this.dspLicenseName.Text = mi.serverName;
            }
            // A message is shown and saved whenever one comes back, even when valid is true.
            if (!string.IsNullOrEmpty(msg))
            {
                MessageBox.Show(msg, "Error Checking on Privitec Access Code");
                WSCalls.SaveMessage(forStudio, msg);
            }

            this.maintIsForStudio = forStudio;
            // This runs after any check, including a failed one, so an export can carry "?"
            // values.
            this.btnExport.Enabled = true;
        }

        private void btnEmulUpdate_Click(object sender, EventArgs e)
        {
            using (RegistryKey key = WSCalls.GetRK(false, true))
            {
                // Saving makes the box text the active code, which CheckState then treats as
                // unchanged. Deleting MaintKey, with no error if it is absent, means the next load
                // shows no validity until a new key is cached.
                activeEmulAccessCode = this.txtAccessCode.Text;
                key.SetValue("Access Code", activeEmulAccessCode, RegistryValueKind.String);
                key.DeleteValue("MaintKey",false);
                // The license name label keeps its earlier value here.
                this.dspCustName.Text = this.dspMaintExpires.Text = this.dspMaintKey.Text = "?";
            }
            CheckState(false, false);
        }

        private void btnStudioUpdate_Click(object sender, EventArgs e)
        {
            using (RegistryKey key = WSCalls.GetRK(true, true))
            {
                activeStudioAccessCode = this.txtStudioAccessCode.Text;
                key.SetValue("Access Code", activeStudioAccessCode, RegistryValueKind.String);
                key.DeleteValue("MaintKey",false);
                this.dspCustName.Text = this.dspMaintExpires.Text = this.dspMaintKey.Text = "?";
            }
            CheckState(false, false);
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.AddExtension = true;
            sfd.FileName = "FlyViewer.fvl";
            sfd.DefaultExt = "fvl";
            DialogResult dr = sfd.ShowDialog();
            // Cancelling the dialog writes nothing.
            if (dr != DialogResult.OK) return;

            StringBuilder txt = new StringBuilder();
            txt.Append("Type=");
            if (this.maintIsForStudio)
                txt.Append("Studio\r\n");
            else
                txt.Append("Viewer\r\n");
            // Each entry is a Key=Value line ending in CRLF.
            txt.Append(string.Format("Access Code={0}\r\n", this.maintIsForStudio ? txtStudioAccessCode.Text : txtAccessCode.Text));
            txt.Append(string.Format("MaintExpires={0}\r\n", this.dspMaintExpires.Text));
            txt.Append(string.Format("MaintCustomer={0}\r\n", this.dspCustName.Text));
            txt.Append(string.Format("MaintKey={0}\r\n", this.dspMaintKey.Text));
            txt.Append(string.Format("MaintServerName={0}\r\n", this.dspLicenseName.Text));
            // The prefix test ignores case. Only cluster licenses trigger a second service call,
            // and that call uses the current time rather than the build date box.
            if (this.dspLicenseName.Text.ToLower().StartsWith("cluster"))
            {
                MaintInfoEx mi;
                string msg, caption;
                WSCalls ws = new WSCalls();
                if (ws.CheckActiveMaintenance(this.maintIsForStudio, DateTime.Now, out mi, out msg, out caption))
                {
                    if (mi.clusterServerNames != null)
                    {
                        // The flag is false before the first item, so names are joined with "+"
                        // only between them: a, b, c gives "a+b+c".
                        bool first = false;
                        txt.Append("clusterServers=");
                        foreach (string item in mi.clusterServerNames)
                        {
                            if (first)
                                txt.Append("+");
                            else
                                first = true;
                            txt.Append(item);
                        }
                        txt.Append("\r\n");
                    }
                }
            }

            // Passing false overwrites any existing file at the chosen path.
            using (StreamWriter sw = new StreamWriter(sfd.FileName, false))
            {
                sw.Write(txt.ToString());
            }

            MessageBox.Show("Please copy the FlyViewer.fvl file to the same folder as the Privitec Setup executable "
                + "if you are trying to install. The Privitec Setup "
                + "will process without need to access the Maintenance validation web service."
                + "\r\n\r\nIf you have updated the Flyserver.exe and need to activate, copy the FlyViewer.fvl "
                + "file to c:\\program files\\privitec\\viewer\\bin folder on your server.  On the next start of the Privitec Service, the file will be imported and deleted.", "License File Created");

        }

        /// <summary>
        /// Builds registry-editor text holding the same values as the license file, without the
        /// server name or cluster list.
        /// </summary>
        private string CreateRegExport()
        {
            StringBuilder r = new StringBuilder();
            r.Append("Windows Registry Editor Version 5.00\r\n\r\n");
            r.Append("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Privitec\\");
            if (this.maintIsForStudio)
                r.Append("Studio]\r\n");
            else
                r.Append("Viewer]\r\n");
            r.Append(string.Format("\"Access Code\"=\"{0}\"\r\n", this.maintIsForStudio ? txtStudioAccessCode.Text : txtAccessCode.Text));
            r.Append(string.Format("\"MaintExpires\"=\"{0}\"\r\n", this.dspMaintExpires.Text));
            r.Append(string.Format("\"MaintCustomer\"=\"{0}\"\r\n", this.dspCustName.Text));
            r.Append(string.Format("\"MaintKey\"=\"{0}\"\r\n", this.dspMaintKey.Text));
            return r.ToString();

        }

        private void txtAccessCode_TextChanged(object sender, EventArgs e)
        {
            // Only the emulation box is compared here, so its edits switch its own buttons between
            // the check and save states.
            CheckState(true, false);
        }

        private void txtStudioAccessCode_TextChanged(object sender, EventArgs e)
        {
            // Only the studio box is compared here, mirroring the emulation handler.
            CheckState(false, true);
        }
    }
}
