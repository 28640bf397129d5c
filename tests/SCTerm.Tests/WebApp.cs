using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;
using Xunit;

namespace SCTerm.Tests
{
	/// <summary>
	/// Starts the emulation service stand-in (scripts/fvtermservice.sh) and the web app (scripts/web.sh: nginx
	/// + mono-fastcgi-server4 serving out/web) for the tests, and stops both at the end.
	/// </summary>
	public class WebApp : IDisposable
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", ".."));
		public static readonly string WebRoot = Path.Combine(Root, "out", "web");
		public static readonly string BaseUrl = "http://127.0.0.1:" + (Environment.GetEnvironmentVariable("WEB_PORT") ?? "18080") + "/";

		public WebApp()
		{
			Script("fvtermservice.sh", "start");
			Script("web.sh", "start");
			// The first call compiles the app and runs SCWebSvc's start-up while the service is up.
			Soap("TermStart", "hostName", "PING!!");
		}

		public void Dispose()
		{
			Script("web.sh", "stop");
			Script("fvtermservice.sh", "stop");
		}

		/// <summary>
		/// Runs test while the emulation service is stopped; then starts the service and the web app anew (Mono's
		/// host may drop requests when it restarts an app whose engine connection was cut).
		/// </summary>
		public static void WhileServiceDown(Action test)
		{
			Script("fvtermservice.sh", "stop");
			try
			{
				test();
			}
			finally
			{
				Script("fvtermservice.sh", "start");
				Script("web.sh", "stop");
				Script("web.sh", "start");
				Soap("TermStart", "hostName", "PING!!");
			}
		}

		/// <summary>Runs scripts/name with one argument; fails when it does not end within 3 minutes or fails.</summary>
		public static void Script(string name, string arg)
		{
			var psi = new ProcessStartInfo("bash", Path.Combine(Root, "scripts", name) + " " + arg) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (Process p = Process.Start(psi))
			{
				var err = p.StandardError.ReadToEndAsync();
				var output = p.StandardOutput.ReadToEndAsync();
				if (!p.WaitForExit(180000))
				{
					p.Kill();
					throw new TimeoutException(name + " " + arg + " did not end");
				}
				if (p.ExitCode != 0)
					throw new InvalidOperationException(name + " " + arg + " failed: " + output.Result + err.Result);
			}
		}

		static readonly XNamespace ns = "http://www.termservice.example/";
		static readonly XNamespace soapNs = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>
		/// Calls a method of SCTerm.asmx with SOAP 1.1, as the browser client does; args are name, value pairs
		/// (a Field[] value is sent as its fields). Returns the method's result element.
		/// </summary>
		public static XElement Soap(string method, params object[] args)
		{
			var call = new XElement(ns + method);
			for (int i = 0; i < args.Length; i += 2)
			{
				var fields = args[i + 1] as Field[];
				if (fields != null)
					call.Add(new XElement(ns + (string)args[i], fields.Select(f => new XElement(ns + "Field",
						new XElement(ns + "offset", f.offset), new XElement(ns + "length", f.length), new XElement(ns + "text", f.text)))));
				else
					call.Add(new XElement(ns + (string)args[i], args[i + 1] is bool ? ((bool)args[i + 1] ? "true" : "false") : args[i + 1]));
			}
			string body = new XDocument(new XElement(soapNs + "Envelope", new XElement(soapNs + "Body", call))).ToString();
			string text = Send("SCTerm.asmx", "text/xml; charset=utf-8", body, new Dictionary<string, string> { { "SOAPAction", "\"" + ns + method + "\"" } });
			return XDocument.Parse(text).Descendants(ns + method + "Result").Single();
		}

		public static string Value(XElement result, string name)
		{
			return (string)result.Element(ns + name);
		}

		/// <summary>A GET (body null) or POST to a page of the app; returns the response text, any HTTP status.</summary>
		public static string Send(string path, string contentType = null, string body = null, Dictionary<string, string> headers = null, CookieContainer cookies = null, int timeout = 90000)
		{
			var req = (HttpWebRequest)WebRequest.Create(BaseUrl + path);
			req.Timeout = req.ReadWriteTimeout = timeout;
			req.AllowAutoRedirect = false;
			req.UserAgent = "Mozilla/5.0 (X11; Linux aarch64) SCTerm.Tests";
			req.CookieContainer = cookies;
			if (headers != null)
				foreach (var h in headers)
					req.Headers[h.Key] = h.Value;
			if (body != null)
			{
				req.Method = "POST";
				req.ContentType = contentType;
				byte[] data = Encoding.UTF8.GetBytes(body);
				using (Stream s = req.GetRequestStream())
					s.Write(data, 0, data.Length);
			}
			HttpWebResponse resp;
			try { resp = (HttpWebResponse)req.GetResponse(); }
			catch (WebException e) when (e.Response != null) { resp = (HttpWebResponse)e.Response; }
			using (resp)
			using (var r = new StreamReader(resp.GetResponseStream()))
				return r.ReadToEnd();
		}

		/// <summary>A form POST (fields name, value pairs).</summary>
		public static string Post(string path, CookieContainer cookies, params string[] fields)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < fields.Length; i += 2)
				sb.Append(i == 0 ? "" : "&").Append(HttpUtility.UrlEncode(fields[i])).Append('=').Append(HttpUtility.UrlEncode(fields[i + 1]));
			return Send(path, "application/x-www-form-urlencoded", sb.ToString(), null, cookies);
		}
	}

	public struct Field
	{
		public int offset, length;
		public string text;
		public Field(int offset, int length, string text) { this.offset = offset; this.length = length; this.text = text; }
	}

	[CollectionDefinition("web app")]
	public class WebAppCollection : ICollectionFixture<WebApp> { }
}
