using System;
using System.Threading;
using System.Runtime.InteropServices;
using FVTermLink;

namespace ValvoRa
{
	public partial class HostConnection
	{
		private string MyOwner;
		private string MyApplication;
		private string MyCookieName;
		private string MyLUName;
		private int MyReadySilence;
		private bool fConnected;
		private bool fNewSession;
		private bool fIgnoreEmptyBuffers;
		private DateTime connectedAt;
		private HostScreen pScreen;

		/// <summary>
		/// A new connection is owned by ".NET" until a caller names the user.
		/// </summary>
		public HostConnection()
		{
			MyOwner = ".NET";
			MyConnectRetryDelay = 200;
		}

		internal unsafe _WHCONTEXT* Context
		{
			get { return pWHContext; }
		}

		/// <summary>
		/// The engine object of the emulation service; every session call goes through it.
		/// </summary>
		internal static IFVTermEngine Engine
		{
			get
			{
				CheckSIA();
				return EngineLink.Engine;
			}
		}

		/// <summary>
		/// The text of an engine return code, as the native library words it.
		/// </summary>
		internal static unsafe string RCText(int rc)
		{
			return Marshal.PtrToStringAnsi(new IntPtr(Module1.GetHLRCText((ushort)rc)));
		}

		/// <summary>
		/// A failure to reach the service becomes the same SCException as a bad return code.
		/// </summary>
		internal static SCException EngineError(string when, Exception e)
		{
			if (e is SCException)
				return (SCException)e;
			return new SCException("Screen Integration Error during " + when + " (" + RCText(RC.RC_NOSERVICE) + ")", e);
		}

		private SessionInfo Info(string when)
		{
			if (!fConnected)
				NotConnected(when);
			SessionInfo si;
			try {
				si = Engine.GetSession(MySessionKey);
			} catch (Exception e) {
				throw EngineError("HostConnection." + when, e);
			}
			if (si == null)
				HLLExcept(when, RC.RC_NOSESSION);
			return si;
		}

		internal void SetInfo(string name, string value)
		{
			if (!fConnected)
				return;
			try {
				Engine.SetSessionInfo(MySessionKey, name, value);
			} catch (Exception e) {
				throw EngineError("HostConnection." + name, e);
			}
		}

		public void connect()
		{
			connect("");
		}

		/// <summary>
		/// Attaches to a session of the service: the one named by sessionKey, an available one of
		/// sessionPool, or a new one on hostName. A failed attempt is repeated connectRetries times,
		/// connectRetryDelay milliseconds apart.
		/// </summary>
		public unsafe void connect(string mode)
		{
			if (fConnected)
				disconnect("@x-a");
			ConnectRequest req = new ConnectRequest();
			req.mode = mode == null ? "" : mode.ToLower();
			req.sessionKey = MySessionKey;
			req.hostName = MyHostName;
			req.pool = MyPool;
			req.options = MySessionOptions;
			req.owner = MyOwner;
			req.application = MyApplication;
			req.userLocation = MySessionUserLocation;
			req.luName = MyLUName;
			req.sessionType = MySessionType;
			req.port = MySessionPort;
			req.sessionHost = MySessionHost;

			EngineResult res = null;
			Exception failure = null;
			for (int tries = 0; ; tries++) {
				try {
					res = Engine.Connect(req);
					failure = null;
				} catch (Exception e) {
					res = null;
					failure = e;
				}
				if (res != null && res.rc == RC.OK)
					break;
				if (tries >= MyConnectRetries) {
					if (failure != null)
						throw EngineError("HostConnection.connect", failure);
					throw new SCException(HLLError("connect", (ushort)res.rc) + (res.message != null ? ": " + res.message : ""));
				}
				Thread.Sleep(MyConnectRetryDelay > 0 ? MyConnectRetryDelay : 200);
			}

			SessionInfo si = res.session;
			MySessionKey = si.sessionKey;
			MyPool = si.pool;
			MyHostName = si.hostName;
			MyLUName = si.luName;
			MySessionType = si.sessionType;
			if (si.userLocation != null)
				MySessionUserLocation = si.userLocation;
			MyCookieName = si.cookieName;
			if (si.owner != null && req.mode != "monitor" && req.mode != "sendonly")
				MyOwner = si.owner;
			fNewSession = si.newSession;
			connectedAt = si.started;
			fSessionMonitor = req.mode == "monitor";
			fSessionSendOnly = req.mode == "sendonly";
			fSessionEntry = req.mode == "termentry";
			if (pWHContext == null)
				pWHContext = Module1.InitThreadHLContext(0);
			IntPtr app = Marshal.StringToHGlobalAnsi(MyApplication);
			appID = Module1.GetAppID((sbyte*)app.ToPointer());
			Marshal.FreeHGlobal(app);
			pScreen = null;
			fConnected = true;
		}

