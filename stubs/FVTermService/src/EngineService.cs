// Stand-in for the engine side of the emulation service "FlyToolsSvr", which ValvoRa's native half reached
// through shared memory and named events: the object the service publishes over .NET Remoting
// (FVTermLink.IFVTermEngine, see stubs/FVTermLink/src/IFVTermEngine.cs for the contract it follows).
using System;
using System.IO;
using System.Text;
using System.Threading;
using FVTermLink;

namespace FVTermService
{
	/// <summary>
	/// Serves remote callers by reading and changing a shared session table, with nearly every
	/// method taking table.Lock before it looks a session up by key. Connect attaches to an
	/// existing session when a key or the monitor/sendonly mode is given, otherwise reuses an
	/// available session of the requested pool unless the options hold "newsession:yes", and
	/// otherwise starts a new one through the table. Disconnect drops a connection and then stops
	/// the session, returns it to its pool, or reserves it. WaitForUpdate waits on the same lock
	/// until the host write count passes the caller's count, a macro request newly appears, the
	/// session stops, or time runs out; SignalMacroRequest wakes those waiters. File transfers copy
	/// files between the transfer root folders and a host data folder, recording the outcome in the
	/// session's transfer state.
	/// </summary>
	public class EngineService : MarshalByRefObject, IFVTermEngine
	{
		public const string Version = "FVTermService stand-in 1.0";
		private SessionTable table;

		public EngineService(SessionTable table)
		{
			this.table = table;
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public ServerInfo GetServerInfo()
		{
			lock (table.Lock) {
				ServerInfo i = new ServerInfo();
				i.allocatedSessions = table.Allocated;
				i.availableSessions = table.Allocated - table.Used;
				i.onHold = table.onHold;
				i.features = 0;
				i.pooledLicenses = 0;
				i.xferRootFolder = table.settings.XferRootFolder;
				i.version = Version;
				return i;
			}
		}

		public EngineResult Connect(ConnectRequest req)
		{
			EngineResult r = new EngineResult();
			string mode = (req.mode ?? "").ToLower();
			string options = req.options ?? "";
			lock (table.Lock) {
				Session s = null;
				if (mode == "monitor" || mode == "sendonly" || !string.IsNullOrEmpty(req.sessionKey)) {
					s = table.Find(req.sessionKey);
					if (s == null) {
						r.rc = RC.RC_NOSESSION;
						r.message = "No session with key " + req.sessionKey;
						return r;
					}
					s.newSession = false;
					if (mode != "monitor" && mode != "sendonly")
						s.SetState("active");
				} else {
					bool fresh = options.ToLower().Contains("newsession:yes");
					if (!string.IsNullOrEmpty(req.pool) && !fresh)
						foreach (Session p in table.PoolSessions(req.pool))
							if (p.state == "available") {
								s = p;
								s.newSession = false;
								s.SetState("active");
								break;
							}
					if (s == null) {
						r.rc = table.Start(0, req.hostName, req.pool, options, out s);
						if (r.rc == RC.RC_TABLEFULL && !string.IsNullOrEmpty(req.pool))
							r.rc = RC.RC_NOTAVAILABLE;
						if (r.rc != RC.OK) {
							r.message = r.rc == RC.RC_ONHOLD ? "The server is on hold" : r.rc == RC.RC_NOTAVAILABLE ? "No session available in pool " + req.pool
								: r.rc == RC.RC_NOHOST ? "No host " + req.hostName : "The session table is full";
							return r;
						}
					}
				}
				if (mode != "monitor" && mode != "sendonly") {
					if (req.owner != null) s.owner = req.owner;
					if (req.application != null) s.application = req.application;
					if (req.userLocation != null) s.userLocation = req.userLocation;
					string lu = !string.IsNullOrEmpty(req.luName) ? req.luName : Option(options, "luName");
					if (!string.IsNullOrEmpty(lu)) s.luName = lu;
					if (!string.IsNullOrEmpty(req.sessionType)) s.sessionType = req.sessionType;
					if (req.options != null && !s.newSession) s.options = req.options;
				}
				s.connections++;
				s.connectCount++;
				s.lastActivityTick = Environment.TickCount;
				r.rc = RC.OK;
				r.session = s.Info();
				return r;
			}
		}

		/// <summary>The value of one "name:value" pair of the ';'-separated session options (null if absent).</summary>
		private static string Option(string options, string name)
		{
			foreach (string pair in options.Split(';')) {
				int colon = pair.IndexOf(':');
				if (colon > 0 && string.Equals(pair.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
					return pair.Substring(colon + 1).Trim();
			}
			return null;
		}

		public int Disconnect(string key, string mode)
		{
			mode = (mode ?? "").ToLower();
			lock (table.Lock) {
				Session s = table.Find(key);
				if (mode == "switch" || mode == "@x-a") {
					if (s != null && s.connections > 0)
						s.connections--;
					return RC.OK;
				}
				if (s == null)
					return RC.RC_NOSESSION;
				if (s.connections > 0)
					s.connections--;
				if (mode != "reserve" && mode != "release" && mode != "stop")
					mode = s.pool != null ? "release" : "stop";
				if (mode == "stop")
					table.Stop(s);
				else if (mode == "release" && s.pool != null)
					s.SetState("available");
				else
					s.SetState("reserved");
				return RC.OK;
			}
		}

		public bool CheckKey(string key, ref string message)
		{
			lock (table.Lock) {
				if (table.Find(key) != null)
					return true;
				message = string.IsNullOrEmpty(key) ? "No session key given" : "Session " + key + " does not exist (it ended or was never started)";
				return false;
			}
		}

		public SessionInfo GetSession(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				return s == null ? null : s.Info();
			}
		}

		public ScreenSnapshot GetScreen(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				return s == null ? null : s.Snapshot();
			}
		}

		public int PutKeys(string key, string keys)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				return s == null ? RC.RC_NOSESSION : s.PutKeys(keys ?? "");
			}
		}

