using System;
using System.Web.UI.HtmlControls;

namespace SCTerm {

	/// <summary>
	/// client screen emulation sample page
	/// </summary>
	public partial class CliSamp : System.Web.UI.Page	{
		/// <summary>
		/// Empty handler; the page only serves static markup whose fields other frames read.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
		}
	};
}