		public void disconnect()
		{
			disconnect("");
		}

		/// <summary>
		/// Leaves the session: "reserve" keeps it for its key, "release" gives a pooled session back
		/// to its pool, "stop" ends it, "switch" and "@x-a" (and any leave of a monitoring or send-only
		/// connection) only detach this connection. Without a
		/// connection there is nothing to leave.
		/// </summary>
		public void disconnect(string mode)
		{
			if (!fConnected)
				return;
			// A monitoring or send-only connection never owns the session: it only detaches.
			string how = fSessionMonitor || fSessionSendOnly ? "@x-a" : mode == null ? "" : mode.ToLower();
			fConnected = false;
			pScreen = null;
			int rc;
			try {
				rc = Engine.Disconnect(MySessionKey, how);
			} catch (Exception e) {
				if (how == "@x-a")
					return;
				throw EngineError("HostConnection.disconnect", e);
			}
			if (rc != RC.OK && how != "@x-a")
				HLLExcept("disconnect", (ushort)rc);
		}

		public bool connected
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fConnected; }
		}

		public HostScreen getScreen()
		{
			if (!fConnected)
				NotConnected("getScreen");
			if (pScreen == null)
				pScreen = new HostScreen(this);
			return pScreen;
		}

		public void keepAlive()
		{
			if (!fConnected)
				NotConnected("keepAlive");
			int rc;
			try {
				rc = Engine.KeepAlive(MySessionKey);
			} catch (Exception e) {
				throw EngineError("HostConnection.keepAlive", e);
			}
			if (rc != RC.OK)
				HLLExcept("keepAlive", (ushort)rc);
		}

		/// <summary>
		/// Writes one line to the service's log; a log line that cannot be written is dropped.
		/// </summary>
		public void logText(string category, string text)
		{
			try {
				Engine.LogText(MySessionKey, category, text);
			} catch (Exception) {
			}
		}

		public string owner
		{
			get { return MyOwner; }
			set { MyOwner = value; SetInfo("owner", value); }
		}

		public string application
		{
			get { return MyApplication; }
			set { MyApplication = value; SetInfo("application", value); }
		}

		/// <summary>
		/// Where the session's user connects from, as the session holds it; "" when nobody set it.
		/// </summary>
		public string sessionUserLocation
		{
			get { return MySessionUserLocation ?? ""; }
			set { MySessionUserLocation = value; SetInfo("userLocation", value); }
		}

		/// <summary>
		/// The web client's name for the session, as the session holds it; its key while nobody named it.
		/// </summary>
		public string sessionCookieName
		{
			get { return MyCookieName ?? MySessionKey; }
			set { MyCookieName = value; SetInfo("cookieName", value); }
		}

		public string hostLUName
		{
			get { return MyLUName; }
			set { MyLUName = value; SetInfo("luName", value); }
		}

		public bool newSession
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fNewSession; }
		}

		public bool ignoreEmptyBuffers
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fIgnoreEmptyBuffers; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { fIgnoreEmptyBuffers = value; }
		}

		/// <summary>
		/// Milliseconds of host silence a script waits for before it treats the screen as ready.
		/// </summary>
		public int readySilence
		{
			get { return MyReadySilence; }
			set { MyReadySilence = value; }
		}

		public string sessionStatistics
		{
			get { return Info("sessionStatistics").statistics; }
		}

		/// <summary>
		/// Milliseconds since the session started.
		/// </summary>
		public int timeElapsed
		{
			get { return (int)(DateTime.Now - Info("timeElapsed").started).TotalMilliseconds; }
		}

		/// <summary>
		/// Milliseconds since the host last wrote to the screen.
		/// </summary>
		public int hostIdleTime
		{
			get { return Info("hostIdleTime").hostIdleMs; }
		}

		/// <summary>
		/// Free places in the session table; -1 while the service is not there.
		/// </summary>
		public int availableSessions
		{
			get { ServerInfo si = ServerOrNull(); return si == null ? -1 : si.availableSessions; }
		}

		/// <summary>
		/// The licences for pooled sessions; the service holds none (and none while it is not there).
		/// </summary>
		public int sessionPooledLicenses
		{
			get { ServerInfo si = ServerOrNull(); return si == null ? 0 : si.pooledLicenses; }
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool setSSHUser(string UserID, string password)
		{
			MySessionSSHUser = UserID;
			MySessionSSHPW = password;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool setSSHKey(string key, string passPhrase)
		{
			MySessionSSHKey = key;
			MySessionPassPhrase = passPhrase;
			return true;
		}

		// Session printing
		public bool printServerActive
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Info("printServerActive").printServerActive; }
		}

		public bool printFilesReady
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Info("printFilesReady").printFilesReady; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { SetInfo("printFilesReady", value ? "true" : "false"); }
		}

		public string sessionPrintFolder
		{
			get { return GetSessionPrintFolder(MySessionKey); }
		}

		/// <summary>
		/// Starts a print job and returns its file path without extension, or a text starting with
		/// "No" when no job could be started.
		/// </summary>
		public string StartSessionPrint()
		{
			if (!fConnected)
				return "No session connected";
			try {
				return Engine.StartSessionPrint(MySessionKey);
			} catch (Exception e) {
				throw EngineError("HostConnection.StartSessionPrint", e);
			}
		}

		public void EndSessionPrint(string printType)
		{
			if (!fConnected)
				NotConnected("EndSessionPrint");
			int rc;
			try {
				rc = Engine.EndSessionPrint(MySessionKey, printType);
			} catch (Exception e) {
				throw EngineError("HostConnection.EndSessionPrint", e);
			}
			if (rc != RC.OK)
				HLLExcept("EndSessionPrint", (ushort)rc);
		}

		// Server macros
		public bool macroRequestReady
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Info("macroRequestReady").macroRequestReady; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { SetInfo("macroRequestReady", value ? "true" : "false"); }
		}

		public void signalMacroRequest()
		{
			if (!fConnected)
				NotConnected("signalMacroRequest");
			try {
				Engine.SignalMacroRequest(MySessionKey);
			} catch (Exception e) {
				throw EngineError("HostConnection.signalMacroRequest", e);
			}
		}

		// 3270 file transfer
		public bool xferInfoAvailable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Info("xferInfoAvailable").xferInfoAvailable; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { SetInfo("xferInfoAvailable", value ? "true" : "false"); }
		}

		public bool xferReceiveReady
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Info("xferReceiveReady").xferReceiveReady; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { SetInfo("xferReceiveReady", value ? "true" : "false"); }
		}

		public bool xferSendReady
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Info("xferSendReady").xferSendReady; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { SetInfo("xferSendReady", value ? "true" : "false"); }
		}

		public string xferReceiveFileName
		{
			get { return Info("xferReceiveFileName").xferReceiveFileName; }
		}

		public string xferSendFileName
		{
			get { return Info("xferSendFileName").xferSendFileName; }
		}

		public XferStatus XferStatus
		{
			get
			{
				XferState xs = GetXferState("XferStatus");
				return xs == null ? XferStatus.none : XferInfo.GetXferStatus(xs.status, xs.type);
			}
		}

		private XferState GetXferState(string when)
		{
			if (!fConnected)
				NotConnected(when);
			try {
				return Engine.GetXferInfo(MySessionKey);
			} catch (Exception e) {
				throw EngineError("HostConnection." + when, e);
			}
		}

		public unsafe XferInfo getXferInfo()
		{
			XferInfo xi = new XferInfo();
			xi.SetContext(pWHContext, this);
			xi.SetState(GetXferState("getXferInfo"));
			return xi;
		}

		// The transfer calls need only the session key: the callers (008, FlowMacros) set sessionKey
		// and call them without connecting.

		/// <summary>
		/// Ends the transfer in progress and returns its last message.
		/// </summary>
		public string endFileXfer()
		{
			try {
				return Engine.EndFileXfer(MySessionKey);
			} catch (Exception e) {
				throw EngineError("HostConnection.endFileXfer", e);
			}
		}

		public string send3270File(string pcFile, string hostFile, string options)
		{
			try {
				return Engine.Send3270File(MySessionKey, hostFile, pcFile, options);
			} catch (Exception e) {
				throw EngineError("HostConnection.send3270File", e);
			}
		}

		public string receive3270File(string hostFile, string pcFile, string options)
		{
			try {
				return Engine.Receive3270File(MySessionKey, hostFile, pcFile, options);
			} catch (Exception e) {
				throw EngineError("HostConnection.receive3270File", e);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool xferSendFileReady(string fileName)
		{
			try {
				return Engine.XferSendFileReady(MySessionKey, fileName);
			} catch (Exception e) {
				throw EngineError("HostConnection.xferSendFileReady", e);
			}
		}

		// Session pools: the counts are the service's, so they can be read without a connection.
		private PoolCounts Pool(string pool, string when)
		{
			try {
				return Engine.GetPoolCounts(pool);
			} catch (Exception e) {
				throw EngineError("HostConnection." + when, e);
			}
		}

		public int poolGetActiveCount(string pool)
		{
			return Pool(pool, "poolGetActiveCount").active;
		}

		public int poolGetAllocCount(string pool)
		{
			return Pool(pool, "poolGetAllocCount").allocated;
		}

		public int poolGetMaxCount(string pool)
		{
			return Pool(pool, "poolGetMaxCount").max;
		}

		public void poolSetMaxCount(string pool, int newVal)
		{
			int rc;
			try {
				rc = Engine.SetPoolMax(pool, newVal);
			} catch (Exception e) {
				throw EngineError("HostConnection.poolSetMaxCount", e);
			}
			if (rc != RC.OK)
				HLLExcept("poolSetMaxCount", (ushort)rc);
		}

		// Server-wide values
		private static ServerInfo Server(string when)
		{
			try {
				return Engine.GetServerInfo();
			} catch (Exception e) {
				throw EngineError("HostConnection." + when, e);
			}
		}

		/// <summary>
		/// The service's values, or null while it cannot be reached: the server-wide queries then
		/// answer as an engine that is not there (no sessions, not on hold, no features).
		/// </summary>
		private static ServerInfo ServerOrNull()
		{
			try {
				return Engine.GetServerInfo();
			} catch (Exception) {
				return null;
			}
		}

		public static int allocatedSessions
		{
			get { ServerInfo si = ServerOrNull(); return si == null ? 0 : si.allocatedSessions; }
		}

		public static bool serverOnHold
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { ServerInfo si = ServerOrNull(); return si != null && si.onHold; }
		}

		/// <summary>
		/// The features the service is licensed for; with no licence (or no service) no bit is set.
		/// </summary>
		public static FVTermFeatures GetFVTermFeatures()
		{
			ServerInfo si = ServerOrNull();
			return si == null ? (FVTermFeatures)0 : (FVTermFeatures)si.features;
		}

		public static string GetXferRootFolder()
		{
			return Server("GetXferRootFolder").xferRootFolder;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool CheckKey(string key)
		{
			string message = null;
			return CheckKey(key, ref message);
		}

		/// <summary>
		/// True while the service holds a session with this key; otherwise message says why not.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static bool CheckKey(string key, ref string message)
		{
			try {
				return Engine.CheckKey(key, ref message);
			} catch (Exception e) {
				message = EngineError("HostConnection.CheckKey", e).Message;
				return false;
			}
		}

		/// <summary>
		/// The user of a session (null when there is no such session); hostName gets its host.
		/// </summary>
		public static string GetSessionUser(string key, ref string hostName)
		{
			try {
				return Engine.GetSessionUser(key, ref hostName);
			} catch (Exception e) {
				throw EngineError("HostConnection.GetSessionUser", e);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool SetSessionUser(string key, string user)
		{
			try {
				return Engine.SetSessionUser(key, user);
			} catch (Exception e) {
				throw EngineError("HostConnection.SetSessionUser", e);
			}
		}

		public static string GetSessionFolder(string key)
		{
			try {
				return Engine.GetSessionFolder(key);
			} catch (Exception e) {
				throw EngineError("HostConnection.GetSessionFolder", e);
			}
		}

		public static void SetSessionFolder(string key, string folder)
		{
			try {
				Engine.SetSessionFolder(key, folder);
			} catch (Exception e) {
				throw EngineError("HostConnection.SetSessionFolder", e);
			}
		}

		public static string GetSessionPrintFolder(string key)
		{
			try {
				return Engine.GetSessionPrintFolder(key);
			} catch (Exception e) {
				throw EngineError("HostConnection.GetSessionPrintFolder", e);
			}
		}

		/// <summary>
		/// Called by ReleaseResources: leaves the session as it is and frees the native context.
		/// </summary>
		private unsafe void Finalize()
		{
			if (fConnected)
				disconnect("@x-a");
			if (pWHContext != null) {
				Module1.FreeHLContext(pWHContext);
				pWHContext = null;
			}
		}
	}
}