		public int SetText(string key, int offset, string text, int length)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				return s == null ? RC.RC_NOSESSION : s.screen.SetText(offset, text ?? "", length);
			}
		}

		public int SetMDT(string key, int offset)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return RC.RC_NOSESSION;
				return offset < 0 || offset >= Screen3270.Size ? RC.RC_BADOFFSET : s.screen.SetMDTAt(offset);
			}
		}

		public int MoveCursor(string key, int offset)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return RC.RC_NOSESSION;
				if (offset < 0 || offset >= Screen3270.Size)
					return RC.RC_BADOFFSET;
				s.screen.cursor = offset;
				return RC.OK;
			}
		}

		public int WaitForUpdate(string key, int sinceWriteCount, int maxMs)
		{
			if (maxMs < 0 || maxMs > 60000)
				maxMs = 60000;
			int start = Environment.TickCount;
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return RC.WFU_NONE;
				if (sinceWriteCount < 0)
					sinceWriteCount = Math.Max(s.aidWriteCount, s.prevReadCount);
				bool macro = s.macroRequestReady;
				while (true) {
					if (s.stopping)
						return RC.WFU_CANCELLED;
					if (s.hostWriteCount > sinceWriteCount || (s.macroRequestReady && !macro))
						return RC.WFU_CHANGED;
					int left = maxMs - Session.Since(start);
					if (left <= 0)
						return RC.WFU_TIMEOUT;
					Monitor.Wait(table.Lock, left);
				}
			}
		}

		public int KeepAlive(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return RC.RC_NOSESSION;
				s.lastActivityTick = Environment.TickCount;
				return RC.OK;
			}
		}

		public void LogText(string key, string category, string text)
		{
			Log.Write(key, category, text);
		}

		public string GetSessionUser(string key, ref string hostName)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return null;
				hostName = s.hostName;
				return s.User;
			}
		}

		public bool SetSessionUser(string key, string user)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return false;
				s.user = user;
				return true;
			}
		}

		public int SetSessionInfo(string key, string name, string value)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return RC.RC_NOSESSION;
				bool off = (value ?? "").ToLower() == "false";
				switch (name) {
				case "owner": s.owner = value; break;
				case "application": s.application = value; break;
				case "userLocation": s.userLocation = value; break;
				case "luName": s.luName = value; break;
				case "cookieName": s.cookieName = value; break;
				case "prevReadCount": int.TryParse(value, out s.prevReadCount); break;
				case "printFilesReady": if (off) s.printFilesReadyCleared = true; break;
				case "xferSendReady": if (off) s.xferSendReady = false; break;
				case "xferReceiveReady": if (off) s.xferReceiveReady = false; break;
				case "xferInfoAvailable": if (off) s.xferInfoCleared = true; break;
				case "macroRequestReady": if (off) s.macroRequestReady = false; break;
				default: return RC.RC_BADKEY;
				}
				return RC.OK;
			}
		}

		public string GetSessionFolder(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				return s == null ? null : s.sessionFolder;
			}
		}

		public void SetSessionFolder(string key, string folder)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s != null)
					s.sessionFolder = folder;
			}
		}

		public string GetSessionPrintFolder(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return null;
				Directory.CreateDirectory(s.printFolder);
				return s.printFolder;
			}
		}

		public string StartSessionPrint(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return "No session with key " + key;
				try {
					Directory.CreateDirectory(s.printFolder);
					string path;
					do
						path = Path.Combine(s.printFolder, "FVP" + (++s.printJobs).ToString("0000"));
					while (Directory.GetFiles(s.printFolder, Path.GetFileName(path) + ".*").Length > 0);
					s.printJob = path;
					s.printServerActive = true;
					return path;
				} catch (Exception e) {
					return "No print job: " + e.Message;
				}
			}
		}

		public int EndSessionPrint(string key, string type)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return RC.RC_NOSESSION;
				// Finished print files are "<job>.fvp": the web app serves only *.fvp URLs (012 FVPrintHandler).
				if (s.printJob != null && File.Exists(s.printJob + ".tmp")) {
					File.Move(s.printJob + ".tmp", s.printJob + ".fvp");
					Log.Write(key, "print", Path.GetFileName(s.printJob) + ".fvp ended (" + type + ")");
				}
				s.printJob = null;
				s.printFilesReadyCleared = false;
				return RC.OK;
			}
		}

		private string XferPath(string file, string sub)
		{
			return Path.IsPathRooted(file) ? file : Path.Combine(Path.Combine(table.settings.XferRootFolder, sub), file);
		}

		private string HostDataSet(string hostFile)
		{
			StringBuilder sb = new StringBuilder();
			foreach (char c in (hostFile ?? "").Trim('\'').ToUpper())
				sb.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
			return Path.Combine(table.settings.HostDataFolder, sb.ToString());
		}

		/// <summary>ind$file transfer between the transfer folders and the simulated host's data sets.</summary>
		private string Transfer(string key, bool send, string hostFile, string pcFile)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return "No session with key " + key;
				string pc = XferPath(pcFile ?? "", send ? "xfersTo" : "xfersFrom");
				string ds = HostDataSet(hostFile);
				string from = send ? pc : ds, to = send ? ds : pc;
				s.xfer = new XferState();
				s.xfer.type = 1;
				s.xfer.fileName = send ? pcFile : hostFile;
				s.xferInfoCleared = false;
				if (string.IsNullOrEmpty(hostFile) || !File.Exists(from)) {
					s.xfer.status = send ? 4 : 8;
					s.xfer.message = "Transfer failed: " + (send ? "file " + pcFile : "data set " + hostFile) + " not found";
					return s.xfer.message;
				}
				try {
					Directory.CreateDirectory(Path.GetDirectoryName(to));
					File.Copy(from, to, true);
				} catch (Exception e) {
					s.xfer.status = send ? 4 : 8;
					s.xfer.message = "Transfer failed: " + e.Message;
					return s.xfer.message;
				}
				s.xfer.fileSize = s.xfer.transferred = new FileInfo(to).Length;
				s.xfer.status = send ? 3 : 7;
				s.xfer.message = "OK " + s.xfer.transferred + " bytes " + (send ? "sent to " + hostFile : "received from " + hostFile);
				if (!send) {
					s.xferReceiveReady = true;
					s.xferReceiveFileName = pcFile;
				}
				return s.xfer.message;
			}
		}

		public string Send3270File(string key, string hostFile, string pcFile, string options)
		{
			return Transfer(key, true, hostFile, pcFile);
		}

		public string Receive3270File(string key, string hostFile, string pcFile, string options)
		{
			return Transfer(key, false, hostFile, pcFile);
		}

		public bool XferSendFileReady(string key, string fileName)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null || string.IsNullOrEmpty(fileName) || !File.Exists(XferPath(fileName, "xfersTo")))
					return false;
				s.xferSendReady = true;
				s.xferSendFileName = fileName;
				return true;
			}
		}

		public XferState GetXferInfo(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				return s == null ? null : s.xfer;
			}
		}

		public string EndFileXfer(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return "";
				string text = s.xfer.message ?? "";
				s.xfer = new XferState();
				return text;
			}
		}

		public int SignalMacroRequest(string key)
		{
			lock (table.Lock) {
				Session s = table.Find(key);
				if (s == null)
					return RC.RC_NOSESSION;
				s.macroRequestReady = true;
				Monitor.PulseAll(table.Lock);
				return RC.OK;
			}
		}

		public PoolCounts GetPoolCounts(string pool)
		{
			lock (table.Lock) {
				PoolCounts c = new PoolCounts();
				foreach (Session s in table.PoolSessions(pool)) {
					c.allocated++;
					if (s.state != "available")
						c.active++;
				}
				int max;
				c.max = table.settings.PoolMax.TryGetValue(pool ?? "", out max) ? max : 0;
				return c;
			}
		}

		public int SetPoolMax(string pool, int max)
		{
			lock (table.Lock) {
				table.settings.PoolMax[pool ?? ""] = max;
				Settings.Save("Pools", pool ?? "", max);
				return RC.OK;
			}
		}
	}
}
