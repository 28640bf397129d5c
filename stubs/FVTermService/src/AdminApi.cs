// Stand-in for the admin HTTP port of the emulation service "FlyToolsSvr" (port 82 on Windows; here
// 127.0.0.1:AdminPort), which 005 (snap-in), 006 (recorder) and 009 (FVTermServer) call. Every answer is
// computed from the session table. Requests are "cmd[/targets]?name=value&..." (009's cmdUrl adds urlT and
// userID, which are not needed); a failure answers <Error>text</Error>. With AdminUser/AdminPassword set,
// every request needs Basic auth (401 + WWW-Authenticate otherwise), as FVTermServer sends it.
//
//  secquery                    <Security active="true|false" userID="..."/>
//  listhosts                   <Hosts><Host Name="default" Protocol="TN3270">simulated</Host>...</Hosts>
//  list/min..max/all|activeOnly/key, list/id,id,..,  search/arg/type (type user|pool|lu|host|owner|key|id,
//    anything else = all of them)
//                              <Sessions active maxAll maxStandard serverTicks version features listKey refreshAll>
//                                <Session .../>... (a slot without a session is listed with LUStatus Stopped
//                                under "all"). key "F" = every session, idle values in seconds; another key
//                                (the listKey of the previous answer) = only the slots changed since, idle
//                                values as the server tick of the last activity.
//  sessInfo/id                 <Session Identifier="3" pool="" alert="N|Y"><Host/><HostAddr/><Protocol/><LU/>
//                                <LUStatus>Active|Reserved|Available|Stopped</LUStatus><LUOwnerShip/>
//                                <LUConnectCount/><LUTransitionCount/><UpdateCount/><ConnectIdleSeconds/>
//                                <HostIdleSeconds/><HostHardErrorCount/><HostSoftErrorCount/><Alert/></Session>
//  qlist                       <QList max="allocated">run-length coded status per slot (0 free, 1 sign-on,
//                                2 idle (no caller attached), 3 active, 4 stopping)</QList>
//  csquery                     <ClusterStatus serverName serverStatus="Active|Hold" activeSessions freeSessions
//                                loanedSessions clusterReservedSessions clusterFreeSessions clusterActiveSessions>
//                                <User name sessions ids/>... <Pool name allocated active available max/>...
//  serverHold/ON|OFF           <Result>OK</Result>
//  getconfig                   <Configuration><Admin><allocatedSessions/><Recording>true|false</Recording>
//                                <RecordingsFolder/><Hosts/></Admin><Server><Name/><Version/><AdminPort/>
//                                <EnginePort/><OnHold/></Server><PrintingFolder/></Configuration>
//  setconfig (POST the getconfig document; '%' sent as %25)  the Admin values are applied and saved -> <Result>OK</Result>
//  details/id[,id]             <Details serverTicks><Session ...(as sessInfo) + <Key/><State/><User/><Owner/>
//                                <Application/><UserLocation/><Options/><Started/><SessionFolder/><PrintFolder/>
//                                <ScreenName/><Statistics/><Screen .../></Session>...</Details>
//  start/ids, stop/ids, restart/ids   <Results><Result Identifier="3" rc="0">text</Result>...</Results>
//  monitor                     <Monitors serverTicks><Monitor Identifier key user state screenName updateCount/>...
//  monitor/id?since=n&wait=ms  (waits up to wait ms, at most 30000, for updateCount > since)
//                              <Monitor Identifier key user state screenName updateCount><MonitorInfo><Parameters>
//                                <Pm name="...">value</Pm>...</Parameters><StateHistory><State>..</State>...
//                                </StateHistory></MonitorInfo><Screen .../></Monitor>
//  sendkeys/id?f=row,col,len=value&f=...&keys=[enter]   sets the fields (row, col 0-based; MDT set), then types
//                                the keys (FVTermLink mnemonics) -> <Result rc="0" updateCount="n">OK</Result>
//  connect/host?options=...    starts a session on that host (options "record:yes" records it) -> <Monitor> as above
//  disconnect/id?mode=stop|reserve|release   -> <Result>OK</Result>
//  listrecs[?recfolder=]       <Recordings folder><File name="x.rec" size created modified/>...</Recordings>
//                                (dates "MM/dd/yyyy hh:mm:ss a|p", as RecListSorter parses them)
//  viewrec/name.rec/text[?recfolder=]   the recording (see Recorder.cs); a missing one: <Recording><Lines/></Recording>
//  setrecinfo/name.rec/TS (POST <Info><Field id="name|shortDesc|idScn|longDesc">..</Field></Info>) -> <Result>OK</Result>
//
// <Screen rows="24" cols="80" cursor="offset" updateCount="n" name="SIGNON" locked="false" alarms="n">
//   <Text>rows*cols characters, CDATA, nondisplay fields blanked</Text>
//   <Fields>Screen3270.EncodeFields: "offset,length,attr,colour;..." (offset of the attribute byte, length
//     including it, attr two hex digits, colour 0..7)</Fields></Screen>
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using FVTermLink;

