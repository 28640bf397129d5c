/*
 * Builds a script snippet from the optional setDomain app setting on each load, through a handler
 * attached in OnInit.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace SCTerm
{
	public partial class Welcome : System.Web.UI.Page
	{
		protected string domainSetting;

		override protected void OnInit(EventArgs e)
		{
			this.Load += new System.EventHandler(this.Page_Load);
			base.OnInit(e);
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			NameValueCollection appSettings = ConfigurationManager.AppSettings;
			string setDomain = appSettings["setDomain"];
			if (setDomain != null)
			{
				// The setting goes between single quotes as is, so a value abc gives
				// document.domain='abc';
				domainSetting = "document.domain='"+setDomain+"';";
			}
			else
			{
				// A script comment, so emitting the snippet does nothing when the setting is
				// absent.
				domainSetting = "//no document domain set";
			}
		}
	}
}
