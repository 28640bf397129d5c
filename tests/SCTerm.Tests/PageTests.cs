using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using static SCTerm.Tests.WebApp;

namespace SCTerm.Tests
{
	/// <summary>The pages of the web app, requested as a browser requests them.</summary>
	[Collection("web app")]
	public class PageTests
	{
		static string Admin(string command)
		{
			var req = WebRequest.Create("http://127.0.0.1:" + (Environment.GetEnvironmentVariable("FV_ADMIN_PORT") ?? "18082") + "/" + command);
			req.Timeout = 30000;
			using (var resp = req.GetResponse())
			using (var r = new StreamReader(resp.GetResponseStream()))
				return r.ReadToEnd();
		}

		/// <summary>
		/// Runs change (if any) on out/web/web.config, then test, and gives web.config back afterwards (the app
		/// restarts on each change).
		/// </summary>
		public static void WithWebConfig(Action<XDocument> change, Action test)
		{
			string path = Path.Combine(WebRoot, "web.config");
			string saved = File.ReadAllText(path);
			try
			{
				if (change != null)
				{
					XDocument doc = XDocument.Parse(saved);
					change(doc);
					doc.Save(path);
				}
				test();
			}
			finally
			{
				File.WriteAllText(path, saved);
			}
		}

		/// <summary>GETs path until its answer contains text (the app picks up a web.config change after a few seconds).</summary>
		public static string Eventually(string path, string text)
		{
			string answer = Send(path);
			for (int i = 0; i < 60 && !answer.Contains(text); i++)
			{
				Thread.Sleep(500);
				answer = Send(path);
			}
			return answer;
		}

		[Fact]
		public void ProfileFollowsWebConfig()
		{
			string page = Send("Web/SCprofile.aspx?agent=test&touch=no&jsSupports=F");
			Assert.Contains("function InitSettings()", page);
			Assert.Contains("parent.AddHost('default;Simulated host');", page);
			Assert.Contains("{MACROS:false,MSOFFICE:false,FILEXFER:false,JSAPI:false,PRINTING:false,SERVEXT:false,MULTIPROT:false}", page);
			WithWebConfig(doc => doc.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "WindowTitle"), new XAttribute("value", "Test Title"))),
				() => Assert.Contains("parent.winTitle='Test Title';", Eventually("Web/SCprofile.aspx?agent=test&touch=no&jsSupports=F", "winTitle")));
		}

		[Fact]
		public void HealthFollowsService()
		{
			Assert.Matches("ACTIVE - [0-9]+ Sessions Available", Send("FVHealth.aspx"));
			Admin("serverhold/ON");
			try { Assert.Contains("ON HOLD", Send("FVHealth.aspx")); }
			finally { Admin("serverhold/OFF"); }
			Script("fvtermservice.sh", "stop");
			try { Assert.Contains("OFFLINE", Send("FVHealth.aspx")); }
			finally { Script("fvtermservice.sh", "start"); }
		}

		static string Report(string problem, string email)
		{
			var cookies = new CookieContainer();
			string form = Send("ProblemReport.aspx", cookies: cookies);
			var fields = Regex.Matches(form, "<input type=\"hidden\" name=\"(__[A-Z]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
				.Cast<Match>().SelectMany(m => new[] { m.Groups[1].Value, m.Groups[2].Value });
			Post("ProblemReport.aspx", cookies, fields.Concat(new[] { "txtProblem", problem, "txtEmail", email, "btnSubmit", "Submit",
				"UserInfo", "test user", "Statistics", "none", "WSLog", "" }).ToArray());
			string reports = Path.Combine(Root, "out", "ProgramData", "Privitec", "FVTerm", "Logs", "Reports");
			return Directory.GetFiles(reports).Select(File.ReadAllText).Single(t => t.Contains(problem));
		}

		[Fact]
		public void ProblemReportWritesFile()
		{
			string id = Guid.NewGuid().ToString("N");
			Assert.Contains("Email: user@example.com", Report("screen froze " + id, "user@example.com"));
			Thread.Sleep(1100);                 // one report file per client and second
			Assert.DoesNotContain("Email:", Report("no email " + id, ""));
		}

		[Fact]
		public void SampleCallsAnswerActions()
		{
			Assert.Equal("{\"status\":\"ok\",\"message\":\"This is the message for the user!\"}", Send("Macros/SampleCalls.aspx?action=getMsgJson"));
			Assert.Equal("This is the message for the user!", Send("Macros/SampleCalls.aspx?action=getMsgText"));
			Assert.Equal("", Send("Macros/SampleCalls.aspx?action=unknown"));
		}

		[Fact]
		public void SamplePagesRender()
		{
			Assert.Contains("//no document domain set", Send("SCTerm/Welcome.aspx"));
			Assert.Contains("<title>CliSamp</title>", Send("SCTerm/CliSamp.aspx"));
		}

		[Fact]
		public void PassThruPageShowsSession()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			string page = Send("SCTerm/default.aspx?SC_A=&SC_K=" + key);
			Assert.Contains("parent.SCdecode(", page);
			Assert.Contains("SIGN ON", page);
			Assert.Contains("name=\"SC_HW\"", page);
			Soap("TermClose", "sessionKey", key);
		}
	}
}
