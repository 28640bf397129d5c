// Stand-in link for the native engine channel of ValvoRa (014): the original engine reached its
// emulation service ("FlyToolsSvr") through shared memory and named events. Here the service stand-in
// (stubs/FVTermService) publishes one object implementing IFVTermEngine over .NET Remoting on a loopback
// TcpChannel, and ValvoRa calls it through EngineLink (EngineLink.cs).
//
// CONTRACT (owned by the ValvoRa side; the service implements it)
// ------------------------------------------------------------------------------------------------
// Publishing: the service registers a TcpChannel bound to 127.0.0.1 on EngineLink.Port (env FV_ENGINE_PORT;
// else registry HKLM\SOFTWARE\Privitec\Viewer\Settings "EnginePort", DWORD; else 18083) and
// publishes ONE object (WellKnownObjectMode.Singleton or RemotingServices.Marshal) of a class
// ": MarshalByRefObject, IFVTermEngine" under the URI EngineLink.ObjectUri ("FVTermEngine"). Override
// InitializeLifetimeService() to return null so the object never expires. All methods must be thread safe
// (many connections call at once) and must never block longer than the waits described (no hangs).
//
// Sessions: a session table keyed by session key (a string the service makes up, unique, of the form
// "<slot>_<random>", e.g. "3_1A2B3C4D": the callers (012 MacroHost, 010, 008) take the one-based slot from
// the part before '_'; a key given by the caller in Connect is a lookup key, never created). Table size =
// allocatedSessions, a setting of the service. Each session has one 24x80 3270 screen played by the
// simulated host. Session states (SessionInfo.state): "active" (a connection is attached),
// "reserved" (detached but kept for its key, e.g. disconnect "reserve"), "available" (a pooled session
// released to its pool). Offsets are 0-based (row-1)*cols+(col-1).
//
// Return codes (rc): 0 = OK; other values are the RC_* constants below; the native stand-in's
// GetHLRCText (stubs/ValvoRaNative) turns each into text, so the service only returns the number.
//
// Members:
//  GetServerInfo()     -> allocatedSessions (table size), availableSessions (free slots = size - sessions
//                         in the table), onHold (the server refuses new sessions while true; set by the
//                         admin side), features = 0 and pooledLicenses = 0 (NO licence: always 0),
//                         xferRootFolder (folder with subfolders xfersTo and xfersFrom; create them).
//  Connect(req)        -> EngineResult {rc, message, session}. req.mode (lower case):
//       "", "viewer", "termentry", "refresh": with req.sessionKey set: attach to that session (any state),
//            state becomes "active"; unknown key -> RC_NOSESSION. Without a key and with req.pool set:
//            take an "available" session of that pool (newSession=false); if none, start a new pooled
//            session (newSession=true) unless onHold or the table is full (RC_NOTAVAILABLE).
//            req.options containing "newsession:yes" always starts a new session. Without a key and
//            without a pool: start a new session (newSession=true) on req.hostName (empty = "default"); a host
//            the service does not offer (its Hosts setting) gives RC_NOHOST.
//            A new session shows the host's sign-on screen. onHold refuses new sessions with RC_ONHOLD;
//            a full table gives RC_TABLEFULL.
//       "monitor": attach to an existing session (key required) as an observer; the state is not changed.
//       "sendonly": attach to an existing session (key required) to send keys; state not changed.
//       The session remembers req.owner, application, userLocation, luName (else the "luName:" option of
//       req.options, else "LU" + number),
//       sessionType ("TN3270" if empty), options; SessionInfo shows them.
//  Disconnect(key, mode) -> rc. mode (lower case): "reserve" -> state "reserved" (kept for its key);
//       "release" -> a pooled session becomes "available", an unpooled one "reserved"; "stop" -> the
//       session ends and leaves the table; "switch" and "@x-a" -> detach this caller only, the state stays
//       as it is (never an error, also for unknown keys); "" -> "release" for pooled sessions, "stop"
//       otherwise. Monitor/sendonly callers disconnect with "@x-a"-like effect whatever the mode, except
//       "stop". Unknown key -> RC_NOSESSION (except "@x-a"/"switch": 0).
//  CheckKey(key, ref message) -> true when the session exists; otherwise false and message says why.
//  GetSession(key)     -> SessionInfo, or null for an unknown key.
//  GetScreen(key)      -> ScreenSnapshot of the session's screen (null for an unknown key).
//  PutKeys(key, keys)  -> rc. keys: plain characters are typed at the cursor into unprotected fields
//       (set the field's MDT, move the cursor, skip to the next unprotected field at field end);
//       typing into a protected position -> RC_PROTECTED; while the keyboard is locked -> RC_LOCKED.
//       Mnemonics in brackets, case-insensitive, with or without blanks inside ("[erase eof]" =
//       "[eraseeof]"): AID keys [enter], [pf1]..[pf24], [pa1]..[pa3], [clear] (the simulated host reads
//       the modified fields and writes its answer screen: hostWriteCount + 1, MDTs reset, cursor to the
//       first input field); editing keys [tab], [backtab], [home], [newline], [eraseeof], [erase input],
//       [left], [right], [up], [down], [backspace], [delete], [reset]; "[[" types a "[". An unknown
//       mnemonic -> RC_BADKEY (nothing after it is sent). The host may answer at once or a little later
//       (keyboard locked meanwhile); callers wait with WaitForUpdate.
//  SetText(key, offset, text, length) -> rc. Writes text at offset into the (unprotected) field there,
//       without changing MDT or cursor: at most length characters (length < 0: text.Length), blank
//       filling up to length, never past the field end. Protected offset -> RC_PROTECTED.
//  SetMDT(key, offset) -> rc; sets the MDT of the field holding offset.
//  MoveCursor(key, offset) -> rc.
//  WaitForUpdate(key, sinceWriteCount, maxMs) -> WFU code: returns WFU_CHANGED as soon as the host write
//       count is above sinceWriteCount (sinceWriteCount < 0 means "the count when the last AID key was
//       sent, or the session's prevReadCount if that is higher": a host write not read yet), WFU_TIMEOUT
//       after maxMs (maxMs < 0: 60000, the service's cap; never wait longer),
//       WFU_CANCELLED if the session stops while waiting, WFU_NONE for an unknown key.
//  KeepAlive(key)      -> rc; resets the session's idle time.
//  LogText(key, category, text) -> appends "time<TAB>key<TAB>category<TAB>text" to the service's log
//       (key may be null: lines of a connection that is not attached).
//  GetSessionUser(key, ref hostName) -> the session's user (SetSessionUser's value, else the user ID the
//       simulated host signed on, else userLocation, else ""); hostName gets the host name; null for an
//       unknown key.
//  SetSessionUser(key, user) -> false for an unknown key; else stores it and returns true.
//  SetSessionInfo(key, name, value) -> rc; changes one value of a connected session after Connect:
//       name "owner", "application", "userLocation" (e.g. "closed"), "luName", "cookieName" store the text,
//       "prevReadCount" the number (the host write count a client last read; ScreenSnapshot shows it);
//       "printFilesReady", "xferSendReady", "xferReceiveReady", "xferInfoAvailable", "macroRequestReady"
//       with "false" clear
//       that flag (until the next print job / transfer event sets it again).
//  GetSessionFolder(key) / SetSessionFolder(key, folder) -> a per-session folder text (null if unset).
//  GetSessionPrintFolder(key) -> the session's print folder (created; files of finished print jobs go
//       there); null for an unknown key.
//  StartSessionPrint(key) -> path of a new print job file WITHOUT extension in the print folder, its
//       name starting "FVP" (e.g. FVP0001; the caller writes "<path>.tmp"; 012 lists FVP*.* as new files); printServerActive becomes true for the rest of the session; on failure a text starting "No".
//  EndSessionPrint(key, type) -> rc; ends the job (type e.g. "PCL"), renames "<path>.tmp" to
//       "<path>.fvp" if it exists (012's FVPrintHandler serves *.fvp; it marks served files "S..."),
//       printFilesReady becomes true until the folder is empty.
//  Send3270File(key, hostFile, pcFile, options) / Receive3270File(...) -> a result text ("OK ..." or the
//       error). Send copies pcFile (under xferRootFolder/xfersTo if relative) to the simulated host's data
//       set hostFile; Receive copies the host data set to pcFile (under xfersFrom if relative) and sets
//       xferReceiveReady/xferReceiveFileName (pcFile as given). The
//       session's XferState follows (status codes as ValvoRa.XferInfo.GetXferStatus: 0 none, 1 send
//       started, 2 send active, 3 send OK, 4 send error, 5..8 the same for receive; type 1 = ind$file).
//  XferSendFileReady(key, fileName) -> true when fileName is ready to send (exists under xfersTo);
//       sets xferSendReady/xferSendFileName.
//  GetXferInfo(key)    -> XferState (null for an unknown key).
//  EndFileXfer(key)    -> text of the ended transfer ("" if none); the state returns to 0/none.
//  SignalMacroRequest(key) -> rc; sets SessionInfo.macroRequestReady (cleared by the next AID key) and
//       wakes WaitForUpdate callers (hostWriteCount is NOT changed).
//  GetPoolCounts(pool) -> PoolCounts {allocated = sessions of the pool in the table, active = those not
//       "available", max = the pool's maximum from the service settings (0 = none)}; an unknown or
//       null pool gives all zeros.
//  SetPoolMax(pool, max) -> rc.
// ------------------------------------------------------------------------------------------------
using System;

