/*
 * Serves the macro manager's AJAX requests. Page_Load reads an action from the query string,
 * resolves the caller's session through ValidateUser, and passes control to one handler, which
 * returns JSON, plain text, HTML or JavaScript. Macros, design files, hot keys, field lists and
 * logs are kept under rootFolder, laid out by host and by user or group through GetFolder, and
 * PathInFolder keeps requested names inside their folder. Per-host admin passwords, author lists
 * and Windows security settings are loaded once from appSettings into static dictionaries that all
 * requests share; the set actions write changes both to the web configuration and to those
 * dictionaries. Admin changes need a token from AdminLogon, which is checked by encrypting the
 * same inputs again and comparing, and screen recognition snippets read from macro files are
 * cached per path until a save clears them.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Web.Caching;
using System.Web.Profile;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Configuration;
using Privitec.JalleBex;
using System.Xml.Linq;


public partial class Macros_FlowMacros : System.Web.UI.Page
{

    /// <summary>
    /// States of the scan in pullRecogFromfile. The scan first waits for the first '[' or '{' after
    /// the opening brace, then waits for the first closer of that same kind; nesting is not
    /// tracked.
    /// </summary>
    private enum jsonGet
    {
        scanOpenBrace,
        scanCloseBracket,
        scanCloseBrace
    }


    /// <summary>
    /// Encrypts text with AES under the static key and IV and returns Base64. Because key and IV
    /// are fixed, the same input gives the same output, which lets ValidateHostPW and TokenIsValid
    /// compare by encrypting again. Zero padding rounds the cipher text up to whole 16-byte blocks:
    /// 20 UTF-8 bytes become 32 bytes, or 44 Base64 characters.
    /// </summary>
    private static string Encrypt(string PlainText)
    {
        AesCryptoServiceProvider aesProvide = new AesCryptoServiceProvider();
        aesProvide.Padding = PaddingMode.Zeros;

        // Empty input skips encryption and returns an empty string.
        if (PlainText != string.Empty)
        {
            var objMemoryStream = new MemoryStream();
            var objCryptoStream = new CryptoStream(objMemoryStream,
              aesProvide.CreateEncryptor(key, IV), CryptoStreamMode.Write);
            var objStreamWriter = new StreamWriter(objCryptoStream);
            objStreamWriter.Write(PlainText);
            objStreamWriter.Flush();
            // FlushFinalBlock pads and writes the last block; without it the trailing partial
            // block would not reach the memory stream.
            objCryptoStream.FlushFinalBlock();
            objMemoryStream.Flush();

            // GetBuffer may be longer than the data written, so only Length bytes are encoded.
            return Convert.ToBase64String(objMemoryStream.GetBuffer(), 0, (int)objMemoryStream.Length);
        }
        else
        {
            return String.Empty;
        }
    }

    /// <summary>
    /// Per-host Windows security state, filled by the static constructor through
    /// GetWinSecuritySettings and read by ValidateUser and the admin actions. winSecurityList
    /// records whether a host's setting parsed. The other three dictionaries are created only when
    /// the first host's setting parses, so they stay null if none does. All of these are static and
    /// shared by every request in the application domain.
    /// </summary>
    public static string WinDefaultDomain = null;
    public static Dictionary<string, bool> winSecurityList = null;
    public static Dictionary<string, string> winSecAdmins = null;
    public static Dictionary<string, string> winSecDefDomains = null;
    public static Dictionary<string, Dictionary<string, bool>> winSecGroups = null;

    /// <summary>
    /// Parses "key:value;key:value" into a dictionary with lower-cased keys and values kept as
    /// written: "Admins:a,b; Groups:x" gives admins="a,b" and groups="x". Blank segments are
    /// skipped, and text after a second colon is dropped ("a:b:c" gives a="b"). A segment without a
    /// colon, a repeated key or a null input throws, and the method returns null; callers treat
    /// null as an unusable setting.
    /// </summary>
    private static Dictionary<string, string> ParseSemiList(string semiList)
    {
        try
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            string[] pairs = semiList.Split(new[] { ';' });
            foreach (string pair in pairs)
            {
                string p = pair.Trim();
                if (!string.IsNullOrEmpty(p))
                {
                    string[] parts = p.Split(new[] { ':' });
                    dict.Add(parts[0].ToLower(), parts[1]);
                }
            }
            return dict;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Loads one host's Windows security setting string. Only the keys admins, defaultdomain and
    /// groups are used; any other key is ignored.
    /// </summary>
    private static void GetWinSecuritySettings(string hostName, string settings)
    {
        Dictionary<string, string> list = ParseSemiList(settings);
        Dictionary<string, bool> group = null;

        // An unparseable setting turns Windows security off for the host and sets nothing else.
        if (list == null)
        {
            winSecurityList[hostName] = false;
            return;
        }
        // Any parseable string turns security on for the host, even one with none of the three
        // known keys.
        winSecurityList[hostName] = true;
        if (winSecAdmins == null)
        {
            winSecAdmins = new Dictionary<string, string>();
        }
        if (winSecDefDomains == null)
        {
            winSecDefDomains = new Dictionary<string, string>();
        }
        if (winSecGroups == null)
        {
            winSecGroups = new Dictionary<string, Dictionary<string, bool>>();
        }

        foreach (KeyValuePair<string, string> item in list)
        {
            switch (item.Key.ToLower())
            {
            case "admins":
                // The admin list is normalized to a lower-case, pipe-delimited string so that
                // membership is a substring test for "|name|". For example, "DOM\Bob, Ann" becomes
                // "|dom\bob|ann|".
                string admins = item.Value.Replace(" ", "").Replace(",", "|").ToLower();
                if (!admins.StartsWith("|")) admins = "|" + admins;
                if (!admins.EndsWith("|")) admins = admins + "|";
                winSecAdmins[hostName] = admins;
                break;
            case "defaultdomain":
                winSecDefDomains[hostName] = item.Value.ToLower();
                break;
            case "groups":
                // Group names are split on commas and on spaces, so a name that contains a space
                // cannot be listed. The blank pieces left by ", " are skipped, and the names are
                // stored lower-cased as a set that replaces any earlier one for the host.
                string[] groups = item.Value.Split(new[] { ',', ' ' });
                winSecGroups[hostName] = group = new Dictionary<string, bool>();
                foreach (string gp in groups)
                {
                    if (!string.IsNullOrEmpty(gp))
                    {
                        group[gp.ToLower()] = true;
                    }
                }
                break;
            }
        }

    }

    /// <summary>
    /// Builds the folder list for a Windows identity: the user's name first, then each group name
    /// that passes the host's group filter. With no filter for the host, or a null hostName, every
    /// translated group passes. validForHost becomes true only when at least one group passes; the
    /// user's own name does not count. On any exception userName is null, and the folders gathered
    /// so far are still returned.
    /// </summary>
    private static List<string> GetUserWinFolders(WindowsIdentity id, string hostName, out string userName, out bool validForHost)
    {
        List<string> folders = new List<string>();
        Dictionary<string, bool> hostGroups = null;
        string groupName = null;
        validForHost = false;
        if (hostName != null && winSecGroups != null)
        {
            winSecGroups.TryGetValue(hostName, out hostGroups);
        }
        try
        {
            // Reading id.User throws when the identity has no user SID, which sends control to the
            // catch with userName null.
            id.User.ToString();
            userName = id.Name;
            folders.Add(id.Name);
            foreach (IdentityReference group in id.Groups)
            {
                if (group.IsValidTargetType(typeof(NTAccount)))
                {
                    NTAccount account = group.Translate(typeof(NTAccount)) as NTAccount;
                    if (account != null)
                    {
                        bool allowed = false;
                        groupName = account.ToString();
                        if (hostGroups != null)
                        {
                            // The filter holds lower-cased names, so the lookup lowers the group
                            // name too; a name not in the set leaves allowed false.
                            hostGroups.TryGetValue(groupName.ToLower(), out allowed);
                        }
                        else
                        {
                            allowed = true;
                        }
                        if (allowed)
                        {
                            validForHost = true;
                            folders.Add(groupName);
                        }
                    }
                }
                else if (group.IsValidTargetType(typeof(SecurityIdentifier)))
                {
                    SecurityIdentifier sid = group.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                    if (sid != null)
                    {
                        bool allowed = false;
                        // A group that cannot be translated to an account is named through
                        // ADHelper.GetNameFromSID and then filtered the same way.
                        groupName = ADHelper.GetNameFromSID(sid);
                        if (hostGroups != null)
                        {
                            hostGroups.TryGetValue(groupName.ToLower(), out allowed);
                        }
                        else
                        {
                            allowed = true;
                        }
                        if (allowed)
                        {
                            validForHost = true;
                            folders.Add(groupName);
                        }
                    }
                }
            }
        }
        catch (Exception)
        {
            userName = null;
        }
        return folders;
    }

    /// <summary>
    /// Per-host encrypted admin passwords and author lists, keyed by the host name taken from the
    /// appSettings key. ResetPublicPW and SetAuthorsInfo update them together with the
    /// configuration. rootFolder is the base of every path GetFolder builds.
    /// </summary>
    public static Dictionary<string, string> macroPWs = new Dictionary<string, string>();
    public static Dictionary<string, string> macroAuthors = new Dictionary<string, string>();
    public static string rootFolder = null;

    private string GetUserToken(string hostName)
    {
        string hkey = hostName + "_" + Request.UserHostAddress + DateTime.Now.ToLongDateString();
        return Encrypt(hkey);
    }

    /// <summary>
    /// Validity is checked by computing the token again, so no token store is needed.
    /// </summary>
    public bool TokenIsValid(string hostName, string token)
    {
        return token == GetUserToken(hostName);
    }

    /// <summary>
    /// Once a host has a stored password, only that password is accepted, compared in encrypted
    /// form. Until then the built-in startupPW constant is accepted.
    /// </summary>
    private bool ValidateHostPW(string hostName, string adminPW)
    {
        string enPW = null;
        macroPWs.TryGetValue(hostName, out enPW);

        if (enPW != null)
        {
            string pw = Encrypt(adminPW);
            return pw == enPW;
        }
        else
        {
            return adminPW == startupPW;
        }
    }

    /// <summary>
    /// Returns the admin token for a correct password, or null, which the AdminLogon action reports
    /// as an error.
    /// </summary>
    private string AdminLogin(string hostName, string pw)
    {
        if (ValidateHostPW(hostName, pw))
        {
            return GetUserToken(hostName);
        }
        else
        {
            return null;
        }
    }

    private string GetScnData(List<ScnData> lsd)
    {
        if (lsd != null)
        {
            StringBuilder newSb = new StringBuilder();
            bool bFirst = false;
            foreach (var scnDat in lsd)
            {
                if (bFirst)
                {
                    newSb.Append(",");
                }
                else
                {
                    bFirst = true;
                }
                newSb.Append(string.Format("@{0},{1}='{2}'", scnDat.row, scnDat.col, scnDat.text));
            }
            newSb.Append(";");
            return newSb.ToString();
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Returns the host's admin list for the macro manager, with backslashes turned to slashes so
    /// "dom\bob" is sent as "dom/bob". A host with no entry reports an empty string. When
    /// winSecAdmins was never created, the lookup throws and the catch returns the error JSON.
    /// </summary>
    private string GetWinAdminsInfo(string hostName)
    {
        try
        {
            string admins;
            if (!winSecAdmins.TryGetValue(hostName, out admins))
            {
                admins = "";
            }
            return "{\"status\":\"ok\",\"Admins\":\"" + admins.Replace('\\', '/') + "\"}";
        }
        catch (Exception ex)
        {
            Log("Exception", "GetWinAdminsInfo for host: \"" + hostName + "\":" + ex.ToString());
            return "{\"status\":\"error\",\"message\":\"GetWinAdminsInfo Exception for host '" + hostName + "':" + ex.Message + "\"}";
        }
    }

    /// <summary>
    /// Requires a valid admin token. It reverses the slash conversion of GetWinAdminsInfo and wraps
    /// the list in pipes, so "dom/bob|ann" becomes "|dom\bob|ann|". The in-memory copy is
    /// lower-cased for ValidateUser's substring test, while the configuration receives the case as
    /// sent. An empty or null list clears admins.
    /// </summary>
    private string SetWinAdminsInfo(string hostName, string secToken, string admins)
    {
        if (!TokenIsValid(hostName, secToken)) return "You must be Logged-on in Admin Mode to change Administration Settings!  (Click next to Mode in Title Bar of Macro Manager)";
        if (string.IsNullOrEmpty(admins))
        {
            admins = "";
        }
        else
        {
            admins = admins.Replace('/', '\\');
            if (!admins.EndsWith("|"))
            {
                admins = admins + "|";
            }
            if (!admins.StartsWith("|"))
            {
                admins = "|" + admins;
            }
        }
        winSecAdmins[hostName] = admins.ToLower();
        SetWinCfgInfo(hostName, "admins", admins);
        return "ok";
    }

    /// <summary>
    /// Rewrites one key inside the host's "windowsSec_for_&lt;host&gt;" setting and keeps the other
    /// pairs. For example, "admins:|x|;groups:g;" with name "admins" and setting "|y|" becomes
    /// "admins:|y|;groups:g;". Keys are written back lower-cased because ParseSemiList lowers them.
    /// When the setting is missing or does not parse, the method returns false and writes nothing.
    /// </summary>
    private bool SetWinCfgInfo(string hostName, string name, string setting)
    {
        System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request.ApplicationPath);
        string cfgName = macroWinSecPrefix + hostName;
        KeyValueConfigurationElement item = config.AppSettings.Settings[cfgName];
        Dictionary<string, string> list = item == null ? null : ParseSemiList(item.Value);
        if (list == null) return false;
        StringBuilder newSb = new StringBuilder();
        foreach (KeyValuePair<string, string> pair in list)
        {
            if (pair.Key == name)
            {
                newSb.Append(pair.Key + ":" + setting + ";");
            }
            else
            {
                newSb.Append(pair.Key + ":" + pair.Value + ";");
            }
        }
        // A key that was not present yet is appended at the end.
        if (!list.ContainsKey(name))
        {
            newSb.Append(name + ":" + setting + ";");
        }
        // Removing and then adding replaces any previous value stored under the same setting name.
        config.AppSettings.Settings.Remove(cfgName);
        config.AppSettings.Settings.Add(cfgName, newSb.ToString());
        CfgHelper.SaveAppSettings(config);
        return true;
    }

    /// <summary>
    /// Loads the XML at an http or https URL and collects up to four distinct X509Certificate
    /// values in the XML-DSig namespace, in document order. It returns their thumbprints as
    /// {"status":"ok","thumbPrints":["..",".."]}. A bad URI, wrong scheme, failed load or bad
    /// certificate data gives error JSON, in which double quotes in the message become single
    /// quotes so the string value stays closed.
    /// </summary>
    private string GetX509Thumbprints(string manifestURL)
    {
        try
        {
            Uri manifestUri = new Uri(manifestURL);
            if (manifestUri.Scheme != Uri.UriSchemeHttp && manifestUri.Scheme != Uri.UriSchemeHttps)
                throw new ArgumentException("The manifest URL must be an http or https address.");
            XDocument doc = XDocument.Load(manifestURL);
            List<string> certs = new List<string>();
            StringBuilder sb = new StringBuilder();

            XNamespace xmlDSig = @"http://www.w3.org/2000/09/xmldsig#";
            var certEs = doc.Root.Descendants(xmlDSig + "X509Certificate");
            foreach (var certE in certEs)
            {
                if (!certs.Contains(certE.Value)) certs.Add(certE.Value);
                // Duplicates are not counted, and the scan stops once four distinct certificates
                // are held.
                if (certs.Count == 4) break;
            }
            foreach (string cert in certs)
            {
                byte[] encodedData = Convert.FromBase64String(cert);
                X509Certificate2 x509 = new X509Certificate2(encodedData);
                if (sb.Length > 0) sb.Append(",");
                sb.Append("\"" + x509.Thumbprint + "\"");
            }

            return "{\"status\":\"ok\",\"thumbPrints\":[" + sb.ToString() + "]}";
        }
        catch (Exception ex)
        {
            Log("Exception", "GetX509Thumbprint: " + ex.ToString());
            return "{\"status\":\"error\",\"message\":\"GetX509Thumbprint Exception: " + ex.Message.Replace('"','\'') + "\"}";
        }
    }


    /// <summary>
    /// "*" means every user is an author (see UserIsAuthor), and it is reported for a host with no
    /// entry. Backslashes are sent as slashes, as in GetWinAdminsInfo.
    /// </summary>
    private string GetAuthorsInfo(string hostName)
    {
        try
        {
            string display;
            if (!macroAuthors.TryGetValue(hostName, out display))
            {
                display = "*";
            }
            return "{\"status\":\"ok\",\"Authors\":\"" + display.Replace('\\', '/') + "\"}";
        }
        catch (Exception ex)
        {
            Log("Exception", "GetAuthorsInfo for host: \"" + hostName + "\":" + ex.ToString());
            return "{\"status\":\"error\",\"message\":\"GetAuthorsInfo Exception for host '" + hostName + "':" + ex.Message + "\"}";
        }
    }

    /// <summary>
    /// Requires a valid admin token. An empty value becomes "*", and anything other than exactly
    /// "*" is wrapped in pipes. Slashes go back to backslashes in both the configuration and
    /// memory. Case is kept, because UserIsAuthor lowers both sides when it compares.
    /// </summary>
    private string SetAuthorsInfo(string hostName, string secToken, string authors)
    {
        if (!TokenIsValid(hostName, secToken)) return "You must be Logged-on in Admin Mode to change Administration Settings!  (Click next to Mode in Title Bar of Macro Manager)";
        if (string.IsNullOrEmpty(authors))
        {
            authors = "*";
        }
        else if (authors != "*")
        {
            if (!authors.EndsWith("|"))
            {
                authors = authors + "|";
            }
            if (!authors.StartsWith("|"))
            {
                authors = "|" + authors;
            }
        }
        //have to write AppSetting
        System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request.ApplicationPath);
        string cfgName = macroAuthorsPrefix + hostName;
        config.AppSettings.Settings.Remove(cfgName);
        config.AppSettings.Settings.Add(cfgName, authors.Replace('/', '\\'));
        CfgHelper.SaveAppSettings(config);
        macroAuthors[hostName] = authors.Replace('/', '\\');
        return "ok";
    }

    /// <summary>
    /// Calls GetSessionsFromCookie with its last argument true, discards the result and returns
    /// "ok".
    /// </summary>
    private string CloseUserSessions(System.Web.HttpRequest request)
    {
        string sessionServer;
        var sessions = SCWebSvc.GetSessionsFromCookie(this.Context, out sessionServer, true);
        return "ok";
    }


    /// <summary>
    /// When active session display is off, returns {"active":0,"msg":null}. Otherwise the output
    /// looks like
    /// {"active":2,"server":"S1","msg":null,"sessions":[{"hostName":"H1","cookieID":1},{"hostName":"H2","cookieID":2}]}.
    /// msg is filled only when the sessions belong to a cluster server other than this one.
    /// </summary>
    private string GetUserSessions(System.Web.HttpRequest request)
    {
        string msg = "";
        if (!SCWebSvc.displayActiveSessions)
        {
            return "{\"active\":0,\"msg\":null}";
        }
        StringBuilder sb = new StringBuilder();
        string sessionServer;
        var sessions = SCWebSvc.GetSessionsFromCookie(this.Context, out sessionServer,false);
        if (sessionServer != null && sessionServer != CfgHelper.clusterServerName)
        {
            msg = "You have one or more active sessions but they are on server \"" + sessionServer + "\" and you are connected to server \"" + CfgHelper.clusterServerName + "\".";
        }
        sb.Append("{\"active\":" + (sessions != null ? sessions.Count.ToString() : "0")); 
        sb.Append(",\"server\":" + HttpUtility.JavaScriptStringEncode(sessionServer, true));
        sb.Append(",\"msg\":" + (string.IsNullOrEmpty(msg) ? "null" : HttpUtility.JavaScriptStringEncode(msg, true)));
        sb.Append(",\"sessions\":[");
        if (sessions != null)
        {
            int sessNum = 1;
            bool first = false;
            foreach (string[] sess in sessions)
            {
                if (first)
                {
                    sb.Append(",");
                }
                else
                {
                    first = true;
                }
                // Only the first element of each session array is sent, and cookieID is the
                // 1-based position in the list.
                sb.Append("{\"hostName\":" + HttpUtility.JavaScriptStringEncode(sess[0], true) + ",\"cookieID\":" + sessNum.ToString() + "}");
                sessNum++;
            }
        }
        sb.Append("]}");


        return sb.ToString();
    }

    private string GetPrtFiles(System.Web.HttpRequest request, string sessionKey)
    {
        return SCWebSvc.GetXferJson(ValvoRa.HostConnection.GetSessionPrintFolder(SCWebSvc.GetSessionKey(request, sessionKey)),
                                    true, true, null, null, null, null);
    }


    private string GetLogonInfo(string hostName)
    {
        StringBuilder sb = new StringBuilder();
        bool first = false;
        try
        {
            HostInfo info = null;
            if (!HostInfo.hosts.TryGetValue(hostName.ToLower(), out info))
            {
                info = new HostInfo(hostName);
            }

            sb.Append("{\"status\":\"ok\",\"FindWhen\":\"");
            sb.Append(GetScnData(info.uidScreen));
            sb.Append("\",");
            sb.Append("\"ReadAt\":\"");
            if (info.uidGetter != null)
            {
                sb.Append(string.Format("@{0},{1},{2}", info.uidGetter.row, info.uidGetter.col, info.uidGetter.len));
            }
            sb.Append("\",");

            sb.Append("\"OKWhen\":[");
            if (info.uidOKs != null)
            {
                // first is reset before each array so neither array starts with a comma.
                first = false;
                foreach (var okScn in info.uidOKs)
                {
                    if (first)
                    {
                        sb.Append(",");
                    }
                    else
                    {
                        first = true;
                    }
                    sb.Append("\"" + GetScnData(okScn) + "\"");
                }
            }
            sb.Append("],");

            sb.Append("\"BadWhen\":[");
            if (info.uidBads != null)
            {
                first = false;
                foreach (var badScn in info.uidBads)
                {
                    if (first)
                    {
                        sb.Append(",");
                    }
                    else
                    {
                        first = true;
                    }
                    sb.Append("\"" + GetScnData(badScn) + "\"");
                }
            }
            sb.Append("]}");

        }
        catch (Exception ex)
        {
            Log("Exception", "GetLogonInfo for host: \"" + hostName + "\":" + ex.ToString());
            return "{\"status\":\"error\",\"message\":\"GetLogonInfo Exception for host '" + hostName + "':" + ex.Message + "\"}";
        }

        return sb.ToString();
    }

    /// <summary>
    /// Opens a HostConnection for the session key only to end a file transfer, and returns its
    /// result text. The finally block disconnects with "reserve" if the connection is up and
    /// swallows errors there, so they cannot replace the result.
    /// </summary>
    private string EndFileXfer(string sessionKey)
    {
        ValvoRa.HostConnection conn = null;
        string endRes = "unknown error";
        try
        {
            conn = new ValvoRa.HostConnection();
            conn.sessionKey = sessionKey;
            endRes = conn.endFileXfer();
        }
        catch (System.Exception ex)
        {
            endRes = "Exception during EndFileXfer = " + ex.Message;
        }
        finally
        {
            try
            {
                if (conn != null && conn.connected)
                {
                    conn.disconnect("reserve");
                }
            }
            catch (System.Exception)
            {
            }
        }
        return endRes;
    }

    /// <summary>
    /// Only the "receive" direction is handled; any other direction returns a message without
    /// connecting. A reply starting with "OK" is reported as started, and any other reply is passed
    /// back as is.
    /// </summary>
    private string Do3270Xfer(string sessionKey, string direction, string hostFName, string pcFName, string options)
    {
        ValvoRa.HostConnection conn = null;

        if (direction != "receive")
        {
            return "This method doesn't support anything but receive for 3270 transfers at this time.";
        }
        try
        {
            conn = new ValvoRa.HostConnection();
            conn.sessionKey = sessionKey;
            string xferRes = conn.receive3270File(hostFName, pcFName, options);
            if (!xferRes.StartsWith("OK"))
            {
                return xferRes;
            }
            else
            {
                return "3270 IND$FILE Receive started...";
            }

        }
        catch (System.Exception ex)
        {
            return "Exception " + ex.Message + " executing Receive3270";
        }
        finally
        {
            try
            {
                if (conn != null && conn.connected)
                {
                    conn.disconnect("reserve");
                }
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Checks the admin token, then hands the opened web configuration and all form values to
    /// HostInfo.SetHostInfo, whose text becomes the reply.
    /// </summary>
    private string SetLogonInfo(string hostName, string secToken, string findWhen, string idAt, string OKWhen, string OKWhen2, string OKWhen3, string BadWhen, string BadWhen2, string BadWhen3)
    {
        try
        {
            if (!TokenIsValid(hostName, secToken)) return "You must be Logged-on in Admin Mode to change Administration Settings!  (Click next to Mode in Title Bar of Macro Manager)";

            return HostInfo.SetHostInfo(WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request.ApplicationPath),
                                        hostName, findWhen, idAt, OKWhen, OKWhen2, OKWhen3, BadWhen, BadWhen2, BadWhen3);

        }
        catch (Exception ex)
        {
            Log("Exception", "SetLogonInfo for host: \"" + hostName + "\":" + ex.ToString());
            return "SetLogonInfo Exception for host '" + hostName + "':" + ex.Message;
        }
    }

    /// <summary>
    /// Needs both a valid admin token and the current password. It stores Encrypt(newPW) under
    /// "macroPW_for_&lt;host&gt;" and in macroPWs, so from then on ValidateHostPW accepts only the
    /// new password and no longer the startup constant.
    /// </summary>
    private string ResetPublicPW(string hostName, string secToken, string oldPW, string newPW)
    {
        try
        {
            if (!TokenIsValid(hostName, secToken)) return "You must be Logged-on in Admin Mode to change Administration Settings!  (Click next to Mode in Title Bar of Macro Manager)";

            if (!ValidateHostPW(hostName, oldPW)) return "ResetPublicPW: hostName and active PW do not match";
            string enPW = Encrypt(newPW);

            System.Configuration.Configuration config = WebConfigurationManager.OpenWebConfiguration(HttpContext.Current.Request.ApplicationPath);
            string cfgName = macroPWPrefix + hostName;
            config.AppSettings.Settings.Remove(cfgName);
            config.AppSettings.Settings.Add(cfgName, enPW);
            CfgHelper.SaveAppSettings(config);
            macroPWs[hostName] = enPW;
            return "ok";
        }
        catch (Exception ex)
        {
            Log("Exception", "ResetPublicPW for host: \"" + hostName + "\":" + ex.ToString());
            return "ResetPublicPW Exception for host \"" + hostName + "\":" + ex.Message;
        }
    }

    /// <summary>
    /// Write-only; it appends the charset, so "application/json" becomes "application/json;
    /// charset=utf-8".
    /// </summary>
    private string mimeType
    {
        set { Response.ContentType = String.Format("{0}; charset=utf-8", value); }
    }

    /// <summary>
    /// Write-only; it forces text/plain before writing, overriding any content type set earlier in
    /// the same action.
    /// </summary>
    private string returnText
    {
        set { mimeType = "text/plain"; Response.Write(value); }
    }

    protected bool LocalUser()
    {
        string userIP = Request.UserHostAddress;
        if (userIP != "127.0.0.1" && userIP != "::1")
        {
            Response.Write("{\"status\":\"error\",\"message\":\"This page can only be opened by a user logged on directly to the Privitec Viewer Server.\"}");
            return false;
        }
        return true;
    }

    /// <summary>
    /// pubFolder is the public macro folder under each host, pubUserID is the user ID given to
    /// public sessions, and invalidID is the user ID when a session has no user.
    /// </summary>
    private const string pubFolder = "__Public";
    private const string pubUserID = ".NET";
    private const string invalidID = "INVALID!";

    private const string startupPW = "CHANGE_ME_STARTUP_PASSWORD";

    /// <summary>
    /// Prefixes of appSettings keys; the host name follows, as in "macroPW_for_H1".
    /// </summary>
    private const string macroPWPrefix = "macroPW_for_";
    private const string macroWinSecPrefix = "windowsSec_for_";
    private const string macroAuthorsPrefix = "macroAuthors_for_";


    /// <summary>
    /// AES key and IV for Encrypt, sized for a 256-bit key and a 16-byte block, and shared
    /// statically by all requests.
    /// </summary>
    static byte[] key = new byte[32];
    static byte[] IV = new byte[16];
    /// <summary>
    /// Cache of screen recognition text per macro file path. It is a concurrent dictionary because
    /// parallel requests read and clear it.
    /// </summary>
    public static ConcurrentDictionary<string, string> recogStrings = null;

    /// <summary>
    /// Runs once per application domain before first use. It sets rootFolder, creates the folder if
    /// needed, and loads the three prefixed kinds of appSettings into the static dictionaries.
    /// Later set actions keep the configuration and these dictionaries in step without re-running
    /// this.
    /// </summary>
    static Macros_FlowMacros()
    {
        NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;
        rootFolder = SCWebSvc.macrosRootFolder;
        recogStrings = new ConcurrentDictionary<string, string>();
        winSecurityList = new Dictionary<string, bool>();
        if (!System.IO.Directory.Exists(rootFolder))
        {
            System.IO.Directory.CreateDirectory(rootFolder);
        }
        for (int i = 0; i < appSettings.Count; i++)
        {
            // This local key is the setting name; inside the loop it hides the static AES key
            // field.
            string key = appSettings.GetKey(i);
            if (key.StartsWith(macroWinSecPrefix))
            {
                GetWinSecuritySettings(key.Substring(macroWinSecPrefix.Length), appSettings.Get(i));
            }
            else if (key.StartsWith(macroPWPrefix))
            {
                // The password stays encrypted as stored, because ValidateHostPW compares
                // encrypted forms.
                macroPWs.Add(key.Substring(macroPWPrefix.Length), appSettings.Get(i));
            }
            else if (key.StartsWith(macroAuthorsPrefix))
            {
                string authors = appSettings.Get(i);
                // "|*|" is read as "*" (everyone). Other values are wrapped in pipes to match what
                // SetAuthorsInfo writes.
                if (authors == "|*|")
                {
                    authors = "*";
                }
                else if (authors != "*")
                {
                    if (!authors.StartsWith("|")) authors = "|" + authors;
                    if (!authors.EndsWith("|")) authors = authors + "|";
                }
                macroAuthors.Add(key.Substring(macroAuthorsPrefix.Length), authors);
            }
        }

    }

    /// <summary>
    /// Returns the cached snippet for the path, or reads it from the file and caches it. Two
    /// requests that miss at once may both read the file, and TryAdd keeps the first value stored.
    /// A missing or unreadable file caches "''" until ClearMacroRecogString removes it.
    /// </summary>
    public static string GetMacroRecogString(string macroPath)
    {
        string recog;
        if (recogStrings.TryGetValue(macroPath, out recog))
        {
            return recog;
        }
        recog = pullRecogFromfile(macroPath);
        recogStrings.TryAdd(macroPath, recog);
        return recog;
    }

    /// <summary>
    /// SaveMacro calls this before overwriting a macro, so the next listing reads the new file.
    /// </summary>
    public static void ClearMacroRecogString(string macroPath)
    {
        string recog;
        recogStrings.TryRemove(macroPath, out recog);
    }

    /// <summary>
    /// Extracts the ScreenRecogInfo object text from a macro file. For example,
    /// "ScreenRecogInfo={a:[1,2],b:3}" yields "{a:[1,2]}": the scan stops at the first ']' and a
    /// closing brace is added.
    /// </summary>
    private static string pullRecogFromfile(string macroPath)
    {
        try
        {
            using (StreamReader sr = new StreamReader(macroPath))
            {
                string content = sr.ReadToEnd();
                int pos = content.IndexOf("ScreenRecogInfo={");
                jsonGet jsonGet = jsonGet.scanOpenBrace;
                int beg = 0;
                
                if (pos != -1)
                {
                    // "ScreenRecogInfo=" is 16 characters long, so pos + 16 is the outer '{'. beg
                    // includes that brace, and the scan starts just after it.
                    beg = pos + 16;
                    for (int ix = pos + 17; ix < content.Length; ++ix)
                    {
                        char c = content[ix];
                        switch (jsonGet)
                        {
                            case jsonGet.scanOpenBrace:
                                if (c == '[') jsonGet = jsonGet.scanCloseBracket;
                                else if (c == '{') jsonGet = jsonGet.scanCloseBrace;
                                break;
                            case jsonGet.scanCloseBracket:
                                if (c == ']')
                                {
                                    // The outer object's closing brace is appended, because the
                                    // scan stops at the inner closer.
                                    return content.Substring(beg, ix + 1 - beg) + "}";
                                }
                                break;
                            case jsonGet.scanCloseBrace:
                                if (c == '}')
                                {
                                    return content.Substring(beg, ix + 1 - beg) + "}";
                                }
                                break;
                        }
                    }
                }
                // "''" is returned when the marker or the closer is missing, and also on a read
                // error.
                return "''";
            }
        }
        catch (Exception)
        {
            return "''";
        }
    }

    /// <summary>
    /// Combines a folder and a file name and throws if the resolved path leaves the folder. For
    /// example, folder "C:\M\H" with "..\x.macro" resolves to "C:\M\x.macro", which does not start
    /// with "C:\M\H\".
    /// </summary>
    private static string PathInFolder(string folder, string fileName)
    {
        string baseFull = Path.GetFullPath(folder);
        // The trailing separator stops a sibling such as "C:\M\H2" from passing as inside
        // "C:\M\H".
        if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            baseFull = baseFull + Path.DirectorySeparatorChar;
        }
        string full = Path.GetFullPath(Path.Combine(folder, fileName));
        // The comparison ignores case, to match Windows file names.
        if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
        {
            throw new UnauthorizedAccessException("File name \"" + fileName + "\" is not within its folder");
        }
        return full;
    }

    /// <summary>
    /// Short form: no recognition text, no design flag, and entries are not editable.
    /// </summary>
    private void CopyFilesToList(System.IO.FileInfo[] fiList, StringBuilder sb, bool pub, string ext, string pubFolder)
    {
        CopyFilesToList(fiList, sb, pub, ext, false, false, pubFolder);
    }

    private string GetRecogFromFile(string filepath)
    {
        return GetMacroRecogString(filepath);
    }


    /// <summary>
    /// Appends one JSON object per file, such as
    /// {"name":"Logon","timeStamp":"..","edit":true,"size":120,"pub":false,"pubFolder":"","hasDesign":true,"recog":{..}}.
    /// A comma is added whenever sb already holds text, so several calls can fill one array.
    /// </summary>
    private void CopyFilesToList(System.IO.FileInfo[] fiList, StringBuilder sb, bool pub, string ext, bool parseRecog, bool editable, string pubFolder)
    {
        if (pubFolder == null)
        {
            pubFolder = "";
        }
        foreach (System.IO.FileInfo fi in fiList)
        {
            string recog = "";
            if (sb.Length > 0)
            {
                sb.Append(",");
            }
            string name = fi.Name;
            string designBool = "false";
            if (parseRecog)
            {
                // The design flag and recog text are only gathered when parseRecog is set;
                // otherwise hasDesign is false and recog is left out.
                if (File.Exists(fi.FullName + ".design"))
                {
                    designBool = "true";
                }
                // The recognition text is inserted as the raw value, either object text or ''.
                recog = ",\"recog\":" + GetRecogFromFile(fi.FullName);
            }
            if (ext != null)
            {
                // The extension is cut at its first occurrence in the lower-cased name, so
                // "Logon.MACRO" lists as "Logon"; a null ext keeps the whole name.
                int pos = name.ToLower().IndexOf(ext);
                if (pos != -1)
                {
                    name = name.Substring(0, pos);
                }
            }
            sb.Append(string.Format("{{\"name\":\"{0}\",\"timeStamp\":\"{1}\",\"edit\":{2},\"size\":{3},\"pub\":{4},\"pubFolder\":\"{5}\",\"hasDesign\":{6}{7}}}",
                                     name,
                                     fi.LastWriteTime.ToShortDateString() + "-" + fi.LastWriteTime.ToShortTimeString(),
                                     editable ? "true" : "false",
                                     fi.Length,
                                     pub ? "true" : "false",
                                     pubFolder,
                                     designBool,
                                     recog
            ));
        }
    }

    /// <summary>
    /// Lists every file in the application's Macros\PlugIns\templates folder, or in a subfolder
    /// kept inside it by PathInFolder. Every entry is marked public with an empty pubFolder.
    /// </summary>
    private string GetTemplateList(string folder)
    {
        try
        {
            StringBuilder sb = new StringBuilder();
            string appPath = HttpContext.Current.Request.ApplicationPath;

            string fullPath = HttpContext.Current.Request.MapPath(appPath);
            if (!fullPath.EndsWith("\\")) fullPath = fullPath + "\\";

            DirectoryInfo dir = new DirectoryInfo(string.IsNullOrEmpty(folder) ? fullPath + "Macros\\PlugIns\\templates" : PathInFolder(fullPath + "Macros\\PlugIns\\templates", folder));
            FileInfo[] fiList = dir.GetFiles("*.*");
            CopyFilesToList(fiList, sb, true, null, null);
            return "{\"status\":\"ok\",\"files\":[" + sb.ToString() + "]}";
        }
        catch (Exception ex)
        {
            return "{\"status\":\"error\",\"message\":\"Exception during GetTemplateList: " + ex.Message + "\"}";
        }
    }

    /// <summary>
    /// Lists *.js files in rootFolder\JSExt\&lt;host&gt;, creating the folder if needed. ".js" is
    /// stripped from names, and the host name is reported as pubFolder.
    /// </summary>
    private string GetJSExtList(string hostName)
    {
        try
        {
            StringBuilder sb = new StringBuilder();
            string jsExtPath = GetJSExtFolder(hostName);
            DirectoryInfo dir = new DirectoryInfo(jsExtPath);
            FileInfo[] fiList = dir.GetFiles("*.js");
            CopyFilesToList(fiList, sb, true, ".js", hostName);
            return "{\"status\":\"ok\",\"files\":[" + sb.ToString() + "]}";
        }
        catch (Exception ex)
        {
            return "{\"status\":\"error\",\"message\":\"Exception during GetList: " + ex.Message + "\"}";
        }
    }

    /// <summary>
    /// Lists *.js files in the application's Macros\PlugIns folder, with ".js" stripped.
    /// </summary>
    private string GetPluginList()
    {
        try
        {
            StringBuilder sb = new StringBuilder();
            string appPath = HttpContext.Current.Request.ApplicationPath;

            string fullPath = HttpContext.Current.Request.MapPath(appPath);
            if (!fullPath.EndsWith("\\")) fullPath = fullPath + "\\";

            DirectoryInfo dir = new DirectoryInfo(fullPath + "Macros\\PlugIns");
            FileInfo[] fiList = dir.GetFiles("*.js");
            CopyFilesToList(fiList, sb, true, ".js", null);
            return "{\"status\":\"ok\",\"files\":[" + sb.ToString() + "]}";
        }
        catch (Exception ex)
        {
            return "{\"status\":\"error\",\"message\":\"Exception during GetList: " + ex.Message + "\"}";
        }
    }

    /// <summary>
    /// Reads the user's HotKeys.json. A missing or empty file gives "{}". The text is returned raw
    /// for embedding as a JSON value.
    /// </summary>
    private string GetHotKeys(string hostName, string userID)
    {
        string fname = Path.Combine(GetFolder(hostName, userID), "HotKeys.json");
        string hotKeys = "{}";
        if (File.Exists(fname))
        {
            using (StreamReader sr = new StreamReader(fname))
            {
                hotKeys = sr.ReadToEnd();
            }
        }
        if (string.IsNullOrEmpty(hotKeys))
        {
            hotKeys = "{}";
        }
        return hotKeys;
    }

    /// <summary>
    /// Builds {"status":"ok","hotKeys":{..},"files":[..]}, with hotKeys only when asked for.
    /// Entries are editable when the cached WinUserInfo says the user is an author, or else when
    /// UserIsAuthor agrees. MacroHost.CopyMacrosToList then appends further entries to the same
    /// array.
    /// </summary>
    private string GetListJSON(string hostName, string userID, string secToken, WinUserInfo userInfo, bool getHotKeys)
    {
        try
        {
            bool parseRecog = true;
            StringBuilder sb = new StringBuilder();
            DirectoryInfo dir = null;
            FileInfo[] fiList = null;
            bool editable = userInfo != null ? userInfo.IsAuthor : UserIsAuthor(hostName, userID, this, secToken); ;
            string hotKeysStr = getHotKeys ? ",\"hotKeys\":" + GetHotKeys(hostName, userID) : "";

            if (userInfo != null)
            {
                foreach (string folder in userInfo.folders)
                {
                    // An "everyone" group maps to the __Public folder; the user name and other
                    // groups each have their own folder under the host. Entries from any folder
                    // other than the user's own are marked public.
                    string subFolder = folder.ToLower() == "everyone" ? pubFolder : folder;
                    dir = new DirectoryInfo(GetFolder(hostName, subFolder));
                    fiList = dir.GetFiles("*.macro");
                    CopyFilesToList(fiList, sb, folder != userInfo.userName, ".macro", parseRecog, editable, subFolder);
                }
            }
            else
            {

                // Without Windows security, public macros are listed first, then the user's own
                // folder. The own folder is skipped for the public and invalid IDs, and its
                // entries get an empty pubFolder.
                dir = new DirectoryInfo(GetFolder(hostName, pubFolder));
                fiList = dir.GetFiles("*.macro");
                CopyFilesToList(fiList, sb, true, ".macro", parseRecog, editable, pubFolder);
                if (userID != pubUserID && userID != invalidID)
                {
                    string dirName = GetFolder(hostName, userID);
                    if (Directory.Exists(dirName))
                    {
                        dir = new DirectoryInfo(dirName);
                        fiList = dir.GetFiles("*.macro");
                        CopyFilesToList(fiList, sb, false, ".macro", parseRecog, editable, null);
                    }
                }
            }
            ZendeTia.MacroHost.CopyMacrosToList(hostName, sb, userInfo, userID);
            return "{\"status\":\"ok\"" + hotKeysStr + ",\"files\":[" + sb.ToString() + "]}";
        }
        catch (Exception ex)
        {
            return "{\"status\":\"error\",\"message\":\"Exception during GetList: " + ex.Message + "\"}";
        }
    }

    /// <summary>
    /// Resolves the session key to a user and host; hostName is filled by GetSessionUser. It
    /// returns true with userInfo set when Windows security applies, true with userInfo null for
    /// plain session users, or false. It never throws, because exceptions are logged and turned
    /// into false.
    /// </summary>
    private bool ValidateUser(string sessionKey, ref string userID, ref string hostName, out WinUserInfo userInfo)
    {
        bool ok = true;
        try
        {
            string info = null;
            bool winSecOn = false;
            if (sessionKey == "test")
            {
                userID = "TestUser";
                hostName = "TestHost";
            }
            else if (sessionKey != null)
            {
                info = ValvoRa.HostConnection.GetSessionUser(sessionKey, ref hostName);
                // A session user containing "." or ":" is treated as the public user.
                if (info.Contains(".") || info.Contains(":"))
                {
                    info = pubUserID;
                }
                // A host with no Windows security entry leaves winSecOn false.
                winSecurityList.TryGetValue(hostName, out winSecOn);
            }

            if (winSecOn)
            {   //windows security on!
                userInfo = null;
                // A WinUserInfo already cached for this host and user is reused without checking
                // the Windows identity again.
                if (info != null && info != pubUserID)
                {
                    userInfo = WinUserInfo.GetUserInfo(hostName, info);
                    if (userInfo != null)
                    {
                        userID = userInfo.userName;
                        return ok;
                    }
                }
                if (userInfo != null)
                {
                    return ok;
                }
                // Otherwise the Windows identity of the HTTP request is used to rebuild the user's
                // details.
                WindowsIdentity id = HttpContext.Current.User.Identity as WindowsIdentity;
                if (id != null)
                {
                    bool hostValid = false;
                    string userName;
                    var userFolders = GetUserWinFolders(id, hostName, out userName, out hostValid);
                    if (userName != null)
                    {
                        // WinUserInfo.CleanUser is called for the user name before a new entry is
                        // built, and that name replaces the session's user.
                        WinUserInfo.CleanUser(hostName, userName);
                        info = userName;
                    }
                    // The user needs at least one allowed group and a successful SetSessionUser;
                    // failing either returns false with userInfo null.
                    if (hostValid)
                    {
                        if (ValvoRa.HostConnection.SetSessionUser(sessionKey, info))
                        { //Session is really there! and WinID is valid for this host
                            bool adminUser = false;
                            bool userIsAuthor= UserIsAuthor(hostName, info, this, null, userFolders);
                            string  admins = null;
                            if (winSecAdmins.TryGetValue(hostName, out admins))
                            {
                                // The user is an admin when their lower-cased name appears between
                                // pipes, so "DOM\Bob" matches "|dom\bob|ann|". Admins get a token
                                // at once and do not need AdminLogon.
                                adminUser = admins.Contains("|" + info.ToLower() + "|");
                            }
                            string secToken = adminUser ? GetUserToken(hostName) : "";
                            userID = info;
                            userInfo = new WinUserInfo(hostName,  info, adminUser, secToken ,userIsAuthor, sessionKey, userFolders);
                            WinUserInfo.AddUserInfo(userInfo);
                            return ok;
                        }
                    }
                }
                return false;
            }
            else
            {
                userInfo = null;
                // A session with no user fails validation, and userID becomes invalidID.
                if (info == null)
                {
                    ok = false;
                    userID = invalidID;
                    return ok;
                }
                else if (info == pubUserID || info.StartsWith("?"))
                {
                    userID = pubUserID;
                    return ok;
                }
                // A user ID with an underscore that does not start with a digit keeps only the
                // part before it: "JSMITH_2" becomes "JSMITH", while "7_ABC" is kept whole.
                int ix = info.IndexOf('_');
                if (ix != -1 && !char.IsDigit(info[0]))
                {
                    userID = info.Substring(0, ix);
                    return ok;
                }
                else
                {
                    userID = info;
                    return ok;
                }
            }
        }
        catch (System.Exception ex)
        {
            // On an exception, the marker values "!" and "unknown" replace the user and host.
            userID = "!";
            hostName = "unknown";
            userInfo = null;
            Log("Exception-ValidateUser", ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// When a host has no author list, or its list is "*", every user is an author. A non-null
    /// secToken decides alone: authorship then means a valid admin token, and the lists are
    /// ignored. Otherwise the user name and then each group are looked for between pipes, ignoring
    /// case. For example, with "|dom\ann|dom\devs|", user "DOM\Bob" in group "DOM\Devs" is an
    /// author.
    /// </summary>
    private static bool UserIsAuthor(string hostName, string userID, Macros_FlowMacros caller, string secToken, List<string> userGroups=null )
    {   
        string authors;
        bool isAuthor = true;
        if (!macroAuthors.TryGetValue(hostName, out authors))
        {
            authors = "*";
        }
        if (authors != "*")
        {
            if (secToken != null)
            {
                isAuthor = caller.TokenIsValid(hostName, secToken);
            }
            else
            {
                authors = authors.ToLower();
                isAuthor = authors.Contains("|" + userID.ToLower() + "|");
                if (!isAuthor&& userGroups != null)
                {   
                    foreach (string group  in userGroups) //user is author if in any of his groups
                    {
                        isAuthor = authors.Contains("|" + group.ToLower() + "|");
                        if (isAuthor) break;
                    }
                }
            }
        }
        return isAuthor;
    }
    /// <summary>
    /// Renames a macro and its .design companion in the same folder. Public macros need an admin
    /// token and are located through GetPublicFolder, so a macro found in a group folder is renamed
    /// there. Both names are kept inside the folder. A missing macro is reported only after the
    /// design file was tried. If the target name already exists, MoveTo throws, and the exception
    /// message is returned.
    /// </summary>
    private string RenameMacro(string hostName, string userID, WinUserInfo userInfo, string name, string newNameIn, string pub, string secToken)
    {
        string fullName = "";
        string newName = "";
        try
        {
            bool notFound = false;
            bool IsPub;
            string errRes = PubFolderError(hostName, pub, userID, secToken, out IsPub);
            if (errRes != null) return errRes;

            string dir = IsPub ? GetPublicFolder(hostName, name + ".macro", userInfo) : GetFolder(hostName, userID);
            fullName = PathInFolder(dir, name + ".macro");
            newName = PathInFolder(dir, newNameIn + ".macro");
            FileInfo fi = new FileInfo(fullName);
            if (fi.Exists)
            {
                fi.MoveTo(newName);
            }
            else
            {
                notFound = true;
            }
            fullName = fullName + ".design";
            newName = newName + ".design";
            fi = new FileInfo(fullName);
            if (fi.Exists)
            {
                fi.MoveTo(newName);
            }
            if (notFound)
            {

                return "Macro Rename: \"" + fullName + "\" Not Found!";
            }
        }
        catch (Exception ex)
        {
            Log("Exception", "Macro Rename: \"" + fullName + "\":" + ex.ToString());
            return "Macro Rename Exception for \"" + fullName + "\":" + ex.Message;
        }
        return "ok";
    }

    /// <summary>
    /// Deletes a macro and its .design companion, found the same way as in RenameMacro. A missing
    /// macro file is reported after the design file was handled.
    /// </summary>
    private string DeleteMacro(string hostName, string userID, WinUserInfo userInfo, string name, string pub, string secToken)
    {
        string fullName = "";
        try
        {
            bool notFound = false;
            bool IsPub;
            string errRes = PubFolderError(hostName, pub, userID, secToken, out IsPub);
            if (errRes != null) return errRes;
            string macroFName = name + ".macro";
            string dir = IsPub ? GetPublicFolder(hostName, macroFName,userInfo) : GetFolder(hostName, userID);
            fullName = PathInFolder(dir, macroFName);
            FileInfo fi = new FileInfo(fullName);
            if (fi.Exists)
            {
                fi.Delete();
            }
            else
            {
                notFound = true;
            }
            fullName = fullName + ".design";
            fi = new FileInfo(fullName);
            if (fi.Exists)
            {
                fi.Delete();
            }
            if (notFound)
            {

                return "Macro Delete: \"" + fullName + "\" Not Found!";
            }
        }
        catch (Exception ex)
        {
            Log("Exception", "Macro Rename: \"" + fullName + "\":" + ex.ToString());
            return "Macro Rename Exception for \"" + fullName + "\":" + ex.Message;
        }
        return "ok";
    }

    /// <summary>
    /// Overwrites the user's HotKeys.json with the posted text; returns "ok" or the exception
    /// message.
    /// </summary>
    private string SaveHotKeys(string hostName, string userID, string hotKeys)
    {
        try
        {
            using (StreamWriter sw = new StreamWriter(Path.Combine(GetFolder(hostName, userID), "HotKeys.json")))
            {
                sw.Write(hotKeys);
            }
        }
        catch (Exception ex)
        {
            Log("Exception", ex.ToString());
            return ex.Message;
        }
        return "ok";
    }

    /// <summary>
    /// Writes a macro to the __Public folder, which needs an admin token, or else to the user's
    /// folder. Public saves go to __Public even when GetPublicFolder would find the macro in a
    /// group folder. The cached recognition text is cleared first. The design is written only when
    /// one is sent, so an existing .design file is otherwise left as it was.
    /// </summary>
    private string SaveMacro(string hostName, string userID, WinUserInfo userInfo, string name, string pub, string secToken, string macro, string design)
    {
        try
        {
            bool IsPub;
            string errRes = PubFolderError(hostName, pub, userID, secToken, out IsPub);
            if (errRes != null) return errRes;
            string folder = IsPub ? pubFolder : userID;

            string macroPath = PathInFolder(GetFolder(hostName, folder), name + ".macro");
            Macros_FlowMacros.ClearMacroRecogString(macroPath);
            using (StreamWriter sw = new StreamWriter(macroPath))
            {
                sw.Write(macro);
            }
            if (!string.IsNullOrEmpty(design))
            {
                using (StreamWriter sw = new StreamWriter(PathInFolder(GetFolder(hostName, folder), name + ".macro.design")))
                {
                    sw.Write(design);
                }
            }
        }
        catch (Exception ex)
        {
            Log("Exception", ex.ToString());
            return ex.Message;
        }
        return "ok";
    }

    /// <summary>
    /// pub equal to "true" in any case marks the request as public, which needs a valid admin
    /// token. It returns the refusal text, or null when the request may go on.
    /// </summary>
    private string PubFolderError(string hostName, string pub, string userID, string secToken, out bool IsPub)
    {
        IsPub = pub.ToLower() == "true";
        if (IsPub)
        {
            if (!TokenIsValid(hostName, secToken))
            {
                return "You must be Logged-on in Admin Mode to author or edit a public macro!  (Click next to Mode in Title Bar of Macro Manager)";
            }
        }
        return null;
    }

    /// <summary>
    /// Looks for the file first in FieldLists\&lt;host&gt; and then in FieldLists. JSON files are
    /// returned as they are; csv and xml files become {"list":[{"value":"..","text":".."}]}.
    /// </summary>
    private string GetFieldList(string fileName, string ext, string hostName, bool hasHeaders)
    {
        StringBuilder sb = null;
        try
        {
            string baseFolder = Path.Combine(rootFolder, "FieldLists");
            string fullName = PathInFolder(Path.Combine(baseFolder, hostName), fileName);
            bool first = false;
            if (!File.Exists(fullName))
            {
                fullName = PathInFolder(baseFolder, fileName);
            }
            if (!File.Exists(fullName))
            {
                return "{\"status\":\"error\",\"message\":\"" + string.Format("File {0} not found in any Lists folder", fileName) + "\"}";
            }

            switch (ext)
            {
                case "json":
                    using (StreamReader sr = new StreamReader(fullName))
                    {
                        return sr.ReadToEnd();
                    }

                case "csv":
                    sb = new StringBuilder();
                    sb.Append("{\"list\":[");
                    using (StreamReader sr = new StreamReader(fullName))
                    {
                        while (!sr.EndOfStream)
                        {
                            string inrecord = sr.ReadLine().Trim();
                            string value = null;
                            string text = null;
                            // With headers, only the first line is dropped; the flag is then
                            // cleared for the rest of the file.
                            if (hasHeaders)
                            {
                                hasHeaders = false;
                            }
                            else
                            {
                                // States of the parser: 0 start of value, 1 inside a quoted value,
                                // 2 unquoted value up to a comma, 3 after a quoted value waiting
                                // for a comma, 4 skipping blanks before the text, 5 inside quoted
                                // text, 9 done. For example, "\"01\",Red" gives value 01 and text
                                // Red, and "02, 'Blue'" gives 02 and Blue.
                                int state = 0;
                                int from = 0;
                                int to = 0;
                                char delim = '\0';
                                for (int ix = 0; ix < inrecord.Length && state < 9; ++ix)
                                {
                                    char c = inrecord[ix];
                                    switch (state)
                                    {
                                        case 0: if (c == '"' || c == '\'')
                                            {
                                                state = 1;
                                                delim = c;
                                                from = ix + 1;
                                            }
                                            else
                                            {
                                                from = ix;
                                                state = 2;
                                            }
                                            break;
                                        case 1: if (c == delim)
                                            {
                                                value = inrecord.Substring(from, ix - from);
                                                state = 3;
                                            }
                                            break;
                                        case 2: if (c == ',')
                                            {
                                                value = inrecord.Substring(from, ix - from).Trim();
                                                state = 4;
                                            }
                                            break;
                                        case 3: if (c == ',')
                                            {
                                                state = 4;
                                            }
                                            break;
                                        case 4: if (c > ' ')
                                            {
                                                if (c == '"' || c == '\'')
                                                {
                                                    state = 5;
                                                    delim = c;
                                                    to = ix + 1;
                                                }
                                                else
                                                {
                                                    // Unquoted text takes the rest of the line, commas
                                                    // included: "1,Red, bright" gives text "Red,
                                                    // bright".
                                                    text = inrecord.Substring(ix);
                                                    state = 9;
                                                }
                                            }
                                            break;
                                        case 5: if (c == delim)
                                            {
                                                text = inrecord.Substring(to, ix - to);
                                                state = 9;
                                            }
                                            break;
                                    }
                                }

                                // A blank line, or one with no comma, leaves value and text null,
                                // and they are written as empty strings.
                                if (first)
                                {
                                    sb.Append(",");
                                }
                                else
                                {
                                    first = true;
                                }

                                sb.Append("{\"value\":\"" + value + "\",\"text\":\"" + text + "\"}");
                            }
                        }
                    }
                    sb.Append("]}");
                    break;

                case "xml":
                    sb = new StringBuilder();
                    sb.Append("{\"list\":[");
                    XDocument doc = XDocument.Load(fullName);
                    // The root must be <list>. Every descendant, at any depth, becomes an entry
                    // and needs a "value" attribute; a missing attribute throws, and the whole
                    // call returns error JSON.
                    XElement root = doc.Element("list");
                    var items = root.Descendants();
                    foreach (var item in items)
                    {
                        if (first)
                        {
                            sb.Append(",");
                        }
                        else
                        {
                            first = true;
                        }
                        sb.Append("{\"value\":\"" + item.Attribute("value").Value + "\",\"text\":\"" + item.Value + "\"}");
                    }
                    sb.Append("]}");
                    break;

                default:
                    return "{\"status\":\"error\",\"message\":\"" + string.Format("GetFieldList -- File Extension {0} not a known type for list conversion", ext) + "\"}";
            }

            return sb.ToString();
        }
        catch (Exception ex)
        {
            Log("Exception", "GetFieldList--" + ex.ToString());
            // Backslashes and double quotes in the message are replaced so the JSON string value
            // stays valid.
            return "{\"status\":\"error\",\"message\":\"Exception during GetFieldList: " + ex.Message.Replace('\\','/').Replace('"', '\'') + "\"}";
        }
    }

    /// <summary>
    /// Returns the host's public FldDefs.json as is, or error JSON when it does not exist.
    /// </summary>
    private string GetFldUpgs(string hostName)
    {
        try
        {
            string sqlPath = GetFolder(hostName, pubFolder) + "\\FldDefs.json";
            if (File.Exists(sqlPath))
            {
                using (StreamReader sr = new StreamReader(sqlPath))
                {
                    return sr.ReadToEnd();
                }    
            }
            return "{\"status\":\"error\",\"message\":\"No FldDefs.json exists for host " + hostName + "\"}";
        }
        catch (Exception ex)
        {
            Log("Exception", "GetFldUpgs--" + ex.ToString());
            return "{\"status\":\"error\",\"message\":\"Exception during GetFldUpgs: " + ex.Message.Replace('\\', '/').Replace('"', '\'') + "\"}";
        }
    }

    /// <summary>
    /// pub must be exactly "true" here, unlike the case-blind test in PubFolderError. Public
    /// designs are located through GetPublicFolder, and failures return error JSON.
    /// </summary>
    private string GetDesign(string hostName, string userID, WinUserInfo userInfo, string name, string pub, string lockPW)
    {
        try
        {
            string fname = name + ".macro.design";
            string dir = pub == "true" ? GetPublicFolder(hostName, fname, userInfo) : GetFolder(hostName, userID);
            using (StreamReader sr = new StreamReader(PathInFolder(dir, fname)))
            {
                return sr.ReadToEnd();
            }
        }
        catch (Exception ex)
        {
            Log("Exception", ex.ToString());
            return "{\"status\":\"error\",\"message\":\"Exception during GetDesign: " + ex.Message + "\"}";
        }
    }

    /// <summary>
    /// Wraps MacroHost.StartMacro and reports the status enum name and message as JSON. An
    /// exception becomes the error status with the exception message.
    /// </summary>
    private string RunMacro(string sessionKey, string hostName, string userID, WinUserInfo userInfo, string name, string pub)
    {
        string res;
        ZendeTia.MacroStatusEnum macroStatus;
        try
        {
            macroStatus = ZendeTia.MacroHost.StartMacro(sessionKey, name, hostName, userID, userInfo, out res);
        }
        catch (Exception ex)
        {
            Log("Exception", ex.ToString());
            res = "Exception: " + ex.Message;
            macroStatus = ZendeTia.MacroStatusEnum.error;
        }
        return "{\"status\":\"" + macroStatus.ToString() + "\",\"message\":\"" + res + "\"}";

    }

    /// <summary>
    /// A successful response is passed back untouched; error JSON is built only when an exception
    /// occurs.
    /// </summary>
    private string MacroResp(string sessionKey)
    {
        string res;
        ZendeTia.MacroStatusEnum macroStatus;
        try
        {
            res = ZendeTia.MacroHost.ClientMacroResponse(sessionKey, this.Context);
        }
        catch (Exception ex)
        {
            Log("Exception", ex.ToString());
            res = "Exception: " + ex.Message;
            macroStatus = ZendeTia.MacroStatusEnum.error;
            return "{\"status\":\"" + macroStatus.ToString() + "\",\"message\":\"" + res + "\"}";
        }
        return res;

    }

    /// <summary>
    /// The macro is served as JavaScript, so a failure returns an alert call. Single quotes in the
    /// message become double quotes and backslashes become slashes, keeping the single-quoted
    /// literal intact.
    /// </summary>
    private string GetMacro(string hostName, string userID, WinUserInfo userInfo, string name, string pub, string lockPW)
    {
        try
        {
            string fname = name + ".macro";
            string dir = pub == "true" ? GetPublicFolder(hostName, fname, userInfo) : GetFolder(hostName, userID);
            using (StreamReader sr = new StreamReader(PathInFolder(dir, fname)))
            {
                return sr.ReadToEnd();
            }
        }
        catch (Exception ex)
        {
            Log("Exception", ex.ToString());
            return "alert('Macro " + name + " not found or other exception loading it! (" + ex.Message.Replace('\'', '"').Replace("\\", "/") + ")')";
        }
    }

    /// <summary>
    /// Reads &lt;name&gt;.js from rootFolder\&lt;host&gt;\JSExt, or from the named folder under the
    /// host; failures return a JavaScript alert.
    /// </summary>
    private string GetJSExt(string hostName, string jsName, string extFolder)
    {
        try
        {
            string folder = GetFolder(hostName, extFolder == null ? "JSExt" : extFolder);
            using (StreamReader sr = new StreamReader(PathInFolder(folder, jsName + ".js")))
            {
                return sr.ReadToEnd();
            }
        }
        catch (Exception ex)
        {
            Log("Exception", ex.ToString());
            return "alert('JS Extension " + jsName + " not found or other exception loading it! (" + ex.Message.Replace('\'', '"').Replace("\\", "/") + ")')";
        }
    }
    
    /// <summary>
    /// Writes one file per call into rootFolder\Logs, named by prefix and 12-hour time. For
    /// example, "Exception" at 14:05:09.123 gives "Exception02_05_09_123.log". Any failure is
    /// ignored, so logging cannot break a request.
    /// </summary>
    private void Log(string when,string text)
    {
        try
        {
            string logName = String.Format("{0}{1,-12:hh_mm_ss_fff}.log", when, DateTime.Now);
            using (StreamWriter sw = new StreamWriter(GetFolder(null, "Logs") + "\\" + logName))
            {
                sw.Write(text);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Builds rootFolder\JSExt\&lt;host&gt;, or rootFolder\JSExt when host is null, and creates it
    /// if missing.
    /// </summary>
    private string GetJSExtFolder(string hostName)
    {
        string jsExtPath = Path.Combine(rootFolder, "JSExt");
        if (hostName != null)
        {
            jsExtPath = Path.Combine(jsExtPath, hostName);
        }
        if (!Directory.Exists(jsExtPath))
        {
            Directory.CreateDirectory(jsExtPath);

        }
        return jsExtPath;
    }

    /// <summary>
    /// Looks first in the host's __Public folder and stops there when there is no WinUserInfo or
    /// the file exists. Otherwise it tries each of the user's group folders in order, and falls
    /// back to __Public when none holds the file.
    /// </summary>
    private string GetPublicFolder(string hostName, string macroName, WinUserInfo userInfo)
    {
        string folder = GetFolder(hostName, pubFolder);
        if (userInfo == null || File.Exists(Path.Combine(folder, macroName)))
        {
            return folder;
        }
        foreach (string subfolder in userInfo.folders)
        {
            if (subfolder != userInfo.userName) //don't recheck our own here since we've already done that
            {
                folder = GetFolder(hostName, subfolder);
                if (File.Exists(Path.Combine(folder, macroName)))
                {
                    return folder;
                }
            }
        }
        return GetFolder(hostName, pubFolder);

    }

    /// <summary>
    /// Builds rootFolder\&lt;host&gt;\&lt;user&gt; and creates it if missing. "bob@corp" maps to
    /// corp\bob, and slashes become backslashes, so "DOM/bob" is the nested folder DOM\bob. A null
    /// host gives rootFolder\&lt;user&gt;.
    /// </summary>
    private string GetFolder(string hostName, string userID)
    {
        string folder = rootFolder + (hostName == null ? "" : "\\" + hostName) + "\\";
        if (userID.Contains("@"))
        {
            string[] parts = userID.Split(new char[] { '@' });
            folder = folder + parts[1] + "\\" + parts[0];
        }
        else
        {

            folder = folder + userID.Replace('/', '\\');
        }

        if (!Directory.Exists(folder))
        {
            Directory.CreateDirectory(folder);
        }
        return folder;
    }

    private void SetUpHtml()
    {
        SetUpResponse("text", "html");
    }
    private void SetUpText()
    {
        SetUpResponse("text", "plain");
    }
    private void SetUpXML()
    {
        SetUpResponse("text", "xml");
    }
    private void SetUpJSON()
    {
        SetUpResponse("application", "json");
    }
    private void SetUpJScript()
    {
        SetUpResponse("application", "javascript");
    }
    /// <summary>
    /// Builds a type such as "application/json" and sets it through mimeType, which adds the
    /// charset.
    /// </summary>
    private void SetUpResponse(string app, string type)
    {
        mimeType = String.Format("{0}/{1}", app, type);
    }

    /// <summary>
    /// Handles each request: resolve the session, run the handler for the action, and write its
    /// result. Actions that touch user macros check userValid. Admin changes check secToken inside
    /// their handlers, and getWebConfig and setWebConfig require a local user.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // Clears anything already buffered, so only the handler's output is sent.
        Response.Clear();

        Response.CacheControl = "no-cache";
        try
        {

            //OK! userID, hostName and action are paramaters for all functions...
            string action = Request.QueryString["action"];    //to be executed, of course...


            string userID = null;
            string hostName = null;
            string sessionKey = SCWebSvc.GetSessionKey(Request, null);
            string secToken = HttpUtility.UrlDecode(Request.QueryString["secToken"]);

            WinUserInfo userInfo = null;
            bool userValid = false;
            try
            {
                // A missing or "undefined" session key skips validation, leaving userValid false
                // and userID and hostName null.
                if (sessionKey != null && sessionKey != "undefined")
                {
                    userValid = ValidateUser(sessionKey, ref userID, ref hostName, out userInfo);
                }
            }
            catch (Exception)
            { }  //just allow page to be opened!

            switch (action)
            {
                case "closeSession":
                    string buf = "";
                    SetUpHtml();
                    try
                    {
                        string closeKey = Request.QueryString["closeKey"];
                        buf += "key=" + closeKey;
                        SCWebSvc.TermClose(closeKey);
                    }
                    catch (Exception ex)
                    {
                        buf += "Exception ex=" + ex.ToString();
                    }
                    Response.Write("<html><head><title>Closing Session</title>");
                    // The returned page closes its own window after one millisecond.
                    Response.Write("<script type=\"text/javascript\">window.setTimeout(function(){window.close()},1);</script>");
                    Response.Write("<body>Closing open session...</body></html>");
                    break;

                case "getFieldList":
                    string fileName = Request.QueryString.Get("fname");
                    // The extension is lower-cased and loses its dot, so "Colors.CSV" becomes
                    // "csv".
                    string ext = Path.GetExtension(fileName).ToLower().Substring(1);
                    string xferFlds = Request.QueryString["hasHeaders"];
                    bool hasXferBool = (xferFlds == "yes");
                    SetUpJSON();
                    Response.Write(GetFieldList(fileName, ext, hostName, hasXferBool));
                    break;

                case "xfer3270":
                    SetUpText();
                    Response.Write(Do3270Xfer(sessionKey,
                                              Request.QueryString["dir"],
                                              Request.QueryString["hostFName"],
                                              Request.QueryString["pcFName"],
                                              Uri.UnescapeDataString(Request.QueryString["opts"])));
                    break;

                case "endxfer":
                    SetUpText();
                    Response.Write(EndFileXfer(sessionKey));
                    break;

                case "getPrtFiles":
                    SetUpJSON();
                    Response.Write(GetPrtFiles(Request, sessionKey));
                    break;

                case "CloseUserSessions":
                    SetUpText();
                    Response.Write(CloseUserSessions(Request));
                    break;

                case "getUserSessions":
                    SetUpJSON();
                    Response.Write(GetUserSessions(Request));
                    break;

                case "getWebConfig":
                    SetUpJSON();
                    if (!LocalUser()) break;
                    var stream = CfgHelper.GetCfgJSON(Request, Server);
                    Response.Write(stream.ReadToEnd());
                    break;

                case "setWebConfig":
                    SetUpJSON();
                    if (!LocalUser()) break;
                    var stream2 = CfgHelper.SetCfgJSON(Request.InputStream, Request, Server);
                    Response.Write(stream2.ReadToEnd());
                    break;

                case "getuserinfo":
                    SetUpText();
                    WindowsIdentity id = HttpContext.Current.User.Identity as WindowsIdentity;
                    if (id != null)
                    {
                        StringBuilder sb = new StringBuilder();
                        bool hostValid;
                        string userName;
                        // A null host means no group filter, so every translated group is listed.
                        var userFolders = GetUserWinFolders(id, null, out userName, out hostValid);
                        foreach (string folder in userFolders)
                        {
                            sb.Append(folder + "\r\n");
                        }
                        // The reply is the account domain SID followed by one folder name per
                        // line.
                        returnText = id.User.AccountDomainSid.ToString() + "\r\n" + sb.ToString();
                    }
                    else
                    {
                        returnText = "No Win ID!";
                    }
                    break;

                case "gettemplates":
                    SetUpJSON();
                    Response.Write(GetTemplateList(Request.QueryString["folder"]));
                    break;

                case "getplugins":
                    SetUpJSON();
                    Response.Write(GetPluginList());
                    break;

                case "getjsext":
                    SetUpJSON();
                    Response.Write(GetJSExtList(hostName));
                    break;

                case "getx509thumbprints":
                    SetUpJSON();
                    Response.Write(GetX509Thumbprints(Request.Form["manifestURL"]));
                    break;

                case "getauthorinfo":
                    SetUpJSON();
                    Response.Write(GetAuthorsInfo(hostName));
                    break;

                case "setauthorinfo":
                    SetUpText();
                    Response.Write(SetAuthorsInfo(hostName, secToken, HttpUtility.UrlDecode(Request.QueryString["authors"])));
                    break;

                case "getadmininfo":
                    SetUpJSON();
                    Response.Write(GetWinAdminsInfo(hostName));
                    break;

                case "setadmininfo":
                    SetUpText();
                    Response.Write(SetWinAdminsInfo(hostName, secToken, HttpUtility.UrlDecode(Request.QueryString["admins"])));
                    break;

                case "getlogoninfo":
                    SetUpJSON();
                    Response.Write(GetLogonInfo(hostName));
                    break;

                case "setlogoninfo":
                    SetUpText();
                    Response.Write(SetLogonInfo(hostName, secToken, Request.Form["findWhen"], Request.Form["idAt"], Request.Form["OKWhen"], Request.Form["OKWhen2"], Request.Form["OKWhen3"],
                                                Request.Form["BadWhen"], Request.Form["BadWhen2"], Request.Form["BadWhen3"]));
                    break;

                case "getuser":
                    SetUpJSON();
                    if (userValid)
                    {
                        if (userInfo != null)
                        {
                            Response.Write("{\"status\":\"ok\",\"winSec\":true,\"userID\":\"" + userInfo.userName.Replace('\\', '/') + "\",\"hostName\":\"" + userInfo.hostName + "\",\"IsAuthor\":" + (userInfo.IsAuthor ? "true" : "false") + ",\"IsAdmin\":" + (userInfo.IsAdmin ? "true" : "false") + ",\"secToken\":\"" + userInfo.secToken + "\"}");
                        }
                        else
                        {
                            Response.Write("{\"status\":\"ok\",\"userID\":\"" + userID.Replace('\\', '/') + "\",\"hostName\":\"" + hostName + "\",\"IsAuthor\":" + (UserIsAuthor(hostName, userID, this, secToken) ? "true" : "false") + "}");
                        }
                    }
                    else
                    {
                        Response.Write("{\"status\":\"error\",\"message\":\"SessionKey incorrect-no Active Session with key " + sessionKey + "\"}");
                    }
                    break;

                case "macroResp":
                    SetUpJSON();
                    if (userValid)
                    {
                        Response.Write(MacroResp(sessionKey));
                    }
                    else
                    {
                        Response.Write("alert('Run Macro SessionKey incorrect for User: " + userID + "');");
                    }
                    break;

                case "runMacro":
                    SetUpJSON();
                    if (userValid)
                    {
                        Response.Write(RunMacro(sessionKey, hostName, userID, userInfo, Request.QueryString["name"], Request.QueryString["pub"]));
                    }
                    else
                    {
                        Response.Write("alert('Run Macro SessionKey incorrect for User: " + userID + "');");
                    }
                    break;

                case "getText":
                    SetUpJScript();
                    if (userValid)
                    {
                        Response.Write(GetMacro(hostName, userID, userInfo, Request.QueryString["name"], Request.QueryString["pub"], Request.QueryString["lockPW"]));
                    }
                    else
                    {
                        Response.Write("alert('Get Macro SessionKey incorrect for User: " + userID + "');");
                    }
                    break;
                case "getFldUpgs":
                    SetUpJSON();
                    Response.Write(GetFldUpgs(hostName));
                    break;
                case "getDesign":
                    SetUpJSON();
                    if (userValid)
                    {
                        Response.Write(GetDesign(hostName, userID, userInfo, Request.QueryString["name"], Request.QueryString["pub"], Request.QueryString["lockPW"]));
                    }
                    else
                    {
                        Response.Write("{\"status\":\"error\",\"message\":\"GetDesign SessionKey incorrect for User: " + userID + "\"}");
                    }
                    break;

                case "rename":
                    SetUpText();
                    if (userValid)
                    {
                        string name = Request.QueryString["name"];
                        returnText = RenameMacro(hostName, userID, userInfo, name, Request.QueryString["newName"], Request.QueryString["pub"], secToken);
                    }
                    else
                    {
                        returnText = "SessionKey incorrect for Rename Macro Request";
                    }
                    break;

                case "delete":
                    SetUpText();
                    if (userValid)
                    {
                        string name = Request.QueryString["name"];
                        returnText = DeleteMacro(hostName, userID, userInfo, name, Request.QueryString["pub"], secToken);
                    }
                    else
                    {
                        returnText = "SessionKey incorrect for Delete Macro Request";
                    }
                    break;

                case "AdminLogon":
                    SetUpJSON();
                    // The password is checked against the host resolved from the session.
                    string adminToken = AdminLogin(hostName, Request.QueryString["adminPW"]);
                    if (adminToken != null)
                    {
                        Response.Write("{\"status\":\"ok\",\"token\":\"" + adminToken + "\"}");
                    }
                    else
                    {
                        Response.Write("{\"status\":\"error\",\"message\":\"Admin Password invalid for Host: " + hostName + "\"}");
                    }
                    break;

                case "saveHotKeys":
                    SetUpJSON();
                    if (userValid)
                    {
                        string res = SaveHotKeys(hostName, userID, Request.Form["hotKeys"]);
                        if (res == "ok")
                        {
                            Response.Write("{\"status\":\"ok\"}");
                        }
                        else
                        {
                            Response.Write("{\"status\":\"error\",\"message\":\"" + res + "\"}");
                        }
                    }
                    else
                    {
                        Response.Write("{\"status\":\"error\",\"message\":\"User is not valid for Host: " + hostName + "\"}");
                    }
                    break;

                case "getHotKeys":
                    SetUpJSON();
                    if (userValid)
                    {
                        GetHotKeys(hostName, userID);
                        Response.Write("{\"status\":\"ok\",\"hotKeys\":" + GetHotKeys(hostName, userID) + "}");
                    }
                    else
                    {
                        Response.Write("{\"status\":\"error\",\"message\":\"User is not valid for Host: " + hostName + "\"}");
                    }
                    break;

                case "save":
                    SetUpJSON();
                    if (userValid)
                    {
                        string name = Request.QueryString["name"];
                        string res = SaveMacro(hostName, userID, userInfo, name, Request.QueryString["pub"], secToken, Request.Form["macro"], Request.Form["design"]);
                        if (res == "ok")
                        {
                            Response.Write("{\"status\":\"ok\"}");
                        }
                        else
                        {
                            Response.Write("{\"status\":\"error\",\"message\":\"" + res + "\"}");
                        }
                    }
                    else
                    {
                        Response.Write("{\"status\":\"error\",\"message\":\"User is not valid for Host: " + hostName + "\"}");
                    }

                    break;

                case "list":
                    SetUpJSON();
                    if (userValid)
                    {
                        string str = Request.QueryString["hotKeys"];
                        // Hot keys are included only when the hotKeys parameter is "yes".
                        Response.Write(GetListJSON(hostName, userID, secToken, userInfo, str == null ? false : str == "yes"));
                    }
                    else
                    {
                        Response.Write("{\"status\":\"error\",\"message\":\"SessionKey incorrect for User: " + userID + "\"}");
                    }
                    break;

                case "resetpw":
                    SetUpText();
                    Response.Write(ResetPublicPW(hostName, secToken, Request.QueryString["oldPW"], Request.QueryString["newPW"]));
                    break;


                default:
                    SetUpText();
                    Response.Write("Unrecognized action (" + action + ")");
                    break;
            }
        }
        catch (System.Exception ex)
        {
            // An exception escaping a handler is written out as text with its full details.
            Response.Write("FlowMacro command exception: " + ex.ToString());
        }
        // Tells ASP.NET to skip the remaining pipeline events for this request.
        HttpContext.Current.ApplicationInstance.CompleteRequest();
    }
}
