/*
 * Drives the terminal web service end to end through SOAP calls and checks the status, session
 * key, host write count and screen text in each reply. A session starts with TermStart, and every
 * later call passes its session key back; TermEntry and TermMonitor also send the host write count
 * from the last reply, so the service can tell which host writes the client has already seen.
 * Tests cover sign-on, split send and sync, waiting on an idle host, unknown keys and hosts,
 * script timestamps, special host names, cookie reconnect and a stopped service.
 */
using System;
using System.Net;
using System.Xml.Linq;
using Xunit;
using static SCTerm.Tests.WebApp;

namespace SCTerm.Tests
{
	/// <summary>SCTerm.asmx as the browser client calls it, on the simulated host of the service stand-in.</summary>
	[Collection("web app")]
	public class TermServiceTests
	{
		/// <summary>
		/// Offsets count from zero across an 80-column screen, so 5 full rows of 80 plus 24 gives
		/// 424.
		/// </summary>
		const int userIdOffset = 5 * 80 + 24;          // row 6, column 25 of the sign-on screen

		static XElement Start(string host = "default")
		{
			// Failing the status check here stops any test that needs a live session before it
			// goes further.
			XElement r = Soap("TermStart", "hostName", host);
			Assert.Equal("active", Value(r, "status"));
			return r;
		}

		static XElement Enter(XElement screen, string keys, params Field[] fields)
		{
			// The session key, write count and cursor are copied from the previous reply, so the
			// entry applies to the screen the client last received.
			return Soap("TermEntry", "sessionKey", Value(screen, "sessionKey"), "hostWriteCount", Value(screen, "hostWriteCount"),
				"csrOffset", Value(screen, "csrOffset"), "sendKeys", keys, "aidOnly", false, "fields", fields, "keyCount", 1);
		}

		[Fact]
		public void StartSignOnAndClose()
		{
			XElement r = Start();
			string key = Value(r, "sessionKey");
			Assert.Contains("SIGN ON", Value(r, "updStream"));
			r = Enter(r, "[enter]", new Field(userIdOffset, 8, "tester"));
			Assert.Contains("MAIN MENU", Value(r, "updStream"));
			Assert.Contains("USER: TESTER", Value(r, "updStream"));
			Assert.Equal(key, Value(r, "sessionKey"));
			Assert.Equal("ok", Value(Soap("TermClose", "sessionKey", key), "status"));
			// A second close of the same key finds no session.
			Assert.Equal("noconn", Value(Soap("TermClose", "sessionKey", key), "status"));      // already stopped
		}

		[Fact]
		public void SendThenSyncAndMonitor()
		{
			XElement r = Start();
			string key = Value(r, "sessionKey");
			// TermSend only queues the keys and answers ok; the new screen arrives through the
			// TermSync call that follows.
			XElement sent = Soap("TermSend", "sessionKey", key, "hostWriteCount", Value(r, "hostWriteCount"), "csrOffset", userIdOffset,
				"sendKeys", "[enter]", "fields", new[] { new Field(userIdOffset, 8, "tester") }, "keyCount", 1);
			Assert.Equal("ok", Value(sent, "status"));
			// The write count is the one from before the send, so the sync returns the screen the
			// host wrote after it.
			XElement synced = Soap("TermSync", "sessionKey", key, "hostWriteCount", Value(r, "hostWriteCount"), "timeOut", 10000, "keyCount", 1);
			Assert.Contains("MAIN MENU", Value(synced, "updStream"));
			Assert.Equal(key, Value(synced, "sessionKey"));
			// the host wrote nothing the client has not read: the monitor waits until its time is out
			XElement mon = Soap("TermMonitor", "sessionKey", key, "hostWriteCount", Value(synced, "hostWriteCount"), "timeOut", 500, "keyCount", 1);
			Assert.Equal("timeout", Value(mon, "status"));
			Assert.Equal(Value(synced, "hostWriteCount"), Value(mon, "hostWriteCount"));
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void UnknownSessionKeyOrHostGetsErrorResponse()
		{
			XElement r = Soap("TermEntry", "sessionKey", "9_00000000", "hostWriteCount", 1, "csrOffset", 0, "sendKeys", "[enter]",
				"aidOnly", false, "fields", new Field[0], "keyCount", 1);
			Assert.Equal("noconn", Value(r, "status"));
			Assert.Equal("noconn", Value(Soap("TermStart", "hostName", "nosuchhost"), "status"));
		}

		[Fact]
		public void VerifyComparesScriptTimestamp()
		{
			string profile = Send("Web/SCprofile.aspx?agent=test");
			// Takes the text between the JSTimeStamp marker and the next quote; if the marker is
			// missing, index 1 is out of range and the test fails there.
			string stamp = profile.Split(new[] { "parent.JSTimeStamp='" }, StringSplitOptions.None)[1].Split('\'')[0];
			Assert.Equal("ok", Value(Soap("TermVerify", "timeStamps", stamp), "status"));
			Assert.Equal("error", Value(Soap("TermVerify", "timeStamps", "12345"), "status"));
		}

		[Fact]
		public void SpecialHostForms()
		{
			// This host name gets the PING status back instead of starting a session.
			Assert.Equal("PING", Value(Soap("TermStart", "hostName", "PING!!"), "status"));
			XElement r = Start("default:LU77");
			// The text after the colon in the host name shows up in the transfer data.
			Assert.Contains("LU77", Value(r, "xferJson"));
			Soap("TermClose", "sessionKey", Value(r, "sessionKey"));
		}

		[Fact]
		public void ReconnectFromActiveSessionsCookie()
		{
			var cookies = new CookieContainer();
			// Post with a shared container is used here so that cookies from this reply are sent
			// with the next request.
			string first = Post("SCTerm.asmx/TermStart", cookies, "hostName", "default");
			string key = XElement.Parse(first).Element(XName.Get("sessionKey", "http://www.termservice.example/")).Value;
			Assert.Contains(key, cookies.GetCookies(new Uri(BaseUrl))["FVS_Active"].Value);
			string again = Post("SCTerm.asmx/TermStart", cookies, "hostName", "*recon*1");
			// The reconnect host name returns the session named in the active-sessions cookie
			// instead of a new one.
			Assert.Contains("<sessionKey>" + key + "</sessionKey>", again);
			Soap("TermClose", "sessionKey", key);
		}

		[Fact]
		public void EngineDownAnswersError()
		{
			// With the service stopped, TermStart answers with the noconn status.
			WhileServiceDown(() => Assert.Equal("noconn", Value(Soap("TermStart", "hostName", "default"), "status")));
		}
	}
}
