/*
 * Shows an MMC property page for a server's admin settings, filling its control from the server's
 * XML config and saving edits when the page closes.
 */
using System.Windows.Forms;
using System.Xml;

using Microsoft.ManagementConsole;

namespace OBVOZA
{
    public class AdminPropertyPage : PropertyPage
    {
		public AdminProperties props;

		public FVServerNode serverNode;
		public FVServer server;
		public AdminPropertyPage(FVServerNode serverNode, XmlDocument configDoc)
        {
            this.Title = "Admin Settings";

			this.serverNode = serverNode;
			this.server = serverNode.server;

			// The "//" search finds the first Access_Code element anywhere in the config; without
			// one, the page shows a placeholder text instead of a code.
			XmlElement xpath = (XmlElement)server.configDoc.SelectSingleNode("//Access_Code");
			string accessCode = xpath == null ? "Code not available remotely" : xpath.InnerText;

			props = new AdminProperties(this, accessCode, server.configDoc.SelectSingleNode("//Admin"));
 
			this.Control = props;
		}

        protected override bool OnApply()
        {
			string message;
			// The returned message is not examined, so Apply always reports success.
			props.SaveControlValues(out message);

			server.ConfigHasChanged = true;
			return true;
        }

        protected override void OnDestroy()
        {	// save the new config to the server if anything has changed
			server.ApplyConfigChanges();
			// If the flag is still set after applying, the save is treated as failed.
			if (server.ConfigHasChanged)
				MessageBox.Show("Error="+server.ExceptionInfo,"Error Saving Server Configuration!");
            base.OnDestroy();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
        }
	}
}
