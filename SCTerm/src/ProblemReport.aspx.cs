/*
 * Saves a user's problem report as a text file in a Reports folder under SCWebSvc.loggingFolder,
 * created on first use. The file name joins the client location and the local time to the second.
 * The file holds the email if given, the problem text, and the posted UserInfo, Statistics and
 * WSLog form fields.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitec.JalleBex;
using System.Web.Profile;
using System.IO;

public partial class ProblemReport : System.Web.UI.Page
{
	protected DefaultProfile Profile { get { return (DefaultProfile)Context.Profile; } }
	protected global::SCTerm.Global ApplicationInstance { get { return (global::SCTerm.Global)Context.ApplicationInstance; } }

	protected void Page_Load(object sender, EventArgs e)
	{
	}
	protected void btnCancel_Click(object sender, EventArgs e)
	{
	}
	protected void btnSubmit_Click(object sender, EventArgs e)
	{
		string reportsDir = Path.Combine(SCWebSvc.loggingFolder, "Reports");
		if (!Directory.Exists(reportsDir))
			Directory.CreateDirectory(reportsDir);
		string clientInfo;
		SCWebSvc.GetUserLocation(Context, out clientInfo);
		// Removes brackets and turns dots and colons into underscores so the location can sit in a
		// file name.
		clientInfo = clientInfo.Replace("[", "").Replace("]", "").Replace('.', '_').Replace(':', '_');
		// An IPv6 loopback "[::1]" becomes "::1" then "__1" above, so it is renamed.
		if (clientInfo == "__1")
			clientInfo = "localhost";
		DateTime dt = DateTime.Now;
		string dts = dt.ToString("yyyy-MM-dd-HH-mm-ss");
		string fileNameWithPath = Path.Combine(reportsDir, string.Format("User_{0}_{1}.txt", clientInfo, dts));
		// The using block closes and flushes the file even if a write throws.
		using (StreamWriter output = new StreamWriter(fileNameWithPath))
		{
			output.WriteLine("Problem Report from "+clientInfo+" at "+dts);
			output.WriteLine("\r\nClient Information:");
			if (!string.IsNullOrEmpty(txtEmail.Text)) output.WriteLine("Email: " + txtEmail.Text);
			output.WriteLine(Request.Form["UserInfo"]);
			output.WriteLine("\r\nProblem Description:");
			output.WriteLine(txtProblem.Text);
			output.WriteLine("\r\nStatistics: "+Request.Form["Statistics"]);
			output.WriteLine("\r\nHTTP WebSocket/Ajax Log:");
			output.WriteLine(Request.Form["WSLog"]);
		}
	}
}
