using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ValvoRa;

namespace SCTerm
{
	public partial class _FVdefault : SCBasePage
	{
		#region Web Form Designer generated code
		/// <summary>
		/// Only defers to the base page, whose initialization drives this page.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			base.OnInit(e);
		}
		#endregion
	}
}
