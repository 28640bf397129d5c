using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Xunit;
using static SCTerm.Tests.WebApp;

namespace SCTerm.Tests
{
	/// <summary>Macros/FlowMacros.aspx actions, called as the macro manager of the browser client calls them.</summary>
	[Collection("web app")]
	public class FlowMacrosTests
	{
		const string startupPassword = "CHANGE_ME_STARTUP_PASSWORD";       // the code's first admin password

		static string Action(string query, params string[] form)
		{
			string path = "Macros/FlowMacros.aspx?" + query;
			return form.Length == 0 ? Send(path) : Post(path, null, form);
		}

		static string Token(string key, string password = startupPassword)
		{
			string answer = Action("action=AdminLogon&sessionKey=" + key + "&adminPW=" + Uri.EscapeDataString(password));
			string token = answer.Split(new[] { "\"token\":\"" }, StringSplitOptions.None)[1].Split('"')[0];
			// The action URL-decodes secToken once more after the query string is decoded.
			return Uri.EscapeDataString(Uri.EscapeDataString(token));
		}

		static XElement SignedOn(out string key)
		{
			XElement r = Soap("TermStart", "hostName", "default");
			key = Value(r, "sessionKey");
			return Soap("TermEntry", "sessionKey", key, "hostWriteCount", Value(r, "hostWriteCount"), "csrOffset", 424,
				"sendKeys", "[enter]", "aidOnly", false, "fields", new[] { new Field(424, 8, "tester") }, "keyCount", 1);
		}

		[Fact]
		public void SaveListGetRenameDelete()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			string token = Token(key);
			string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string q = "sessionKey=" + key + "&pub=true&secToken=" + token + "&name=";
			Assert.Equal("{\"status\":\"ok\"}", Action("action=save&" + q + name, "macro", "SendKeys('[enter]');", "design", "{\"steps\":1}"));
			Assert.Contains("\"name\":\"" + name + "\"", Action("action=list&sessionKey=" + key));
			Assert.Equal("SendKeys('[enter]');", Action("action=getText&" + q + name));
			Assert.Equal("{\"steps\":1}", Action("action=getDesign&" + q + name));
			Assert.Equal("ok", Action("action=rename&" + q + name + "&newName=" + name + "R"));
			Assert.Contains("\"name\":\"" + name + "R\"", Action("action=list&sessionKey=" + key));
			Assert.Equal("ok", Action("action=delete&" + q + name + "R"));
			Assert.DoesNotContain(name, Action("action=list&sessionKey=" + key));
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void RefusedRequests()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			Assert.Contains("Admin Password invalid", Action("action=AdminLogon&sessionKey=" + key + "&adminPW=wrong"));
			Assert.Contains("Admin Mode", Action("action=save&sessionKey=" + key + "&pub=true&secToken=x&name=X", "macro", "x"));
			Assert.Equal("Unrecognized action (nothing)", Action("action=nothing"));
			// get/set web.config answer only a user on this machine: a call from another address is refused.
			var req = (HttpWebRequest)WebRequest.Create(BaseUrl + "Macros/FlowMacros.aspx?action=getWebConfig");
			req.ConnectionGroupName = "other address";
			req.ServicePoint.BindIPEndPointDelegate = (sp, remote, retry) => new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0);
			req.Timeout = 60000;
			using (var r = new StreamReader(req.GetResponse().GetResponseStream()))
				Assert.Contains("can only be opened by a user logged on directly", r.ReadToEnd());
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void HotKeysSaveAndGet()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			Assert.Equal("{\"status\":\"ok\"}", Action("action=saveHotKeys&sessionKey=" + key, "hotKeys", "{\"F2\":\"[pf2]\"}"));
			Assert.Equal("{\"status\":\"ok\",\"hotKeys\":{\"F2\":\"[pf2]\"}}", Action("action=getHotKeys&sessionKey=" + key));
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void RunServerMacroOnSession()
		{
			string key;
			XElement menu = SignedOn(out key);
			Assert.Contains("MAIN MENU", Value(menu, "updStream"));
			Assert.Contains("\"name\":\"Inquiry\",\"server\":true", Action("action=list&sessionKey=" + key));
			Assert.Equal("{\"status\":\"ok\",\"message\":\"\"}", Action("action=runMacro&sessionKey=" + key + "&name=Inquiry&pub=true"));
			XElement r = menu;
			var clock = Stopwatch.StartNew();
			while (!Value(r, "updStream").Contains("REVERSED:") && clock.ElapsedMilliseconds < 30000)
				r = Soap("TermSync", "sessionKey", key, "hostWriteCount", Value(r, "hostWriteCount"), "timeOut", 5000, "keyCount", 1);
			Assert.Contains("REVERSED:   orcam revreS", Value(r, "updStream"));
			// the macro's result reaches the client as its request (status line, then completion)
			while (!(Value(r, "xferJson") ?? "").Contains("completionStatus") && clock.ElapsedMilliseconds < 30000)
				r = Soap("TermSync", "sessionKey", key, "hostWriteCount", Value(r, "hostWriteCount"), "timeOut", 2000, "keyCount", 1);
			Assert.Contains("\"MacRequest\":{\"request\":\"completionStatus\"", Value(r, "xferJson"));
			Assert.Contains("\"status\":\"ok\"", Action("action=macroResp&sessionKey=" + key + "&MacroDialogRC=ok"));
			Assert.Matches("\"newFiles\":\\[\\{\"name\":\"FVP[^\"]*\\.fvp\"", Action("action=getPrtFiles&sessionKey=" + key));   // the macro's print
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void WebConfigEditor()
		{
			string cfg = Action("action=getWebConfig");
			Assert.Contains("\"keyName\":\"host1\"", cfg);
			Assert.Contains("\"address\":\"localhost\"", cfg);     // from the registry Hosts key
			PageTests.WithWebConfig(null, () =>
			{
				string changed = cfg.Replace("\"description\":\"Simulated host\"", "\"description\":\"Renamed host\"");
				// Mono restarts the app as soon as web.config is saved, which may cut the answer off: the saved file
				// and the client settings that follow it show the change.
				try { Send("Macros/FlowMacros.aspx?action=setWebConfig", "text/plain;charset=UTF-8", changed, timeout: 30000); }
				catch (WebException e) when (e.Status == WebExceptionStatus.Timeout) { }
				Assert.Contains("value=\"default;Renamed host\"", File.ReadAllText(Path.Combine(WebRoot, "web.config")));
				Thread.Sleep(PageTests.restartMs);
				Assert.Contains("parent.AddHost('default;Renamed host');", PageTests.Eventually("Web/SCprofile.aspx?agent=test", a => a.Contains("Renamed")));
			});
		}
	}
}