namespace FVTermService
{
	/// <summary>
	/// Serves the admin requests over an HttpListener bound to loopback: OnContext re-arms
	/// BeginGetContext in its finally block before serving, so one failed or slow request does not
	/// stop the next from being accepted, and any exception from Serve becomes an Error reply.
	/// Serve checks Basic auth when an admin user is set, splits the raw URL into unescaped path
	/// segments and a query collection, dispatches on the lowercased first segment, and Reply
	/// writes the resulting XElement as unformatted UTF-8 XML. Most handlers read or change the
	/// shared SessionTable under table.Lock. List and Search first call TrackChanges, which
	/// compares each slot's listed values, leaving out the idle times, with the ones it saw last.
	/// It gives changed slots a new number from listSeq, so a list request that passes an earlier
	/// listKey gets only the slots changed since then. Monitor waits on the same lock with
	/// Monitor.Wait, for at most 30000 ms, until the host write count passes "since".
	/// </summary>
	public class AdminApi
	{
		private SessionTable table;
		private EngineService engine;
		private HttpListener listener;
		private int listSeq;
		private Dictionary<int, string> slotSig = new Dictionary<int, string>();
		private Dictionary<int, int> slotSeq = new Dictionary<int, int>();

		public AdminApi(SessionTable table, EngineService engine)
		{
			this.table = table;
			this.engine = engine;
		}

		public void Start(int port)
		{
			listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			listener.BeginGetContext(OnContext, null);
		}

		private void OnContext(IAsyncResult ar)
		{
			HttpListenerContext ctx;
			try {
				ctx = listener.EndGetContext(ar);
			} catch (Exception) {
				return;
			} finally {
				try {
					listener.BeginGetContext(OnContext, null);
				} catch (Exception) {
				}
			}
			try {
				Serve(ctx);
			} catch (Exception e) {
				Log.Write("admin", ctx.Request.RawUrl + ": " + e);
				try {
					Reply(ctx, Error("Service error: " + e.Message));
				} catch (Exception) {
				}
			}
		}