namespace FVTermLink
{
	/// <summary>
	/// The engine channel: one object, published by the emulation service stand-in, called by ValvoRa.
	/// </summary>
	public interface IFVTermEngine
	{
		ServerInfo GetServerInfo();

		EngineResult Connect(ConnectRequest req);
		int Disconnect(string key, string mode);
		bool CheckKey(string key, ref string message);
		SessionInfo GetSession(string key);

		ScreenSnapshot GetScreen(string key);
		int PutKeys(string key, string keys);
		int SetText(string key, int offset, string text, int length);
		int SetMDT(string key, int offset);
		int MoveCursor(string key, int offset);
		int WaitForUpdate(string key, int sinceWriteCount, int maxMs);
		int KeepAlive(string key);
		void LogText(string key, string category, string text);

		string GetSessionUser(string key, ref string hostName);
		bool SetSessionUser(string key, string user);
		int SetSessionInfo(string key, string name, string value);
		string GetSessionFolder(string key);
		void SetSessionFolder(string key, string folder);

		string GetSessionPrintFolder(string key);
		string StartSessionPrint(string key);
		int EndSessionPrint(string key, string type);

		string Send3270File(string key, string hostFile, string pcFile, string options);
		string Receive3270File(string key, string hostFile, string pcFile, string options);
		bool XferSendFileReady(string key, string fileName);
		XferState GetXferInfo(string key);
		string EndFileXfer(string key);

