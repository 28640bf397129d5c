// STAND-IN for the vendor's maintenance-validation web service, which is not in the tree and cannot be
// reached. It answers FVLicense's WSCalls (form POST: request, product, accessCode, asOf) and ALWAYS
// refuses: no access code is ever valid here.
// Usage: mono MaintService.exe [port]   (default: the LICENSE_PORT environment variable); listens on 127.0.0.1.
using System;
using System.Net;
using System.Security;
using System.Text;

static class MaintService
{
	static void Main(string[] args)
	{
		string port = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("LICENSE_PORT");
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		Console.WriteLine("maintenance service stand-in on port " + port);
		while (true)
		{
			HttpListenerContext ctx = listener.GetContext();
			string code = ctx.Request.HasEntityBody ? new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd() : "";
			code = System.Web.HttpUtility.ParseQueryString(code)["accessCode"] ?? "";
			string xml = "<MaintInfo valid=\"false\"><Caption>Access Code Refused</Caption><Message>"
				+ SecurityElement.Escape("The access code '" + code + "' is not valid: this stand-in of the maintenance validation service accepts no code.")
				+ "</Message></MaintInfo>";
			byte[] body = Encoding.UTF8.GetBytes(xml);
			ctx.Response.ContentType = "text/xml";
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
	}
}
