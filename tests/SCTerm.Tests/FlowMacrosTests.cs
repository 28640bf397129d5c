/*
 * Calls FlowMacros.aspx actions over HTTP with the shared WebApp helpers and checks their JSON or
 * text answers; most tests start a session through the SCTerm SOAP service and close it at the
 * end. Actions that change admin settings first get a security token with the admin password.
 * Those that rewrite web.config go through Save, which waits out the restart Mono makes on each
 * change. Tests that edit web.config run inside PageTests.WithWebConfig. Some tests write files
 * into the web root or the FlowMacros data folders before calling the action that reads them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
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
		/// <summary>
		/// Token uses this password unless given another; once resetpw has changed it for Host1,
		/// only the new password logs on there.
		/// </summary>
		const string startupPassword = "CHANGE_ME_STARTUP_PASSWORD";       // the code's first admin password

		static string Action(string query, params string[] form)
		{
			// With no form fields the action is a GET; with them it is a POST of the alternating
			// name and value pairs.
			string path = "Macros/FlowMacros.aspx?" + query;
			return form.Length == 0 ? Send(path) : Post(path, null, form);
		}

		/// <summary>
		/// Calls an action that saves an admin setting into web.config. Mono restarts the app as soon as the file
		/// changes: the answer may be cut off (an exception text, nothing, or no answer at all), and a request sent
		/// while the old app unloads may be dropped, so the restart is waited out before the next request.
		/// </summary>
		static void Save(string query, params string[] form)
		{
			// answer starts as ok, so a timed-out request, which is caught and ignored, counts as
			// success. An answer cut off by the restart may be empty or carry
			// ThreadAbortException; any other answer fails the test and is shown as the message.
			string answer = "ok";
			try { answer = Action(query, form); }
			catch (WebException e) when (e.Status == WebExceptionStatus.Timeout) { }
			Assert.True(answer == "ok" || answer == "" || answer.Contains("ThreadAbortException"), answer);
			Thread.Sleep(PageTests.restartMs);
		}

		static string Token(string key, string password = startupPassword)
		{
			string answer = Action("action=AdminLogon&sessionKey=" + key + "&adminPW=" + Uri.EscapeDataString(password));
			// The token is cut from the JSON answer up to its next quote and then escaped twice. A
			// token holding + becomes %252B in the URL, then %2B once the query string is decoded,
			// then + after the action's own decode.
			string token = answer.Split(new[] { "\"token\":\"" }, StringSplitOptions.None)[1].Split('"')[0];
			// The action URL-decodes secToken once more after the query string is decoded.
			return Uri.EscapeDataString(Uri.EscapeDataString(token));
		}

		static XElement SignedOn(out string key)
		{
			XElement r = Soap("TermStart", "hostName", "default");
			key = Value(r, "sessionKey");
			// Types tester into the 8-character field at offset 424, with the cursor there, and
			// presses Enter, using the write count from TermStart's answer. The answer returned is
			// the screen after sign-on.
			return Soap("TermEntry", "sessionKey", key, "hostWriteCount", Value(r, "hostWriteCount"), "csrOffset", 424,
				"sendKeys", "[enter]", "aidOnly", false, "fields", new[] { new Field(424, 8, "tester") }, "keyCount", 1);
		}

		[Fact]
		public void SaveListGetRenameDelete()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			string token = Token(key);
			// A random eight-character name keeps leftovers from earlier runs out of the way.
			string name = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
			// q adds the public flag and the admin token, which every call on the named macro
			// carries.
			string q = "sessionKey=" + key + "&pub=true&secToken=" + token + "&name=";
			// The macro text and its design JSON are saved together and read back separately by
			// getText and getDesign.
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
			// A wrong password is refused, a save with a token that was never issued asks for
			// Admin Mode, and an unknown action names itself in the answer.
			Assert.Contains("Admin Password invalid", Action("action=AdminLogon&sessionKey=" + key + "&adminPW=wrong"));
			Assert.Contains("Admin Mode", Action("action=save&sessionKey=" + key + "&pub=true&secToken=x&name=X", "macro", "x"));
			Assert.Equal("Unrecognized action (nothing)", Action("action=nothing"));
			// get/set web.config answer only a user on this machine: a call from another address is refused.
			var req = (HttpWebRequest)WebRequest.Create(BaseUrl + "Macros/FlowMacros.aspx?action=getWebConfig");
			req.ConnectionGroupName = "other address";
			req.ServicePoint.BindIPEndPointDelegate = (sp, remote, retry) => new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0);
			req.Timeout = 60000;
			try
			{
				using (var r = new StreamReader(req.GetResponse().GetResponseStream()))
					Assert.Contains("can only be opened by a user logged on directly", r.ReadToEnd());
			}
			finally
			{
				req.ServicePoint.BindIPEndPointDelegate = null;     // the service point is shared: later requests come from 127.0.0.1
			}
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void HotKeysSaveAndGet()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			// The posted JSON comes back unchanged inside getHotKeys' answer.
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
			// Inquiry is listed as a server macro, and runMacro starts it on the signed-on
			// session.
			Assert.Contains("\"name\":\"Inquiry\",\"server\":true", Action("action=list&sessionKey=" + key));
			Assert.Equal("{\"status\":\"ok\",\"message\":\"\"}", Action("action=runMacro&sessionKey=" + key + "&name=Inquiry&pub=true"));
			XElement r = menu;
			string xfer = "";
			var clock = Stopwatch.StartNew();
			// Each sync passes the write count of the last answer and appends that answer's
			// xferJson to xfer, so transfer messages from earlier syncs are kept.
			Action<int> sync = timeOut =>
			{
				r = Soap("TermSync", "sessionKey", key, "hostWriteCount", Value(r, "hostWriteCount"), "timeOut", timeOut, "keyCount", 1);
				xfer += Value(r, "xferJson");
			};
			// Both loops share one 30 s clock, and each sync waits up to its timeout for new host
			// output.
			while (!Value(r, "updStream").Contains("REVERSED:") && clock.ElapsedMilliseconds < 30000)
				sync(5000);
			Assert.Contains("REVERSED:   orcam revreS", Value(r, "updStream"));
			// the macro's result reaches the client as its request (status line, then completion)
			while (!(Value(r, "xferJson") ?? "").Contains("completionStatus") && clock.ElapsedMilliseconds < 30000)
				sync(2000);
			// The macro's completion request is then answered through macroResp, as the client's
			// dialog would answer it.
			Assert.Contains("\"MacRequest\":{\"request\":\"completionStatus\"", Value(r, "xferJson"));
			Assert.Contains("\"status\":\"ok\"", Action("action=macroResp&sessionKey=" + key + "&MacroDialogRC=ok"));
			// the macro's print is announced to the client and downloads through *.fvp, a PCL file (reset first)
			string print = Regex.Match(xfer, "\"name\":\"(FVP[^\"]*\\.fvp)\"").Groups[1].Value;
			Assert.StartsWith("\u001BE", Send("print/" + key + "/" + print));
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void AdminPasswordAuthorsAdminsAndLogonInfo()
		{
			// A host of its own (Host1, which the service offers), with Windows security on for it (its users are refused: Mono gives no Windows identity).
			const string host = "Host1";
			// web.config is read directly at the end to see how the settings were written.
			string path = Path.Combine(WebRoot, "web.config");
			string key = Value(Soap("TermStart", "hostName", host), "sessionKey");
			// windowsSec_for_Host1 is added only for the block; after it, getauthorinfo answers *
			// again.
			PageTests.WithWebConfig(doc => doc.Root.Element("appSettings").Add(new XElement("add", new XAttribute("key", "windowsSec_for_" + host), new XAttribute("value", "admins:dom\\alice"))), () =>
			{
				string q = "sessionKey=" + key + "&secToken=" + Token(key);
				// resetpw needs the current password as oldPW, and a wrong one is refused.
				Assert.Equal("ResetPublicPW: hostName and active PW do not match", Action("action=resetpw&" + q + "&oldPW=wrong&newPW=x"));
				// n3w+pw is escaped so that its + is not decoded as a space. After the restart the
				// old password no longer logs on, so a fresh token is taken with the new one.
				Save("action=resetpw&" + q + "&oldPW=" + startupPassword + "&newPW=" + Uri.EscapeDataString("n3w+pw"));
				Assert.Contains("Admin Password invalid", Action("action=AdminLogon&sessionKey=" + key + "&adminPW=" + startupPassword));
				q = "sessionKey=" + key + "&secToken=" + Token(key, "n3w+pw");
				Save("action=setauthorinfo&" + q + "&authors=" + Uri.EscapeDataString("dom/bob"));
				// The saved author comes back with a slash between domain and user and bars around
				// it, while web.config stores it with a backslash.
				Assert.Equal("{\"status\":\"ok\",\"Authors\":\"|dom/bob|\"}", Action("action=getauthorinfo&sessionKey=" + key));
				// The admins come from the windowsSec setting added above, with its backslash
				// shown as a slash.
				Assert.Equal("{\"status\":\"ok\",\"Admins\":\"|dom/alice|\"}", Action("action=getadmininfo&sessionKey=" + key));
				Save("action=setadmininfo&" + q + "&admins=" + Uri.EscapeDataString("dom/alice|dom/carol"));
				// With OKWhen as plain text instead of an @row,col test, the definitions are
				// refused; the next call, using @1,2='MAIN MENU', is saved.
				Assert.StartsWith("Host Logon Definitions have problems", Action("action=setlogoninfo&" + q, "findWhen", "@1,2='NO SUCH SCREEN'", "idAt", "@6,20,8", "OKWhen", "MAIN MENU", "BadWhen", "@1,2='NO SUCH SCREEN'"));
				Save("action=setlogoninfo&" + q, "findWhen", "@1,2='NO SUCH SCREEN'", "idAt", "@6,20,8", "OKWhen", "@1,2='MAIN MENU'", "BadWhen", "@1,2='NO SUCH SCREEN'");
				// When read back, each condition ends in a semicolon, the id position comes back
				// as ReadAt, and the OK and bad conditions come back as arrays.
				Assert.Equal("{\"status\":\"ok\",\"FindWhen\":\"@1,2='NO SUCH SCREEN';\",\"ReadAt\":\"@6,20,8\",\"OKWhen\":[\"@1,2='MAIN MENU';\"],\"BadWhen\":[\"@1,2='NO SUCH SCREEN';\"]}",
					Action("action=getlogoninfo&sessionKey=" + key));
				// saved into web.config, the rest of the file (e.g. the print handler) as it was
				string cfg = File.ReadAllText(path);
				Assert.Contains("<add key=\"macroAuthors_for_Host1\" value=\"|dom\\bob|\" />", cfg);
				Assert.Contains("<add key=\"windowsSec_for_Host1\" value=\"admins:|dom\\alice|dom\\carol|;\" />", cfg);
				// The logon settings are saved under keys built from the lowercase host name.
				Assert.Contains("<add key=\"userid_host1_readat\" value=\"@6,20,8\" />", cfg);
				Assert.Contains("path=\"*.fvp\"", cfg);
			});
			Assert.Equal("{\"status\":\"ok\",\"Authors\":\"*\"}", Action("action=getauthorinfo&sessionKey=" + key));
			// Eventually retries until the close is reported, because the app may still be
			// restarting after the block.
			PageTests.Eventually("Macros/FlowMacros.aspx?action=closeSession&closeKey=" + key, a => a.Contains("Closing open session"));
		}

		[Fact]
		public void FieldListsJsonCsvXml()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			string lists = Path.Combine(Root, "out", "ProgramData", "FlowMacros", "FieldLists");
			Directory.CreateDirectory(Path.Combine(lists, "default"));
			File.WriteAllText(Path.Combine(lists, "default", "T.json"), "{\"list\":[]}");       // the host's own lists first
			// The csv has a header row, then one row with a quoted value and text and one without
			// quotes.
			File.WriteAllText(Path.Combine(lists, "T.csv"), "value,text\n\"A\", 'Alpha'\nB,Beta\n");
			File.WriteAllText(Path.Combine(lists, "T.xml"), "<list><item value=\"x\">Ex</item></list>");
			string q = "action=getFieldList&sessionKey=" + key + "&fname=";
			Assert.Equal("{\"list\":[]}", Action(q + "T.json"));
			// With hasHeaders=yes the header row is skipped, and the quotes and the space after
			// the comma are removed, so "A", 'Alpha' becomes A and Alpha.
			Assert.Equal("{\"list\":[{\"value\":\"A\",\"text\":\"Alpha\"},{\"value\":\"B\",\"text\":\"Beta\"}]}", Action(q + "T.csv&hasHeaders=yes"));
			// Each XML item gives its value attribute as value and its text as text.
			Assert.Equal("{\"list\":[{\"value\":\"x\",\"text\":\"Ex\"}]}", Action(q + "T.xml"));
			Assert.Equal("{\"status\":\"error\",\"message\":\"File none.csv not found in any Lists folder\"}", Action(q + "none.csv"));
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void PlugInsTemplatesJSExtensionsAndFieldUpgrades()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			string macros = Path.Combine(Root, "out", "ProgramData", "FlowMacros");
			// Each file gets the same small JSON text. The listing actions only name the files,
			// while getFldUpgs returns FldDefs.json's content.
			string[] files = { Path.Combine(WebRoot, "Macros", "PlugIns", "TPlugIn.js"), Path.Combine(WebRoot, "Macros", "PlugIns", "templates", "T", "TTemplate.html"),
				Path.Combine(macros, "JSExt", "default", "TExt.js"), Path.Combine(macros, "default", "__Public", "FldDefs.json") };
			foreach (string file in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(file));
				File.WriteAllText(file, "{\"t\":1}");
			}
			// Plug-ins and JS extensions are listed without .js, templates with their extension.
			Assert.Contains("{\"name\":\"TPlugIn\",", Action("action=getplugins"));
			Assert.Contains("{\"name\":\"TTemplate.html\",", Action("action=gettemplates&folder=T"));
			Assert.Contains("{\"name\":\"TExt\",", Action("action=getjsext&sessionKey=" + key));
			Assert.Equal("{\"t\":1}", Action("action=getFldUpgs&sessionKey=" + key));
			foreach (string file in files)
				File.Delete(file);
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void UserSessionsAndCloseSession()
		{
			// The web service keeps the browser's sessions in a cookie.
			var cookies = new CookieContainer();
			// Both sessions are started through the web service with one cookie container, so both
			// are kept in the same browser cookie and get cookie IDs 1 and 2.
			string[] keys = Enumerable.Range(0, 2).Select(i => XDocument.Parse(Post("SCTerm.asmx/TermStart", cookies, "hostName", "default"))
				.Root.Elements().Single(e => e.Name.LocalName == "sessionKey").Value).ToArray();
			Assert.Equal("{\"active\":2,\"server\":\"FVWEB1\",\"msg\":null,\"sessions\":[{\"hostName\":\"default\",\"cookieID\":1},{\"hostName\":\"default\",\"cookieID\":2}]}",
				Send("Macros/FlowMacros.aspx?action=getUserSessions", cookies: cookies));
			// closeSession ends the first session, and the list then counts one.
			Assert.Contains("Closing open session...", Send("Macros/FlowMacros.aspx?action=closeSession&closeKey=" + keys[0], cookies: cookies));
			Assert.StartsWith("{\"active\":1,", Send("Macros/FlowMacros.aspx?action=getUserSessions", cookies: cookies));
			Soap("TermClose", "sessionKey", keys[1]);
		}

		[Fact]
		public void CertificateThumbprintsFromManifest()
		{
			const string cert = "MIIBbjCCAROgAwIBAgIUZBlMSKY4X0OrdV/jlIqNr5X3MM8wCgYIKoZIzj0EAwIwDDEKMAgGA1UEAwwBdDAeFw0yNjEyMTMxNTQ2NDFaFw0zNjEyMTAxNTQ2NDFaMAwxCjAIBgNVBAMMAXQwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAASyF5crw0nQn3GY0CfVex5CqcNX4HnJY53mwbi7FVsJwiteP4Cn8LRltviNW4Be4GqMlTj95D32aQdzJAtvVA8Oo1MwUTAdBgNVHQ4EFgQUtMPxXrNwJWbaR8R2fGcr+syLnUQwHwYDVR0jBBgwFoAUtMPxXrNwJWbaR8R2fGcr+syLnUQwDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNJADBGAiEA884vZOMV993L7bJ6vMZaHwHqrsXmaLLm8EXq11YqcwgCIQCJ0fAxJzcG5mtsM0yNp569fBZlDhI99kiRL8JAwuGWfA==";
			string manifest = Path.Combine(WebRoot, "SCTerm.Tests.manifest.xml");            // served by the web app
			File.WriteAllText(manifest, "<OfficeApp><Signature xmlns=\"http://www.w3.org/2000/09/xmldsig#\"><X509Certificate>" + cert + "</X509Certificate></Signature></OfficeApp>");
			Assert.Equal("{\"status\":\"ok\",\"thumbPrints\":[\"425B81EB4FD18342A898CD87B0BBE00FC5C41FC7\"]}",
				Action("action=getx509thumbprints", "manifestURL", BaseUrl + "SCTerm.Tests.manifest.xml"));
			// The same manifest named by a file URI gets an error answer instead of its
			// thumbprint.
			Assert.StartsWith("{\"status\":\"error\"", Action("action=getx509thumbprints", "manifestURL", new Uri(manifest).AbsoluteUri));
			File.Delete(manifest);
		}

		[Fact]
		public void Receive3270FileAndEndTransfer()
		{
			string key = Value(Soap("TermStart", "hostName", "default"), "sessionKey");
			// The host's data set is a file in the service's HostData folder.
			File.WriteAllText(Path.Combine(Root, "out", "ProgramData", "Privitec", "Viewer", "FVTermService", "HostData", "SCTEST.DATA"), "from the host");
			string q = "sessionKey=" + key + "&hostFName=SCTEST.DATA&pcFName=sctest.txt&opts=ASCII";
			Assert.Equal("This method doesn't support anything but receive for 3270 transfers at this time.", Action("action=xfer3270&dir=send&" + q));
			Assert.Equal("3270 IND$FILE Receive started...", Action("action=xfer3270&dir=receive&" + q));
			// the client learns the PC file's name and downloads it from the transfer folder
			XElement r = Soap("TermSync", "sessionKey", key, "hostWriteCount", 1, "timeOut", 1000, "keyCount", 1);
			Assert.Contains("\"recvFile\":\"sctest.txt\"", Value(r, "xferJson"));
			Assert.Equal("from the host", Send("xfer.fvsf/" + key + "/sctest.txt"));
			// endxfer reports 13 bytes, the length of "from the host".
			Assert.Equal("OK 13 bytes received from SCTEST.DATA", Action("action=endxfer&sessionKey=" + key));
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void WebConfigEditor()
		{
			// getWebConfig answers JSON built from web.config's host entries, with addresses taken
			// from the registry.
			string cfg = Action("action=getWebConfig");
			Assert.Contains("\"keyName\":\"host1\"", cfg);
			Assert.Contains("\"address\":\"localhost\"", cfg);     // from the registry Hosts key
			PageTests.WithWebConfig(null, () =>
			{
				// The edit is made on the JSON text itself, which is then posted back as plain
				// text.
				string changed = cfg.Replace("\"description\":\"Simulated host\"", "\"description\":\"Renamed host\"");
				// Mono restarts the app as soon as web.config is saved, which may cut the answer off: the saved file
				// and the client settings that follow it show the change.
				try { Send("Macros/FlowMacros.aspx?action=setWebConfig", "text/plain;charset=UTF-8", changed, timeout: 30000); }
				catch (WebException e) when (e.Status == WebExceptionStatus.Timeout) { }
				// The saved file stores the host's entry as its name and description joined by a
				// semicolon.
				Assert.Contains("value=\"default;Renamed host\"", File.ReadAllText(Path.Combine(WebRoot, "web.config")));
				Thread.Sleep(PageTests.restartMs);
				// Eventually waits until the client settings page, served by the restarted app,
				// shows the new description.
				Assert.Contains("parent.AddHost('default;Renamed host');", PageTests.Eventually("Web/SCprofile.aspx?agent=test", a => a.Contains("Renamed")));
			});
		}
	}
}
