using System;
using System.Collections.Generic;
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

		const string profile = "Web/SCprofile.aspx?agent=test&touch=no&jsSupports=F";
		public const int restartMs = 8000;

		/// <summary>
		/// Runs change (if any) on out/web/web.config, then test, and gives web.config back afterwards. The app
		/// restarts at each change, and Mono's host can drop a request that arrives while it does: this sends
		/// none for a few seconds then, and waits until the client settings page shows the
		/// given-back settings again, so that one restart is over before the next change.
		/// </summary>
		public static void WithWebConfig(Action<XDocument> change, Action test)
		{
			string path = Path.Combine(WebRoot, "web.config");
			string saved = File.ReadAllText(path);
			string before = Eventually(profile, answer => answer.Contains("InitSettings"));
			try
			{
				if (change != null)
				{
					XDocument doc = XDocument.Parse(saved);
					change(doc);
					doc.Save(path);
					Thread.Sleep(restartMs);
				}
				test();
			}
			finally
			{
				File.WriteAllText(path, saved);
				Thread.Sleep(restartMs);
				Eventually(profile, answer => answer == before);
			}
		}

		/// <summary>
		/// GETs path until check accepts its answer (about a minute at most); returns the last answer. A request
		/// that Mono's host drops while it restarts the app is sent again.
		/// </summary>
		public static string Eventually(string path, Func<string, bool> check)
		{
			string answer = "";
			for (int i = 0; i < 60 && !check(answer); i++)
			{
				if (i > 0)
					Thread.Sleep(500);
				try { answer = Send(path, timeout: 15000); }
				catch (WebException e) when (e.Status == WebExceptionStatus.Timeout) { }
			}
			return answer;
		}

		[Fact]
		public void ProfileFollowsWebConfig()
		{
			string page = Send(profile);
			Assert.Contains("function InitSettings()", page);
			Assert.Contains("parent.AddHost('default;Simulated host');", page);
			Assert.Matches(@"parent\.SetProfile\(([^,]*,){10}'default',", page);     // TermHost: the default host
			Assert.Contains("{MACROS:false,MSOFFICE:false,FILEXFER:false,JSAPI:false,PRINTING:false,SERVEXT:false,MULTIPROT:false}", page);
			WithWebConfig(doc => doc.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "WindowTitle"), new XAttribute("value", "Test Title"))),
				() => Assert.Contains("parent.winTitle='Test Title';", Eventually(profile, answer => answer.Contains("winTitle"))));
		}

		[Fact]
		public void HealthFollowsService()
		{
			Assert.Matches("ACTIVE - [0-9]+ Sessions Available", Send("FVHealth.aspx"));
			Admin("serverhold/ON");
			try { Assert.Contains("ON HOLD", Send("FVHealth.aspx")); }
			finally { Admin("serverhold/OFF"); }
			WhileServiceDown(() => Assert.Contains("OFFLINE", Send("FVHealth.aspx")));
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
		public void AzureSignInRedirectsToIssuer()
		{
			Assert.Equal("PENDING", Send("AZSignin.aspx?request=AZCheck"));
			WithWebConfig(doc =>
			{
				doc.Root.AddFirst(new XElement("configSections", new XElement("section", new XAttribute("name", "system.identityModel.services"),
					new XAttribute("type", "System.IdentityModel.Services.Configuration.SystemIdentityModelServicesSection, System.IdentityModel.Services"))));
				doc.Root.Add(new XElement("system.identityModel.services", new XElement("federationConfiguration", new XElement("wsFederation",
					new XAttribute("issuer", "https://login.example.test/common/wsfed"), new XAttribute("realm", "https://fvterm.example.test/")))));
			}, () =>
			{
				string url = Eventually("AZSignin.aspx?request=AZADPopup", answer => answer.StartsWith("https://"));
				Assert.StartsWith("https://login.example.test/common/wsfed?wa=wsignin1.0&wtrealm=https%3a%2f%2ffvterm.example.test%2f&wctx=", url);
				var req = (HttpWebRequest)WebRequest.Create(BaseUrl + "AZSignin.aspx?request=AZADNoFrame");
				req.AllowAutoRedirect = false;
				req.Timeout = 60000;
				using (var resp = (HttpWebResponse)req.GetResponse())
					Assert.StartsWith("https://login.example.test/common/wsfed?wa=wsignin1.0", resp.Headers["Location"]);
			});
		}

		static Dictionary<string, string> Hidden(string page)
		{
			return Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\"").Cast<Match>()
				.ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);
		}

		/// <summary>The pass-through page's form posted back as its script posts it: the page's own fields, an AID key and input fields.</summary>
		static string PassThru(string page, string aid, int offset, string text)
		{
			var fields = Hidden(page);
			fields["SC_A"] = aid;
			fields["SC_C"] = offset.ToString();
			fields["S__" + offset] = text;
			return Post("SCTerm/default.aspx", null, fields.SelectMany(f => new[] { f.Key, f.Value }).ToArray());
		}

		static int ActiveSessions()
		{
			return int.Parse(Regex.Match(Admin("list/1..10/activeOnly"), "active=\"([0-9]+)\"").Groups[1].Value);
		}

		[Fact]
		public void PassThruPageFollowsOneSession()
		{
			int before = ActiveSessions();
			string page = Send("SCTerm/default.aspx");
			Assert.Contains("SIGN ON", page);
			string key = Hidden(page)["SC_K"];
			string signOn = page;
			page = PassThru(page, "[enter]", 424, "tester");        // the user ID
			Assert.Contains("MAIN MENU", page);
			Assert.Equal(key, Hidden(page)["SC_K"]);
			Assert.Contains("MAIN MENU", PassThru(signOn, "[pf3]", 424, ""));   // a key from a page behind the host is ignored
			page = PassThru(page, "[enter]", 822, "1");             // the menu's option
			Assert.Contains("TEXT ===>", page);                         // the inquiry screen
			Assert.Equal(key, Hidden(page)["SC_K"]);
			Assert.Equal(before + 1, ActiveSessions());
			Soap("TermClose", "sessionKey", key);
		}
	}
}
