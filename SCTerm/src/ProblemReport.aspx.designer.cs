// The server controls of ProblemReport.aspx: ASP.NET generates these fields for a CodeFile page; with the
// page's code built into the web assembly they are declared here.
using System.Web.UI.WebControls;

public partial class ProblemReport
{
	protected TextBox txtProblem;
	protected TextBox txtEmail;
	protected Button btnSubmit;
	protected Button btnCancel;
}