		private bool Authorized(HttpListenerRequest req)
		{
			Settings s = table.settings;
			if (s.AdminUser == "")
				return true;
			string h = req.Headers["Authorization"];
			if (h == null || !h.StartsWith("Basic "))
				return false;
			string up = Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim()));
			return up == s.AdminUser + ":" + s.AdminPassword;
		}

		private void Serve(HttpListenerContext ctx)
		{
			HttpListenerRequest req = ctx.Request;
			if (!Authorized(req)) {
				ctx.Response.StatusCode = 401;
				ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"FVTermService\"");
				Reply(ctx, Error("401 Unauthorized"));
				return;
			}
			string raw = req.RawUrl;
			int q = raw.IndexOf('?');
			string path = q < 0 ? raw : raw.Substring(0, q);
			NameValueCollection nv = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1));
			string[] seg = path.Trim('/').Split('/').Select(x => Uri.UnescapeDataString(x)).ToArray();
			string body = null;
			if (req.HasEntityBody)
				using (StreamReader r = new StreamReader(req.InputStream, Encoding.UTF8))
					body = r.ReadToEnd();
			string cmd = seg[0];
			string arg = seg.Length > 1 ? seg[1] : null;
			XElement answer;
			switch (cmd.ToLower()) {
			case "secquery":
				answer = new XElement("Security", new XAttribute("active", table.settings.AdminUser != "" ? "true" : "false"),
					new XAttribute("userID", nv["userID"] ?? ""));
				break;
			case "listhosts":
				answer = new XElement("Hosts", table.settings.Hosts.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(h => new XElement("Host", new XAttribute("Name", h.Trim()), new XAttribute("Protocol", "TN3270"), "simulated")));
				break;
			case "list":
				answer = List(seg);
				break;
			case "search":
				answer = Search(arg ?? "", seg.Length > 2 ? seg[2] : "");
				break;
			case "sessinfo":
				lock (table.Lock) {
					int id = ParseId(arg);
					answer = id < 1 || id > table.Allocated ? Error("No session " + arg) : SessionElem(id, table.ById(id), false, false);
				}
				break;
			case "qlist":
				answer = QList();
				break;
			case "csquery":
				answer = ClusterStatus();
				break;
			case "serverhold":
				if (arg != "ON" && arg != "OFF")
					answer = Error("serverHold takes ON or OFF");
				else {
					lock (table.Lock)
						table.onHold = arg == "ON";
					Log.Write("admin", "server hold " + arg);
					answer = Ok();
				}
				break;
			case "getconfig":
				answer = Config();
				break;
			case "setconfig":
				answer = SetConfig(body);
				break;
			case "details":
				answer = Details(arg);
				break;
			case "start":
			case "stop":
			case "restart":
				answer = Command(cmd.ToLower(), arg);
				break;
			case "monitor":
				answer = arg == null ? Monitors() : Monitor(arg, nv);
				break;
			case "sendkeys":
				answer = SendKeys(arg, nv);
				break;
			case "connect":
				answer = Connect(arg, nv["options"]);
				break;
			case "disconnect":
				lock (table.Lock) {
					Session s = table.ById(ParseId(arg));
					int rc = s == null ? RC.RC_NOSESSION : engine.Disconnect(s.key, nv["mode"] ?? "stop");
					answer = rc == RC.OK ? Ok() : Error("Session " + arg + " is not active");
				}
				break;
			case "listrecs":
				answer = ListRecs(nv["recfolder"]);
				break;
			case "viewrec":
				answer = ViewRec(arg, seg.Length > 2 ? seg[2] : "", nv["recfolder"]);
				break;
			case "setrecinfo":
				answer = SetRecInfo(arg, seg.Length > 2 ? seg[2] : "", body);
				break;
			default:
				answer = Error("Unknown request " + cmd);
				break;
			}
			Reply(ctx, answer);
		}

		private void Reply(HttpListenerContext ctx, XElement answer)
		{
			byte[] b = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
			ctx.Response.ContentType = "text/xml; charset=utf-8";
			ctx.Response.ContentLength64 = b.Length;
			ctx.Response.OutputStream.Write(b, 0, b.Length);
			ctx.Response.OutputStream.Close();
		}

		private static XElement Error(string text)
		{
			return new XElement("Error", text);
		}

		private static XElement Ok()
		{
			return new XElement("Result", "OK");
		}

		private static int ParseId(string s)
		{
			int id;
			return int.TryParse(s, out id) ? id : -1;
		}

		private static List<int> ParseIds(string s)
		{
			List<int> l = new List<int>();
			foreach (string p in (s ?? "").Split(','))
				if (ParseId(p) > 0)
					l.Add(ParseId(p));
			return l;
		}

		private static int Ticks
		{
			get { return Environment.TickCount & int.MaxValue; }
		}

		private static string Status(Session s)
		{
			return s == null ? "Stopped" : char.ToUpper(s.state[0]) + s.state.Substring(1);
		}

		/// <summary>One session (or free slot) as 005's FVSession reads it.</summary>
		private XElement SessionElem(int id, Session s, bool idleAsTicks, bool details)
		{
			int connIdle = s == null ? 0 : Session.Since(s.lastActivityTick);
			int hostIdle = s == null ? 0 : Session.Since(s.lastHostWriteTick);
			string alert = s == null ? "" : s.host.message;
			XElement e = new XElement("Session",
				new XAttribute("Identifier", id),
				new XAttribute("pool", s == null ? "" : s.pool ?? ""),
				new XAttribute("alert", alert.Contains("E ") ? "Y" : "N"),
				new XElement("Host", s == null ? "" : s.hostName),
				new XElement("HostAddr", s == null ? "" : "simulated:" + s.hostName),
				new XElement("Protocol", s == null ? "" : s.sessionType),
				new XElement("LU", s == null ? "" : s.luName),
				new XElement("LUStatus", Status(s)),
				new XElement("LUOwnerShip", s == null ? "" : s.owner ?? ""),
				new XElement("LUConnectCount", s == null ? 0 : s.connectCount),
				new XElement("LUTransitionCount", s == null ? 0 : s.screenChanges),
				new XElement("UpdateCount", s == null ? 0 : s.hostWriteCount),
				new XElement("ConnectIdleSeconds", idleAsTicks ? (Ticks - connIdle) & int.MaxValue : connIdle / 1000),
				new XElement("HostIdleSeconds", idleAsTicks ? (Ticks - hostIdle) & int.MaxValue : hostIdle / 1000),
				new XElement("HostHardErrorCount", s == null ? 0 : s.hardErrors),
				new XElement("HostSoftErrorCount", s == null ? 0 : s.softErrors),
				new XElement("Alert", alert));
			if (details && s != null)
				e.Add(new XElement("Key", s.key), new XElement("State", s.state), new XElement("User", s.User),
					new XElement("Owner", s.owner ?? ""), new XElement("Application", s.application ?? ""),
					new XElement("UserLocation", s.userLocation ?? ""), new XElement("Options", s.options ?? ""),
					new XElement("Started", s.started.ToString("yyyy-MM-dd HH:mm:ss")),
					new XElement("SessionFolder", s.sessionFolder ?? ""), new XElement("PrintFolder", s.printFolder ?? ""),
					new XElement("ScreenName", s.screen.name), new XElement("Statistics", s.Statistics), ScreenElem(s));
			return e;
		}

		private static XElement ScreenElem(Session s)
		{
			return new XElement("Screen",
				new XAttribute("rows", Screen3270.Rows), new XAttribute("cols", Screen3270.Cols),
				new XAttribute("cursor", s.screen.cursor), new XAttribute("updateCount", s.hostWriteCount),
				new XAttribute("name", s.screen.name), new XAttribute("locked", s.screen.locked ? "true" : "false"),
				new XAttribute("alarms", s.screen.bellCount),
				new XElement("Text", new XCData(s.screen.DisplayText())),
				new XElement("Fields", s.screen.EncodeFields()));
		}

		private XElement SessionsRoot(bool full)
		{
			return new XElement("Sessions",
				new XAttribute("active", table.Used), new XAttribute("maxAll", table.Allocated),
				new XAttribute("maxStandard", table.Allocated), new XAttribute("serverTicks", Ticks),
				new XAttribute("version", EngineService.Version), new XAttribute("features", 0),
				new XAttribute("listKey", listSeq), new XAttribute("refreshAll", full ? "true" : "false"));
		}

		/// <summary>Bumps the change sequence of every slot whose listed values changed.</summary>
		private void TrackChanges()
		{
			for (int id = 1; id <= table.Allocated; id++) {
				XElement e = SessionElem(id, table.ById(id), false, false);
				e.Element("ConnectIdleSeconds").Remove();
				e.Element("HostIdleSeconds").Remove();
				string sig = e.ToString(), old;
				if (!slotSig.TryGetValue(id, out old) || old != sig) {
					slotSig[id] = sig;
					slotSeq[id] = ++listSeq;
				}
			}
		}

		private XElement List(string[] seg)
		{
			lock (table.Lock) {
				TrackChanges();
				string range = seg.Length > 1 ? seg[1] : "";
				List<int> ids;
				bool activeOnly = seg.Length > 2 && seg[2] == "activeOnly";
				string key = seg.Length > 3 ? seg[3] : "F";
				int since = 0;
				bool full = key == "F" || !int.TryParse(key, out since);
				if (full)
					since = 0;
				if (range.Contains("..")) {
					string[] mm = range.Split(new[] { ".." }, StringSplitOptions.None);
					int min = Math.Max(1, ParseId(mm[0])), max = Math.Min(table.Allocated, ParseId(mm[1]));
					ids = Enumerable.Range(min, Math.Max(0, max - min + 1)).ToList();
				} else
					ids = ParseIds(range).Where(i => i <= table.Allocated).ToList();
				XElement root = SessionsRoot(full);
				foreach (int id in ids) {
					Session s = table.ById(id);
					if (activeOnly && s == null)
						continue;
					if (!full && slotSeq[id] <= since)
						continue;
					root.Add(SessionElem(id, s, !full, false));
				}
				return root;
			}
		}

		private XElement Search(string arg, string type)
		{
			lock (table.Lock) {
				TrackChanges();
				XElement root = SessionsRoot(true);
				string a = arg.ToLower();
				type = type.ToLower();
				foreach (Session s in table.All()) {
					Dictionary<string, string> v = new Dictionary<string, string> {
						{ "user", s.User }, { "pool", s.pool }, { "lu", s.luName }, { "host", s.hostName },
						{ "owner", s.owner }, { "key", s.key }, { "id", s.id.ToString() } };
					bool hit = v.ContainsKey(type) ? (v[type] ?? "").ToLower().Contains(a) : v.Values.Any(x => (x ?? "").ToLower().Contains(a));
					if (hit)
						root.Add(SessionElem(s.id, s, false, false));
				}
				return root;
			}
		}

		private static int QStatus(Session s)
		{
			if (s == null)
				return 0;
			if (s.stopping)
				return 4;
			if (s.screen.name == "SIGNON")
				return 1;
			return s.connections > 0 && s.state == "active" ? 3 : 2;
		}

		/// <summary>qlist: the slot statuses run-length coded as FVServer.SetQList decodes them.</summary>
		private XElement QList()
		{
			lock (table.Lock) {
				StringBuilder sb = new StringBuilder();
				int n = table.Allocated;
				for (int i = 1; i <= n; ) {
					int st = QStatus(table.ById(i)), run = 1;
					while (i + run <= n && QStatus(table.ById(i + run)) == st)
						run++;
					if (run < 3)
						sb.Append(st.ToString()[0], run);
					else if (run <= 27)
						sb.Append((char)('a' + run - 3)).Append(st);
					else
						sb.Append('z').Append(run).Append('z').Append(st);
					i += run;
				}
				return new XElement("QList", new XAttribute("max", n), sb.ToString());
			}
		}

		private XElement ClusterStatus()
		{
			lock (table.Lock) {
				List<Session> all = table.All();
				XElement e = new XElement("ClusterStatus",
					new XAttribute("serverName", Environment.MachineName),
					new XAttribute("serverStatus", table.onHold ? "Hold" : "Active"),
					new XAttribute("activeSessions", all.Count),
					new XAttribute("freeSessions", table.Allocated - all.Count),
					new XAttribute("loanedSessions", 0),
					new XAttribute("clusterReservedSessions", 0),
					new XAttribute("clusterFreeSessions", 0),
					new XAttribute("clusterActiveSessions", 0));
				foreach (IGrouping<string, Session> g in all.Where(s => s.User != "").GroupBy(s => s.User))
					e.Add(new XElement("User", new XAttribute("name", g.Key), new XAttribute("sessions", g.Count()),
						new XAttribute("ids", string.Join(",", g.Select(s => s.id.ToString()).ToArray()))));
				foreach (string pool in all.Where(s => s.pool != null).Select(s => s.pool).Union(table.settings.PoolMax.Keys).Distinct(StringComparer.OrdinalIgnoreCase)) {
					PoolCounts c = engine.GetPoolCounts(pool);
					e.Add(new XElement("Pool", new XAttribute("name", pool), new XAttribute("allocated", c.allocated),
						new XAttribute("active", c.active), new XAttribute("available", c.allocated - c.active), new XAttribute("max", c.max)));
				}
				return e;
			}
		}

		private XElement Config()
		{
			lock (table.Lock) {
				Settings s = table.settings;
				return new XElement("Configuration",
					new XElement("Admin",
						new XElement("allocatedSessions", table.Allocated),
						new XElement("Recording", s.Recording ? "true" : "false"),
						new XElement("RecordingsFolder", s.RecordingsFolder),
						new XElement("Hosts", s.Hosts)),
					new XElement("Server",
						new XElement("Name", Environment.MachineName),
						new XElement("Version", EngineService.Version),
						new XElement("AdminPort", s.AdminPort),
						new XElement("EnginePort", s.EnginePort),
						new XElement("OnHold", table.onHold ? "true" : "false")),
					new XElement("PrintingFolder", s.PrintFolder));
			}
		}

		private XElement SetConfig(string body)
		{
			XDocument d;
			try {
				d = XDocument.Parse(Uri.UnescapeDataString(body ?? ""));
			} catch (Exception e) {
				return Error("setconfig: " + e.Message);
			}
			XElement admin = d.Descendants("Admin").FirstOrDefault();
			if (admin == null)
				return Error("setconfig: no Admin settings");
			lock (table.Lock) {
				Settings s = table.settings;
				foreach (XElement v in admin.Elements()) {
					string t = v.Value.Trim();
					switch (v.Name.LocalName) {
					case "allocatedSessions":
						int n;
						if (!int.TryParse(t, out n) || n < 1)
							return Error("allocatedSessions must be a number above 0");
						table.Resize(n);
						s.AllocatedSessions = table.Allocated;
						Settings.Save(null, "allocatedSessions", table.Allocated);
						break;
					case "Recording":
						s.Recording = t.ToLower() == "true";
						Settings.Save(null, "Recording", s.Recording ? "true" : "false");
						break;
					case "RecordingsFolder":
						Directory.CreateDirectory(t);
						s.RecordingsFolder = t;
						Settings.Save(null, "RecordingsFolder", t);
						break;
					case "Hosts":
						s.Hosts = t;
						Settings.Save(null, "Hosts", t);
						break;
					}
				}
				Log.Write("admin", "configuration changed");
				return Ok();
			}
		}

		private XElement Details(string arg)
		{
			lock (table.Lock) {
				XElement root = new XElement("Details", new XAttribute("serverTicks", Ticks));
				foreach (int id in ParseIds(arg)) {
					Session s = table.ById(id);
					if (s != null)
						root.Add(SessionElem(id, s, false, true));
				}
				return root.HasElements ? root : Error("Session " + arg + " is not active");
			}
		}

		private XElement Command(string cmd, string arg)
		{
			lock (table.Lock) {
				XElement root = new XElement("Results");
				foreach (int id in ParseIds(arg)) {
					if (id > table.Allocated)
						continue;
					Session s = table.ById(id);
					string host = s == null ? null : s.hostName, pool = s == null ? null : s.pool, options = s == null ? null : s.options;
					int rc = RC.OK;
					string text;
					if (cmd != "start" && s != null)
						table.Stop(s);
					if (cmd == "stop")
						text = s == null ? "Not active" : "Stopped";
					else if (cmd == "start" && s != null)
						text = "Already active";
					else {
						Session n;
						rc = table.Start(id, host, pool, options, out n);
						text = rc == RC.OK ? "Started" : rc == RC.RC_ONHOLD ? "The server is on hold" : "Cannot start";
					}
					root.Add(new XElement("Result", new XAttribute("Identifier", id), new XAttribute("rc", rc), text));
				}
				return root;
			}
		}

		private XElement Monitors()
		{
			lock (table.Lock)
				return new XElement("Monitors", new XAttribute("serverTicks", Ticks), table.All().Select(s => MonitorHead(s)));
		}

		private static XElement MonitorHead(Session s)
		{
			return new XElement("Monitor", new XAttribute("Identifier", s.id), new XAttribute("key", s.key),
				new XAttribute("user", s.User), new XAttribute("state", s.state),
				new XAttribute("screenName", s.screen.name), new XAttribute("updateCount", s.hostWriteCount));
		}

		private XElement MonitorElem(Session s)
		{
			string[] pm = { "Key", s.key, "User", s.User, "Host", s.hostName, "LU", s.luName, "Pool", s.pool ?? "",
				"Owner", s.owner ?? "", "Application", s.application ?? "", "Connections", s.connections.ToString(),
				"Started", s.started.ToString("yyyy-MM-dd HH:mm:ss"), "Statistics", s.Statistics };
			XElement parms = new XElement("Parameters");
			for (int i = 0; i < pm.Length; i += 2)
				parms.Add(new XElement("Pm", new XAttribute("name", pm[i]), pm[i + 1]));
			XElement m = MonitorHead(s);
			m.Add(new XElement("MonitorInfo", parms, new XElement("StateHistory", s.stateHistory.Select(h => new XElement("State", h)))));
			m.Add(ScreenElem(s));
			return m;
		}

		private XElement Monitor(string arg, NameValueCollection nv)
		{
			int since = nv["since"] == null ? -1 : ParseId(nv["since"]);
			int wait = Math.Min(30000, Math.Max(0, nv["wait"] == null ? 0 : ParseId(nv["wait"])));
			int start = Environment.TickCount;
			lock (table.Lock) {
				Session s = table.ById(ParseId(arg));
				while (s != null && !s.stopping && since >= 0 && s.hostWriteCount <= since && Session.Since(start) < wait)
					System.Threading.Monitor.Wait(table.Lock, wait - Session.Since(start));
				if (s == null || s.stopping)
					return Error("Session " + arg + " is not active");
				return MonitorElem(s);
			}
		}

		private XElement SendKeys(string arg, NameValueCollection nv)
		{
			lock (table.Lock) {
				Session s = table.ById(ParseId(arg));
				if (s == null)
					return Error("Session " + arg + " is not active");
				foreach (string f in nv.GetValues("f") ?? new string[0]) {
					// row,col,len=value
					int eq = f.IndexOf('=');
					string[] p = (eq < 0 ? f : f.Substring(0, eq)).Split(',');
					if (p.Length < 3 || eq < 0)
						return Error("Bad field " + f);
					int off = ParseId(p[0]) * Screen3270.Cols + ParseId(p[1]);
					int rc = s.screen.SetText(off, f.Substring(eq + 1), ParseId(p[2]));
					if (rc == RC.OK)
						rc = s.screen.SetMDTAt(off);
					if (rc != RC.OK)
						return Error("Field " + f + ": rc " + rc);
				}
				int krc = s.PutKeys(nv["keys"] ?? "");
				if (krc != RC.OK)
					return Error("Keys refused: rc " + krc);
				return new XElement("Result", new XAttribute("rc", krc), new XAttribute("updateCount", s.hostWriteCount), "OK");
			}
		}

		private XElement Connect(string host, string options)
		{
			ConnectRequest r = new ConnectRequest();
			r.hostName = host;
			r.options = options;
			r.application = "admin";
			EngineResult er = engine.Connect(r);
			if (er.rc != RC.OK)
				return Error(er.message);
			lock (table.Lock)
				return MonitorElem(table.Find(er.session.sessionKey));
		}

		private string RecFolder(string recfolder)
		{
			return string.IsNullOrEmpty(recfolder) ? table.settings.RecordingsFolder : recfolder;
		}

		private static string RecDate(DateTime d)
		{
			return d.ToString("MM/dd/yyyy hh:mm:ss", CultureInfo.InvariantCulture) + (d.Hour < 12 ? " a" : " p");
		}

		private XElement ListRecs(string recfolder)
		{
			string folder = RecFolder(recfolder);
			if (!Directory.Exists(folder))
				return Error("Recordings folder " + folder + " not found");
			return new XElement("Recordings", new XAttribute("folder", folder),
				new DirectoryInfo(folder).GetFiles("*.rec").OrderBy(f => f.Name).Select(f => new XElement("File",
					new XAttribute("name", f.Name), new XAttribute("size", f.Length),
					new XAttribute("created", RecDate(f.CreationTime)), new XAttribute("modified", RecDate(f.LastWriteTime)))));
		}

		private string RecPath(string name, string recfolder)
		{
			if (string.IsNullOrEmpty(name) || Path.GetFileName(name) != name || !name.ToLower().EndsWith(".rec"))
				return null;
			return Path.Combine(RecFolder(recfolder), name);
		}

		private XElement ViewRec(string name, string form, string recfolder)
		{
			if (form != "text")
				return Error("viewrec: only the text form is served");
			string p = RecPath(name, recfolder);
			if (p == null)
				return Error("Bad recording name " + name);
			if (!File.Exists(p))
				return new XElement("Recording", new XAttribute("name", name), new XElement("Lines"));
			lock (table.Lock)    // sessions write their recordings under this lock
				return XElement.Load(p);
		}

		private XElement SetRecInfo(string name, string ts, string body)
		{
			string p = RecPath(name, null);
			if (p == null)
				return Error("Bad recording name " + name);
			XElement info;
			try {
				info = XElement.Parse(body ?? "");
			} catch (Exception e) {
				return Error("setrecinfo: " + e.Message);
			}
			Func<string, string> field = id => info.Elements("Field").Where(f => (string)f.Attribute("id") == id).Select(f => f.Value).FirstOrDefault() ?? "";
			lock (table.Lock) {
				if (!Recorder.SetInfo(p, ts, new[] { field("name"), field("shortDesc"), field("idScn"), field("longDesc") }))
					return Error("No screen " + ts + " in recording " + name);
			}
			return Ok();
		}
	}
}
