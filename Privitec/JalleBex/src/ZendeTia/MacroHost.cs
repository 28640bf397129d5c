/*
 * Loads server macro classes from DLLs under the macro root folder once, when the class is first
 * used, and keeps them in a map keyed by host and folder. It then runs at most one macro per
 * terminal session on its own thread. StartMacro checks the session key, opens a new
 * ValvoRa.HostConnection, and builds a MacroHost that resolves the macro through the public, user
 * and group folders before start launches it. A running macro calls MakeClientRequest and blocks,
 * while the browser polls GetMacroRequestJson for the pending request and answers through
 * ClientMacroResponse, which routes the reply to the ServerMacro handler and wakes the macro. The
 * static serverMacros map and sessionHosts slots are shared by every request thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Privitec.JalleBex;
using System.Web;
using System.Text;
namespace ZendeTia {
    public class MacroHost {
        private const string macrosFolderName = "ServerMacros";
        private const string pubFolderName = "__Public";
        /// <summary>
        /// Maps a folder key to the macros found there, keyed by macro name. A host folder at
        /// root/HOSTA/Sales/East/ServerMacros gives the key "HOSTA_Sales_East". Root-folder macros
        /// go under hostName + "_" + groupName, or "HOSTA___Public" when the macro lists no groups.
        /// </summary>
        private static ConcurrentDictionary<string, Dictionary<string, ServerMacroAsm>> serverMacros;
        /// <summary>
        /// One slot per allocated session, indexed by the number before the first '_' of a session
        /// key, minus one. A null slot means no macro host is registered for that session.
        /// </summary>
        private static MacroHost[] sessionHosts;
        internal string macroName;
        private string m_userName;
        private string m_hostName;
        private WinUserInfo m_userInfo;
        private ValvoRa.HostConnection i_oConn = null;
        private ValvoRa.HostScreen i_oScreen = null;
        internal ServerMacro serverMacro;
        internal ValvoRa.HostConnection oConn { get { return i_oConn; } }
        internal ValvoRa.HostScreen oScreen { get { return i_oScreen; } }
        private MacroStatusEnum m_macroStatus = MacroStatusEnum.empty;
        public string message;
        private int iSession;
        /// <summary>
        /// One-based, matching the numeric prefix of the session key that GetHostIndex decrements.
        /// </summary>
        public int sessionID { get { return iSession + 1; } }
        internal MacroStatusEnum macroStatus { get { return m_macroStatus; } set { m_macroStatus = value; } }
        /// <summary>
        /// Reports notStarted until CreateMacro has produced a ServerMacro, and reports the macro's
        /// own status after that.
        /// </summary>
        internal MacroRunningStatus runningStatus {
            get {
                if (serverMacro == null) return MacroRunningStatus.notStarted;
                return serverMacro.runningStatus;
            }
        }
        internal MacroRequestType clientRequest = MacroRequestType.none;
        private MacroMessageType messageType = MacroMessageType.info;
        /// <summary>
        /// The handshake between the macro thread waiting in MakeClientRequest and the web request
        /// thread that delivers the reply in ClientResponse.
        /// </summary>
        private ManualResetEvent clientResponded;
        private MacroDialogRC lastClientRC;
        public string userName { get { return m_userName; } }
        public string hostName { get { return m_hostName; } }
        public WinUserInfo userInfo { get { return m_userInfo; } }
        private ServerMacroAsm sma = null;
        private Thread macroThread = null;
        /// <summary>
        /// Writes to an attached debugger with a category made of a 12-hour timestamp padded to 12
        /// characters plus the caller tag, such as "03_04_05_123-MakeClientRequest". Any exception
        /// is swallowed so logging can never break a macro.
        /// </summary>
        public static void DEBUGGER(string when, string text) {
            try {
                Debugger.Log(1, string.Format("{0,-12:hh_mm_ss_fff}-{1}", DateTime.Now, when),
                    text + "\r\n");
            } catch (Exception e) {
            }
        }
        /// <summary>
        /// Returns every type in the assembly that derives from ServerMacro, directly or
        /// indirectly. If GetTypes throws on a type that cannot load, the exception reaches the
        /// per-file try block in the callers, and that DLL is skipped.
        /// </summary>
        private static List<Type> GetServerMacros(Assembly asm) {
            return (from Type type in asm.GetTypes()
                    where type.IsSubclassOf(typeof(ServerMacro))
                    select type).ToList<Type>();
        }
        /// <summary>
        /// Builds the list of folder keys this user may run from: the host's public folder, the
        /// user's own folder and each group folder. It returns the first macro with a matching name
        /// found while enumerating serverMacros, or null. The winner is decided by dictionary
        /// enumeration order, not by the order of the candidate list.
        /// </summary>
        private static ServerMacroAsm FindMacroAsm(string hostName, string macroName, string userID,
                WinUserInfo userInfo) {
        ServerMacroAsm asm = null;
        List<string> macroFolders = new List<string>();
            macroFolders.Add(hostName + "___Public");
            // The user ID has '/' replaced by '_' and is lowercased, so "Jdoe/Admin" becomes the
            // key suffix "jdoe_admin". Group names are used exactly as given.
            macroFolders.Add(hostName + "_" + userID.Replace("/", "_").ToLower());
            if (userInfo != null) {
                foreach (string groupName in userInfo.folders)
                    macroFolders.Add(hostName + "_" + groupName);
            }
            int iStart = hostName.Length + 1; // strips off host name and "_"
            foreach (KeyValuePair<string, Dictionary<string, ServerMacroAsm>> kv in serverMacros) {
                if (macroFolders.Contains(kv.Key)) {
                    if (kv.Value.ContainsKey(macroName)) {
                        asm = kv.Value[macroName];
                        break;
                    }
                }
            }
            return asm;
        }
        /// <summary>
        /// Appends one JSON object per visible macro to sb, comma-separating against anything sb
        /// already holds, so callers can append to an existing list. Folders qualify when their key
        /// starts with the host prefix and is either the public folder, a group folder, or the
        /// user's own folder.
        /// </summary>
        public static void CopyMacrosToList(string hostName, StringBuilder sb, WinUserInfo userInfo, string userID) {
            string userFolder = hostName + "_" + userID.Replace("/", "_").ToLower();
            int iStart = hostName.Length+1; // strips off host name and "_"
            List<string> macroFolders = new List<string>();
            macroFolders.Add(hostName + "_" + pubFolderName);
            if (userInfo != null) {
                foreach (string groupName in userInfo.folders)
                    macroFolders.Add(hostName + "_" + groupName);
            }
            foreach (KeyValuePair<string, Dictionary<string,ServerMacroAsm>> kv in serverMacros)
                if (kv.Key.StartsWith(hostName + "_") &&
                        (macroFolders.Contains(kv.Key) || kv.Key.ToLower() == userFolder)) {
                    // A macro counts as private ("pub":false) only when its folder key equals this
                    // user's folder. Every other listed folder is reported as public.
                    string bPub = kv.Key.ToLower() == userFolder ? "false" : "true";
                foreach (KeyValuePair<string, ServerMacroAsm> sma in kv.Value) {
                    ServerMacroAsm asm = sma.Value;
                        // The comma is keyed on sb's total length, so the first macro appended
                        // after earlier content also gets a leading comma.
                        if (sb.Length > 0) sb.Append(",");
                        // pubFolder is the key with the host name and '_' removed. For host
                        // "HOSTA", iStart is 6, so "HOSTA_Sales_East" becomes "Sales_East" and
                        // "HOSTA___Public" becomes "__Public".
                        sb.Append(string.Format(
            "{{\"name\":\"{0}\",\"server\":true,\"timeStamp\":\"{1}\",\"edit\":false,\"size\":{2},\"pub\":{3},\"pubFolder\":\"{4}\",\"hasDesign\":false,\"recog\":",
              sma.Key, asm.fi.LastWriteTime.ToShortDateString() + "-" + asm.fi.LastWriteTime.ToShortTimeString(),
              asm.fi.Length, bPub, kv.Key.Substring(iStart)));
                        // The "recog" value takes one of three shapes: a fixed screen ID, an array
                        // of row/column/text matches, or the wildcard screen ID "*" when the macro
                        // declares neither.
                        if (asm.runFromScreenID != null) {
                            sb.Append(string.Format("{{\"screenID\":\"{0}\"}}", asm.runFromScreenID));
                        } else if (asm.runFromScreen != null) {
                            bool firstWritten = false;
                        sb.Append("[");
                            foreach (Recog r in asm.runFromScreen) {
                                if (firstWritten)
                                    sb.Append(",");
                                else
                                    firstWritten = true;
                                sb.Append(string.Format(
                    "{{\"row\":{0},\"col\":{1},\"len\":{2},\"text\":\"{3}\"}}", r.row,
                         r.column, r.text.Length, r.text));
                        }
                        sb.Append("]");
                        } else
                            sb.Append("{\"screenID\":\"*\"}");
                        sb.Append("}");
                }
            }
        }
        /// <summary>
        /// Scans the macro root folder and treats each first-level subfolder name as a host name.
        /// Each of that host's subfolders is then searched recursively. If the configured root
        /// cannot be opened, it falls back once to the default root, and it gives up if the failing
        /// root already was the default.
        /// </summary>
        private static void FindMacros() {
            DirectoryInfo rootDir = null;
            try {
                rootDir = new DirectoryInfo(SCWebSvc.macrosRootFolder);
            } catch (Exception e) {
                SCWebSvc.WriteToLog("MacroHost", "Exception accessing folder " + SCWebSvc.macrosRootFolder
                   + ": " + e.Message);
                if (SCWebSvc.macrosRootFolder != SCWebSvc.defaultMacrosRootFolder) {
                    SCWebSvc.macrosRootFolder = SCWebSvc.defaultMacrosRootFolder;
                } else return;
            }
            try {
                if (rootDir == null)
                    rootDir = new DirectoryInfo(SCWebSvc.macrosRootFolder);
                // Only folders nested inside a host folder are searched here. The host folder
                // itself is never passed to FindMacrosInHostFolder, so a ServerMacros folder
                // directly under the host is not read by this loop.
                foreach (DirectoryInfo di in rootDir.GetDirectories()) {
                    DirectoryInfo dir = di;
                    DirectoryInfo macroDir = new DirectoryInfo(dir.FullName);
                    foreach (DirectoryInfo di2 in macroDir.GetDirectories()) {
                        DirectoryInfo dir2 = di2;
                        FindMacrosInHostFolder(dir.Name,
                                dir2.FullName, "");
                    }
                }
                // The root folder runs after the host folders. FindMacrosInHostFolder registers
                // its dictionary with TryAdd, which would silently drop a host folder whose key
                // root loading had already created. Root loading instead merges into existing
                // dictionaries via TryGetValue.
                FindMacrosInRootFolder(SCWebSvc.macrosRootFolder);
            } catch (Exception e) {
                SCWebSvc.WriteToLog("MacroHost", "Exception accessing folder during enumeration of macros-- " + SCWebSvc.macrosRootFolder
                    + ": " + e.Message);
            }
        }
        /// <summary>
        /// Loads DLLs from root\ServerMacros. Each macro class there must declare hostNames, and
        /// optionally groupNames, which decide which host_group folder keys it is filed under.
        /// </summary>
        private static void FindMacrosInRootFolder(string folderPath) {
            string macroPath = Path.Combine(folderPath, macrosFolderName);
            DirectoryInfo d = new DirectoryInfo(folderPath);
            if (Directory.Exists(macroPath)) {
                DirectoryInfo di1 = new DirectoryInfo(macroPath);
                foreach (FileInfo fi in di1.GetFiles("*.dll")) {
                    try {
                Assembly asm = Assembly.LoadFrom(fi.FullName);
                    List<Type> macroTypes = GetServerMacros(asm);
                    if (macroTypes.Count == 0) {
                        SCWebSvc.WriteToLog("MacroHost", "No ServerMacro classes found while Loading \"" + fi.FullName
                            + "\"--this file should not be in the root ServerMacros folder");
                        continue;
                    }
                    foreach (Type macroType in macroTypes) {
                            ServerMacroAsm sma = new ServerMacroAsm(asm, fi, macroType);
                            if (sma.valid) {
                                // A root-level macro without host names has no folder key to be
                                // filed under, so it is only logged.
                                if (sma.hostNames == null)
                                    SCWebSvc.WriteToLog("MacroHost", string.Format(
    "ServerMacro dll {0} is in root folder but the class {1}, macro name {2} is missing a hostNames property--macros in the root ServerMacros folder requires a hostNames property--this ServerMacro is ignored!",
                                    fi.FullName, sma.serverMacroType.ToString(), sma.macroName));
                                else {
                                    foreach (string hostName in sma.hostNames) {
                                        string baseName = hostName + "_";
                                        List<string> groupNames = sma.groupNames;
                                        // Without groups, the macro is filed in the host's public
                                        // folder, for example "HOSTA___Public".
                                        if (groupNames == null) groupNames = new List<string> { pubFolderName };
                                        foreach (string groupName in groupNames) {
                                            Dictionary<string, ServerMacroAsm> macroDict;
                                            // Reuses a dictionary a host folder or an earlier root
                                            // DLL already registered, so root macros merge into it
                                            // rather than replacing it.
                                            if (!serverMacros.TryGetValue(baseName + groupName, out macroDict)) {
                                                macroDict = new Dictionary<string, ServerMacroAsm>();
                                                serverMacros.TryAdd(baseName + groupName, macroDict);
                                            }
                                            // Among same-named macros, the higher version wins. An
                                            // equal version is logged and ignored, and a lower
                                            // version is dropped without a log entry.
                                            if (macroDict.ContainsKey(sma.macroName)) {
                                                if (macroDict[sma.macroName].version == sma.version)
                                                    SCWebSvc.WriteToLog("MacroHost", string.Format(
                            "Duplicate ServerMacro name {0}, Version {1} found while Loading \"{2}\"--this ServerMacro is ignored...",
                                                    sma.macroName, sma.version, fi.FullName));
                                                else if (macroDict[sma.macroName].version < sma.version)
                                                    macroDict[sma.macroName] = sma;
                                    } else
                                                macroDict.Add(sma.macroName, sma);
                                        }
                                    }
                                }
                            }
                        }
                    } catch (Exception e) {
                        SCWebSvc.WriteToLog("MacroHost", "Exception loading \"" + fi.FullName + "\":" + e.ToString());
                    }
                }
            }
        }
        /// <summary>
        /// Recursive step. The rootPath argument accumulates the parent folder names joined by '_',
        /// so each level produces a key like "HOSTA_Sales_East". Within one ServerMacros folder,
        /// the first DLL loaded with a given macro name is kept and later duplicates are logged.
        /// </summary>
        private static void FindMacrosInHostFolder(string hostName, string folderPath, string rootPath) {
            string macroPath = Path.Combine(folderPath, macrosFolderName);
            DirectoryInfo d = new DirectoryInfo(folderPath);
            if (Directory.Exists(macroPath)) {
                DirectoryInfo di1 = new DirectoryInfo(macroPath);
                Dictionary<string, ServerMacroAsm> macroDict = new Dictionary<string, ServerMacroAsm> ();
                foreach (FileInfo fi in di1.GetFiles("*.dll")) {
                    try {
                    Assembly asm = Assembly.LoadFrom(fi.FullName);
                    List<Type> macroTypes = GetServerMacros(asm);
                    if (macroTypes.Count == 0) {
                        SCWebSvc.WriteToLog("MacroHost", "No ServerMacro classes found while Loading \"" + fi.FullName
                            + "\"--this file should not be in a ServerMacros folder");
                        continue;
                    }
                    foreach (Type macroType in macroTypes) {
                            ServerMacroAsm sma = new ServerMacroAsm(asm, fi, macroType);
                            if (sma.valid) {
                                if (macroDict.ContainsKey(sma.macroName)) 
                                    SCWebSvc.WriteToLog("MacroHost", "Duplicate ServerMacro name found while Loading \"" + fi.FullName
                                        + "\"--this ServerMacro is ignored...");
                                else
                                    macroDict.Add(sma.macroName, sma);
                            }
                        }
                    } catch (Exception e) {
                        SCWebSvc.WriteToLog("MacroHost", "Exception loading \"" + fi.FullName + "\":" + e.ToString());
                    }
                }
                // Empty folders register nothing. TryAdd leaves an existing key untouched,
                // discarding this dictionary in that case.
                if (macroDict.Count > 0)
                    serverMacros.TryAdd(hostName + "_" + rootPath + d.Name, macroDict);
            }
            // Subfolders are searched whether or not this folder had a ServerMacros directory. The
            // ServerMacros directory itself is skipped because it holds DLLs, not groups.
            foreach (DirectoryInfo subDirInfo in d.GetDirectories()) {
                DirectoryInfo subDir = subDirInfo;
                if (subDir.Name != macrosFolderName) {
                    FindMacrosInHostFolder(hostName, subDir.FullName, rootPath + d.Name + "_");
                }
            }
        }
        /// <summary>
        /// Runs once before first use. The macro map is filled before the session slot array is
        /// created, and macros are never rescanned after this.
        /// </summary>
        static MacroHost() {
            string macroRootFolder = SCWebSvc.macrosRootFolder;
            serverMacros = new ConcurrentDictionary<string, Dictionary<string, ServerMacroAsm>>();
            FindMacros();
            sessionHosts = new MacroHost[ValvoRa.HostConnection.allocatedSessions];
        }
        /// <summary>
        /// Binds the host to an already connected session and its screen, then resolves and
        /// instantiates the macro. Callers must check macroStatus afterwards: it is constructed on
        /// success and error otherwise, with message set.
        /// </summary>
        internal MacroHost(ValvoRa.HostConnection oConn, int iSession, string macroName, string userName, WinUserInfo userInfo) {
            this.macroName = macroName;
            m_userName = userName;
            m_userInfo = userInfo;
            m_hostName = oConn.hostName;
            this.iSession = iSession;
            i_oConn = oConn;
            i_oScreen = oConn.getScreen();
            // Starts unsignaled so the first MakeClientRequest really waits for a client reply.
            clientResponded = new ManualResetEvent(false);
            CreateMacro();
        }
        /// <summary>
        /// Parses the session number before the first '_' and converts it to a zero-based slot.
        /// "3_abc" gives 2. A key with no '_', a non-numeric prefix, "0_..." or a number above the
        /// slot count gives -1.
        /// </summary>
        private static int GetHostIndex(string sessionKey) {
            int sessionIndex = -1;
            int iSeparator = sessionKey.IndexOf('_');
            if (iSeparator == -1) return -1;
            if (!int.TryParse(sessionKey.Substring(0, iSeparator), out sessionIndex)) return -1;
            // Session numbers in keys are one-based, and slots are zero-based.
            sessionIndex--;
            if (sessionIndex < 0 || sessionHosts == null || sessionIndex >= sessionHosts.Length) return -1;
            return sessionIndex;
        }
        /// <summary>
        /// Entry point for the browser's answer to a pending macro request. It checks the key's
        /// slot and validity, then hands the HTTP context to that session's host.
        /// </summary>
        public static string ClientMacroResponse(string sessionKey, HttpContext context, object[] args = null) {
            int sessionIndex = GetHostIndex(sessionKey);
            if (sessionIndex == -1 || !ValvoRa.HostConnection.CheckKey(sessionKey))
                return "{\"status\":\"error\",\"message\":\"Invalid SessionKey for Client Macro response!\"}";
            MacroHost host = sessionHosts[sessionIndex];
            if (host == null)
                return "{\"status\":\"error\",\"message\":\"No Server macro is running on this session!\"}";
            return host.ClientResponse(context, args);
        }
        /// <summary>
        /// Polled by the client. It returns "" with active false for a bad key, an empty slot, or a
        /// host with no pending request.
        /// </summary>
        internal static string GetMacroRequestJson(string sessionKey, out bool active) {
            int sessionIndex = GetHostIndex(sessionKey);
            active = false;
            if (sessionIndex == -1 || !ValvoRa.HostConnection.CheckKey(sessionKey))
                return "";
            MacroHost host = sessionHosts[sessionIndex];
            if (host == null)
                return "";
            return host.ClientRequestJson(out active);
        }
        /// <summary>
        /// Stops any running macro for the session and frees its slot, so StartMacro can start
        /// another.
        /// </summary>
        internal static void CleanupMacro(string sessionKey) {
            int sessionIndex = GetHostIndex(sessionKey);
            if (sessionIndex == -1 || !ValvoRa.HostConnection.CheckKey(sessionKey)) return;
            MacroHost host = sessionHosts[sessionIndex];
            if (host == null) return;
            host.stop();
            sessionHosts[sessionIndex] = null;
        }
        /// <summary>
        /// Launches MacroRunner on a new thread and returns ok immediately. Success here means only
        /// that the thread started, not that the macro finished.
        /// </summary>
        internal MacroStatusEnum start() {
            if (serverMacro == null) {
                message = "start method invalid, no macro is initialized for this MacroHost";
                macroStatus = MacroStatusEnum.error;
                return macroStatus;
            }
            ThreadStart thr = new ThreadStart(MacroRunner);
            macroThread = new Thread(thr);
            macroThread.Start();
            macroStatus = MacroStatusEnum.ok;
            return macroStatus;
        }
        /// <summary>
        /// Allocates the session slot and the connection, then creates and starts the macro. Every
        /// failure returns error with message filled in, and the slot is cleared again if the macro
        /// could not be constructed.
        /// </summary>
        public static MacroStatusEnum StartMacro(string sessionKey, string macroName, string hostName, string userName,
                WinUserInfo userInfo, out string message) {
            ValvoRa.HostConnection oConn = new ValvoRa.HostConnection();
            MacroHost serverHost = null;
            int sessionIndex = GetHostIndex(sessionKey);
            try {
                message = null;
                if (sessionIndex == -1 || !ValvoRa.HostConnection.CheckKey(sessionKey)) {
                    message = "Invalid SessionKey--cannot run macro " + macroName;
                    return MacroStatusEnum.error;
                }
                serverHost = sessionHosts[sessionIndex];
                // A previous host is replaced only when it has finished or is blocked waiting for
                // the client. Its slot is cleared here, but this method does not call stop on it.
                if (serverHost != null) {
                    if (serverHost.runningStatus == MacroRunningStatus.finished ||
                        serverHost.runningStatus == MacroRunningStatus.waitingForClient) {
                        sessionHosts[sessionIndex] = null;
                    } else {
                            message = "The macro " + serverHost.macroName +
                            " is already started for this session and is " + serverHost.runningStatus.ToString()
                            + ", with a status of " + serverHost.macroStatus.ToString();
                        return MacroStatusEnum.error;
                    }
                }
                // The new connection must carry the session key before connect, so it attaches to
                // the caller's session.
                oConn.sessionKey = sessionKey;
                oConn.disconnect("@x-a");
                oConn.connect("termEntry");
                if (!oConn.connected) {
                    message = "Failed to connect to session during StartMacro method for macro " + macroName;
                    return MacroStatusEnum.error;
                }
                // The slot is filled before the status check, so a failed construction must clear
                // it again, as the next lines do.
                sessionHosts[sessionIndex] = serverHost = new MacroHost(oConn, sessionIndex, macroName, userName, userInfo);
            if (serverHost.macroStatus != MacroStatusEnum.constructed) {
                    message = serverHost.message;
                sessionHosts[sessionIndex] = null;
                serverHost.ReleaseSession();
                return MacroStatusEnum.error;
            }
                return serverHost.start();
            } catch (Exception e) {
                message = "Exception during StartMacro method for macro " + macroName + ": " + e.Message;
                // Only disconnects if the connection got as far as connecting. A host already
                // stored in the slot is left there.
                if (oConn.connected) oConn.disconnect("reserve");
                return MacroStatusEnum.error;
            }
        }
        /// <summary>
        /// Stops the host only while its macro is running or waiting, and clears its slot when it
        /// has a valid session index.
        /// </summary>
        private static void CleanupMacro(MacroHost host) {
            if (host != null) {
                if (host.runningStatus != MacroRunningStatus.notStarted && host.runningStatus != MacroRunningStatus.finished)
                    host.stop();
                if (host.iSession != -1)
                    sessionHosts[host.iSession] = null;
            }
        }
        /// <summary>
        /// Thread body. The macro runs to completion here. Its exceptions are logged instead of
        /// ending the process, and the session is released whichever way it ends.
        /// </summary>
        internal void MacroRunner() {
            try {
                serverMacro.start();
            } catch (Exception e) {
                SCWebSvc.WriteToLog("MacroHost", "Exception while running macro: " + e.ToString());
            }
            ReleaseSession();
        }
        /// <summary>
        /// Does nothing unless the macro is running or waiting for the client. Marking it finished
        /// afterwards makes repeat calls no-ops and lets StartMacro replace this host.
        /// </summary>
        internal void stop() {
            if (runningStatus != MacroRunningStatus.notStarted && runningStatus != MacroRunningStatus.finished) {
                ReleaseSession();
                // The connection is released before the abort, so it is disconnected whatever the
                // aborted thread does next.
                macroThread.Abort();
                serverMacro.runningStatus = MacroRunningStatus.finished;
            }
        }
        // release the session but leave the macro running
        internal void ReleaseSession() {
            // Can be called repeatedly. Once the connection is cleared, oConn returns null and
            // EndMacro skips the completion request.
            if (oConn != null) {
                oConn.disconnect("reserve");
                i_oConn = null;
            }
        }
        /// <summary>
        /// Produces a "MacRequest" property fragment, not a full JSON object, for the caller to
        /// embed. "parms" comes from the ServerMacro's JSON for the pending request type.
        /// </summary>
        internal string ClientRequestJson(out bool active) {
            if (clientRequest == MacroRequestType.none) {
                active = false;
                return "";
            }
            active = true;
            StringBuilder sb = new StringBuilder();
            sb.Append("\"MacRequest\":{");
            sb.Append("\"request\":\"");
            sb.Append(clientRequest.ToString());
            sb.Append("\",\"status\":\"");
            sb.Append(macroStatus.ToString());
            sb.Append("\",\"running\":");
            // The macro still counts as running while it waits for the client, because only
            // finished reports false.
            sb.Append(runningStatus != MacroRunningStatus.finished ? "true" : "false");
            sb.Append(",\"parms\":");
            switch (clientRequest) {
            case MacroRequestType.userMessageBox:
                    sb.Append(serverMacro.jsonForMessageBox);
                break;
            case MacroRequestType.statusMessage:
                    sb.Append(serverMacro.jsonForStatus);
                    break;
                case MacroRequestType.userPrompt:
                    sb.Append(serverMacro.jsonForPrompt);
                    break;
            case MacroRequestType.userDialog:
                    // Dialog and parameter requests share the same parameter JSON, and
                    // ClientResponse handles both with ParmsResponse.
                    sb.Append(serverMacro.jsonForParms);
                break;
                case MacroRequestType.userParms:
                    sb.Append(serverMacro.jsonForParms);
                break;
                case MacroRequestType.getFile:
                    sb.Append(serverMacro.jsonForGetFile);
                    break;
                case MacroRequestType.putFile:
                    sb.Append(serverMacro.jsonForPutFile);
                    break;
            case MacroRequestType.printOutput:
                    sb.Append(serverMacro.jsonForHtmlPrint);
                break;
                case MacroRequestType.completionStatus:
                    sb.Append("{\"message\":\"");
                    sb.Append(message == null ? "" : message);
                    sb.Append("\"}");
                    // Once the completion status has been handed to the client, the session
                    // connection is released, even though the macro thread may still be waiting
                    // for the reply.
                    ReleaseSession();
                    break;
            }
            sb.Append("}");
            return sb.ToString();
        }
        /// <summary>
        /// Called from the macro thread. It publishes a request, signals the connection, and blocks
        /// until ClientResponse sets the event or the timeout passes. It returns true only when the
        /// client answered. A timeOut of -1 waits forever, while the default 0 only tests the event
        /// and returns at once.
        /// </summary>
        internal bool MakeClientRequest(MacroRequestType type, bool sendAndForget=false, int timeOut=0) {
            bool waitRC = false;
            MacroRunningStatus oldRunningStatus = runningStatus;
            DEBUGGER("MakeClientRequest", string.Format("Start--Type: {0}; sendAndForget: {1}; timeOut: {2}",
                type, sendAndForget, timeOut));
            clientRequest = type;
            // The event is reset before the client is signalled. A reply that arrives quickly
            // would otherwise have its Set wiped out and be lost.
            clientResponded.Reset();
            oConn.signalMacroRequest();
            // While blocked, the macro reports waitingForClient. This is also the state in which
            // StartMacro may replace this host.
            serverMacro.runningStatus = MacroRunningStatus.waitingForClient;
            if (timeOut == -1)
                waitRC = clientResponded.WaitOne();
            else
                waitRC = clientResponded.WaitOne(timeOut);
             // The status saved on entry is restored, so a timeout leaves the macro in its earlier
             // state.
             serverMacro.runningStatus = oldRunningStatus;
            DEBUGGER("MakeClientRequest", string.Format("End--Type: {0}; sendAndForget: {1}; timeOut: {2}; waitRD: {3}", type, sendAndForget, timeOut, waitRC));
            return waitRC;
        }
        /// <summary>
        /// Called on the web request thread. It hands the reply to the ServerMacro handler matching
        /// the pending request, records the returned code, then wakes the waiting macro thread.
        /// </summary>
        internal string ClientResponse(HttpContext context, object[] args = null) {
            // A local that hides the message field. Only the returned JSON carries this text, and
            // if no case matches it stays null and is written as an empty string.
            string message = null;
            switch (clientRequest) {
            case MacroRequestType.completionStatus:
                string queryRC = context.Request.QueryString["MacroDialogRC"];
                    // Only the query value "cancel" stops the macro. Any other value, or none, is
                    // treated as a normal end.
                    if (queryRC == "cancel") {
                        stop();
                        message = "Macro has been cancelled...";
                } else
                        message = "Macro has ended...";
                    break;
            case MacroRequestType.userPrompt:
                    lastClientRC = serverMacro.PromptResponse(context);
                message = "Button " + lastClientRC.ToString() + " clicked...";
                    break;
                case MacroRequestType.userDialog:
                    lastClientRC = serverMacro.ParmsResponse(context);
                    message = "Button " + lastClientRC.ToString() + " clicked...";
                    break;
                case MacroRequestType.userParms:
                    lastClientRC = serverMacro.ParmsResponse(context);
                    message = "Button " + lastClientRC.ToString() + " clicked...";
            break;
                case MacroRequestType.getFile:
                    lastClientRC = serverMacro.GetFileResponse(context, args);
                    message = "File Sent by Client Successfully...";
                    break;
                case MacroRequestType.putFile:
                    lastClientRC = serverMacro.PutFileResponse(context);
                    message = "File Received by Client Successfully...";
                    break;
            case MacroRequestType.printOutput:
                    lastClientRC = serverMacro.PrintOutputResponse(context);
                    message = "Print document Received by Client Successfully...";
                break;
            case MacroRequestType.userMessageBox:
                    lastClientRC = serverMacro.MessageBoxResponse(context);
                message = "Button " + lastClientRC.ToString() + " clicked...";
                break;
        }
            // The event is set only after the handler has stored the reply, so the macro thread
            // always sees the new lastClientRC.
            clientResponded.Set();
            return "{\"status\":\""+ macroStatus.ToString() +"\",\"message\":\"" + message + "\"}";
        }
        /// <summary>
        /// Records the result's message type and, while the session is still connected, asks the
        /// client to show the completion status. It waits up to 5000 ms for acknowledgement.
        /// </summary>
        public void EndMacro(MacroRunResult result) {
            switch (result) {
                case MacroRunResult.warning:
                    messageType = MacroMessageType.warning;
                    break;
                case MacroRunResult.ok:
                    messageType = MacroMessageType.info;
                    break;
                case MacroRunResult.error:
                    messageType = MacroMessageType.error;
                    break;
            }
            if (oConn == null || !oConn.connected)
                return; 
            MakeClientRequest(MacroRequestType.completionStatus, false, 5000);
            }
        /// <summary>
        /// Resolves the macro's DLL through the user's visible folders, using the user name as the
        /// user ID, then asks it for a new instance bound to this host. The outcome is stored in
        /// macroStatus, which the constructor's caller checks.
        /// </summary>
        internal MacroStatusEnum CreateMacro() {
            message = null;
            sma = FindMacroAsm(hostName, macroName, userName, userInfo);
            if (sma == null) {
                message = "The macro " + macroName + " was not found in any folder for host " + hostName + " and user " + userName;
                macroStatus = MacroStatusEnum.error;
                return macroStatus;
            }
            serverMacro = sma.GetNewServerMacro(this);
                if (serverMacro == null) {
                // Message was cleared at the start, so any text set while GetNewServerMacro ran
                // with this host is kept, and only a missing explanation gets the generic text.
                if (message == null) message = "Unknown error creating macro object--check logs";
                    macroStatus = MacroStatusEnum.error;
                } else macroStatus = MacroStatusEnum.constructed;
                return macroStatus;
        }
    }
}
