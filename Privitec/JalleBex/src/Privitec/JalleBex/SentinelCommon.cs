/*
 * Reads line-based configuration files into key/value arrays, writes per-user text and screen
 * logs, and bridges to an optional extension assembly whose static methods run around connect,
 * disconnect and logging. The static constructor runs first: it reads the logging folder, level,
 * name format and extension path from app settings. When the path names an existing file, it loads
 * that assembly and looks up the extension methods by name. Each DebugLogs instance derives its
 * log file from a folder and the connection owner. Every Log overload filters by level and ends in
 * a private writer that appends one line per call. ChangeInfo, ChgLog and CfgHost are plain
 * serializable records.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Diagnostics;


namespace Privitec.JalleBex
{
    /// <summary>
    /// Starts with status "ok" and an empty change list; each Log call appends one ChgLog record.
    /// </summary>
    [Serializable]
    public class ChangeInfo
    {
        public string status;

        public string message;

        /// <summary>
        /// No accessor is shown for this list, so entries are only added through Log.
        /// </summary>
        List<ChgLog> changes;

        public ChangeInfo()
        {
            changes = new List<ChgLog>();
            status = "ok";
        }
        public void Log(string setting, string from, string to, string comment)
        {
            changes.Add(new ChgLog(setting, from, to, comment));
        }
    }

    /// <summary>
    /// One recorded setting change; the parameterless constructor leaves all four fields null.
    /// </summary>
    [Serializable]
    public class ChgLog
    {
        public string setting;
        public string from;
        public string to;
        public string comment;
        public ChgLog(string setting, string from, string to, string comment)
        {
            this.setting = setting;
            this.from = from;
            this.to = to;
            this.comment = comment;
        }
        public ChgLog()
        { }
    }

    /// <summary>
    /// Plain host description record; only defaultHost has an explicit initial value (false).
    /// </summary>
    [Serializable]
    public class CfgHost
    {
        public string name;
        public string keyName;
        public string description;
        public string message;
        public string address;
        public string connectOptions;
        public string protocol;
        public bool includeInMenu;
        public bool defaultHost = false;
    }

    [Serializable]
    public class DebugLogs
    {
        /// This class is responsible for logging tasks

        static Mutex mutexDbg = null;

        /// <summary>
        /// Comes from the "loggingFolder" setting; CommonApplicationData is used instead whenever
        /// reading the settings throws.
        /// </summary>
        public static string defaultFolder;
        public static string logNameFormat = "{0}";
        /// <summary>
        /// Requests whose level is greater than this value are dropped. It is ExceptionsOnly when
        /// "logLevel" is absent.
        /// </summary>
        public static LogLevelEnum activeLogLevel;

        /// <summary>
        /// Connection whose owner names the log file; it may be null.
        /// </summary>
        public ValvoRa.HostConnection oConn;

        private string UserID;
        private string folder;

        /// <summary>
        /// Path of the extension assembly. It is reset to null when the server-extensions feature
        /// is missing.
        /// </summary>
        static string extLogPath = null;
        static Assembly extLogger = null;
        /// <summary>
        /// Each MethodInfo stays null when the extension is absent or lacks that method, and every
        /// wrapper checks for null before invoking.
        /// </summary>
        static MethodInfo extPreConnect = null;
        static MethodInfo extPreConnectEx = null;
        static MethodInfo extPostConnectEx = null;
        static MethodInfo extDisconnecting = null;
        static MethodInfo extLogEnter = null;
        static MethodInfo extLogScreen = null;
        static Regex LogCleaner = new Regex(@"[\\:/ ]");

        /// <summary>
        /// Reads the whole file, optionally passing its text through the decrypter delegate, then
        /// returns one array per meaningful line. A section marker gives one element with its
        /// brackets kept, "key=value" gives two, and anything else gives one raw element. Any
        /// exception is logged and turned into null, so an empty file (empty list) can be told
        /// apart from a failure (null).
        /// </summary>
        public static List<string[]> ReadConfigFile(string configFilePath, DecryptConfig decrypter)
        {
            string tmp = null;
            string[] lines;
            // Only tab and space are trimmed; other whitespace stays part of keys and values.
            char[] trimChars = new char[] { '\t', ' ' };

            List<string[]> result = new List<string[]>();

            try
            {
                using (StreamReader fs = new StreamReader(configFilePath))
                {
                   if (decrypter != null)
                        tmp = decrypter.Invoke(fs.ReadToEnd());
                   else
                       tmp = fs.ReadToEnd();
                }

                // Accepts CRLF, CR or LF endings. Blank pieces produced by the split are skipped
                // below.
                lines = Regex.Split(tmp, "\r\n|\r|\n");
                string line, trimmedOfBlanks;
                foreach (string rawLine in lines)
                {
                    line = rawLine;
                    trimmedOfBlanks = line.Trim(trimChars);
                    // Blank Lines: 
                    if (string.IsNullOrEmpty(trimmedOfBlanks))
                    {
                        continue;
                    }
                    // Section Markers: 
                    else if (trimmedOfBlanks.StartsWith("[") && trimmedOfBlanks.EndsWith("]"))
                    {
                        // The marker is stored with its brackets, e.g. "[Hosts]". A marker
                        // followed by a '#' comment does not end in "]" and so falls through to
                        // the key/value scan.
                        string[] sections = new string[1];
                        sections[0] = trimmedOfBlanks;
                        result.Add(sections);
                    }
                    else
                    {
                        // p0 is the key start, p1 the '=' position and v1 the value start; -1
                        // means not found.
                        int p0 = -1, v1 = -1, p1 = -1;
                        int state = 0;
                        int i;
                        for (i = 0; i < trimmedOfBlanks.Length; i++)
                        {
                            char c = trimmedOfBlanks[i];
                            // '#' ends the scan anywhere, even inside a value, and i then marks
                            // the value end. For "a=b#c", v1=2 and i=3, so the value is "b".
                            // Without '#', i reaches the line length.
                            if (c == '#')
                            {
                                break;
                            }
                            switch (state)
                            {
                                case 0:         // looking for key
                                    // Characters at or below space are skipped while looking for
                                    // the key start.
                                    if (c > ' ')
                                    {
                                        state = 1;
                                        p0 = i;
                                    }
                                    break;
                                case 1:         // looking for equals
                                    if (c == '=')
                                    {
                                        state = 2;
                                        p1 = i;
                                    }
                                    break;
                                case 2:         // looking for value
                                    if (c > ' ')
                                    {
                                        state = 3;
                                        v1 = i;
                                    }
                                    break;
                                // Once the value has started, the loop only keeps running to find
                                // a '#' or the end of the line.
                                case 3:         // Bail out once we have value
                                    break;
                            }
                        }
                        // A line that begins with '#' leaves p0 at -1 and is dropped, e.g. "#
                        // note".
                        if (p0 == -1)
                            continue;
                        string[] tmpArr = null;
                        // Both '=' and a value are required. "key=" has p1 set but v1 = -1, so it
                        // is stored as the single element "key=".
                        if (v1 != -1 && p1 != -1)
                        {
                            tmpArr = new string[2];
                            // The key is trimmed and lower-cased while the value keeps its case.
                            // "Host Name = X" gives ["host name", "X"].
                            tmpArr[0] = trimmedOfBlanks.Substring(p0, p1 - p0).Trim(trimChars).ToLower();
                            // Spaces before a trailing comment are trimmed: "a = b  # c" gives
                            // value "b".
                            tmpArr[1] = trimmedOfBlanks.Substring(v1, i - v1).Trim(trimChars);
                        }
                        else
                        {
                            tmpArr = new string[1];
                            // This takes the rest of the line from p0, including any '#' text.
                            tmpArr[0] = trimmedOfBlanks.Substring(p0);
                        }
                        result.Add(tmpArr);
                    }
                }

            }
            catch (Exception e)
            {
                // The failure is written to the shared exception log instead of being thrown to
                // the caller.
                WriteTermExLog("ReadConfigFile for " + configFilePath, e);
                return null;
            }
            return result;
        }

        public string LogFileName
        {
            get
            {
                return (this.folder + "\\" + this.UserID + ".log");
            }
        }

        /// <summary>
        /// Uses ex.ToString() so the stack trace and inner exceptions reach the log.
        /// </summary>
        static private void WriteTermExLog(string when, Exception ex)
        {
            WriteTermExLog(when, ex.ToString());
        }

        /// <summary>
        /// Appends to FVTermLogException.log in defaultFolder. Each entry is a timestamped header,
        /// the extension path, and which of the six extension methods were found, followed by the
        /// text. Every error while writing is swallowed, so logging a failure never throws.
        /// </summary>
        static private void WriteTermExLog(string when, string extext)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(defaultFolder + "\\FVTermLogException.log", true))
                {
                    sw.WriteLine(String.Format("**********{0} Exception at {1,-23:yyyy-MM-dd HH:mm:ss:fff}********************",
                        when, DateTime.Now));
                    sw.WriteLine(String.Format("ExtLogPath={0}", extLogPath != null ? extLogPath : "NULL!"));
                    sw.WriteLine(String.Format("LogEnter Method: {0}", extLogEnter != null ? "FOUND" : "Not Found"));
                    sw.WriteLine(String.Format("LogScreen Method: {0}", extLogScreen != null ? "FOUND" : "Not Found"));
                    sw.WriteLine(String.Format("PreConnect Method: {0}", extPreConnect != null ? "FOUND" : "Not Found"));
                    sw.WriteLine(String.Format("PreConnectEx Method: {0}", extPreConnectEx != null ? "FOUND" : "Not Found"));
                    sw.WriteLine(String.Format("PostConnectEx Method: {0}", extPostConnectEx != null ? "FOUND" : "Not Found"));
                    sw.WriteLine(String.Format("Disconnecting Method: {0}", extDisconnecting != null ? "FOUND" : "Not Found"));
                    sw.WriteLine(extext);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Runs once before the first use of DebugLogs. The feature check comes before the settings
        /// so that a configured extension can be refused on editions without server extensions.
        /// </summary>
        static DebugLogs()
        {
            string strFormat = null;
            ValvoRa.FVTermFeatures features = ValvoRa.HostConnection.GetFVTermFeatures();
            bool serverExtensions = features.HasFlag(ValvoRa.FVTermFeatures.ServerExtensions);
            extLogPath = null;
            // Unnamed and not initially owned.
            mutexDbg = new Mutex(false);
            try
            {
                var appset = ConfigurationManager.AppSettings;
                defaultFolder = appset.Get("loggingFolder");
                string strlogLvl = appset.Get("logLevel");
                extLogPath = appset.Get("logExtension");
                strFormat = appset.Get("logNameFormat");
                if (strFormat != null)
                {
                    logNameFormat = strFormat;
                }
                // A missing folder throws into the catch below. Any exception in this block, an
                // unparsable logLevel included, makes the catch set defaultFolder to
                // CommonApplicationData. activeLogLevel is then not assigned here.
                if (defaultFolder == null)
                    throw new Exception("No Default folder defined for Debugging");
                if (strlogLvl == null)
                    activeLogLevel = LogLevelEnum.ExceptionsOnly;
                else
                    activeLogLevel = (LogLevelEnum)Enum.Parse(typeof(LogLevelEnum), strlogLvl);

                if (extLogPath != null)
                {
                    ValvoRa.HostConnection oconntemp = new ValvoRa.HostConnection();
                    // Without the ServerExtensions feature the path is discarded, so nothing is
                    // loaded below. Both outcomes are noted through a temporary connection's
                    // logText.
                    if (!serverExtensions)
                    {
                        oconntemp.logText("ServExt", "For FVTerm, logging Extension defined but Lite version without Server extensions is active");
                        extLogPath = null;
                    }
                    else
                        oconntemp.logText("ServExt", "For FVTerm, Signon and Logging Extension=" + extLogPath);
                }
            }
            catch (Exception)
            {
                defaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }

            try
            {
                ExtendedSignon = false;
                ExtendedDisconnect = false;
                if (extLogPath != null)
                {
                    // A configured path to a file that does not exist is ignored without any log
                    // entry.
                    if (System.IO.File.Exists(extLogPath))
                    {
                        AppDomain domain = AppDomain.CurrentDomain;
                        extLogger = Assembly.LoadFile(extLogPath);
                        // The type name is fixed. The methods are later invoked with a null
                        // target, so they must be static.
                        var extType = extLogger.GetType("FVExtLogger.ExtLogger");
                        if (extType != null)
                        {
                            extLogEnter = extType.GetMethod("LogEnter");
                            extLogScreen = extType.GetMethod("LogScreen");
                            extPreConnect = extType.GetMethod("PreConnect");
                            extPreConnectEx = extType.GetMethod("PreConnectEx");
                            extPostConnectEx = extType.GetMethod("PostConnectEx");
                            // ExtendedSignon is true exactly when PreConnectEx exists.
                            ExtendedSignon = extPreConnectEx != null;
                            // DisconnectingEx is preferred and sets ExtendedDisconnect, which
                            // selects the four-argument call with statistics. Otherwise the
                            // three-argument Disconnecting is looked up.
                            extDisconnecting = extType.GetMethod("DisconnectingEx");
                            if (extDisconnecting != null)
                                ExtendedDisconnect = true;
                            else
                                extDisconnecting = extType.GetMethod("Disconnecting");
                        }
                        else
                            DebugLogs.WriteTermExLog("init", "The Assembly was found but has no public FVExtLogger.ExtLogger class defined...");
                    }
                }
            }
            catch (SystemException ex)
            {
                DebugLogs.WriteTermExLog("Init", ex);
            }
        }

        public DebugLogs() : this(null, (ValvoRa.HostConnection)null) { }
        public DebugLogs(ValvoRa.HostConnection oConn) : this(null, oConn) { }

        /// <summary>
        /// A null connection or owner gives "nouser", so all such instances share nouser.log. A
        /// null folder means defaultFolder.
        /// </summary>
        public DebugLogs(string folder, ValvoRa.HostConnection oConn)
        {
            this.oConn = oConn;
            string owner = oConn != null ? oConn.owner : null;
            if (owner == null)
                UserID = "nouser";
            else
            {
                UserID = LogCleaner.Replace(owner, "_");
            }
            if (folder == null)
                this.folder = defaultFolder;
            else
                this.folder = folder;
        }

        /// <summary>
        /// Set by the static constructor from the extension's shape; reset to false before loading
        /// is attempted.
        /// </summary>
        static public bool ExtendedSignon;
        static public bool ExtendedDisconnect;

        public void DbgStack(string name, string startAt)
        {
            // Logs the call chain at ScreenDetails level.
            this.Log(name, DebugLogs.StackInfo(startAt));
        }

        /// <summary>
        /// Walks the frames from this method outward. State 0 skips frames until a method name
        /// contains startAt, state 1 skips the run of frames that still contain it, and state 2
        /// appends each later name followed by "/". Frames whose MethodBase text contains "System"
        /// are left out. Example: frames StackInfo, DbgStack, Foo, Bar with startAt "Dbg" give
        /// "Foo/Bar/". A null startAt begins in state 2 at frame 0, so StackInfo itself is listed.
        /// </summary>
        public static string StackInfo(string startAt)
        {
            StackTrace stackTrace = new StackTrace();   // get call stack
            StringBuilder sbs = new StringBuilder(200);

            int state;
            if (startAt == null)
                state = 2;
            else
                state = 0;
            for (int i = 0; i < stackTrace.FrameCount; i++)
            {
                StackFrame sf = stackTrace.GetFrame(i);
                String mtd = sf.GetMethod().Name;
                switch (state)
                {
                    case 0:
                        if (mtd.IndexOf(startAt) == -1)
                            break;
                        state = 1;
                        break;
                    case 1:
                        if (mtd.IndexOf(startAt) != -1)
                            break;
                        state = 2;
                        // Falls into state 2 so the first frame after the matching run is itself
                        // recorded.
                        goto case 2;
                    case 2:
                        if (sf.GetMethod().ToString().IndexOf("System") == -1)
                            sbs.Append(mtd + "/");
                        break;
                }
            }
            return sbs.ToString();
        }

        /// <summary>
        /// Logs Screen
        /// </summary>
        /// <param name="oScreen">HostScreen</param>
        /// <param name="when">Description of Screen</param>
        public void DbgScreen(string when, ValvoRa.HostScreen oScreen)
        {
            this.DbgScreen(LogLevelEnum.ScreenDetails, when, oScreen, null, null);
        }

        /// <summary>
        /// Passing keys routes the call to the extension's LogEnter or to a "Sendkeys=" line.
        /// </summary>
        public void DbgScreen(string when, ValvoRa.HostScreen oScreen, string aidKeys, Field[] fields)
        {
            this.DbgScreen(LogLevelEnum.ScreenDetails, when, oScreen, aidKeys, fields);
        }

        /// <summary>
        /// Without the extension method this returns true and a null error. Otherwise the ref
        /// values are packed into an array; the error slot (index 11) starts null. Reflection
        /// writes by-ref results back into that array, so every slot is copied back to the caller.
        /// An exception is logged and returns false with a message.
        /// </summary>
        static public bool PreConnectEx(             // PreConnectEx
            HttpContext context, ref string hostName, ref string luName, 
            ref string locationAddress, ref string userName, ref string IPAddress,
            ref int port, ref string sessionType, ref string termType,
            ref string SSHKey, ref string SSHPW, out string errorMessage,
            ref Dictionary<string, object> connectInfo)
        {
            if (extPreConnectEx != null)
            {
                try
                {
                    var parms = new object[] { context, hostName, luName, locationAddress,
                    userName, IPAddress, port, sessionType, termType, SSHKey, SSHPW, null, connectInfo};
                    bool ok = (bool)extPreConnectEx.Invoke(null, parms);
                    hostName = (parms[1] as string);
                    luName = (parms[2] as string);
                    locationAddress = (parms[3] as string);
                    userName = (parms[4] as string);
                    IPAddress = (parms[5] as string);
                    // Port is unboxed directly, while the string slots use "as" and become null
                    // when not strings.
                    port = (int)parms[6];
                    sessionType = (parms[7] as String);
                    termType = (parms[8] as string);
                    SSHKey = (parms[9] as String);
                    SSHPW = (parms[10] as string);
                    errorMessage = (parms[11] as string);
                    connectInfo = (parms[12] as Dictionary<string, object>);
                    return ok;
                }
                catch (Exception ex)
                {
                    WriteTermExLog("PreConnectEx", ex);
                    // Reflection wraps exceptions thrown inside the extension in
                    // TargetInvocationException, so ex.Message here is the wrapper's message.
                    errorMessage = String.Format("Exception while calling PreConnectEx ({0})", ex.Message);
                    return false;
                }
            }
            else
            {
                errorMessage = null;
                return true;
            }
        }

        static public bool PostConnectEx(ValvoRa.HostScreen oScreen, Dictionary<string, object> connectInfo, out string errorMessage)
        {
            if (extPostConnectEx != null)
            {
                try
                {
                    // The third slot receives the extension's out error message.
                    var parms = new object[] { oScreen, connectInfo, null };
                    bool ok = (bool)extPostConnectEx.Invoke(null, parms);
                    errorMessage = (String)parms[2];
                    return ok;
                }
                catch (Exception ex)
                {
                    WriteTermExLog("PostConnectEx", ex);
                    errorMessage = String.Format("Exception while calling PostConnectEx ({0})", ex.Message);
                    return false;
                }
            }
            else
            {
                errorMessage = null;
                return true;
            }
        }
        
        /// <summary>
        /// Changed values are copied back only when the extension returns true. An exception is
        /// logged and returns true, so the connection proceeds unchanged.
        /// </summary>
        static public bool PreConnect(HttpContext context, ref string hostName, ref string luName, ref string locationAddress)
        {
            if (extPreConnect != null)
            {
                try
                {
                    var pramInfo = new object[] { context, hostName, luName, locationAddress };
                    bool ok = (bool)extPreConnect.Invoke(null, pramInfo);
                    if (ok)
                    {
                        if (hostName != (string)pramInfo[1])
                            hostName = (string)pramInfo[1];
                        if (luName != (string)pramInfo[2])
                            luName = (string)pramInfo[2];
                        if (locationAddress != (string)pramInfo[3])
                            locationAddress = (string)pramInfo[3];
                    }
                    return ok;
                }
                catch (Exception ex)
                {
                    WriteTermExLog("PreConnect", ex);
                    return true;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Invokes the extension at most once per connection: afterwards sessionUserLocation is
        /// "closed" and later calls return true without invoking. An exception from Invoke is not
        /// caught here and leaves the location unchanged.
        /// </summary>
        static public bool Disconnecting(HttpContext context, ValvoRa.HostConnection oConn)
        {
            if (extDisconnecting != null && oConn != null)
            {
                if (oConn.sessionUserLocation != "closed")
                {
                    var stats = ExtendedDisconnect ? new Dictionary<string, string>() : null;
                    if (ExtendedDisconnect)
                    {
                        var oScreen = oConn.getScreen();
                        stats.Add("SessionID", oScreen.getScreenID().ToString());
                        // Connected time is timeElapsed divided by 1000.
                        stats.Add("ConnectedSeconds", (oConn.timeElapsed / 1000).ToString());
                        // Recorded before the location is overwritten with "closed" below.
                        stats.Add("UserLocation", oConn.sessionUserLocation);
                    }
                    var pramInfo = !ExtendedDisconnect ?
                        new object[] { context, oConn.hostLUName, oConn.hostName } : 
                        new object[] { context, oConn.hostLUName, oConn.hostName, stats };
                    bool ok = (bool)extDisconnecting.Invoke(null, pramInfo);
                    oConn.sessionUserLocation = "closed";
                    return ok;
                }
                else
                    return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Returns early for a null screen or a too-detailed level. Without keys, and when "when"
        /// is TermUpdate or TermSync, the extension's LogScreen may supply the text to print; null
        /// from it skips logging. With keys, LogEnter returning true means the extension handled
        /// it. Otherwise a header line and a numbered screen grid with rulers are appended.
        /// </summary>
        public void DbgScreen(LogLevelEnum logLevel, string when, ValvoRa.HostScreen oScreen, string aidKeys, Field[] fields)
        {
            if (oScreen == null || LogFileName == null || activeLogLevel < logLevel)
                return;

            int origOffset = oScreen.originOffset;
            StreamWriter sw = null;
            string sbScreen = null;
            var lockingLog = LogFileName.StartsWith(".NET");
            try
            {
                if (aidKeys == null)
                {
                    if (extLogScreen != null && (when == "TermUpdate" || when == "TermSync"))
                    {
                        sbScreen = (string)extLogScreen.Invoke(null, new object[] { this, oScreen });
                        if (sbScreen == null)
                        {
                            // Cleared so the finally block does not release a mutex that was never
                            // acquired.
                            lockingLog = false;
                            return;
                        }
                    }
                }
                else
                {
                    if (extLogEnter != null)
                    {
                        if ((bool)extLogEnter.Invoke(null, new object[] { this, aidKeys, fields, oScreen }))
                        {
                            lockingLog = false;
                            return;
                        }
                    }
                    else
                        Log(when, "Sendkeys=" + aidKeys);
                }
                bool paddingBackup = oScreen.paddingMode;
                int screenID = oScreen.getScreenID();
                this.Log(when, "Screen: " + oScreen.getScreenName()
                    + " (" + oScreen.getScreenID() + "-" + screenID.ToString() + "); OriginOffset:" + oScreen.originOffset.ToString()
                    + "; Cursor:" + oScreen.cursorRow.ToString() + "," + oScreen.cursorCol.ToString());
                // The header above was written through Log, which takes and releases the mutex on
                // its own; the grid then holds it for the whole dump.
                if (lockingLog)
                    mutexDbg.WaitOne();
                FileStream fs = new FileStream(LogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                sw = new StreamWriter(fs);
                // Zeroed so the text is read from the top; the finally block restores it even on
                // error.
                oScreen.originOffset = 0;
                int updRows;
                int updCols = oScreen.screenColSize;
                if (sbScreen == null)
                {
                    sbScreen = oScreen.text;
                    // Row count is text length divided by columns, e.g. 1920 chars / 80 = 24. If
                    // the screen reports 25 or 28 rows but the text holds fewer, getText(25, 1,
                    // 80) (for 25 rows) is appended and the rows are recounted.
                    int currRows = sbScreen.Length / updCols;
                    if (currRows < (updRows = oScreen.screenRowSize) && (updRows == 25 || updRows == 28))
                    {
                        sbScreen += oScreen.getText(updRows, 1, updCols);
                        currRows = sbScreen.Length / updCols;
                    }
                    updRows = currRows;
                }
                else
                    updRows = sbScreen.Length / updCols;
                // Column rulers: tens line then units line, lengthened when the screen is wider
                // than 80 columns.
                sw.Write("\t            1         2         3         4         5         6         7         8");
                if (updCols > 80)
                    sw.WriteLine("         9         0         1         2         3 ");
                else
                    sw.WriteLine("");
                sw.Write("\t   12345678901234567890123456789012345678901234567890123456789012345678901234567890");
                if (updCols > 80)
                    sw.WriteLine("12345678901234567890123456789012");
                else
                    sw.WriteLine("");
                oScreen.paddingMode = false;

                 for (int i = 0; i < updRows; i++) 
                 { 
                     // Each row is numbered and cut at updCols. Integer division drops a trailing
                     // partial row, e.g. 1930 chars at 80 columns print 24 rows.
                     sw.WriteLine(String.Format("\t{0,2} {1}", i + 1, sbScreen.Substring(i * updCols, updCols))); 
                 } 

                sw.Write("\t   12345678901234567890123456789012345678901234567890123456789012345678901234567890");
                if (updCols > 80)
                    sw.WriteLine("12345678901234567890123456789012");
                else
                    sw.WriteLine("");
                oScreen.paddingMode = paddingBackup;
            }
            finally
            {
                oScreen.originOffset = origOffset;
                if (sw != null)
                    sw.Close();
                if (lockingLog)
                    mutexDbg.ReleaseMutex();
            }
        }

        /// <summary>
        /// Logs Text
        /// </summary>
        /// <param name="when">Phase of Logging</param>
        /// <param name="fmt">Descrption of Text to log</param>
        /// <param name="args">Format Arguments</param>
        public void Log(string when, string fmt, params object[] args)
        {
            // Formats with args at ScreenDetails level.
            this.Log(LogLevelEnum.ScreenDetails, when, fmt, args);
        }

        /// <summary>
        /// Logs text if active loglevel <= current log request
        /// </summary>
        /// <param name="logLevel">Logging level this has (1-4) lower is more detailed</param>
        /// <param name="when">Description of Operation</param>
        /// <param name="fmt">Format string for content</param>
        /// <param name="args">args for format string</param>
        public void Log(LogLevelEnum logLevel, string when, string fmt, params object[] args)
        {
            // Checked before String.Format, so filtered calls skip formatting. A malformed fmt
            // throws FormatException from here.
            if (activeLogLevel < logLevel)
                return;

            string text = String.Format(fmt, args);
            this.Log(logLevel, when, text);
        }

        /// <summary>
        /// Logs text at the screen details level
        /// </summary>
        /// <param name="when">Description of Operation</param>
        /// <param name="text">Text to write</param>
        public void Log(string when, string text)
        {
            this.Log(LogLevelEnum.ScreenDetails, when, text);
        }

        /// <summary>
        /// Logs text if active loglevel <= current log request
        /// </summary>
        /// <param name="logLevel">Logging level this has (1-4) lower is more detailed</param>
        /// <param name="when">Description of Operation</param>
        /// <param name="text">Text to write</param>
        public void Log(LogLevelEnum logLevel, string when, string text)
        {
            if (activeLogLevel < logLevel)
                return;
            // Line layout: time padded to 13, numeric level in brackets, "when" padded to 15, then
            // text, e.g. "14:02:07:123 [n] Connect        ready".
            this.Log(String.Format("{0,-13:HH:mm:ss:fff}[{1}] {2,-15}{3}", DateTime.Now, ((int)logLevel).ToString(), when, text));
        }

        private void Log(string text)
        {
            this.Log(text, true);
        }

        /// <summary>
        /// Opens the file in append mode with ReadWrite sharing on every call and closes it
        /// afterwards. The mutex is used only when LogFileName starts with ".NET". Any write error
        /// is swallowed.
        /// </summary>
        private void Log(string text, bool newLine)
        {
            StreamWriter sw = null;
            var lockingLog = LogFileName.StartsWith(".NET");
            try
            {
                if (lockingLog)
                    mutexDbg.WaitOne();
                FileStream fs = new FileStream(LogFileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                sw = new StreamWriter(fs);
                if (newLine)
                    sw.WriteLine(text);
                else
                    sw.Write(text);
            }
            catch (Exception ex)
            {
                string messageex = ex.Message;
            }
            finally
            {
                if (sw != null)
                    sw.Close();
                if (lockingLog)
                    mutexDbg.ReleaseMutex();
            }
        }
    }
}