		int SignalMacroRequest(string key);
		PoolCounts GetPoolCounts(string pool);
		int SetPoolMax(string pool, int max);
	}

	/// <summary>
	/// Return codes of the engine calls; the texts are in the native stand-in's GetHLRCText.
	/// </summary>
	public static class RC
	{
		public const int OK = 0;
		public const int RC_NOSESSION = 1;      // no session with this key
		public const int RC_NOTAVAILABLE = 2;   // no session available in the pool
		public const int RC_ONHOLD = 3;         // the server is on hold
		public const int RC_TABLEFULL = 4;      // the session table is full
		public const int RC_LOCKED = 5;         // keyboard locked
		public const int RC_PROTECTED = 6;      // protected field
		public const int RC_BADKEY = 7;         // unknown key mnemonic
		public const int RC_BADOFFSET = 8;      // offset outside the screen
		public const int RC_XFER = 9;           // file transfer failed
		public const int RC_NOSERVICE = 10;     // the service cannot be reached (set by ValvoRa, not the service)
		public const int RC_NOTCONNECTED = 11;  // no session attached (set by ValvoRa)
		public const int RC_TIMEOUT = 12;       // no answer in time (set by ValvoRa)
		public const int RC_NOHOST = 13;        // the service offers no such host

		// WaitForUpdate results; the same numbers as HostScreen.waitForUpdateFlag's names.
		public const int WFU_NONE = 0;
		public const int WFU_TIMEOUT = 1;
		public const int WFU_CHANGED = 2;
		public const int WFU_ECHO = 3;
		public const int WFU_CANCELLED = 4;
	}

