/*
 * Handles the sign-in requests named by the "request" query value: it redirects to a sign-in URL,
 * returns that URL as plain text for a popup, or answers a poll on whether the user is
 * authenticated. The sign-in method is found once, by reflection, in an assembly that may be
 * absent. When the method cannot be found, every request does nothing except the early redirect of
 * signed-in users.
 */
using System;
using System.Web.UI;
using System.Web.Profile;
using System.Reflection;
using System.Web;
using Privitec.JalleBex;

public partial class AZSignin : System.Web.UI.Page
{
	protected DefaultProfile Profile { get { return (DefaultProfile)Context.Profile; } }
	protected global::SCTerm.Global ApplicationInstance { get { return (global::SCTerm.Global)Context.ApplicationInstance; } }
	private static MethodInfo signonMethod;
	protected string AZSigninURL;

	/// <summary>
	/// Runs once per type; a missing assembly or type leaves signonMethod null instead of failing
	/// the page.
	/// </summary>
	static AZSignin()
	{
		Assembly asm = null;
		try
		{
			asm = Assembly.Load("FVSessionFolder");
		}
		catch (System.IO.FileNotFoundException)
		{
		}
		if (asm != null)
		{
			Type sOnType = asm.GetType("FVExtensions.AZAdSignon");
			if (sOnType != null)
				signonMethod = sOnType.GetMethod("AZSignon", new Type[] { typeof(HttpContext), typeof(string) });
		}
	}

	protected void Page_Load(object sender, EventArgs e)
    {
		string request = Request.QueryString["request"];
		// AZCheck is exempt so a polling client gets "OK" as text once signed in, rather than a
		// redirect.
		if (Request.IsAuthenticated && request != "AZCheck")
		{
			Response.Redirect("~/SCTerm.html");
			return;
		}
		if (string.IsNullOrEmpty(request))
			return;
		if (signonMethod == null)
			return;
		switch (request)
		{
			case "AZADNoFrame":
				// Invoke passes no target object, so the found method must be static.
				AZSigninURL = signonMethod.Invoke(null, new object[] { Context, null }) as string;
				Response.Redirect(AZSigninURL);
				break;
			case "AZADPopup":
				AZSigninURL = signonMethod.Invoke(null, new object[] { Context, "AZSigninControl.html?callback=yes" }) as string;
				ReturnText(Response, AZSigninURL);
				break;
			case "AZCheck":
				ReturnText(Response, Request.IsAuthenticated ? "OK" : "PENDING");
				break;
		}
    }
	private void ReturnText(HttpResponse response, string text)
	{
		Response.ClearContent();
		Response.ClearHeaders();
		Response.StatusCode = 200;
		Response.ContentType = "text/plain";
		Response.Write(text);
		// Response.End stops the request here, so no page markup follows the text.
		Response.End();
	}
}
