using System.Web;
using Privitec.JalleBex;

public partial class AZSignin : System.Web.UI.Page
{
}