	[Serializable]
	public class ConnectRequest
	{
		public string mode;            // see the contract above
		public string sessionKey;      // null: new or pooled session
		public string hostName;
		public string pool;
		public string options;         // ';'-separated "name:value" pairs, e.g. "newsession:yes;luName:LU01"
		public string owner;
		public string application;
		public string userLocation;
		public string luName;
		public string sessionType;
		public int port;
		public string sessionHost;
	}

	[Serializable]
	public class EngineResult
	{
		public int rc;
		public string message;
		public SessionInfo session;
	}

	[Serializable]
	public class SessionInfo
	{
		public string sessionKey;
		public string state;           // "active", "reserved", "available"
		public string hostName;
		public string luName;
		public string pool;
		public string owner;
		public string application;
		public string user;            // as GetSessionUser returns it
		public string userLocation;
		public string cookieName;      // the web client's name for the session (SetSessionInfo), null if unset
		public string sessionType;
		public string options;
		public bool newSession;        // true in the EngineResult of the Connect that started it
		public DateTime started;
		public int idleMs;             // ms since the last key, keepAlive or host write
		public int hostIdleMs;         // ms since the last host write
		public int hostWriteCount;
		public int connections;        // attached callers (all modes)
		public bool macroRequestReady;
		public bool printServerActive;
		public bool printFilesReady;
		public string printFolder;
		public bool xferSendReady;
		public bool xferReceiveReady;
		public bool xferInfoAvailable; // a transfer has a status other than none
		public string xferSendFileName;
		public string xferReceiveFileName;
		public string statistics;      // one line, e.g. "keys=12;writes=5;bytesIn=..;bytesOut=.."
	}

	[Serializable]
	public class FieldInfo
	{
		public int start;              // offset of the first data position (the attribute is at start-1)
		public int length;
		public byte attr;              // 3270 field attribute: 0x20 protected, 0x10 numeric, 0x0C = 0x0C nondisplay, 0x08 intensified, 0x01 MDT
		public bool isProtected;
		public bool numeric;
		public bool hidden;            // nondisplay
		public bool intensified;
		public bool mdt;
		public string value;           // the field's text (length characters)
	}

	[Serializable]
	public class ScreenSnapshot
	{
		public int rows = 24;
		public int cols = 80;
		public string text;            // rows*cols characters; attribute positions are blanks, hidden fields hold their data
		public byte[] attrs;           // rows*cols: the field attribute byte in effect at each position (0 = unformatted)
		public FieldInfo[] fields;     // in screen order
		public int cursorOffset;
		public int hostWriteCount;
		public int prevReadCount;      // the host write count a client last read (SetSessionInfo)
		public int bellCount;          // alarms written by the host so far
		public bool msgWaiting;
		public bool keyboardLocked;    // OIA input inhibited
		public bool formatted;         // the screen has fields
		public string screenName;      // the simulated host's name of the screen ("SIGNON", "MENU", ...)
		public int screenID;
		public int msSinceLastKey;
		public int altCodePage;        // 0 = default code page
	}

	[Serializable]
	public class XferState
	{
		public int status;             // 0..8, see the contract
		public int type;               // 0 none, 1 ind$file
		public string fileName;
		public long fileSize;
		public long transferred;
		public string message;
	}

	[Serializable]
	public class ServerInfo
	{
		public int allocatedSessions;
		public int availableSessions;
		public bool onHold;
		public int features;           // always 0: no licence
		public int pooledLicenses;     // always 0: no licence
		public string xferRootFolder;
		public string version;
	}

	[Serializable]
	public class PoolCounts
	{
		public int allocated;
		public int active;
		public int max;
	}
}
