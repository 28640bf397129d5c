// Stand-in for one terminal session of the emulation service "FlyToolsSvr": its key and slot in the
// session table, the connection values the callers set, its 3270 screen with the simulated host behind
// it, counters, user, pool, print jobs, file transfer state and its recording. Every member is used under
// the session table's lock (SessionTable.Lock).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using FVTermLink;

namespace FVTermService
{
	public class Session
	{
		public int id;                  // slot number 1..allocatedSessions (the admin API's Identifier)
		public string key;
		public string state = "active"; // active, reserved, available
		public string hostName, pool, owner, application, userLocation, luName, cookieName, sessionType, options;
		public string user;             // SetSessionUser's value
		public string sessionFolder;
		public DateTime started = DateTime.Now;
		public int lastActivityTick, lastHostWriteTick, lastKeyTick;
		public int hostWriteCount, aidWriteCount, prevReadCount, screenChanges, connectCount, connections, keyCount, hardErrors, softErrors;
		public bool newSession = true, macroRequestReady, stopping;
		public Screen3270 screen = new Screen3270();
		public SimHost host;
		public Recorder recorder;
		public List<string> stateHistory = new List<string>();
		public object tableLock;        // SessionTable.Lock: pulsed on each host write

		public bool printServerActive, printFilesReadyCleared;
		public string printFolder, printJob;
		public int printJobs;

		public XferState xfer = new XferState();
		public bool xferSendReady, xferReceiveReady, xferInfoCleared;
		public string xferSendFileName, xferReceiveFileName;

		public Session(int id, string key, string hostName)
		{
			this.id = id;
			this.key = key;
			this.hostName = string.IsNullOrEmpty(hostName) ? "default" : hostName;
			host = new SimHost(screen, this.hostName);
			lastActivityTick = lastHostWriteTick = lastKeyTick = Environment.TickCount;
			SetState("active");
		}

		public void SetState(string s)
		{
			state = s;
			stateHistory.Add(DateTime.Now.ToString("HH:mm:ss") + " " + s);
			if (stateHistory.Count > 20)
				stateHistory.RemoveAt(0);
		}

		public static int Since(int tick)
		{
			return (int)Math.Max(0, (uint)(Environment.TickCount - tick));
		}

		/// <summary>The host wrote a screen.</summary>
		public void HostWrote(string previousName)
		{
			hostWriteCount++;
			if (screen.name != previousName)
				screenChanges++;
			if (host.message.Contains("E "))
				softErrors++;
			lastHostWriteTick = lastActivityTick = Environment.TickCount;
			screen.locked = false;
			if (recorder != null)
				recorder.Screen(screen);
			System.Threading.Monitor.PulseAll(tableLock);
		}

		public void StartHost(Settings settings)
		{
			if (settings.Recording || (options ?? "").ToLower().Contains("record:yes")) {
				string name = hostName + "_S" + id.ToString("000") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".rec";
				recorder = new Recorder(settings.RecordingsFolder, name, hostName, id);
			}
			host.Start();
			HostWrote("");
		}

		public string User
		{
			get
			{
				if (!string.IsNullOrEmpty(user))
					return user;
				if (host.userID != "")
					return host.userID;
				return userLocation ?? "";
			}
		}

		/// <summary>
		/// Types keys and mnemonics (FVTermLink contract, PutKeys); an AID key makes the host answer.
		/// </summary>
		public int PutKeys(string keys)
		{
			lastActivityTick = lastKeyTick = Environment.TickCount;
			for (int i = 0; i < keys.Length; i++) {
				int rc;
				char c = keys[i];
				if (c == '[' && i + 1 < keys.Length && keys[i + 1] == '[') {
					rc = screen.Type('[');
					i++;
				} else if (c == '[') {
					int end = keys.IndexOf(']', i);
					if (end < 0)
						return RC.RC_BADKEY;
					string k = keys.Substring(i + 1, end - i - 1).Replace(" ", "").ToLower();
					i = end;
					rc = IsAid(k) ? Aid(k) : screen.Edit(k);
				} else
					rc = screen.Type(c);
				keyCount++;
				if (rc != RC.OK) {
					hardErrors++;
					return rc;
				}
			}
			return RC.OK;
		}

		public static bool IsAid(string k)
		{
			int n;
			return k == "enter" || k == "clear"
				|| (k.StartsWith("pf") && int.TryParse(k.Substring(2), out n) && n >= 1 && n <= 24)
				|| (k.StartsWith("pa") && int.TryParse(k.Substring(2), out n) && n >= 1 && n <= 3);
		}

		public int Aid(string k)
		{
			if (screen.locked)
				return RC.RC_LOCKED;
			screen.locked = true;
			macroRequestReady = false;
			aidWriteCount = hostWriteCount;
			if (recorder != null)
				recorder.Changes(screen, "[" + k + "]");
			string before = screen.name;
			host.Aid(k);
			HostWrote(before);
			return RC.OK;
		}

		public string Statistics
		{
			get { return "keys=" + keyCount + ";writes=" + hostWriteCount + ";screens=" + screenChanges + ";connects=" + connectCount + ";errors=" + hardErrors + ";warnings=" + softErrors; }
		}

		public bool PrintFilesReady
		{
			get
			{
				if (printFilesReadyCleared || printFolder == null || !Directory.Exists(printFolder))
					return false;
				foreach (string f in Directory.GetFiles(printFolder))
					if (!f.EndsWith(".tmp"))
						return true;
				return false;
			}
		}

		public SessionInfo Info()
		{
			SessionInfo i = new SessionInfo();
			i.sessionKey = key;
			i.state = state;
			i.hostName = hostName;
			i.luName = luName;
			i.pool = pool;
			i.owner = owner;
			i.application = application;
			i.user = User;
			i.userLocation = userLocation;
			i.cookieName = cookieName;
			i.sessionType = sessionType;
			i.options = options;
			i.newSession = newSession;
			i.started = started;
			i.idleMs = Since(lastActivityTick);
			i.hostIdleMs = Since(lastHostWriteTick);
			i.hostWriteCount = hostWriteCount;
			i.connections = connections;
			i.macroRequestReady = macroRequestReady;
			i.printServerActive = printServerActive;
			i.printFilesReady = PrintFilesReady;
			i.printFolder = printFolder;
			i.xferSendReady = xferSendReady;
			i.xferReceiveReady = xferReceiveReady;
			i.xferInfoAvailable = xfer.status != 0 && !xferInfoCleared;
			i.xferSendFileName = xferSendFileName;
			i.xferReceiveFileName = xferReceiveFileName;
			i.statistics = Statistics;
			return i;
		}

		public ScreenSnapshot Snapshot()
		{
			ScreenSnapshot s = new ScreenSnapshot();
			s.rows = Screen3270.Rows;
			s.cols = Screen3270.Cols;
			s.text = new string(screen.text);
			s.attrs = screen.AttrMap();
			s.fields = screen.Fields();
			s.cursorOffset = screen.cursor;
			s.hostWriteCount = hostWriteCount;
			s.prevReadCount = prevReadCount;
			s.bellCount = screen.bellCount;
			s.msgWaiting = false;
			s.keyboardLocked = screen.locked;
			s.formatted = screen.Formatted;
			s.screenName = screen.name;
			s.screenID = screen.id;
			s.msSinceLastKey = Since(lastKeyTick);
			s.altCodePage = 0;
			return s;
		}
	}
}
