/*
 * A static web-service layer that connects browser requests to host terminal sessions. The static
 * constructor reads application settings once. The request handlers (start, entry, send, sync,
 * monitor, verify, close) mostly follow one pattern: create a FVTerm.HostConnection, resolve its
 * sessionKey from the request (a raw key or an FVC_ cookie), call disconnect("@x-a") and then
 * connect under a mode name, read the screen, build a TermResp or CallResp, and release with
 * disconnect("reserve"). Session keys can travel in per-session FVC_ cookies. A separate
 * FVS_Active cookie lists the keys opened in this browser, tagged with the cluster server name.
 * Settings, padding maps, the cookie counter and the log folder are shared static state, written
 * during type initialization and read by every handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Net;
using System.Threading;
using System.DirectoryServices;
using System.Web;
using System.Configuration;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Security.Cryptography;
using System.Web.Hosting;
using System.Security.Principal;

using ZendeTia;

using FVTerm = ValvoRa;

namespace Privitec.JalleBex
{
    /// <summary>
    /// Holds only static members, so all requests share every setting and counter below. Handlers
    /// keep no per-request state on the class; per-request state lives in the HostConnection and
    /// HostScreen objects they create.
    /// </summary>
    public class SCWebSvc
    {
        public const int deadConnectionTimeout = 120000;             // Two minute timeout for detached sessions.
        /// <summary>
        /// Expanded once in the static constructor into loggingFolder. If the folder cannot be
        /// created, loggingFolder becomes null and WriteToLog writes nothing from then on.
        /// </summary>
        private const string loggingEnvFolder = @"%ALLUSERSPROFILE%\Privitec\FVTerm\Logs";
        private const string eventSource = "Privitec FVTerm";
        /// <summary>
        /// The single cookie that lists this browser's active session keys as "&lt;url-encoded
        /// server&gt;#key1|key2|...". It is read only by GetSessionsCookie and written only by
        /// SetSessionsCookie.
        /// </summary>
        private const string sessionsCookieName = "FVS_Active";

        /// <summary>
        /// Seeded with a random value from 1234 to 99998 in the static constructor and raised with
        /// Interlocked.Increment in CreateSessionCookie. New FVC_&lt;n&gt; cookie names therefore
        /// do not start from the same number each time the process starts.
        /// </summary>
        private static int cookieCounter = 0;                           // incremented to create the session-id cookies...

        /// <summary>
        /// Chooses the branch taken in GetConnectID. It is parsed from the connectIdentity setting;
        /// if parsing fails, TryParse sets the out value to the enum's zero value.
        /// </summary>
        public static ConnectionIdEnum connectionIDType = ConnectionIdEnum.none;
        public static string FVTermVersion = "2016CV";

        // Here, the C# interface-to-plugin actually uses the COM plugin to request the feature information...
        private static bool featuresFetched = false;
        /// <summary>
        /// Cache behind FVFeatures. It holds the enum's default value until the first read of the
        /// property.
        /// </summary>
        private static FVTerm.FVTermFeatures s_fvFeatures;
        /// <summary>
        /// Fetches the feature flags on first read and returns the cached copy afterwards. The
        /// static constructor reads it, so the fetch happens during type initialization.
        /// </summary>
        public static FVTerm.FVTermFeatures FVFeatures
        {
            get
            {
                if (!featuresFetched)
                {
                    // The flag is raised before the fetch. If GetFVTermFeatures throws, later
                    // reads return the default value without trying again.
                    featuresFetched = true;
                    s_fvFeatures = FVTerm.HostConnection.GetFVTermFeatures();
                }

                return s_fvFeatures;
            }
        }

        // FVTerm can also operate with encrypted sessions (cookies)...
        public static bool WSTracing = false;
        public static bool WSKeepOpen = false;
        /// <summary>
        /// Parsed from SecureSessions. When true, CreateSessionCookie issues an FVC_&lt;n&gt;
        /// cookie that holds the real key, and the client receives the cookie name instead of the
        /// key itself.
        /// </summary>
        public static bool useCookies = false;                      // uses persistent cookies for session-id...
        public static bool cookiesSecure = false;                   // SSL only cookies if true
        public static bool cookiesHttpOnly = false;                 // HTTP only cookies (no scripts) if true
        
        public static bool logSessionStatistics = false;            // controls logging of session on termination

        public static bool keepSessionsActive = false;              // always keep sessions alive (maintain SQL Connections)
        public static bool AZSignonRequired = false;                // For Workflow, ensure that User has been validated for a session
        public static bool displayActiveSessions = false;           // display sessions active by logon in SCDisplaySessions (used by sample)
        /// <summary>
        /// When true, GetSessionsFromCookie asks another cluster server to close the listed
        /// sessions ("close") rather than just report them ("keep").
        /// </summary>
        public static bool activeSessionsServerOnly = false;        // close sessions found on another server when checking them

        // used for xfapplet reference to script serial number (for refreshes).
        public static string JSTimeStamp = "none";

        // stores desired padding chars per-host name (first, this match, then last, wildcard match), and whether only to strip padding chars before the first tab char
        public static Dictionary<string, string> hostPaddingChar = new Dictionary<string,string>();
        /// <summary>
        /// Keyed by host name, with "*" as the fallback entry. The static constructor always writes
        /// the "*" entry in both this map and hostPaddingChar, so the fallback lookup in TermStart
        /// never misses.
        /// </summary>
        public static Dictionary<string, bool> hostStripPadPWOnly = new Dictionary<string,bool>();
        public static bool paddingMode = true;                      // pad out all fields with full length when true (padding mode)

        /// <summary>
        /// Computed fresh on every read from the common application data folder. It is used only
        /// when the macrosRootFolder setting is absent or empty.
        /// </summary>
        public static string defaultMacrosRootFolder
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Inventu\FlowMacros"; }
        }

        public static string macrosRootFolder = null;

        public static string serverInfo = null;                     // If set, returned to client in SCStart
        public static string clickSendString = null;                // If set, send a formatted string back upon recieving [click] keydata

        /// <summary>
        /// Null means file logging is disabled. The non-null string instance also serves as the
        /// lock object that serializes writes in WriteToLog, WriteScreenToLog and SetupLog.
        /// </summary>
        public static string loggingFolder = null;

        private static int filecounter = 1;

        /// <summary>
        /// Runs once per application domain before the first use of the class. Exceptions thrown
        /// outside the try blocks here (for example from the feature fetch or
        /// SCDispatcher.LoadDefinitionFiles) fail type initialization, after which every use of
        /// SCWebSvc throws TypeInitializationException.
        /// </summary>
        static SCWebSvc()
        {
            // The application's physical root. It is used to find FVTerm-min.js and to resolve
            // relative serverInfo file paths.
            string rpath = HostingEnvironment.ApplicationPhysicalPath;

            // Create a string identifying the current release of the Flow Scripts being used by this site's web pages.
            // A version mismatch (assigned by the client-side script/xfapplet) indicates a need to reload the web pages...
            FileInfo fiyxf = new FileInfo(Path.Combine(rpath, "FVTerm-min.js"));
            // JSTimeStamp becomes the script file's last-write UTC time, as a decimal tick count.
            // TermVerify compares the client's copy with this value. FileInfo does not throw here
            // for a missing file; it reports its fixed placeholder time instead.
            if (fiyxf != null)
                JSTimeStamp = fiyxf.LastWriteTimeUtc.Ticks.ToString();

            // where to put our logs... (shared with clr proxy...)
            loggingFolder = System.Environment.ExpandEnvironmentVariables(loggingEnvFolder);

            // now for actual files...
            hostStripPadPWOnly = new Dictionary<string, bool>();
            // Both maps are rebuilt here, replacing the field initializers, before the "*"
            // defaults and the per-host overrides are added.
            hostPaddingChar = new Dictionary<string, string>();

            // If the folder is missing and cannot be created, loggingFolder becomes null. The
            // other log writers then fail inside their own catch blocks, since Path.Combine and
            // lock reject null.
            if (!Directory.Exists(loggingFolder))
            {
                try
                {
                    Directory.CreateDirectory(loggingFolder);
                }
                catch (Exception) { loggingFolder = null; }
            }

            NameValueCollection appsettings = ConfigurationManager.AppSettings;
            // Example: "Secure,HttpOnly" is lower-cased, so useCookies becomes true (the value is
            // not "no"), cookiesSecure becomes true and cookiesHttpOnly becomes true. "no" leaves
            // all three false, and so does an absent value.
            string tracesetting = appsettings["SecureSessions"];
            if (!string.IsNullOrEmpty(tracesetting))
            {
                tracesetting = tracesetting.ToLower();
                useCookies = tracesetting != "no";
                cookiesSecure = tracesetting.Contains("secure");
                cookiesHttpOnly = tracesetting.Contains("httponly");
            }
            // These yes/no switches are true only for "yes" in any letter case. Any other
            // non-empty value sets them false, and an absent value keeps the field's initial
            // false.
            tracesetting = appsettings["WSTracing"];
            if (!string.IsNullOrEmpty(tracesetting))
                WSTracing = (tracesetting.ToLower() == "yes");
            tracesetting = appsettings["WSKeepOpen"];
            if (!string.IsNullOrEmpty(tracesetting))
                WSKeepOpen = (tracesetting.ToLower() == "yes");
            tracesetting = appsettings["keepSessionsActive"];
            if (!string.IsNullOrEmpty(tracesetting))
                keepSessionsActive = (tracesetting.ToLower() == "yes");
            tracesetting = appsettings["displayActiveSessions"];
            if (!string.IsNullOrEmpty(tracesetting))
            {
                // Any value except "no" enables the session list. "sameserver" also sets
                // activeSessionsServerOnly, so "SameServer" gives true/true and "yes" gives
                // true/false.
                displayActiveSessions = (tracesetting.ToLower() != "no");
                activeSessionsServerOnly = (tracesetting.ToLower() == "sameserver");
            }

            tracesetting = appsettings["logSessionStatistics"];
            if (!string.IsNullOrEmpty(tracesetting))
            {
                // Unlike the other switches, this one also accepts "true".
                logSessionStatistics = (tracesetting.ToLower() == "yes" || tracesetting.ToLower() == "true");
            }

            string connectIdentity = appsettings["connectIdentity"];
            connectionIDType = ConnectionIdEnum.none;
            if (!string.IsNullOrEmpty(connectIdentity))
            {
                // This TryParse overload is case-sensitive, so the setting must match a
                // ConnectionIdEnum member name exactly. A numeric string parses to that number
                // even if no member has it.
                Enum.TryParse<ConnectionIdEnum>(connectIdentity, out connectionIDType);
            }

            // Get returns null only when the key is absent, and only then is the default applied.
            // The default is the two-character text backslash-zero, stored as text for the screen
            // to interpret. A key that is present but empty keeps the empty string.
            string padchar = appsettings.Get("padChar");
            if (padchar == null)
                padchar = @"\0";                        // default is NULL bytes...
            hostPaddingChar[@"*"] = padchar;            // apply to all by default...

            paddingMode = true;                         // always for now... (FV Emulator always uses this mode)
            tracesetting = appsettings["stripPadPWOnly"];
            if (!string.IsNullOrEmpty(tracesetting))
                hostStripPadPWOnly[@"*"] = (tracesetting.ToLower() == "yes");
            else
                hostStripPadPWOnly[@"*"] = false;        // default is FALSE

            // An empty or absent setting becomes "", so GetStartupJson always has a non-null
            // serverInfo to embed.
            serverInfo = appsettings["serverInfo"];
            if (string.IsNullOrEmpty(serverInfo))
                serverInfo = "";
            else if (serverInfo.StartsWith("@"))
            {
                try
                {
                    // assume path to a fle to read in...probably xml formatted source data...
                    serverInfo = Environment.ExpandEnvironmentVariables(serverInfo.Substring(1));      // remove the at-sign!
                    // After the leading '@' is removed and environment variables are expanded, a
                    // relative path is resolved against the application root before the file is
                    // read.
                    if (!Path.IsPathRooted(serverInfo))
                        serverInfo = Path.Combine(rpath, serverInfo);
                    using (StreamReader sr = new StreamReader(serverInfo))
                        serverInfo = sr.ReadToEnd().Replace("\r\n", "\\r\\n");
                }
                catch (Exception) { /* any errors...just ignore it! */ }
            }

            macrosRootFolder = appsettings["macrosRootFolder"];             // where to find folder for macros.
            if (string.IsNullOrEmpty(macrosRootFolder))
                macrosRootFolder = defaultMacrosRootFolder;

            // AZSignonRequired is read only when the feature flags include fvstUNIVSCREEN;
            // otherwise it stays false whatever the setting says.
            if (FVFeatures.HasFlag(FVTerm.FVTermFeatures.fvstUNIVSCREEN))  // AZ Workflow only
            {
                tracesetting = appsettings["AZSignonRequired"];
                if (!string.IsNullOrEmpty(tracesetting))
                    AZSignonRequired = (tracesetting.ToLower() == "yes");
            }

            // initialize the dispatcher engine...
            SCDispatcher.LoadDefinitionFiles();

            Random rnd = new Random();
            // Random.Next's upper bound is exclusive, so the seed falls between 1234 and 99998.
            cookieCounter = rnd.Next(1234, 99999);

            // Now re-load application settings as things can alter them...
            for (int i = 0; i < appsettings.Count; i++)
            {
                // Per-host overrides take the text after the 12-character "padChar_for_" or the
                // 15-character "stripPadPW_for_" prefix as the host name. For example,
                // "padChar_for_HOSTA" maps host HOSTA. The stripPadPW value is compared to "yes"
                // case-sensitively, unlike the global setting. A key such as "padChar_for_*"
                // replaces the global default.
                string skey = appsettings.GetKey(i);
                if (skey.StartsWith("padChar_for_"))                    // per-host overrides...
                    hostPaddingChar[skey.Substring(12)] = appsettings.Get(i);
                else if (skey.StartsWith("stripPadPW_for_"))
                    hostStripPadPWOnly[skey.Substring(15)] = appsettings.Get(i) == "yes";
            }
        }

        /// <summary>
        /// Appends one line, "MMMdd-HH:mm:ss.fff&lt;separator&gt;&lt;text&gt;", to
        /// &lt;loggingFolder&gt;\&lt;source&gt;&lt;extension&gt;, opening and closing the file on
        /// each call. It returns false when logging is disabled or the write fails, and it never
        /// throws to the caller.
        /// </summary>
        public static bool WriteToLog(string source, string text, char separator = '\t', string extension = ".log")
        {
            try
            {
                if (loggingFolder == null)       // perhaps in memory DB config has no ALLUSERSPROFILE refernce...
                    // FVTerm will NOT support if ALLUSERPROFILE is not assigned   (safest)
                    return false;

                // The same string instance is locked by every writer in this class, so concurrent
                // requests in this process never interleave lines in any of these log files.
                lock (loggingFolder)
                {
                    using (StreamWriter writer = new StreamWriter(Path.Combine(loggingFolder, source + extension), true))
                        writer.WriteLine(String.Format("{0:MMMdd-HH:mm:ss.fff}{1}{2}", DateTime.Now, separator, text));
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Writes a ruled text dump of the whole screen buffer to &lt;source&gt;.log, followed by
        /// the client's fields when they are given. The screen's originOffset and paddingMode are
        /// changed for the dump and put back in the finally block, even when formatting or writing
        /// throws.
        /// </summary>
        public static void WriteScreenToLog(string source, FVTerm.HostScreen oScreen, Field[] fields)
        {
            int myOrigin = oScreen.originOffset;
            bool padMode = oScreen.paddingMode;
            StringBuilder sb = new StringBuilder();

            try
            {
                sb.AppendLine("Screen Image OriginOffset:" + oScreen.originOffset.ToString()
                    + "; Cursor:" + oScreen.cursorRow.ToString() + "," + oScreen.cursorCol.ToString());
                oScreen.originOffset = 0;       // view current buffer as a whole in log.

                int rows = oScreen.screenRowSize;
                int cols = oScreen.screenColSize;
                string Text = oScreen.dbgtext;
                // Rows are counted from the dump text itself. Example: with 80 columns and 25
                // rows, a 1920-character dump gives 24 rows. Row 25 is then fetched with getText
                // and appended, giving 2000 characters and 25 rows. The extra fetch happens only
                // for 25- or 28-row screens.
                int massagedRows = Text.Length / cols;
                if (massagedRows < rows && (rows == 25 || rows == 28))      // flattened rows...expand
                {
                    Text += oScreen.getText(rows, 1, cols);
                    massagedRows = Text.Length / cols;
                }
                rows = massagedRows;
                // Two ruler lines show tens digits and units digits. For widths over 80 they are
                // extended to a fixed 132 columns, whatever the actual width.
                sb.Append("\t            1         2         3         4         5         6         7         8");
                if (cols > 80)
                    sb.AppendLine("         9         0         1         2         3 ");
                else
                    sb.AppendLine("");
                sb.Append("\t   12345678901234567890123456789012345678901234567890123456789012345678901234567890");
                if (cols > 80)
                    sb.AppendLine("12345678901234567890123456789012");
                else
                    sb.AppendLine("");

                oScreen.paddingMode = false;    // chars are normalized to spaces...

                for (int i = 0; i < rows; i++)
                {
                    // Each row is printed as a tab, a right-aligned two-digit row number, a space
                    // and exactly cols characters. Because rows was derived from Text.Length /
                    // cols, the Substring stays in range.
                    sb.AppendLine(string.Format("\t{0,2} {1}", i + 1, Text.Substring(i * cols, cols)));
                }

                sb.Append("\t   12345678901234567890123456789012345678901234567890123456789012345678901234567890");
                if (cols > 80)
                    sb.AppendLine("12345678901234567890123456789012");
                else
                    sb.AppendLine("");

                if (fields != null)
                {
                    // Also dump out a fields collection plus details of what FVTerm is seeing as 'fields'
                    sb.AppendLine("\r\nFields (Count=" + fields.Length.ToString() + "):");
                    // Each field offset is turned into a 1-based row and column. Example: offset
                    // 165 on an 80-column screen gives 165/80+1 = 3 and 165%80+1 = 6, printed as
                    // "3,6".
                    for (int i = 0; i < fields.Length; i++)
                        sb.AppendFormat("{0},{1}\t({2})=\t{3}\r\n",fields[i].offset / cols + 1, fields[i].offset % cols + 1, fields[i].length, fields[i].text);

                    sb.AppendLine("\r\n");
                }

                lock (loggingFolder)
                {
                    using (StreamWriter writer = new StreamWriter(Path.Combine(loggingFolder, source + ".log"), true))
                        writer.Write(sb.ToString());
                }

            }
            catch (Exception e)
            {
                // On failure, the partly built dump is discarded and only the exception text is
                // logged to the same source file.
                WriteToLog(source, "Exception in WriteSceenToLog: " + e.ToString());
            }
            finally
            {
                oScreen.originOffset = myOrigin;        // reset to treat as a window.
                oScreen.paddingMode = padMode;          // et tu, brute!
            }
        }

        /// <summary>
        /// Writes the header text only when the log file does not exist yet, so a CSV file gets
        /// exactly one header before WriteToLog starts appending rows. LogStatistics uses it this
        /// way. All errors, including a null loggingFolder, are ignored.
        /// </summary>
        public static void SetupLog(string source, string text, string extension = ".csv")
        {
            try
            {
                string logpath = Path.Combine(loggingFolder, source + extension);

                lock (loggingFolder)
                {
                    if (!File.Exists(logpath))
                    {
                        using (StreamWriter writer = new StreamWriter(logpath))
                            writer.WriteLine(text);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// if keyParam (the key extracted from the request)
        ///     Starts with FVC_, then that entry is verified as a cookie and then used as the session key
        ///     Empty or equals "none", return none at all.
        ///     Everything else, use as raw sessionkey.
        /// </summary>
        /// <param name="keyParameter">String containing sessionKey</param>
        /// <returns></returns>
        public static string GetSessionKey(string keyParameter)
        {
            // All overloads delegate to GetSessionKey(request, keyParameter). The overloads
            // without a request use the current HttpContext request.
            return GetSessionKey(HttpContext.Current.Request, keyParameter);
        }
        public static string GetSessionKey()
        {
            return GetSessionKey(HttpContext.Current.Request, null);
        }

        public static string GetSessionKey(System.Web.HttpRequest request)
        {
            return GetSessionKey(request, null);
        }

        /// <summary>
        /// Lookup order: keyParameter if it is non-null, otherwise the query-string sessionKey; if
        /// that is empty, the form field sessionKey. A non-null but empty keyParameter therefore
        /// falls through to the form field, not the query string. Example: "FVC_4321" with a
        /// request cookie FVC_4321=abc returns "abc". A missing cookie returns null.
        /// </summary>
        public static string GetSessionKey(System.Web.HttpRequest request, string keyParameter)
        {
            if (request == null)
                request = HttpContext.Current.Request;

            string key = keyParameter == null ? request.QueryString["sessionKey"] : keyParameter;
            if (string.IsNullOrEmpty(key))
                key = request.Form["sessionKey"];
            if (string.IsNullOrEmpty(key) || key == "none")
                return null;
            else if (key.StartsWith("FVC_"))
            {
                HttpCookie cook = request.Cookies[key];
                if (cook != null)
                    return cook.Value;
                else
                    return null;
            }
            else
                return key;
        }

        /// <summary>
        /// Reverse lookup: returns the name of the first FVC_ request cookie whose value equals
        /// sessionKey, or null. TermStart uses it on reconnect to reuse the cookie name the browser
        /// already holds.
        /// </summary>
        public static string FindSessionCookie(HttpRequest request, string sessionKey)
        {
            for (int i = 0; i < request.Cookies.Count; i++)
            {
                HttpCookie aCookie = request.Cookies[i];
                if (aCookie.Name.StartsWith("FVC_"))
                {
                    if (aCookie.Value == sessionKey)
                        return aCookie.Name;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Expires every FVC_ cookie whose stored key no longer passes HostConnection.CheckKey.
        /// Stale cookies are collected in a separate list first, because removing them from
        /// request.Cookies during the indexed loop would shift the indexes.
        /// </summary>
        public static void CleanupSessionCookies(HttpRequest request)
        {
            // Now, we also need to scan the cookies that we havent submitted yet and eliminate those that do not match a session key...
            // This would be a sign of a shut down host session and *could* ideally be a link to closing a session...
            List<HttpCookie> cleanups = 
                new List<HttpCookie>();
            // Reached through the request's context so the expiring copies go onto this request's
            // response.
            HttpCookieCollection respcook = request.RequestContext.HttpContext.Response.Cookies;
            for (int i = 0; i < request.Cookies.Count; i++)
            {
                HttpCookie aCookie = request.Cookies[i];
                if (aCookie.Name.StartsWith("FVC_"))
                {
                    string matchCookie = aCookie.Value;
                    if (!FVTerm.HostConnection.CheckKey(matchCookie))      // not a current session
                    {
                        cleanups.Add(aCookie);
                    }
                }
            }

            // Each stale cookie is removed from the request, so later lookups in this request miss
            // it. The same object is then given an expiry a day in the past and added to the
            // response, which tells the browser to delete its copy.
            foreach (HttpCookie aCookie in cleanups)
            {
                HttpCookie thisCHop = aCookie;
                request.Cookies.Remove(thisCHop.Name);
                thisCHop.Expires = DateTime.Now.AddDays(-1);
                respcook.Add(thisCHop);
            }
        }

        /// <summary>
        /// Returns the identifier the client uses for this session and stores it in
        /// oConn.sessionCookieName. With useCookies, the identifier is a new cookie name such as
        /// "FVC_5001" (counter at 5000 before the increment) that holds the real key. Without it,
        /// the raw session key itself is returned. The counter is raised in both cases.
        /// </summary>
        public static string CreateSessionCookie(FVTerm.HostConnection oConn)
        {
            HttpContext context = HttpContext.Current;

            Interlocked.Increment(ref cookieCounter);
            //count used to generate a consistant cookie name for this session...
            string idValue = null;
            if (useCookies)
            {
                idValue = "FVC_" + cookieCounter.ToString();
                // No Expires is set, so this is a browser-session cookie that disappears when the
                // browser closes.
                HttpCookie idCookie = new HttpCookie(idValue);

                //this is where you tell whether the cookie values would be sent via http or https
                idCookie.HttpOnly = cookiesHttpOnly;
                idCookie.Secure = cookiesSecure;
                idCookie.Value = oConn.sessionKey;
                context.Response.Cookies.Add(idCookie);
            }
            else
                idValue = oConn.sessionKey;
            oConn.sessionCookieName = idValue;

            return idValue;
        }

        /// <summary>
        /// Adds a session key to the FVS_Active list, creating the list when it is missing or
        /// empty. Example: a cookie "old#k1|k2" plus k3 is rewritten as "&lt;this
        /// server&gt;#k1|k2|k3". Every write replaces the server part with this server's name.
        /// Nothing happens when displayActiveSessions is off.
        /// </summary>
        public static void AddToSessionsCookie(string sessionKey)
        {
            if (!displayActiveSessions)   // disabled
                return;

            string sessionServer, oldSessions;
            HttpContext context = HttpContext.Current;

            HttpCookie sessions = GetSessionsCookie(context, out sessionServer, out oldSessions);
            if (sessions == null || string.IsNullOrEmpty(oldSessions))       // not...create one...
            {
                SetSessionsCookie(context, sessionKey);
                return;
            }
            // a little sure way of not replacing an existing session key entry...
            if (("|" + oldSessions + "|").Contains(sessionKey))              // re-entry!!!
                return;
            else
            {
                SetSessionsCookie(context, oldSessions + @"|" + sessionKey);
            }
        }

        /// <summary>
        /// Removes one key from the FVS_Active list by rebuilding the list. Example: removing k1
        /// from "k1" leaves "", and SetSessionsCookie then expires the cookie.
        /// </summary>
        public static void DeleteSessionsCookie(string sessionKey)
        {
            if (!displayActiveSessions)   // disabled
                return;

            string notused;
            string sessionServer;
            HttpContext context = HttpContext.Current;

            HttpCookie sessions = GetSessionsCookie(context, out sessionServer, out notused);
            if (sessions == null || string.IsNullOrEmpty(notused))       // nothing to remove
            {
                return;
            }
            // Is it in there...
            if (!("|" + notused + "|").Contains(sessionKey))                 // not there
                return;

            string[] currentSessions = notused.Split(new char[] { '|' });
            StringBuilder newSessions = new StringBuilder();
            bool pipe = false;
            // A separator is written before every entry after the first, including a skipped one.
            // Removing k2 from "k1|k2|k3" therefore yields "k1||k3", and removing k1 from "k1|k2"
            // yields "|k2".
            foreach (string aSession in currentSessions)
            {
                if (pipe)
                    newSessions.Append("|");
                else
                    pipe = true;

                if (aSession != sessionKey)
                    newSessions.Append(aSession);
            }

            SetSessionsCookie(context, newSessions.ToString());
        }

        //NOTE!!! This will also refresh the actual cookie, which will force a browser refresh of the login page
        public static List<string[]> GetSessionsFromCookie(HttpContext context, out string sessionsServer, bool forceClosed = false)
        {
            sessionsServer = null;
            try
            {
                if (!displayActiveSessions)
                    return null;

                string currentSessions;
                HttpCookie sessions = GetSessionsCookie(context, out sessionsServer, out currentSessions);
                if (sessions == null || string.IsNullOrEmpty(currentSessions))       // no sessions cookie
                {
                    sessionsServer = null;
                    return null;
                }

                // A list written by another server cannot be resolved locally, so each of its keys
                // is checked on that server instead.
                if (sessionsServer != CfgHelper.clusterServerName)
                {
                    int stillActive = 0;
                    try
                    {
                        string[] serverInfo = CfgHelper.GetClusterServerInfo(sessionsServer);
                        string address = serverInfo[0];
                        string pwd = serverInfo[1];
                        if (address != null)
                        {
                            string[] keys = currentSessions.Split(new char[] { '|' });
                            foreach (string aKey in keys)
                            {
                                if (aKey == "." || aKey == "..")
                                    continue;
                                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                                    string.Format("http://{0}/verify/{1}/{2}", address, Uri.EscapeDataString(aKey), (activeSessionsServerOnly || forceClosed) ? "close" : "keep"));
                                request.Timeout = 2000;         // mseconds max to wait for an active sessions response...
                                if (pwd != null)
                                    request.Headers["Authorization"] = "Basic " + pwd;
                                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                                {
                                    using (Stream stream = response.GetResponseStream())
                                    {
                                        using (StreamReader reader = new StreamReader(stream))
                                        {
                                            string alive = reader.ReadToEnd();
                                            // Only a response body ending in "active" counts as a
                                            // live session on that server.
                                            if (alive.EndsWith("active"))       // session still active in cluster member
                                                stillActive += 1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // One failing request ends the loop. stillActive keeps the count reached
                        // before the failure.
                        WriteToLog("Sessions", "Exception trying to check session at " + sessionsServer + ": " + e.ToString());
                    }
                    // sessionsServer is currently the WRONG information for the session list...
                    if (stillActive == 0)   // no longer there...cause an actual cookie refresh!
                    {
                        sessionsServer = CfgHelper.clusterServerName;
                        SetSessionsCookie(context, null);
                    }

                    return null;
                }
                List<string[]> sessionList = new List<string[]>();
                StringBuilder newValue = new StringBuilder();
                bool chuckThem = false;
                string[] keys2 = currentSessions.Split(new char[] { '|' });
                foreach (string aKey in keys2)
                {
                    string owner = null;
                    // GetSessionUser returns null for a session that no longer exists. Such keys
                    // are dropped from the rewritten list, and owner is filled in for the live
                    // ones.
                    string session = FVTerm.HostConnection.GetSessionUser(aKey, ref owner);
                    if (session != null)
                    {
                        sessionList.Add(new string[] { owner, aKey });
                        if (newValue.Length > 0)
                            newValue.Append("|");
                        newValue.Append(aKey);
                    }
                    else
                        chuckThem = true;
                }
                // The cookie is rewritten only when at least one key was dropped. If all keys were
                // dropped, newValue is empty and the cookie is expired.
                if (chuckThem)      // No refresh this pass as BUILDING the sessions list could be interested
                    SetSessionsCookie(context, newValue.ToString());
                return sessionList;
            }
            catch (Exception) { /* any exceptions...let it die silently */ }
            return null;
        }

        /// <summary>
        /// Prefers the response's FVS_Active cookie over the request's, so a value set earlier in
        /// the same request is seen. Both are checked through AllKeys, because reading a missing
        /// name from Response.Cookies would add an empty cookie. The value is split at the first
        /// '#'. "node1#k1|k2" gives server "node1" and list "k1|k2". A value without '#' is all
        /// list and has a null server.
        /// </summary>
        private static HttpCookie GetSessionsCookie(HttpContext context, out string sessionServer, out string sessions)
        {
            int colon = -1;
            string newValue = null;
            sessionServer = sessions = null;
            HttpCookie sessionsCookie = null;

            if (context == null)
                return null;                    // not connected to a web service...this is for real testing of product...

            if (context.Response.Cookies.AllKeys.Contains(sessionsCookieName))
                sessionsCookie = context.Response.Cookies[sessionsCookieName];
            if (sessionsCookie == null && context.Request.Cookies.AllKeys.Contains(sessionsCookieName))
                sessionsCookie = context.Request.Cookies[sessionsCookieName];
            if (sessionsCookie == null)     // no sessions cookie
                return null;
            newValue = sessionsCookie.Value;
            if (!string.IsNullOrEmpty(newValue))
                colon = newValue.IndexOf("#");
            if (colon == -1)
            {
                sessionServer = null;
                sessions = newValue;
            }
            else
            {
                /* ------- parse out the two actual part of the information:
                 * 1. Sessions value:           SessionKey1|SessionKey2|...|LastSessionKey
                 * 2. Active Server:            For Active Session Routing (redirected to the active server to report context)
                 * */
                sessionServer = context.Server.UrlDecode(newValue.Substring(0, colon));
                sessions = newValue.Substring(colon + 1);
            }
            return sessionsCookie;
        }

        /// <summary>
        /// Writes FVS_Active with the given list, prefixed by this server's URL-encoded name. A
        /// null or empty list expires the cookie ten days back. When the browser never sent the
        /// cookie and there is nothing to store, nothing is written. A non-empty list is HttpOnly
        /// and lasts one day.
        /// </summary>
        private static void SetSessionsCookie(HttpContext context, string newValue)
        {
            HttpCookie sessionsCookie = null;
            if (!displayActiveSessions)
                return;
            if (!context.Request.Cookies.AllKeys.Contains(sessionsCookieName) && string.IsNullOrEmpty(newValue))
                return;             // don't create an untouched cookie if we are only cleaning it up...
            if (context.Response.Cookies.AllKeys.Contains(sessionsCookieName))
                sessionsCookie = context.Response.Cookies[sessionsCookieName];
            else
            {
                sessionsCookie = new HttpCookie(sessionsCookieName);
                context.Response.Cookies.Add(sessionsCookie);
            }

            if (string.IsNullOrEmpty(newValue))
            {
                sessionsCookie.Expires = DateTime.Now.AddDays(-10);
                sessionsCookie.Value = null;
            }
            else
            {
                sessionsCookie.HttpOnly = true;
                sessionsCookie.Value = context.Server.UrlEncode(CfgHelper.clusterServerName) + "#" + newValue; 
                sessionsCookie.Expires = DateTime.UtcNow.AddDays(1);
            }
        }

        /// <summary>
        /// Builds JSON from the current screen's maps: a single map gives its object directly, and
        /// several maps are wrapped in an array. A multi-row map becomes an array of mapToJSON
        /// calls stepped by rowHeight. Example: two maps, the second with 3 rows of height 2, give
        /// "[m0,[r@0,r@2,r@4]]". Zero maps give "".
        /// </summary>
        public static string GetMappedJson(FVTerm.HostScreen oScreen)
        {
            StringBuilder sb = new StringBuilder();
            FVTerm.ScreenDef scnDef = oScreen.getScreenDef();                   // definition of current screen mapping
            if (scnDef.mapCount > 1)
                sb.Append('[');

            for (int i = 0; i < scnDef.mapCount; i++)
            {
                FVTerm.ScreenMap scnMap = scnDef.getScreenMap(i);
                if (i > 0)
                    sb.Append(',');                     // separator for screens...
                if (scnMap.multiRow)
                {
                    sb.Append('[');
                    int offset = 0;
                    for (int j = 0; j < scnMap.numRows; j++)
                    {
                        if (j > 0)
                            sb.Append(',');             // row separator
                        sb.Append(oScreen.mapToJSON(i, offset));
                        offset += scnMap.rowHeight;
                    }
                    sb.Append(']');
                }
                else
                    sb.Append(oScreen.mapToJSON(i));
            }

            if (scnDef.mapCount > 1)
                sb.Append(']');
            return sb.ToString();
        }

        /// <summary>
        /// Clean up these expired cookies from client if we can
        /// </summary>
        /// <param name="cookieName"></param>
        public static void TermDelSessionCookie(string cookieName)
        {
            if (!useCookies)
                return;

            try
            {
                HttpContext context = HttpContext.Current;
                if (context.Request.Cookies[cookieName] != null)
                {
                    // Reading Response.Cookies by a name not yet in the response adds a new cookie
                    // with that name. Giving it a past expiry makes the browser discard its copy.
                    context.Response.Cookies[cookieName].Expires = DateTime.Now.AddDays(-1);
                }
            }
            catch (Exception) { /* either worked...or not...either way is okay... */ }
        }

        /// <summary>
        /// Ends a session. The key may carry ":&lt;statistics&gt;" after its first colon; for
        /// example "FVC_12:&lt;stats&gt;" is split into the key and the statistics text, which
        /// LogStatistics writes. Statistics, cookie removal and macro cleanup run before the
        /// connected check, so they happen even when the host session is already gone. It returns
        /// true only after disconnect("stop"), and false on any failure.
        /// </summary>
        public static bool TermClose(string sessionKey)
        {
            try
            {
                string sSessionStats = null;        // support for logging session statistics too...
                int sttix = sessionKey.IndexOf(':');
                if (sttix != -1)
                {
                    sSessionStats = sessionKey.Substring(sttix + 1);
                    sessionKey = sessionKey.Substring(0, sttix);
                }

                FVTerm.HostConnection oConn = new FVTerm.HostConnection();
                oConn.disconnect("@x-a");
                // The key received from the client is turned into the stored key, following an
                // FVC_ cookie when cookies are in use.
                oConn.sessionKey = GetSessionKey(sessionKey);
                oConn.connect("termEntry");
                if (sSessionStats != null)
                {
                    LogStatistics(oConn, sSessionStats);
                }

                //Get rid of the session cookie if it exists out of onebeing from the client
                TermDelSessionCookie(sessionKey);

                //just in case
                MacroHost.CleanupMacro(oConn.sessionKey);

                if (!oConn.connected)
                {
                    return false;
                }

                try
                {
                    // Removes the key from the browser's FVS_Active list before the connection is
                    // stopped.
                    DeleteSessionsCookie(oConn.sessionKey);     // active sessions...
                    if (SCDispatcher.logFolder != null)
                    {
                        try
                        {
                            DebugLogs.Disconnecting(HttpContext.Current, oConn);
                        }
                        catch (Exception ex)
                        {
                            oConn.logText("DebugLogs", "Exception during TermClose: " + ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // not sure what to do with exceptions in writing a "final" screen for the dump...
                    oConn.logText("DebugLogs", "Exception during stop: " + ex.Message);
                }
                
                oConn.disconnect("stop");

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the address text used as a connection id. The first entry of X-Forwarded-For (or
        /// Client-IP) is joined to REMOTE_ADDR with '-', so forwarded "a, b" with remote r gives
        /// "a-r". Without forwarding headers it is just r. When the result contains ':', everything
        /// from the first '%' is cut off.
        /// </summary>
        private static string GetUserAddress(HttpContext context)
        {
            string uaddr = context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrEmpty(uaddr))
                uaddr = context.Request.ServerVariables["HTTP_CLIENT_IP"];
            if (!string.IsNullOrEmpty(uaddr))
            {
                string[] parts = uaddr.Split(new char[] { ',' });
                if (parts.Length > 0)
                {
                    uaddr = parts[0];       // first address entry is client HTTP reported location...
                }
            }
            string rad = context.Request.ServerVariables["REMOTE_ADDR"];
            if (string.IsNullOrEmpty(uaddr))
                uaddr = rad;
            else
                uaddr = uaddr + "-" + rad;

            //         strip out any IPv6 style percentage designator (and stuff past) to a non-valid characters (dots are not then valid for an owner value)
            if (uaddr.IndexOf(':') != -1)
            {
                int ix = uaddr.IndexOf('%');
                if (ix != -1)
                    uaddr = uaddr.Substring(0, ix);
            }
            return uaddr;
        }

        /// <summary>
        /// Returns the identity that TermStart stores as sessionLicensedUser and uses to build the
        /// owner name, or null when connectIdentity is none. The default branch uses the Windows
        /// logon name, unless it ends in "\IUSR", in which case it falls back to the address.
        /// Failures are logged to Licensing.log and return null.
        /// </summary>
        public static string GetConnectID(HttpContext context)
        {
            try
            {
                switch (connectionIDType)
                {
                    case ConnectionIdEnum.none:
                        return null;
                    case ConnectionIdEnum.deviceAddress:
                        return GetUserAddress(context);
                    case ConnectionIdEnum.windowsUser:
                        WindowsIdentity wi = context.Request.LogonUserIdentity;
                        return wi.Name;
                    case ConnectionIdEnum.httpContextUser:
                        return context.User.Identity.Name;
                    default:
                        wi = context.Request.LogonUserIdentity;
                        if (wi.Name.EndsWith(@"\IUSR"))      // anonymous user...
                            return GetUserAddress(context);
                        return wi.Name;
                }
            }
            catch (Exception ex)
            {
                WriteToLog("Licensing", "Exception- " + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Returns the 'location' associated with the connecting user with a second out paramater providing the IP address for logging/display purposes...
        /// </summary>
        /// <param name="context"></param>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public static string GetUserLocation(HttpContext context, out string ipAddress)
        {
            ipAddress = context.Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrEmpty(ipAddress))
                ipAddress = context.Request.ServerVariables["HTTP_CLIENT_IP"];
            if (!string.IsNullOrEmpty(ipAddress))       // might be multiple clients attached...
            {
                string[] parts = ipAddress.Split(new char[] { ',' });
                if (parts.Length > 0)
                {
                    ipAddress = parts[0];       // first address entry is client HTTP reported location...
                }
            }
            if (string.IsNullOrEmpty(ipAddress))
                ipAddress = context.Request.ServerVariables["REMOTE_ADDR"];

            string response = null;
            // Values with colons are handled as follows. Exactly one colon is treated as
            // "host:port", and the host part is kept. Otherwise DNS results for the request
            // address are searched for the first IPv4 entry. If there is none, the address is
            // bracketed after its zone is removed, so "x::y%3" becomes "[x::y]".
            if (ipAddress.IndexOf(':') != -1)
            {
                bool found4 = false;
                // IPv6 address...need to reverse lookup here to make our life easier...(filter out v4 addresses if they exist and default usage!)
                string[] ipv4Unqualified = ipAddress.Split(new char[] { ':' });
                if (ipv4Unqualified.Length == 2)        // IPv4 address!!
                {
                    ipAddress = ipv4Unqualified[0];
                }
                else
                {
                    IPAddress[] ips = Dns.GetHostAddresses(HttpContext.Current.Request.UserHostAddress);
                    foreach (IPAddress ip in ips)
                    {
                        if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)            // IPv4
                        {
                            ipAddress = ip.ToString();
                            found4 = true;
                            break;
                        }
                    }
                    if (!found4)
                    {
                        //              strip out any IPv6 style percentage designator (and stuff past) to a non-valid port reference...
                        int cix = ipAddress.IndexOf('%');
                        if (cix != -1)
                            ipAddress = "[" + ipAddress.Substring(0, cix) + "]";
                        else
                            ipAddress = "[" + ipAddress + "]";
                    }
                }
            }

            // The location settings are read on the first call only and reused for the life of the
            // process.
            if (!locationPortChecked)
            {
                locationPortChecked = true;
                NameValueCollection appsettings = ConfigurationManager.AppSettings;
                locationPort = appsettings["locationPort"];
                if (string.IsNullOrEmpty(locationPort))
                    locationPort = null;

                hardCodedIPAddress = appsettings["locationIPAddress"];
                if (string.IsNullOrEmpty(hardCodedIPAddress))
                    hardCodedIPAddress = null;
            }

            response = hardCodedIPAddress != null ? hardCodedIPAddress : ipAddress;

            return response + (locationPort == null ? "" : ":" + locationPort);
        }
        private static string locationPort = null;          // port of emulator service if not default...
        private static bool locationPortChecked = false;          // location settings already read from configuration
        private static string hardCodedIPAddress = null;          // configured address replacing the client address

        /// <summary>
        /// Overwrites target only when the index exists and the element is not empty. A missing or
        /// blank position in a "*"-separated request keeps the previous value, such as the
        /// configured default application.
        /// </summary>
        private static void SetFromStrArr(string[] parts, int index, ref string target)
        {
            if (parts.Length > index && parts[index] != "")
                target = parts[index];
        }

        /// <summary>
        /// Returns the version of the 'js' handler file...so that the browser window can refresh
        /// matching js to latest version (useful during development when debug settings come into play)
        /// </summary>
        /// <param name="timeStamps"></param>
        /// <returns></returns>
        public static TermResp TermVerify(string timeStamps)
        {
            string status = "ok";
            string msg = null;
            string stuff = "";

            if (timeStamps != JSTimeStamp)
            {
                status = "error";

                // try giving more information...unformatted dates, "stuff"...
                long serverStamp = 0, clientStamp = 0;
                bool conversionsGood = true;

                if (FVTerm.HostConnection.serverOnHold)
                    stuff = "(Server ON HOLD or UNAVAILABLE)";
                if (!Int64.TryParse(timeStamps, out serverStamp))
                    conversionsGood = false;
                if (!Int64.TryParse(JSTimeStamp, out clientStamp))
                    conversionsGood = false;
                if (conversionsGood)
                {
                    DateTime rDT = new DateTime(serverStamp);
                    DateTime sDT = new DateTime(clientStamp);
                    msg = string.Format(@"<br/><br/>Your Version:<br/>{0:f}<br/><br/>New version:<br/>{1:f}<br/>" + stuff + "<br/>", rDT, sDT);
                }
                else
                    msg = @"Timestamps Invalid";
            }
            return new TermResp(0, 0, 0, 0, 0, 0, 0, 0, 0, status, null, msg, null, null, null, null);
        }

        /// <summary>
        /// Returns the text from keyAt up to, but not including, the next chopAt character, or to
        /// the end. Example: "Token/1.2 rest" from index 0 with a blank gives "Token/1.2".
        /// </summary>
        private static string ChopAtBlank(string text, int keyAt, char chopAt = ' ')
        {
            text = text.Substring(keyAt);
            int blankix = text.IndexOf(chopAt);
            if (blankix != -1)
                return text.Substring(0, blankix);
            else
                return text;
        }
        // try identifying as many browsers as we can quickly based on usage statistic:
        // https://developers.whatismybrowser.com/useragents/login/
        // May 2020 top browsers....Chrome 57, IE 16, Firefox 16, Edge 10, Safari 7, Opera 7, Samsung 3, Android 1, Yandex 1
        private static string GetBrowserText()
        {
            string ags = HttpContext.Current.Request.UserAgent;

            int blankix = ags.IndexOf("Edge");            // EDGE eservice on W10 mobile CHROMIUM based...
            if (blankix != -1)
                return ChopAtBlank(ags, blankix);
            blankix = ags.IndexOf("OPR/");                // Opera 15+ (chromium) 'Chrome/Safari Clone'
            if (blankix != -1)
                return "Opera" + ChopAtBlank(ags, blankix + 3);

            blankix = ags.IndexOf("Chrome");              // Chrome, Edge, Samsung, Opera, Android, Silk (Kindle)
            if (blankix != -1)
                return ChopAtBlank(ags, blankix);            

            blankix = ags.IndexOf("Firefox");             // Firefox
            if (blankix != -1)
                return ChopAtBlank(ags, blankix);            

            blankix = ags.IndexOf("Trident/7.0");         // IE11 w/EDGE compatibility mode clue...
            if (blankix != -1)
            {
                string version = "11.0";
                // The version is taken from "rv:" up to the closing parenthesis. If there is no
                // "rv:", the result is "IE/11.0".
                blankix = ags.IndexOf("rv:", blankix);
                if (blankix != -1)
                    version = ChopAtBlank(ags, blankix + 3, ')');
                return "IE/" + version;
            }

            blankix = ags.IndexOf("Opera");              // Opera version < 15 (Chromium based)
            if (blankix != -1)
                return ChopAtBlank(ags, blankix);

            blankix = ags.IndexOf("MSIE");               // IE8-10, Edge pre Chromium/W10 Mobile
            if (blankix != -1)
                return ChopAtBlank(ags, blankix, ';');
               
            // Safari, Android, Yandex are a mainstay of unknowns...

            return ags;
        }

        /// <summary>
        /// Appends one CSV row per closed session to SessionStats.csv when logSessionStatistics is
        /// on. SetupLog adds the 15-column header on first use. WriteToLog's ',' separator puts its
        /// timestamp in the TimeStamp column. The nine columns from Enters to WS Errors line up
        /// only when the server and client statistics strings together supply nine comma-separated
        /// values.
        /// </summary>
        public static void LogStatistics(FVTerm.HostConnection oConn, string clientStatistics)
        {
            if (!logSessionStatistics)
                return;

            string sKey = oConn.sessionKey;

            SetupLog("SessionStats", "TimeStamp,Host/Session,User,IP Address,DeviceID,Enters,Session Duration,Avg Resp (Server),Max Resp (Server),Screens,Avg Resp (Client),Max Resp (Client),Avg Page Render,WS Errors,Browser",
                ".csv");

            WriteToLog("SessionStats", string.Format("{0} / {1},{2},{3},{4},{5},{6},{7}", oConn.hostName, sKey, 
                oConn.owner, oConn.sessionUserLocation, oConn.hostLUName,
                oConn.sessionStatistics, clientStatistics, GetBrowserText()),
                ',', ".csv");
        }

        /// <summary>
        /// Opens or re-attaches a session for the browser. It parses the special "*"-prefixed forms
        /// of hostName, either validates an existing key or runs the security layer's pre-connect
        /// for a new host connection, connects in "viewer" mode, applies the screen padding
        /// settings, chooses the owner, issues cookies, and returns TermUpdate's startup response.
        /// Failures return "noconn" or "scnerror" responses.
        /// </summary>
        public static TermResp TermStart(string hostName)
        {
            string existingKey = null;
            string application = SCDispatcher.startApp;
            string user = null;
            string sysname = null;
            string portSetting = null;
            string TN_Setting = null;
            string sslTerminalType = null;
            string sshKeyFile = null;
            string keyPassword = null;
            // This text appears in the refusal message. Only PreConnectEx replaces it; the
            // PreConnect path keeps "rejected".
            string authError = "rejected";          // more specific message on the PreConnectEx...
            string userip = null;
            // Computed before the PING and on-hold checks, so every call does the address and DNS
            // work.
            string userLocation = GetUserLocation(HttpContext.Current, out userip);
            bool preconnected = true;
            bool forceStub = false;
            bool reConnect = false;
            int port = 0;
            Dictionary<string, object> postConnectInfo = null;
            
            if (hostName.Equals("PING!!"))
                return TermRespError("PING", "Successful round-trip");

            if (FVTerm.HostConnection.serverOnHold)
                return TermRespError("noconn", "No connections are currently available: server is on hold status");

            FVTerm.HostConnection oConn = new FVTerm.HostConnection();
            try
            {
                bool initialVisit = true;
                oConn.logText("connecthost", hostName);

                if (!string.IsNullOrEmpty(hostName))
                {
                    //Parse out special code and 'application'...
                    if (hostName.StartsWith("*"))
                    {
                        // Because hostName starts with '*', specials[0] is empty and the keyword
                        // is at index 1. Forms: *stub*app*key,
                        // *connect*host*user*port*tn*termtype,
                        // *app*application*host*location*user*key, *recon*n, and *application*key.
                        // Example: "*connect*hostA*user1*2323*ssh" sets host hostA, user user1,
                        // port text "2323" and TN setting "ssh".
                        string[] specials = hostName.Split(new char[] { '*' });
                        if (specials.Length > 1 && specials[1] == "stub")     // testing mode...
                        {
                            forceStub = true;
                            SetFromStrArr(specials, 2, ref application);
                            SetFromStrArr(specials, 3, ref existingKey);
                        }
                        else if (specials.Length > 1 && specials[1] == "connect")
                        {
                            SetFromStrArr(specials, 2, ref hostName);
                            SetFromStrArr(specials, 3, ref user);
                            SetFromStrArr(specials, 4, ref portSetting);
                            SetFromStrArr(specials, 5, ref TN_Setting);
                            SetFromStrArr(specials, 6, ref sslTerminalType);
                        }
                        else if (specials.Length > 1 && specials[1] == "app")
                        {
                            SetFromStrArr(specials, 2, ref application);
                            SetFromStrArr(specials, 3, ref hostName);
                            SetFromStrArr(specials, 4, ref userLocation);
                            SetFromStrArr(specials, 5, ref user);
                            SetFromStrArr(specials, 6, ref existingKey);
                        }
                        else if (specials.Length > 1 && specials[1] == "recon")
                        {
                            int sof = -1;
                            string why = "unknown!";
                            // n is a 1-based position in the list returned by
                            // GetSessionsFromCookie, so "*recon*2" re-attaches the key in
                            // avail[1]. The key must also still pass CheckKey, or the request is
                            // refused.
                            if (int.TryParse(specials[2], out sof))
                            {
                                sof -= 1;
                                string notused;
                                List<string[]> avail = GetSessionsFromCookie(HttpContext.Current, out notused);
                                if (avail != null && avail.Count > sof)
                                {
                                    existingKey = avail[sof][1];         // SessionKey of the session to re-attach
                                    if (!FVTerm.HostConnection.CheckKey(existingKey))
                                        existingKey = null;
                                }
                                if (null == existingKey)
                                    why = "Session no longer appears to be active";
                                else
                                {
                                    why = null;
                                    reConnect = true;
                                }
                            }
                            else
                                why = "Invalid Session Identifier in reconnect request";

                            if (why != null)
                            {
                                oConn.logText("reconnect", "Session Reconnect failed--" + why);
                                return TermRespError("noconn", "User connection cancelled when trying to re-connect...(" + why + ")");
                            }
                        }
                        else  // universal syntax +appname+session
                        {
                            SetFromStrArr(specials, 1, ref application);
                            SetFromStrArr(specials, 2, ref existingKey);
                        }

                    }
                    // A port that does not parse leaves port at 0, which later means no port
                    // override.
                    if (portSetting != null)      // non-default port requested for connection
                        int.TryParse(portSetting, out port);
                    // An explicitly empty application falls back to SCDispatcher.startApp. A null
                    // application, meaning none configured and none supplied, skips this block.
                    if (application != null)
                    {
                        if (application == "")          // no settings in HTTP, go to AppSetting defined Application if there...
                        {
                            if (SCDispatcher.startApp != null)
                            {
                                application = SCDispatcher.startApp;
                                oConn.application = application;
                            }
                        }
                        else
                            oConn.application = application;

                        if (existingKey == null)         // don't display this for reconnects...just display once anyway in reports...
                            oConn.logText("connecthost", "FVTerm Emulation loaded, Application=" + application);
                    }

                    // FVC_ names are resolved through their cookie. A key that no longer passes
                    // CheckKey is dropped, so the request continues as a new connection.
                    if (existingKey != null)
                    {
                        existingKey = GetSessionKey(existingKey);
                        if (!FVTerm.HostConnection.CheckKey(existingKey))
                            existingKey = null;
                    }

                    if (existingKey != null)      // new value, if not let it go...
                    {
                        initialVisit = false;       // don't reset the macro runner for previous progress
                        oConn.sessionKey = existingKey;
                        oConn.logText("connecthost", "FVTerm Emulation loaded, SessionKey=" + oConn.sessionKey + ", Application=" + application + "(" + oConn.appID.ToString() + ")");

                        // Stub mode only registers the existing session in FVS_Active and returns
                        // a fixed placeholder response, without touching the screen.
                        if (forceStub)
                        {
                            oConn.connect("monitor");
                            AddToSessionsCookie(existingKey);    // most browser sessions and sample code don't stop unless we tell it...
                            oConn.disconnect("reserve");
                            return TermRespStub();
                        }
                    }
                    else        // establish a new connection...
                    {
                        string lunname = null;
                        // "host:LU" is split at the first colon, so "hostA:LU01" connects to hostA
                        // with LU name LU01.
                        int lunixPos = hostName.IndexOf(":");
                        if (lunixPos != -1)
                        {
                            lunname = hostName.Substring(lunixPos + 1);
                            hostName = hostName.Substring(0, lunixPos);
                        }

                        // Now, we can accomodate logging with a userName replacing the actual IP address if the user had first logged via a router
                        if (DebugLogs.ExtendedSignon)
                        {
                            preconnected = DebugLogs.PreConnectEx(HttpContext.Current, ref hostName, ref lunname, ref userLocation, ref user, ref sysname, ref port, ref TN_Setting, ref sslTerminalType, ref sshKeyFile, ref keyPassword, out authError, ref postConnectInfo);
                            oConn.logText("TermStart", "Called PreConnectEx for " + user + " returned " + preconnected.ToString());
                        }
                        else
                        {
                            preconnected = DebugLogs.PreConnect(HttpContext.Current, ref hostName, ref lunname, ref userLocation);
                        }

                        if (preconnected)
                        {
                            // The security layer chose a session key, so the connection attaches
                            // to it and none of the connect options below are applied.
                            if (postConnectInfo != null && postConnectInfo.ContainsKey("sessionKey"))
                            {
                                oConn.sessionKey = existingKey = (string)postConnectInfo["sessionKey"];
                                CreateSessionCookie(oConn);
                            }
                            else
                            {
                                string connectionId = GetConnectID(HttpContext.Current);
                                string connectOptions = "";
                                if (connectionId != null)
                                {
                                    oConn.sessionLicensedUser = connectionId;
                                }
                                // Options are joined as "name:value" pairs with ';'. Example: LU
                                // LU01 over SSH with terminal type T gives
                                // "luName:LU01;TNLevel:ssh;TerminalType:T".
                                if (lunname != null)
                                    connectOptions += @"luName:" + lunname;
                                // else we want to connect to NO LUName...nice for script writing
                                if (hostName != "default")
                                    oConn.hostName = hostName;
                                oConn.sessionUserLocation = userLocation;
                                if (port != 0)
                                {
                                    oConn.sessionPort = port;
                                }
                                if (sysname != null)
                                    oConn.sessionHost = sysname;
                                if (TN_Setting != null)
                                {
                                    // SSH is carried on the TNVT session type. The user and key
                                    // are passed to the connection only when the pre-connect step
                                    // supplied them.
                                    if (TN_Setting.ToLower() == "ssh")
                                    {
                                        oConn.sessionType = "TNVT";
                                        connectOptions += (connectOptions.Length > 0 ? ";" : "") + @"TNLevel:ssh";
                                        bool ok;
                                        if (user != null)
                                            ok = oConn.setSSHUser(user, keyPassword);
                                        if (sshKeyFile != null)
                                            ok = oConn.setSSHKey(sshKeyFile);
                                    }
                                    else
                                        oConn.sessionType = TN_Setting;
                                }
                                if (sslTerminalType != null)
                                    connectOptions += (connectOptions.Length > 0 ? ";" : "") + @"TerminalType:" + sslTerminalType;

                                oConn.sessionOptions = connectOptions;
                            }
                        }
                    }
                }
                // Same disconnect-then-connect order as the other handlers.
                oConn.disconnect("@x-a");

                if (preconnected)
                    oConn.connect("viewer");
                else
                {
                    // The connection is never opened when the security layer refuses.
                    return TermRespError("noconn", "User connection cancelled by security layer--not authorized at PreConnect...(" + authError + ")", oConn);
                }
                if (oConn.connected)
                {
                    bool clientAppended = true;     // Application setup stuff...

                    if (initialVisit)
                    {
                        MacroHost.CleanupMacro(oConn.sessionKey);       // FRESH macro for new visitor (in case abnormal macro was left running somehow)
                    }
                    FVTerm.HostScreen oScreen = oConn.getScreen();
                    oScreen.prevReadCount = 0;  // reset..."initial state"... 
                    // The host-specific padding settings win, and "*" is the fallback. hostName
                    // here is the value after the LU suffix was removed and after any pre-connect
                    // rewrite.
                    oScreen.paddingChar = hostPaddingChar.ContainsKey(hostName) ? hostPaddingChar[hostName] : hostPaddingChar[@"*"];
                    oScreen.paddingMode = paddingMode;
                    oScreen.stripPadPWOnly = hostStripPadPWOnly.ContainsKey(hostName) ? hostStripPadPWOnly[hostName] : hostStripPadPWOnly[@"*"];

                    // Owner priority: an explicit user, then the formatted connection id, then the
                    // user location. clientAppended stays true only when none of the earlier
                    // choices applied. A re-attached session keeps its existing owner.
                    if (user != null)
                    {
                        oConn.owner = user;
                        clientAppended = false;
                    }
                    if (existingKey != null && SCDispatcher.logFolder != null)        // somone re-attached to a session/opened on different browser tab
                    {
                        try
                        {
                            DebugLogs logw = new DebugLogs(SCDispatcher.logFolder, oConn);
                            logw.Log("SCStart", "FVTerm connected to shared session");
                        }
                        catch (Exception ex)
                        {
                            oConn.logText("DebugLogs", "Exception during SCStart: " + ex.Message);
                        }

                    }

                    // Only new sessions run PostConnectEx and get their FVC_ cookie and FVS_Active
                    // entry. A PostConnectEx failure disconnects and returns "noconn".
                    if (existingKey == null)
                    {
                        //if PreConnectEx succeeded then lets do post connection stuff
                        if (DebugLogs.ExtendedSignon)
                        {
                            // final step to setup this window from the external validation request [from sso.aspx normally...]
                            if (!DebugLogs.PostConnectEx(oScreen, postConnectInfo, out authError))
                            {
                                oConn.disconnect();
                                return TermRespError("noconn", "Failure during Security Layer managing new session...(" + authError + ")", oConn);
                            }
                        }

                        CreateSessionCookie(oConn);                     // not unique if session is restarted...
                        AddToSessionsCookie(oConn.sessionKey);          // active session id...(uniq)
                    }
                    else
                        clientAppended = false;                         // session is doing things for our needs...

                    if (user == null)
                    {
                        string connectionId = GetConnectID(HttpContext.Current);
                        if (connectionId != null)
                        {
                            DateTime now = DateTime.Now;
                            // now contains date and time...costs 20 bytes of address space but gives good information...
                            oConn.owner = string.Format(DebugLogs.logNameFormat, connectionId.Replace(@".", @"_"), now.ToShortDateString(), now).Trim();
                            clientAppended = false;
                        }
                    }
                    if (clientAppended)
                        oConn.owner = oConn.sessionUserLocation;

                    // On reconnect, stale FVC_ cookies are expired first. The browser's existing
                    // cookie for this key is then reused when one exists, so the client keeps the
                    // same identifier; otherwise a new cookie is issued.
                    if (reConnect)
                    {
                        // attach the CURRENT cookie to this HttpRequest (unless...)
                        HttpRequest request = HttpContext.Current.Request;
                        CleanupSessionCookies(request);
                        string mcook = FindSessionCookie(request, existingKey);          // moves cookie FROM "long ago and far away" sessions to this one...
                        if (mcook != null)
                            oConn.sessionCookieName = mcook;
                        else
                            CreateSessionCookie(oConn);
                    }

                    // keepOpen is false, so TermUpdate releases the connection with "reserve".
                    // startup true makes its extra JSON the startup info instead of transfer info.
                    return TermUpdate(oConn, oScreen, false, false, false, true, false, true);
                }
                else
                {
                    //we didn't connect so let the bitbucket that is the security layer have a go tidying up...
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return TermRespError("noconn", "Unknown Connection to Host Failure...", oConn);
                }
            }
            catch (Exception ex)
            {
                string cause = ex.Source + " (" + ex.Message + ")";
                oConn.logText("ViewerConnect", "Exception: " + cause);

                // A connection that did open is released with "reserve" so the session survives.
                // Otherwise the security layer gets its disconnect callback and the client
                // receives "noconn".
                if (oConn.connected)
                {
                    SCWebSvc.WriteToLog("WSHandler", "CONNECTEXCP (" + ex.Message + ") for " + oConn.sessionKey, '\t', ".log");
                    oConn.disconnect("reserve");
                    return TermRespError("scnerror", cause);
                }
                else
                {
                    //we didn't connect so let the bitbucket that is the security layer have a go tidying up...
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return TermRespError("noconn", cause);
                }
            }
        }

        /// <summary>
        /// Fixed placeholder response for stub mode. It holds 24 and 80 in the positions where
        /// other calls pass row and column sizes, and "stub!!" in the message slot.
        /// </summary>
        private static TermResp TermRespStub()
        {
            return new TermResp(0, 0, 0, 24, 80, 1, 14, 0, 0, "active", "default",
                "",
                "stub!!",
                "",
                "",
                null);
        }

        /// <summary>
        /// Formats one file entry as {"name","size","timeStamp"}. Sizes of 1,048,576 bytes or more
        /// show megabytes ("2.50M"). Sizes from 10,000 bytes show kilobytes (12,500 bytes gives
        /// "12.21K"). Smaller sizes show grouped bytes ("9,999"). The creation time uses the
        /// server's culture format.
        /// </summary>
        private static string FInfoJson(FileInfo fi)
        {
            string size;
            if (fi.Length >= 1048576)        // MB
                size = string.Format("{0:0.00}M", (fi.Length * 1.0) / 1048576);
            else if (fi.Length >= 10000)     // 10K or larger
                size = string.Format("{0:0.00}K", (fi.Length) / 1024.0);
            else
                size = fi.Length.ToString("#,##0");

            return string.Format("{{\"name\":\"{0}\",\"size\":\"{1}\",\"timeStamp\":\"{2}\"}}", fi.Name, size, fi.CreationTime.ToString());
        }

        // added for logging file xfer / print server operations
        public static string GetXferJson(FVTerm.HostConnection oConn, bool newFiles, bool oldFiles)
        {
            // Macros can be invoked here as well...added as a browser normally hits this function AFTER a [Send] to the host
            // and then prior to [refresh] of a screen...
            bool mReady = oConn.macroRequestReady;
            if (mReady)
                oConn.macroRequestReady = false;

            bool send = oConn.xferSendReady;
            // Pending send and transfer-info flags are folded into receive, so any transfer
            // activity gets past both early returns below.
            bool receive = oConn.xferReceiveReady || send;          // bi-directional xfer controlled on RECEIVE only...
            bool xinfoAvail = oConn.xferInfoAvailable;
            receive = receive || xinfoAvail;

            // causes TermSync to exercise printserver options (returns file count, list of files, date!)
            if (!(oConn.printServerActive || receive || mReady))
                return null;

            FVTerm.XferInfo xfInfo = null;
            string recvFileName = null;
            string sendDescription = null;
            // Print files are listed only while the print server is active, and only when old
            // files were asked for or new files are ready.
            string printDir = oConn.printServerActive && (oldFiles || oConn.printFilesReady) ? oConn.sessionPrintFolder : null;

            // limit the requests for job info to those only concerned with the scrape file agent (when email only option is NOT turned off)
            if (newFiles && !oConn.printFilesReady && !receive && !oldFiles && !mReady)         // nothing to do return null
                return null;

            if (newFiles)
            {
                if (oConn.printFilesReady)
                    oConn.printFilesReady = false;

                if (oConn.xferReceiveReady)
                {
                    recvFileName = oConn.xferReceiveFileName;
                    oConn.xferReceiveReady = false;
                }
                if (send)
                {
                    sendDescription = oConn.xferSendFileName;
                    oConn.xferSendReady = false;
                }
                if (oConn.xferInfoAvailable)
                {
                    // Taken and cleared only once per availability, so a later response does not
                    // repeat the same progress report.
                    xfInfo = oConn.getXferInfo();     // first 8 bytes is xfer "controls" bytes (not part of title)
                    oConn.xferInfoAvailable = false;
                }
            }

            return GetXferJson(printDir, newFiles, oldFiles, mReady ? oConn.sessionKey : null, recvFileName, sendDescription, xfInfo);
        }
        /// <summary>
        /// Builds one JSON object: optional macro request data, transfer status fields, upload and
        /// download notices, then the "newFiles" (FVP*) and "oldFiles" (SFVP*) arrays from the
        /// print folder. With nothing pending the result is {"newFiles":[],"oldFiles":[]}. Any
        /// failure is logged and returns null.
        /// </summary>
        public static string GetXferJson(string printFolder, bool newFiles, bool oldFiles, string macroSessionKey, string xferRecvFile, string xferSendTitle, FVTerm.XferInfo xfInfo)
        {
            StringBuilder sb = null;
            FVTerm.HostConnection xferConn = null;

            bool macrosRequestedLogin = false;
            try
            {
                sb = new StringBuilder();

                DirectoryInfo mdir = null;      // print folder...
                FileInfo[] newFilesList = null;
                FileInfo[] oldFilesList = null;

                if (printFolder != null)
                {
                    mdir = new DirectoryInfo(printFolder);

                    if (newFiles)
                        newFilesList = mdir.GetFiles("FVP*.*");
                    if (oldFiles)
                        oldFilesList = mdir.GetFiles("SFVP*.*");
                }

                sb.Append("{");
                //      macrosRequestedLogin if true indicates a [REDIRECT] command and the need for a hard refresh not just another screen (newscreen)
                if (macroSessionKey != null)
                    sb.Append(MacroHost.GetMacroRequestJson(macroSessionKey, out macrosRequestedLogin));
                if (macrosRequestedLogin)
                    sb.Append(",");

                if (xfInfo != null)
                {
                    sb.Append(@"""xfStatus"":""" + xfInfo.Status.ToString() + @""",");
                    sb.Append(@"""xfTransferred"":" + xfInfo.transferred.ToString() + ",");
                    sb.Append(@"""xfFileSize"":" + xfInfo.fileSize.ToString() + ",");
                    sb.Append(@"""xfFileName"":""" + xfInfo.fileName + @""",");
                    sb.Append(@"""xfMessage"":""" + xfInfo.message + @""",");
                }

                if (xferSendTitle != null)
                {
                    // A bare HostConnection is created only to reach logText; it is never
                    // connected.
                    if (xferConn == null)
                        xferConn = new FVTerm.HostConnection();

                    xferConn.logText("FileXfer", "Request to get file uploaded with title " + xferSendTitle);

                    sb.Append(@"""sendRequested"":true,");
                    sb.Append(@"""sendTitle"":""" + xferSendTitle + "\",");
                }
                if (xferRecvFile != null)
                {
                    sb.Append(@"""recvFile"":""" + xferRecvFile + "\",");
                }

                // Always add the list of files and XferInfo requested
                sb.Append(@"""newFiles"":[");
                bool comma = false;
                if (newFilesList != null)
                {
                    foreach (FileInfo fi in newFilesList)
                    {
                        if (comma)
                            sb.Append(",");
                        else
                            comma = true;
                        sb.Append(FInfoJson(fi));
                    }
                }
                sb.Append(@"],""oldFiles"":[");
                if (oldFilesList != null)
                {
                    comma = false;
                    foreach (FileInfo fi in oldFilesList)
                    {
                        if (comma)
                            sb.Append(",");
                        else
                            comma = true;
                        sb.Append(FInfoJson(fi));
                    }
                }
                sb.Append("]}");
                return sb.ToString();
            }
            catch (Exception ex)
            {
                if (xferConn == null)
                    xferConn = new FVTerm.HostConnection();
                xferConn.logText("DebugLogs", "Exception during GetXferJson: " + ex.ToString());
                return null;
            }
        }

        private static string GetStartupJson(FVTerm.HostConnection oConn)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(@"{""PrintServerActive"":" + (oConn.printServerActive ? "true" : "false"));
            if (serverInfo != null)
                sb.Append(@",""serverInfo"":""" + serverInfo + @"""");
            if (!oConn.owner.Contains(@".NET") && oConn.owner != oConn.sessionUserLocation)
                sb.Append(@",""userID"":""" + oConn.owner.Replace(@"\", @"\\") + @"""");
            sb.Append(@",""clientIP"":""" + oConn.sessionUserLocation + @"""");
            if (oConn.sessionHost != oConn.hostLUName)   // emulator client linking thing
                sb.Append(@",""LUName"":""" + oConn.hostLUName + @"""");
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Builds the screen response after host activity and then advances the read marker. The
        /// result has one of three shapes. "xferOnly" has no image and is used only when a print
        /// server is active. "active" carries the passthrough image, or "\tU" while a transfer is
        /// running. "switch" carries a dispatcher screen name. delta selects the partial encoding
        /// (-1) over the full one (1). The connection is released unless keepOpen is set.
        /// </summary>
        public static TermResp TermUpdate(FVTerm.HostConnection oConn, FVTerm.HostScreen oScreen, bool xferOnly, bool delta, bool doQuick, bool unlocked, bool keepOpen, bool startup)
        {
            TermResp resp;
            int hostWriteCount;
            string active, virtualScreen;
            // Startup responses carry GetStartupJson. All others carry pending transfer data from
            // GetXferJson, which clears the flags it reports.
            string nextScreen = startup ? GetStartupJson(oConn) : GetXferJson(oConn, true, false);

            if (oConn.sessionType.Equals("TNVT"))       // telnet style is fluid...
                unlocked = true;

            // The dispatcher lookup is skipped for transfer-only calls, and for quick calls when
            // the screen had no major change.
            if (xferOnly || (doQuick && !oScreen.vtMajorChange))          // fast exit, no screen chabne
                virtualScreen = active = "default";
            else
                virtualScreen = SCDispatcher.GetActiveScreenName(oConn, oScreen, out active);

            if (!doQuick && !xferOnly)
            {
                HostInfo.CheckUserID(oConn, oScreen, false);

                // experimental logging for OIA...
                if (SCDispatcher.logFolder != null)
                {
                    try
                    {
                        DebugLogs logw = new DebugLogs(SCDispatcher.logFolder, oConn);
                        logw.DbgScreen("TermUpdate", oScreen);
                    }
                    catch (Exception ex)
                    {
                        oConn.logText("DebugLogs", "Exception during TermUpdate: " + ex.Message);
                    }
                }
            }

            // prevReadCount is set to this snapshot afterwards, so the next response reports
            // changes from this point on.
            hostWriteCount = oScreen.hostWriteCount;            // sync with client every second, kind'a thing...
            // A transfer-only call without an active print server falls through to the "active"
            // branch with a full or delta image.
            if (xferOnly && oConn.printServerActive)
            {
                resp = new TermResp(hostWriteCount, (int)oScreen.prevReadCount, oScreen.cursorOffset,
                    oScreen.screenRowSize, oScreen.screenColSize, 1, oScreen.screenRowSize,
                    oScreen.bellCount, oScreen.msgWaiting,
                    "xferOnly",
                    active,
                    unlocked ? "ready" : "locked",
                    oConn.sessionCookieName,                        // permanent per browser session
                    null,                                           // suppress passthru image...
                    oConn.sessionType + "(" + oScreen.altCodePage + ")",
                    nextScreen);
            }
            else if (virtualScreen == @"default")
            {
                resp = new TermResp(hostWriteCount, (int)oScreen.prevReadCount, oScreen.cursorOffset,
                    oScreen.screenRowSize, oScreen.screenColSize, 1, oScreen.screenRowSize,
                    oScreen.bellCount, oScreen.msgWaiting,
                    "active",
                    active,
                    unlocked ? "ready" : "locked",
                    oConn.sessionCookieName,                        // permanent per browser session
                    oConn.XferStatus == FVTerm.XferStatus.fvxferNone ? oScreen.encodePassThru(delta ? -1 : 1, 1, oScreen.screenRowSize, oScreen.screenColSize) : "\tU",
                    oConn.sessionType + "(" + oScreen.altCodePage + ")",
                    nextScreen);
            }
            else
            {
                resp = new TermResp(hostWriteCount, (int)oScreen.prevReadCount, oScreen.cursorOffset,
                    oScreen.screenRowSize, oScreen.screenColSize, 1, oScreen.screenRowSize,
                    oScreen.bellCount, oScreen.msgWaiting,
                    "switch",
                    active,
                    unlocked ? "ready" : "locked",
                    oConn.sessionCookieName,                        // permanent per browser session
                    virtualScreen,
                    oConn.sessionType + "(" + oScreen.altCodePage + ")",
                    nextScreen);
            }
            oScreen.prevReadCount = hostWriteCount;
            oScreen.bellCount = 0;
            oConn.ignoreEmptyBuffers = false;        // was true in term sync...
            if (!keepOpen)
                oConn.disconnect("reserve");

            resp.csrOffset = oScreen.cursorOffset;    // client side effect of monitor assists in "click to focus"

            return resp;
        }

        // handles error trapping responses to consume dangling transfers in progress...
        private static bool FixDanglingXfer(FVTerm.HostConnection oConn)
        {
            switch (oConn.XferStatus)
            {
                case FVTerm.XferStatus.fvxferBusy:          // never affirmed...
                case FVTerm.XferStatus.fvxferConfirm:       // waiting for a positive response to start...
                case FVTerm.XferStatus.fvxferReceiving:     // consume the process...
                case FVTerm.XferStatus.fvxferSending:
                    oConn.endFileXfer();
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Applies browser input to a session. With a caller-supplied connection, it reuses that
        /// connection, skips the waits and normally returns "ok"/"normal". Otherwise each call
        /// connects and reports the resulting screen. The aid-only path sends each bracketed key
        /// separately. The other path writes fields, sets the cursor, sends the keys, and handles
        /// "[click]", "[setonly]" and "[setqry]".
        /// </summary>
        public static TermResp TermEntry(string sessionKey, int hostWriteCount, int csrOffset, string sendKeys, bool aidOnly, Field[] fields, int keyCount, FVTerm.HostConnection oConn, FVTerm.HostScreen oScreen)
        {
            string cause;
            bool hasExistingConn = oConn != null;
            bool isRefesh = sendKeys.Equals("[refresh]");
            // A "_V_" prefix asks for the screen to be returned. The prefix is removed only when
            // no connection was supplied. A refresh clears the request, and otherwise the aid-only
            // path is turned off.
            bool getScreen = sessionKey.StartsWith("_V_");           // used for RECONNECT...gets a screen BACK to display while on hold...
            bool ready = true;           // a valid script with notify for faster execution if all fields go smoothly...
            char[] sep = new char[] { ']' };
            int fieldno = -1;

            if (!hasExistingConn)
                oConn = new FVTerm.HostConnection();
            if (getScreen)
            {
                if (!hasExistingConn)
                    sessionKey = sessionKey.Substring(3);
                if (isRefesh)
                    getScreen = false;
                else
                    aidOnly = false;        // GetScreen support is ONLY for non-aidonly operations

            }
            if (!getScreen)
                oConn.logText("TermEntry", aidOnly.ToString() + ", (" + keyCount.ToString() + "/" + hostWriteCount.ToString() + ") " + sendKeys);

            if (!hasExistingConn)
            {
                oConn.sessionKey = GetSessionKey(sessionKey);
                oConn.disconnect("@x-a");
            }
            try
            {
                if (aidOnly)
                {
                    // Splitting on ']' with at most 100 parts turns "[pf3][enter]" into "[pf3",
                    // "[enter" and "". Each non-empty part is sent with its ']' restored, and the
                    // empty tail is skipped.
                    string[] sequences = sendKeys.Split(sep, 100);
                    bool doneFirst = false;
                    bool nonAID = sendKeys.Equals("[refresh]");

                    for (int x = 0; x < sequences.Length; x++)
                    {
                        // people have actually put in NOTHING within 2 brackets...so....handle this condition gracefully...
                        if (sequences[x].Length > 0)
                        {
                            if (!hasExistingConn)
                            {
                                // Without a supplied connection, every sequence after the first
                                // releases and reconnects, so each key is sent under a fresh
                                // connection.
                                if (doneFirst)
                                    oConn.disconnect("reserve");
                                oConn.sessionKey = GetSessionKey(sessionKey);
                                oConn.connect("termEntry");
                            }

                            doneFirst = true;
                            if (!oConn.connected)
                            {
                                WriteToLog("WSHandler", "Connection lost at TERMENTRY1, oConn.connected=false for " + oConn.sessionKey, '\t', ".log");
                                DebugLogs.Disconnecting(HttpContext.Current, oConn);
                                return TermRespError("noconn", "Unknown connection error...");
                            }

                            if (!hasExistingConn)
                                oScreen = oConn.getScreen();
                            if (oConn.XferStatus != FVTerm.XferStatus.fvxferNone && !FixDanglingXfer(oConn))
                                return TermSyncError(oConn, oScreen, "TermEntry:XferActive");
                            // Only the first sequence is checked against the client's
                            // hostWriteCount; refreshes and TNVT sessions are exempt. Later
                            // sequences expect the host count to have moved because of earlier
                            // keys.
                            if (x == 0 && !nonAID && hostWriteCount != oScreen.hostWriteCount && !oConn.sessionType.Equals("TNVT"))
                                return TermSyncError(oConn, oScreen, "TermEntry:SendAidOnly");

                            // Always set the cursor to a buffer...
                            csrOffset = Math.Max(0, csrOffset);                         // no negative values thank you
                            csrOffset = Math.Min(csrOffset, oScreen.screenRowSize * oScreen.screenColSize - 1);
                            oScreen.cursorOffset = csrOffset;

                            HostInfo.CheckUserID(oConn, oScreen, true);

                            // Experimental Logging...
                            if (SCDispatcher.logFolder != null)
                            {
                                try
                                {
                                    DebugLogs logx = new DebugLogs(SCDispatcher.logFolder, oConn);
                                    logx.DbgScreen("TermEntry", oScreen, sequences[x], null);
                                }
                                catch (Exception ex)
                                {
                                    oConn.logText("DebugLogs", "Exception during TermEntry: " + ex.Message);
                                }
                            }

                            // Each key waits up to 1000 ms for a per-request connection and 0 ms
                            // for a supplied one. ready keeps the result of the last sequence.
                            ready = oScreen.putCommand(sequences[x] + "]", !hasExistingConn ? 1000 : 0);
                        }
                    }
                    // The transfer-only flag is true when the host count still equals the
                    // client's, so an unchanged screen comes back as a delta without the
                    // dispatcher lookup.
                    return !hasExistingConn ? TermUpdate(oConn, oScreen, (!nonAID && hostWriteCount == oScreen.hostWriteCount), true, false, ready, false, false) :
                        TermRespError("ok", "normal");
                }

                if (!hasExistingConn)
                {
                    if (isRefesh)
                        oConn.connect("refresh");
                    else
                        oConn.connect("termEntry");
                }

                if (!oConn.connected)
                {
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    WriteToLog("WSHandler", "Connection lost at TERMENTRY2, oConn.connected=false for " + oConn.sessionKey, '\t', ".log");
                    return TermRespError("noconn", "Unknown connection error...");
                }

                if (!hasExistingConn)
                    oScreen = oConn.getScreen();
                if (oConn.XferStatus != FVTerm.XferStatus.fvxferNone && !FixDanglingXfer(oConn))
                    return TermSyncError(oConn, oScreen, "TermEntry:XferActive");

                // timeout stays -1 for keyed input, which gives delta images. A refresh sets it to
                // 1, so TermUpdate receives delta false and sends the full screen.
                int timeout = -1;        // if timeout results, screen to report updated, else no...(datvalue 1 type of thing with return)

                //Must always set the cursor to a buffer...
                csrOffset = Math.Max(0, csrOffset);                         // no negative values thank you
                csrOffset = Math.Min(csrOffset, oScreen.screenRowSize * oScreen.screenColSize - 1);
                if (!isRefesh)      // for true REFRESH, just used as a "sync-up"
                {
                    // Input based on a screen the host has since rewritten is refused, and
                    // TermSyncError sends back the current screen. TNVT sessions are exempt.
                    if (hostWriteCount != oScreen.hostWriteCount && !oConn.sessionType.Equals("TNVT"))
                        return TermSyncError(oConn, oScreen, "TermEntry");

                    if (fields != null)
                    {
                        // On a formatted screen, every field is written and marked modified, even
                        // when its text is empty. On an unformatted screen, only the first field's
                        // text is placed at its offset.
                        if (oScreen.isFormatted)
                        {
                            for (fieldno = 0; fieldno < fields.Length; fieldno++)
                            {
                                oScreen.setText(fields[fieldno].offset, fields[fieldno].text, fields[fieldno].length, false);
                                // Tag this MDT even if Field.text is empty for fields (could be new values in trailing spaces not in trimmed text portion)
                                oScreen.setMDT(fields[fieldno].offset);
                            }
                        }
                        else        // party line formatting...
                        {
                            oScreen.setText(fields[0].offset, fields[0].text, fields[0].length, false); // SETS ALL FIELDS AS LAST NEW TEXT PLACED IN THE BUFFER
                        }
                    }

                    oScreen.cursorOffset = csrOffset;

                    if (getScreen)
                    {
                        // Waits are 1000 ms when the keys include [enter] and 200 ms otherwise; a
                        // supplied connection does not wait.
                        int waitTime = hasExistingConn ? 0 :
                            (sendKeys.Contains("[enter]") ? 1000 : 200);    // enter only fields...for AID scripting (usually upon exit)...macros can embed enter key as well...

                        //      scripting reserved [click] keyword...
                        if (sendKeys.StartsWith("[click]"))
                        {
                            // "[click]<keylimit>,<position>" is parsed into the format arguments:
                            // letter, keylimit, 0-based row, 0-based column, 1-based row, 1-based
                            // column. Example: "[click]101,165" on 80 columns gives
                            // "[ctrl-A]p[ctrl-M]005.02[ctrl-M]" with the default format. A value
                            // that does not parse becomes 0.
                            string clicks = sendKeys.Substring(7);
                            string[] clickpos = clicks.Split(new char[] { ',' });
                            int keylimit = 101;
                            int clickarea = 0;
                            int.TryParse(clickpos[0], out keylimit);
                            int.TryParse(clickpos[1], out clickarea);
                            char whichPF;
                            switch (keylimit)
                            {
                                case (101):            // PF1-PF16
                                    whichPF = 'p';
                                    break;
                                case (102):
                                    whichPF = 'q';
                                    break;
                                case (103):
                                    whichPF = 'r';
                                    break;
                                default:
                                    whichPF = 'p';      // safe web esssional form of "null"
                                    break;
                            }
                            sendKeys = String.Format(clickSendString == null ? @"[ctrl-A]{0}[ctrl-M]{3:000}.{2:00}[ctrl-M]" : clickSendString, whichPF,
                                keylimit, clickarea / oScreen.screenColSize, clickarea % oScreen.screenColSize,
                                clickarea / oScreen.screenColSize + 1,            // overload formatting with 1 indexed columns as well!
                                clickarea % oScreen.screenColSize + 1);
                        }

                        // If the keys were not fully processed within the wait on a per-request
                        // connection, the response goes back at once with "\tU" in place of the
                        // screen image, and the connection is released.
                        if (!oScreen.putCommand(sendKeys, waitTime) && !hasExistingConn)     // partial keys on page on navigation start...
                        {
                            // send whatever was entered, and report screen without showing unlocked out from underneath data entry if
                            // we know we can still track it...
                            int newHostWriteCount = oScreen.hostWriteCount;
                            TermResp retval =
                                new TermResp(newHostWriteCount, (int)oScreen.prevReadCount, oScreen.cursorOffset,
                                    oScreen.screenRowSize, oScreen.screenColSize, 1, oScreen.screenRowSize,
                                    oScreen.bellCount, oScreen.msgWaiting,
                                    @"active",
                                    @"default",
                                    oConn.sessionType,
                                    oConn.sessionCookieName,                        // permanent per browser session
                                    "\tU",
                                    oConn.sessionType + "(" + oScreen.altCodePage + ")",
                                    GetXferJson(oConn, true, false));       // sets print status and/or xfer info...
                            oScreen.prevReadCount = newHostWriteCount;
                            oScreen.bellCount = 0;
                            oConn.disconnect("reserve");
                            retval.csrOffset = oScreen.cursorOffset;    // client side effect of monitor assists in "click to focus"
                            return retval;
                        }
                    }
                    else
                    {
                        oConn.logText("TermEntry", "Fields..." + sendKeys);

                        // These commands store the fields without sending a key. "[setonly]"
                        // answers "saved" with the active screen name. "[setqry]" answers "setqry"
                        // with GetMappedJson's data. The read marker advances in both cases.
                        if (sendKeys.Equals("[setonly]") || sendKeys.Equals("[setqry]"))
                        {
                            string extra;
                            string screenResponse = @"saved";
                            string virtualScreen = SCDispatcher.GetActiveScreenName(oConn, oScreen, out extra);

                            if (sendKeys.Equals("[setqry]"))
                            {
                                screenResponse = "setqry";
                                extra = GetMappedJson(oScreen);
                            }

                            // since this operation was likely "polling"...send whatever was entered...
                            int newHostWriteCount = oScreen.hostWriteCount;
                            TermResp retval =
                                new TermResp(newHostWriteCount, (int)oScreen.prevReadCount, oScreen.cursorOffset,
                                    oScreen.screenRowSize, oScreen.screenColSize, 1, oScreen.screenRowSize,
                                    oScreen.bellCount, oScreen.msgWaiting,
                                    screenResponse,
                                    extra,
                                    oConn.sessionType,
                                    oConn.sessionCookieName,                        // permanent per browser session
                                    virtualScreen,
                                    oConn.sessionType + "(" + oScreen.altCodePage + ")",
                                    GetXferJson(oConn, true, false));       // sets print status and/or xfer info...
                            oScreen.prevReadCount = newHostWriteCount;
                            oScreen.bellCount = 0;
                            oConn.ignoreEmptyBuffers = false;        // was true in term sync...
                            if (!hasExistingConn)
                                oConn.disconnect("reserve");
                            return retval;
                        }


                        HostInfo.CheckUserID(oConn, oScreen, true);
                        
                        // Experimental Logging...
                        if (SCDispatcher.logFolder != null)
                        {
                            try
                            {
                                DebugLogs logx = new DebugLogs(SCDispatcher.logFolder, oConn);
                                logx.DbgScreen("TermEntry", oScreen, sendKeys, fields);
                            }
                            catch (Exception ex)
                            {
                                oConn.logText("DebugLogs", "Exception during TermEntry: " + ex.ToString());
                            }
                        }

                        // Per-request connections wait up to 1200 ms for the host after the keys
                        // are sent.
                        ready = oScreen.putCommand(sendKeys, !hasExistingConn ? 1200 : 0);
                    }
                }
                else
                    timeout = 1;

                if (!oConn.connected)
                {
                    WriteToLog("WSHandler", "Connection lost at TERMENTRY3, oConn.connected=false for " + oConn.sessionKey, '\t', ".log");
                    // host must have killed themselves...it did not like the fields sent!
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return TermRespError("noconn", "Host has terminated connection...");
                }

                oConn.logText("TermEntry", "Response...");
                // A supplied connection gets "ok" unless this was a refresh. Otherwise TermUpdate
                // reports the screen: transfer-only when the host count did not move, delta unless
                // refreshing, quick for getScreen, and kept open for a supplied connection.
                return hasExistingConn && !isRefesh ? TermRespError("ok", "normal") :
                    TermUpdate(oConn, oScreen, !isRefesh && hostWriteCount == oScreen.hostWriteCount, timeout == -1,
                    getScreen, ready, hasExistingConn, false);
            }
            catch (Exception ex)
            {
                cause = ex.Source + ", (" + ex.Message + ")";
                oConn.logText("TermEntry", "ERROR: " + cause);

                if (oConn.connected)
                {
                    // fieldno shows where field writing stopped: -1 when it never started, and
                    // fields.Length when the loop finished. The screen and fields are also dumped
                    // to TermEntry.log.
                    SCWebSvc.WriteToLog("TermEntry", "TERMENTRYEXCP at Field " + fieldno + " (" + ex.Message + ") for " + oConn.sessionKey, '\t', ".log");
                    SCWebSvc.WriteScreenToLog("TermEntry", oScreen, fields);
                    if (!hasExistingConn)
                        oConn.disconnect("reserve");
                    return TermRespError("scnerror", cause, oConn);
                }
                else
                {
                    SCWebSvc.WriteToLog("WSHandler", "Connection lost at TERMENTRYEXCP (" + ex.Message + ") for " + oConn.sessionKey, '\t', ".log");
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return TermRespError("noconn", cause, oConn);
                }
            }
        }

        /// <summary>
        /// Rejects out-of-date input with status "msg", the current screen name and a full screen
        /// image. It returns the old read count but first moves prevReadCount up to the host count,
        /// so the client's next call starts in step.
        /// </summary>
        private static TermResp TermSyncError(FVTerm.HostConnection oConn, FVTerm.HostScreen oScreen, string when)
        {
            // reset the read counter to the CURRENT value...it is not good when this happens...
            int curRead = oScreen.prevReadCount;
            oScreen.prevReadCount = oScreen.hostWriteCount;
            return new TermResp(oScreen.hostWriteCount, curRead, oScreen.cursorOffset, oScreen.screenRowSize,
                                oScreen.screenColSize, 1,
                                oScreen.screenRowSize,
                                oScreen.bellCount, oScreen.msgWaiting,
                                "msg",
                                oScreen.getScreenName(),
                                when + ": Active Web Page out-of-sync with Host Connection Screen...please do not use backbutton with data entry...Current Screen Displayed.",
                                oConn.sessionCookieName,                        // permanent per browser session
                                oConn.XferStatus == FVTerm.XferStatus.fvxferNone ? oScreen.encodePassThru(1, 1, oScreen.screenRowSize, oScreen.screenColSize) : "\tU",
                                oConn.sessionType + "(" + oScreen.altCodePage + ")",
                                GetXferJson(oConn, true, false));
        }

        /// <summary>
        /// Sends fields and keys without checking hostWriteCount or waiting for the host. Formatted
        /// screens receive fields with setText; unformatted screens receive each field's text as
        /// typed keys. The reply carries the current counts and any pending transfer data, and the
        /// connection is released with "reserve".
        /// </summary>
        public static CallResp TermSend(string sessionKey, int hostWriteCount, int csrOffset, string sendKeys, Field[] fields, int keyCount)
        {
            // NO syncro support at this time...
            FVTerm.HostConnection oConn = new FVTerm.HostConnection();
            oConn.logText("TermSend", "(" + keyCount.ToString() + "/" + hostWriteCount.ToString() + ") " + sendKeys);

            oConn.sessionKey = GetSessionKey(sessionKey);
            oConn.disconnect("@x-a");
            try
            {
                oConn.connect("sendonly");
                if (!oConn.connected)
                {
                    WriteToLog("WSHandler", "Connection lost at TERMSEND for " + oConn.sessionKey, '\t', ".log");
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return new CallResp("noconn", "Unknown connection error...", 0, 0, null);
                }

                FVTerm.HostScreen oScreen = oConn.getScreen();
                if (oScreen.isFormatted)
                {
                    for (int i = 0; i < fields.Length; i++)
                        oScreen.setText(fields[i].offset, fields[i].text);

                    HostInfo.CheckUserID(oConn, oScreen, true);


                    // Experimental Logging...
                    if (SCDispatcher.logFolder != null)
                    {
                        try
                        {
                            DebugLogs logx = new DebugLogs(SCDispatcher.logFolder, oConn);
                            logx.DbgScreen("TermSend", oScreen, sendKeys, fields);
                        }
                        catch (Exception ex)
                        {
                            oConn.logText("DebugLogs", "Exception during TermSend: " + ex.Message);
                        }
                    }
                }
                else
                {
                    // this is a party line habit...just give the host what it wants when you know it.
                    for (int i = 0; i < fields.Length; i++)
                        oScreen.putKeys(fields[i].text);
                }

                oScreen.putKeys(sendKeys);              // AID keys here...

                // xfer info anyway for grins (NON syncronized form of SEND operation only).
                CallResp retval = new CallResp("ok", "[fields] and keys sent...", oScreen.hostWriteCount, (int)oScreen.prevReadCount, GetXferJson(oConn, true, false));
                oScreen.prevReadCount = oScreen.hostWriteCount;
                oConn.disconnect("reserve");

                return retval;
            }
            catch (Exception ex)
            {
                string cause = ex.Source + " (" + ex.Message + ")";

                if (oConn.connected)
                {
                    oConn.disconnect("reserve");
                    return new CallResp("scnerror", cause, 0, 0, null);
                }
                else
                {
                    SCWebSvc.WriteToLog("WSHandler", "Connection lost at TERMSENDEX (" + ex.Message + ") for " + oConn.sessionKey, '\t', ".log");
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return new CallResp("noconn", cause, 0, 0, null);
                }
            }
        }

        // ...sessionKey, hostWriteCount, TERMSYNC_TIMEOUT, [selkey], refreshscreen, displayscreen...
        public static TermResp TermSync(string sessionKey, int hostWriteCount, int timeOut, int keyCount)
        {
            FVTerm.HostConnection oConn = null;
            bool knownSessionKey = keyCount == -1;  // flags non-replaceable version of (empty) sessionKey request
            bool firstPass = hostWriteCount == -1;  // first return in polling loop...
            bool monitor = sessionKey.StartsWith(@"*WSMON*");    // reserved prefix word...
            bool ready = true;           // represents script or dispatcher loop ready to display results later...

            try
            {
                // detect alternative polling version of termsynch (flips tracing on/off once per another [terminated] session).
                if (monitor)
                    sessionKey = sessionKey.Substring(@"*WSMON*".Length);
                oConn = new FVTerm.HostConnection();
                oConn.logText(@"TermSync", @"(" + keyCount.ToString() + @"/" + hostWriteCount.ToString() + @")");
                oConn.sessionKey = GetSessionKey(sessionKey);
                oConn.disconnect("@x-a");
                oConn.connect(@"monitor");
                if (!oConn.connected)
                {
                    WriteToLog("WSHandler", "Connection lost at TERMSYNC for " + oConn.sessionKey, '\t', ".log");
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return TermRespError("noconn", "Unknown connection error...");
                }

                FVTerm.HostScreen oScreen = oConn.getScreen();

                // With keepSessionsActive, every poll refreshes the session's keep-alive.
                if (keepSessionsActive)
                    oConn.keepAlive();


                for (; ; )         // (always returns from inside)
                {
                    // No wait on the first pass or while a macro request is pending. The wait's
                    // result feeds only the debug trace below.
                    if (oConn.connected && !firstPass && !oConn.macroRequestReady)
                        ready = oScreen.waitForUpdate(timeOut, hostWriteCount);

                    // When the browser dropped the request, the connection is released with
                    // "reserve" and a reply nobody will read is returned.
                    if (!HttpContext.Current.Response.IsClientConnected)      // request is gone...
                    {
                        TermResp resp;
                        // WIERD TO SYNCH WITH CLIENT CONNECTION LOSS...but may screw with clustered mode...
                        if (monitor)    // For FVTerm ONLY
                        {
                            resp = TermRespError(oScreen.waitForUpdateFlag, "Synch HTTP request cancelled at client");
                            oConn.disconnect("reserve");
                            return resp;
                        }

                        // Disconnect the client only IF the host connection is NOT in "pass-thru" mode.  If
                        // the host is doing a file xfer, then we need the browser to clean up the connection at the completion of the xfer.
                        int sessSep = oConn.sessionKey.IndexOf('_');
                        // Only the part of the key before the first '_' is written to the log.
                        string sessName = sessSep == -1 ? oConn.sessionKey : oConn.sessionKey.Substring(0, sessSep);
                        oConn.logText("TermSync", "Client Disconnect detected for session " + sessName + ", setting deadman timer for session");
                        oConn.disconnect("reserve");
                        resp = TermRespError("!", "No response as this HTTP request is shot...", oConn);
                        return resp;
                    }

                    oConn.logText("TermSync", "(Update-" + oScreen.waitForUpdateFlag + "/" + oScreen.timeSinceLastKey + "/" + oScreen.hostWriteCount.ToString() + ")");

                    MacroHost.DEBUGGER("TermSync", string.Format("Ready ScreenChanged: {0}; hostWriteCount: {1}; waitflag: {2}; keyCount: {3}; actionReady:{4}", 
                        ready, hostWriteCount, oScreen.waitForUpdateFlag, keyCount, oConn.printFilesReady || oConn.xferReceiveReady || oConn.xferSendReady || oConn.macroRequestReady || oConn.xferInfoAvailable));
                    if (!oConn.connected)
                    {
                        WriteToLog("WSHandler", "Connection lost at TERMSYNC2 for " + oConn.sessionKey, '\t', ".log");
                        DebugLogs.Disconnecting(HttpContext.Current, oConn);
                        if (oConn.macroRequestReady)
                            oConn.macroRequestReady = false;

                        return TermRespError("noconn", "Host has terminated connection...");
                    }

                    // "cancelled" means another window took over the session, so this poll ends
                    // with "replaced".
                    if (oScreen.waitForUpdateFlag == "cancelled")
                    {
                        WriteToLog("WSHandler", "Connection Cancelled at TERMSYNC3 for " + oConn.sessionKey, '\t', ".log");
                        if (oConn.macroRequestReady)
                            oConn.macroRequestReady = false;

                        // return an error the the user...window was replaced by another call...
                        return TermRespError("replaced", "Another browser window has connected to this session...");
                    }

                    // The flag test is a substring check against "changed echo", which is true for
                    // "changed" and "echo".
                    if (firstPass || oConn.printFilesReady || oConn.xferReceiveReady || oConn.xferSendReady || oConn.macroRequestReady || oConn.xferInfoAvailable || "changed echo".Contains(oScreen.waitForUpdateFlag))
                    {
                        TermResp retval;
                        // An "echo" update sends an empty image and skips the dispatcher lookup.
                        bool echoXfer = !firstPass && oScreen.waitForUpdateFlag == "echo";
                        string whichScreen = "default";
                        string virtualScreen;
                        int newHostWriteCount = oScreen.hostWriteCount;
                        if (!echoXfer && !firstPass)
                        {
                            virtualScreen = SCDispatcher.GetActiveScreenName(oConn, oScreen, out whichScreen);

                            HostInfo.CheckUserID(oConn, oScreen, false);

                            // Experimental Logging...
                            if (SCDispatcher.logFolder != null)
                            {
                                try
                                {
                                    DebugLogs logx = new DebugLogs(SCDispatcher.logFolder, oConn);
                                    logx.DbgScreen("TermSync", oScreen);
                                }
                                catch (Exception ex)
                                {
                                    oConn.logText("DebugLogs", "Exception during TermSync: " + ex.Message);
                                }
                            }
                        }
                        else
                            virtualScreen = "default";

                        if (virtualScreen == @"default")
                        {
                            retval = new TermResp(newHostWriteCount, (int)oScreen.prevReadCount, oScreen.cursorOffset, oScreen.screenRowSize,
                                oScreen.screenColSize, 1,
                                oScreen.screenRowSize,
                                oScreen.bellCount, oScreen.msgWaiting,
                                firstPass ? "changed" : oScreen.waitForUpdateFlag,
                                whichScreen,
                                oScreen.oiainhibit ? "locked" : "ready",
                                oConn.sessionCookieName,                        // permanent per browser session
                                echoXfer ? "" :
                                oConn.XferStatus == FVTerm.XferStatus.fvxferNone ? oScreen.encodePassThru(firstPass ? 1 : -1, 1, oScreen.screenRowSize, oScreen.screenColSize) : "\tU",
                                oConn.sessionType + "(" + oScreen.altCodePage + ")",
                                GetXferJson(oConn, true, false));
                        }
                        else
                        {
                            retval = new TermResp(newHostWriteCount, (int)oScreen.prevReadCount, oScreen.cursorOffset, oScreen.screenRowSize,
                                oScreen.screenColSize, 1,
                                oScreen.screenRowSize,
                                oScreen.bellCount, oScreen.msgWaiting,
                                "switch",
                                whichScreen,
                                oScreen.oiainhibit ? "locked" : "ready",
                                oConn.sessionCookieName,                        // permanent per browser session
                                virtualScreen,
                                oConn.sessionType + "(" + oScreen.altCodePage + ")",
                                GetXferJson(oConn, true, false));
                        }
                        oScreen.prevReadCount = newHostWriteCount;
                        oScreen.bellCount = 0;
                        oConn.disconnect("reserve");
                        retval.csrOffset = oScreen.cursorOffset;    // client side effect of monitor assists in "click to focus"
                        return retval;
                    }

                    {
                        // No change and nothing pending: the wait flag becomes the status and the
                        // client polls again.
                        TermResp retval = TermRespError(oScreen.waitForUpdateFlag, "No Screen update occurred");
                        oConn.disconnect("reserve");
                        return retval;
                    }
                }
            }
            catch (Exception ex)
            {
                string cause = ex.Source + " (" + ex.Message + ")";

                if (oConn != null && oConn.connected)
                {
                    SCWebSvc.WriteToLog("WSHandler", "TERMSYNCEXCP (" + ex.Message + ") for " + oConn.sessionKey, '\t', ".log");
                    oConn.disconnect("reserve");
                    return TermRespError("scnerror", cause, oConn);
                }
                else
                {
                    if (oConn != null)
                        DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return TermRespError("noconn", cause, oConn);
                }
            }

        }

        // Used ONLY by FVTerm to monitor a second browser non-shared-back-channel clone session...
        // ...returns error, screennamechange, or screentimeout...
        public static CallResp TermMonitor(string sessionKey, int hostWriteCount, int timeOut, int keyCount)
        {
            // NO syncro support at this time...
            FVTerm.HostConnection oConn = new FVTerm.HostConnection();
            oConn.logText("TermMonitor", "(" + keyCount.ToString() + "/" + hostWriteCount.ToString() + ") timeout=" + timeOut.ToString());

            oConn.sessionKey = GetSessionKey(sessionKey);
            oConn.disconnect("@x-a");
            try
            {
                oConn.connect("monitor");
                if (!oConn.connected)
                {
                    WriteToLog("WSHandler", "Connection lost at TERMMONITOR for " + oConn.sessionKey, '\t', ".log");
                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return new CallResp("noconn", "Unknown connection error...", 0, 0, null);
                }

                FVTerm.HostScreen oScreen = oConn.getScreen();
                oScreen.waitForUpdate(timeOut);       // default is always a blocking read..., no screen read (refresh action) on timeout...

                // Lie and say "ok" to client so we don't threadscream (many clients interpret non-ok status as error condition...), but return screen change condition
                // if the top layer (application script) needs to complete for the host update to be sent back to client...
                // scclient.js ignores errors in TERMMONITOR honestly...
                CallResp retval = new CallResp(oScreen.waitForUpdateFlag, "Monitor completed without error", oScreen.hostWriteCount, (int)oScreen.prevReadCount, null);
                oConn.disconnect("reserve");

                return retval;
            }
            catch (Exception ex)
            {
                string cause = ex.Source + " (" + ex.Message + ")";

                if (oConn != null && oConn.connected)
                {
                    oConn.disconnect("reserve");
                    return new CallResp("scnerror", cause, 0, 0, null);
                }
                else
                {
                    if (oConn != null)
                        DebugLogs.Disconnecting(HttpContext.Current, oConn);
                    return new CallResp("noconn", cause, 0, 0, null);
                }
            }
        }

        /// <summary>
        /// Builds a status-only reply with every numeric field zero and the screen name "default",
        /// logging it when a connection is given. Callers also use it for success replies such as
        /// "ok"/"normal" and "PING".
        /// </summary>
        private static TermResp TermRespError(string status, string msg, FVTerm.HostConnection oConn = null)
        {
            if (oConn != null)
                oConn.logText("TermRespError", "Status: " + status + "; Message: " + msg);
            return new TermResp(0, 0, 0, 0, 0, 0, 0, 0, 0, status, @"default", msg, "", "", "", null);
        }
    }
}
