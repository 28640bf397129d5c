using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ValvoRa;
using System.Text;
using System.Collections;
using System.Collections.Specialized;
using System.Xml.Linq;
using System.Dynamic;
using System.Configuration;
using System.Reflection;

namespace Privitec.JalleBex
{
    /// <summary>
    /// Holds the parsed user-ID rules for one host: which screen shows the ID, where to read it,
    /// and which screens mean success or failure.
    /// </summary>
    public class HostInfo
    {
        /// <summary>
        /// Owner value meaning no user ID has been captured yet; CheckUserID2 starts from it and
        /// resets the owner to it when a failure screen matches.
        /// </summary>
        const string pubUserID = ".NET";
        /// <summary>
        /// Shared registry keyed by lower-cased host name, filled once by the static constructor
        /// and replaced per host by SetHostInfo.
        /// </summary>
        public static Dictionary<string, HostInfo> hosts;
        public string name;
        /// <summary>
        /// Runs once before HostInfo is first used. Keys are lower-cased and split on '_', so
        /// 'UserID_Main_OKWhen2' yields host 'main' and kind 'okwhen2'; the first key seen for a
        /// host creates its HostInfo and later keys add to it, while values keep their case.
        /// </summary>
        static HostInfo()
        {
            hosts = new Dictionary<string, HostInfo>();
            NameValueCollection nvps = ConfigurationManager.AppSettings;
            for (int x = 0; x < nvps.Count; x++)
            {
                string k = nvps.GetKey(x).ToLower();
                if (k.StartsWith("userid_"))
                {
                    string[] a = k.Split('_');
                    HostInfo hi = null;
                    if (!hosts.TryGetValue(a[1], out hi))
                    {
                        hi = new HostInfo(a[1]);
                        hosts.Add(a[1], hi);
                    }
                    // AddConfigLine folds numbered kinds such as okwhen2 into okwhen, so several
                    // OK or Bad rules accumulate on the same host.
                    hi.AddConfigLine(a[2], nvps.Get(x));
                }
            }
        }

        // ******************************* methods below are used in 'Host Logon Definitions'
        public static string SetHostInfo(System.Configuration.Configuration config, string hostName, string findWhen, string idAt, string OKWhen,
            string OKWhen2, string OKWhen3, string BadWhen, string BadWhen2, string BadWhen3)
        {
            // The stage counter records how far the method got, so the message returned from the
            // catch names the failing step, e.g. 'At: 12' when saving the configuration throws.
            int stage = 1;
            try
            {
                KeyValueConfigurationCollection nvps = config.AppSettings.Settings;
                string res = "ok";

                // Built from the lower-cased host name so it lines up with the lower-cased key
                // comparison used when removing old entries.
                string prefix = "userid_" + hostName.ToLower() + "_";

                // make sure that the definitions are valid
                stage = 2;
                hostName = hostName.ToLower();
                // The new definitions are parsed into a separate HostInfo first; the configuration
                // is only touched after this object proves valid.
                HostInfo ck = new HostInfo(hostName);
                stage = 3;
                ck.AddConfigLine("findwhen", findWhen);
                stage = 4;
                ck.AddConfigLine("readat", idAt);
                stage = 5;
                ck.AddConfigLine("okwhen", OKWhen);
                stage = 6;
                // Optional second and third rules are parsed only when present, while the first OK
                // and Bad rules are always parsed, so an empty first rule records a parse error.
                if (!string.IsNullOrEmpty(OKWhen2))
                    ck.AddConfigLine("okwhen", OKWhen2);
                if (!string.IsNullOrEmpty(OKWhen3))
                    ck.AddConfigLine("okwhen", OKWhen3);
                ck.AddConfigLine("badwhen", BadWhen);
                if (!string.IsNullOrEmpty(BadWhen2))
                    ck.AddConfigLine("badwhen", BadWhen2);
                if (!string.IsNullOrEmpty(BadWhen3))
                    ck.AddConfigLine("badwhen", BadWhen3);

                // valid needs a screen finder, a read position and at least one OK and one Bad
                // rule; parseErrors can still hold messages for single rules that failed while
                // others succeeded.
                if (!ck.valid)
                    return "Host Logon Definitions have problems, missing required elements or other syntax errors." +
                        "  Syntax errors ='" + ck.parseErrors + "'";

                stage = 7;
                HostInfo hi = null;
                stage = 8;
                hosts.TryGetValue(hostName, out hi);
                // Old keys are removed only when the host is already registered in memory; the
                // prefix test is case-insensitive, so keys written with any capitalisation are
                // matched.
                if (hi != null)
                {
                    stage = 9;
                    // Keys are collected first and removed afterwards because removing entries
                    // while enumerating the collection would invalidate the enumeration.
                    List<string> delKeys = new List<string>();
                    foreach (KeyValueConfigurationElement e in nvps)
                    {
                        if (e.Key.ToLower().StartsWith(prefix))
                            delKeys.Add(e.Key);
                    }
                    foreach (string s in delKeys)
                        nvps.Remove(s);
                }
                stage = 10;
                // Only non-empty values are written; the numbered suffixes keep the second and
                // third rules under distinct keys, which the static constructor folds back
                // together on the next load.
                if (!string.IsNullOrEmpty(findWhen))
                    nvps.Add(prefix + "findwhen", findWhen);
                if (!string.IsNullOrEmpty(idAt))
                    nvps.Add(prefix + "readat", idAt);
                if (!string.IsNullOrEmpty(OKWhen))
                    nvps.Add(prefix + "okwhen", OKWhen);
                if (!string.IsNullOrEmpty(OKWhen2))
                    nvps.Add(prefix + "okwhen2", OKWhen2);
                if (!string.IsNullOrEmpty(OKWhen3))
                    nvps.Add(prefix + "okwhen3", OKWhen3);
                stage = 11;
                if (!string.IsNullOrEmpty(BadWhen))
                    nvps.Add(prefix + "badwhen", BadWhen);
                if (!string.IsNullOrEmpty(BadWhen2))
                    nvps.Add(prefix + "badwhen2", BadWhen2);
                if (!string.IsNullOrEmpty(BadWhen3))
                    nvps.Add(prefix + "badwhen3", BadWhen3);
                stage = 12;
                // The configuration is saved before the registry is updated, so if saving throws,
                // the previous in-memory definitions stay active.
                CfgHelper.SaveAppSettings(config);
                stage = 13;
                // The already validated HostInfo replaces or adds the host's entry without
                // rereading the configuration.
                hosts[hostName] = ck; // reload
                return res;
            }
            catch (Exception ex)
            {
                // Failures come back as the returned string rather than an exception; callers get
                // 'ok' only on success.
                return "At: " + stage.ToString() + ", EX:" + ex.ToString();
            }
        }

        /// <summary>
        /// returns an appropriate HostScreen definition for a particular host
        /// </summary>
        /// <param name="oConn"></param>
        /// <returns></returns>
        private static HostInfo GetHostInfo(ValvoRa.HostConnection oConn)
        {
            // Lookup uses the lower-cased host name, matching how keys are stored; a host without
            // definitions yields null.
            HostInfo res = null;
            hosts.TryGetValue(oConn.hostName.ToLower(), out res);
            return res;
        }

        /// <summary>
        /// used to check/set UserID
        /// </summary>
        /// <param name="oConn"></param>
        /// <param name="oScreen"></param>
        /// <param name="entering"></param>
        public static void CheckUserID(ValvoRa.HostConnection oConn, ValvoRa.HostScreen oScreen, bool entering)
        {
            // With no hosts configured, the check is skipped entirely.
            if (hosts.Count == 0)
                return;

            if (oConn != null)
            {
                // Only two situations need work: entering a screen while the owner is still the
                // public marker, or leaving one while the owner is a pending '?' value or starts
                // with a digit. Any other owner, such as a confirmed ID, passes through unchanged.
                if ((entering && oConn.owner == pubUserID) ||
                   (!entering && (oConn.owner.StartsWith("?") || Char.IsDigit(oConn.owner[0]))))
                {
                    // hack so that we don't lose UserID when doing intermediate RefreshScreen calls.
                    HostInfo hi = GetHostInfo(oConn);
                    if (hi != null)
                    {
                        // An invalid definition is logged on every qualifying call instead of
                        // being used.
                        if (hi.valid)
                            hi.CheckUserID2(oConn, oScreen, entering);
                        else
                            oConn.logText("UserID", "The web.config entries for host named '" + hi.name + "' are not valid. Errors=" + hi.DefErrors);
                    }
                }
            }
        }

        /// <summary>
        /// Names each required rule that is missing, using the setting key it comes from, and then
        /// appends any parse messages.
        /// </summary>
        public string DefErrors
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                if (uidScreen == null)
                    sb.Append("UserID_" + name + "_FindWhen not defined in Web.config... ");
                if (uidGetter == null)
                    sb.Append("UserID_" + name + "_ReadAt not defined in Web.config... ");
                if (uidOKs == null)
                    sb.Append("UserID_" + name + "_OKWhen not defined in Web.config... ");
                if (uidBads == null)
                    sb.Append("UserID_" + name + "_BadWhen not defined in Web.config... ");
                sb.Append(parseErrors);
                return sb.ToString();
            }
        }

        /// <summary>
        /// uidScreen entries must all match to recognise the screen holding the ID, uidGetter gives
        /// the row, column and length to read, and each inner list of uidOKs or uidBads is one
        /// alternative screen that must match in full.
        /// </summary>
        public List<ScnData> uidScreen = null;
        public ScnData uidGetter = null;
        public List<List<ScnData>> uidOKs = null;
        public List<List<ScnData>> uidBads = null;
        /// <summary>
        /// Gets one message per failed value, each preceded by blank lines, and is never cleared.
        /// </summary>
        string parseErrors = "";
        /// <summary>
        /// Recomputed at the end of every AddConfigLine call.
        /// </summary>
        public bool valid = false;

        public HostInfo(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Parses one configuration value into the matching rule field, treating null as an empty
        /// value that then fails to parse and records an error. findwhen and readat replace earlier
        /// results, while each okwhen or badwhen value appends another alternative; an unknown key
        /// changes no rule but validity is still recomputed.
        /// </summary>
        public void AddConfigLine(string key, string value)
        {
            List<ScnData> recogs = null;
            if (value == null)
                value = "";
            // Prefix matching lets okwhen2 and okwhen3, as written by SetHostInfo, share the
            // okwhen branch.
            if (key.StartsWith("okwhen"))
                key = "okwhen";
            else if (key.StartsWith("badwhen"))
                key = "badwhen";

            switch (key)
            {
                case "findwhen":
                    // A failed parse sets uidScreen to null even if an earlier findwhen value had
                    // succeeded.
                    uidScreen = ScnData.GetScnDataDefs(value, false);
                    if (uidScreen == null)
                        parseErrors += "\n\nUserID_" + name + "_FindWhen value \"" + value + "\" failed to parse correctly (" 
                            + ScnData.GetScnDefError + ")";
                    break;
                case "readat":
                    // Read-only mode yields a single entry with a length, e.g. '@20,10,5' gives
                    // row 20, col 10, len 5; only that first entry is kept.
                    recogs = ScnData.GetScnDataDefs(value, true);
                    if (recogs != null)
                        uidGetter = recogs[0];
                    else
                        parseErrors += "\n\nUserID_" + name + "_ReadAt value \"" + value + "\" failed to parse correctly...(" +
                            ScnData.GetScnDefError + ")";
                    break;
                case "okwhen":
                    // The list is created before parsing, so a failed value still leaves an empty
                    // list, which the Count test in the validity check rejects.
                    if (uidOKs == null)
                        uidOKs = new List<List<ScnData>>();
                    recogs = ScnData.GetScnDataDefs(value, false);
                    if (recogs != null)
                        uidOKs.Add(recogs);
                    else
                        parseErrors += "\n\nUserID_" + name + "_OKWhen value \"" + value + "\" failed to parse correctly... (" 
                            + ScnData.GetScnDefError + ")";
                    break;
                case "badwhen":
                    if (uidBads == null)
                        uidBads = new List<List<ScnData>>();
                    recogs = ScnData.GetScnDataDefs(value, false);
                    if (recogs != null)
                        uidBads.Add(recogs);
                    else
                        parseErrors += "\n\nUserID_" + name + "_BadWhen value \"" + value + "\" failed to parse correctly... (" 
                            + ScnData.GetScnDefError + ")";
                    break;
            }
            valid = uidScreen != null && uidGetter != null && uidOKs != null && uidOKs.Count > 0 && uidBads != null && uidBads.Count > 0;
        }


        /// <summary>
        /// Moves the owner between three states and returns true when it captured or confirmed an
        /// ID. On entering the ID screen with the public owner, the text read at uidGetter is
        /// stored with a '?' prefix, e.g. '?USER1'. On leaving, the first matching OK screen drops
        /// the owner's first character ('?USER1' becomes 'USER1'), and otherwise a matching Bad
        /// screen resets the owner to the public marker and returns false. OK rules are checked
        /// before Bad ones.
        /// </summary>
        public bool CheckUserID2(ValvoRa.HostConnection oConn, ValvoRa.HostScreen oScreen, bool entering)
        {
            // Any exception is swallowed, leaving the owner as it was at that moment and returning
            // false.
            try
            {
                if (entering && oConn.owner == pubUserID)
                {
                    if (IDScreen(uidScreen, oScreen))
                    {
                        oConn.owner = "?" + oScreen.getText(uidGetter.row, uidGetter.col, uidGetter.len);
                        return true;
                    }
                }
                else if (!entering && (oConn.owner.StartsWith("?") || Char.IsDigit(oConn.owner[0])))
                {
                    // now when we reintroduce logoff... we need to deal with UserIDs from logoff messages which start with a digit (0)
                    foreach (List<ScnData> nOK in (uidOKs))
                    {
                        if (IDScreen(nOK, oScreen))
                        {
                            oConn.owner = oConn.owner.Substring(1);
                            return true;
                        }
                    }
                    foreach (List<ScnData> cBad in (uidBads))
                    {
                        // are we logged off?
                        if (IDScreen(cBad, oScreen))
                        {
                            oConn.owner = pubUserID;
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // dunno what happened...just ignore the UserID thang.
            }
            return false;
        }

        /// <summary>
        /// Checks to see if the screen contents match with the list of enabled screen definitions.
        /// If ALL matches, then it returns true
        /// </summary>
        /// <param name="recogs"></param>
        /// <param name="oScreen"></param>
        /// <returns></returns>
        private bool IDScreen(List<ScnData> recogs, ValvoRa.HostScreen oScreen)
        {
            // A missing rule list never counts as a match.
            if (recogs == null)
                return false;

            // Every entry must match; an empty list would count as a match, although the parser
            // never returns one.
            foreach (ScnData def in recogs)
            {
                // Compares the text at the entry's row, column and length, where the length came
                // from the expected text, using exact case-sensitive equality.
                if (oScreen.getTextFull(def.row, def.col, def.len) != def.text)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// One screen position: a row and column together with either expected text for matching or a
    /// length for reading.
    /// </summary>
    public class ScnData
    {
        public static List<ScnData> GetScnDataDefs(string def, bool readOnly)
        {
            try
            {
                int state = 0;
                int row = 0;
                int col = 0;
                int len = 0;
                int p1 = 0;
                char stopChar = '=';
                // Reset on each call so a message left by an earlier value is not reported for
                // this one.
                GetScnDefError = null;
                List<ScnData> res = new List<ScnData>();
                for (int i = 0; i < def.Length; i++)
                {
                    char c = def[i];
                    string text = null;
                    switch (state)
                    {
                        case 0:
                            if (c == '@')
                            {
                                state = 1;
                            }
                            break;
                        case 1:
                            // The first character after '@' is taken as the start of the row
                            // without being checked.
                            p1 = i;
                            state = 2;
                            break;
                        case 2:
                            if (c == ',')
                            {
                                if (!int.TryParse(def.Substring(p1, i - p1), out row))
                                    return null;
                                state = 3;
                            }
                            break;
                        case 3:
                            p1 = i;
                            if (readOnly)
                                stopChar = ',';
                            state = 4;
                            break;
                        case 4:
                            if (c == stopChar)
                            {
                                if (!int.TryParse(def.Substring(p1, i - p1), out col))
                                    return null;
                                if (readOnly)
                                    state = 8;
                                else
                                    state = 5;
                            }
                            break;
                        case 5:
                            if (c == '\'')
                                state = 6;
                            break;
                        case 6:
                            p1 = i;
                            state = 7;
                            break;
                        case 7:
                            if (c == '\'')
                            {
                                // Trace for "@20,10='Hello'": row is read from positions 1 to 2,
                                // col from 4 to 5, and the text from position 8 up to the closing
                                // quote, giving 'Hello'.
                                text = def.Substring(p1, i - p1);
                                res.Add(new ScnData(row, col, text));
                                state = 0;
                            }
                            break;
                        case 8:
                            p1 = i;
                            state = 9;
                            break;
                    }
                }
                if (state == 9)
                {
                    // The length runs to the end of the string, so anything after it, such as a
                    // trailing ';', makes the parse fail.
                    if (!int.TryParse(def.Substring(p1), out len))
                        return null;
                    res.Add(new ScnData(row, col, len));
                }
                if (res.Count > 0)
                    return res;
                else
                    throw new Exception("Incomplete Definition");
            }
            catch (Exception ex)
            {
                // Builds the message that AddConfigLine appends, combining the exception text with
                // a format example for the mode in use.
                GetScnDefError = "(" + ex.Message + ") Format should be like: \"";
                if (readOnly)
                    GetScnDefError += "@20,10,5\" For Reading from row 20, col 10 for 5 characters...";
                else
                    GetScnDefError += "@20,10='Hello';\" to test for Hello at row 20 column 10, " +
                        "separate multiple entries with semi-colons...";
                return null;
            }
        }
        
        /// <summary>
        /// Static, so it holds the message from the most recent parse and is shared by every
        /// caller.
        /// </summary>
        public static string GetScnDefError = null;
        public int row;
        public int col;
        public int len;
        public string text;

        /// <summary>
        /// Match entry: the length is taken from the expected text so the screen is read over
        /// exactly that width.
        /// </summary>
        public ScnData(int row, int col, string text)
        {
            this.row = row;
            this.col = col;
            this.text = text;
            this.len = text.Length;
        }

        /// <summary>
        /// Read entry: text stays null and only the length is used.
        /// </summary>
        public ScnData(int row, int col, int len)
        {
            this.row = row;
            this.col = col;
            this.len = len;
            this.text = null;
        }
    }
 }

namespace ZendeTia
{
    /// <summary>
    /// Ordered set of named MacroParm entries forming one input form; ProcessResponse and getJson
    /// rely on insertion order when indexing by position.
    /// </summary>
    public class MacroParms : DynamicObject
    {
        public string title;
        public string fieldSetLegend;
        /// <summary>
        /// Keyed by parameter name with MacroParm values; it is also indexed by position.
        /// </summary>
        public OrderedDictionary parameters;
        
        /// <summary>
        /// Duplicate names in parms make OrderedDictionary.Add throw.
        /// </summary>
        public MacroParms(String title, String fieldSetLegend = null, MacroParm[] parms = null)
        {
            this.title = title;
            this.fieldSetLegend = fieldSetLegend;
            parameters = new OrderedDictionary();
            if (parms != null)
                foreach (MacroParm p in parms)
                    parameters.Add(p.name, p);
        }

        #region AccessStyles
        /// <summary>
        /// Direct access to the array of parameters
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual MacroParm this[string name]
        {
            // Returns null for an unknown name or a value that is not a MacroParm; the setter
            // replaces an existing entry in place or appends a new one at the end.
            get
            {
                return parameters[name] as MacroParm;
            }
            set
            {
                parameters[name] = value;
            }
        }
        
        /// <summary>
        /// Contains the number of values explicitly changed when the form is returned from the user.
        /// </summary>
        public int changedCount = 0;

        /// <summary>
        /// Lets dynamic code read a parameter's text by name, e.g. parms.UserName returns the text
        /// of the 'UserName' entry; unknown names fall back to DynamicObject, which reports the
        /// member as missing.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            // If Requested Property Exits
            // return its value
            // else more the parent class function
            if (parameters.Contains(binder.Name))
            {
                MacroParm p = parameters[binder.Name] as MacroParm;
                if (p != null)
                {
                    result = p.text;
                    return true;
                }
            }

            return base.TryGetMember(binder, out result);
        }

        /// <summary>
        /// Assigning to an unknown member adds an entry: a MacroParm is stored as is, while a
        /// string or int becomes a text MacroParm whose label and name are the member name, e.g.
        /// parms.Count = 5 stores text '5'. Assigning to an existing member accepts only a string,
        /// which goes through the text property and so sets changed; any other type returns false.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, Object value)
        {
            // If Requested Property Exits
            // set its value
            // else move the parent class function
            if (!parameters.Contains(binder.Name))
            {
                System.Type t = value.GetType();
                if (t == typeof(MacroParm))
                    parameters.Add(binder.Name, value);
                else if (t == typeof(string) || t == typeof(int))  // if they passed a string or an int
                {                                                  // then create a new MacroParm with the text set
                    String text = value.ToString();
                    MacroParm p = new MacroParm(binder.Name, binder.Name, text, null, FVInpEnum.text, null);
                    parameters.Add(binder.Name, p);
                }
                else
                    return false;  // no idea what they are passing...so just ignore it.
            }
            else
            {
                MacroParm o = parameters[binder.Name] as MacroParm;
                String s = value as string;
                if (o != null && s != null)
                {
                    o.text = s;
                }
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Removing the entry also drops it from later JSON output and form processing.
        /// </summary>
        public override bool TryDeleteMember(DeleteMemberBinder binder)
        {
            // Remove the property from dictionary
            // if exists else move to parent class
            if (parameters.Contains(binder.Name))
            {
                parameters.Remove(binder.Name);
                return true;
            }

            return base.TryDeleteMember(binder);
        }


        /// <summary>
        /// Yields the names in insertion order.
        /// </summary>
        public override IEnumerable<string> GetDynamicMemberNames()
        {
            foreach (String k in parameters.Keys)
                yield return k;
        }
        #endregion

        #region RunningForms

        /// <summary>
        /// Replacing keeps the entry's original position in the order; a new name goes to the end.
        /// </summary>
        public virtual MacroParm AddParm(MacroParm parm)
        {
            if (parameters.Contains(parm.name))
                parameters[parm.name] = parm;
            else
                parameters.Add(parm.name, parm);
            return parm;
        }

        public virtual MacroParm AddParm(string label, string name, string text = null, string description = null,
            FVInpEnum inputType = FVInpEnum.text, OrderedDictionary options = null)
        {
            // The automatic name is one more than the current count, e.g. '_nn4' when three
            // entries exist; this numbering is separate from MacroParm.GetNextNoName.
            if (name == null)
                name = "_nn" + (parameters.Count + 1).ToString();
            MacroParm p = new MacroParm(label, name, text, description, inputType, options);
            AddParm(p);
            return p;
        }

        /// <summary>
        /// Resets changedCount, then for each parameter whose name appears in the posted form
        /// applies the value with setText and counts entries flagged changed. Parameters missing
        /// from the form keep their text, and an entry changed earlier still counts because its
        /// flag is never cleared.
        /// </summary>
        internal virtual int ProcessResponse(HttpRequest request)
        {
            changedCount = 0;
            for (int i = 0; i < parameters.Count; i++)
            {
                MacroParm p = parameters[i] as MacroParm;
                string val = request.Form[p.name];
                if (val != null)
                {
                    p.setText(val);
                    if (p.changed)
                        changedCount++;
                }
            }
            return changedCount;
        }

        internal virtual void getExtraJson(StringBuilder sb)
        {
        }

        /// <summary>
        /// Produces object members without surrounding braces, e.g. "title":"T","fields":[...].
        /// getExtraJson inserts subclass members before fields, so each member it writes must end
        /// with a comma.
        /// </summary>
        internal virtual string getJson()
        {
            bool hadOne = false;
            StringBuilder sb = new StringBuilder();
            sb.Append("\"title\":\"" + HttpUtility.JavaScriptStringEncode(title) + "\",");
            if (!string.IsNullOrEmpty(fieldSetLegend))
                sb.Append("\"fieldSetLegend\":\"" + HttpUtility.JavaScriptStringEncode(fieldSetLegend) + "\",");
            getExtraJson(sb);
            sb.Append("\"fields\":[");
            for (int x = 0; x < parameters.Count; x++)
            {
                MacroParm p = parameters[x] as MacroParm;
                // hadOne places commas between fields but not before the first.
                if (hadOne)
                    sb.Append(",");
                else
                    hadOne = true;
                sb.Append(p.getJson());
            }
            sb.Append("]");
            return sb.ToString();
        }

        #endregion
    }
    
    /// <summary>
    /// Dialog-style form whose fields are positioned MacroFormControl items; its JSON marks it as a
    /// dialog and adds a width and height.
    /// </summary>
    public class MacroForm : MacroParms
    {
        public int width;
        public int height;
        /// <summary>
        /// The most recent radioButtons control, which collects radioButton controls added after
        /// it.
        /// </summary>
        MacroFormControl activeControl = null;
        
        /// <summary>
        /// The control array is passed as the base MacroParm array through array covariance.
        /// </summary>
        public MacroForm(string title, string fieldSetLegend = null, MacroFormControl[] ctls = null, int width = 1000, int height = 800) :
            base(title, fieldSetLegend, ctls)
        {
            this.width = width;
            this.height = height;
            this.activeControl = null;
        }

        /// <summary>
        /// Each member ends with a comma because getJson writes the fields right after it.
        /// </summary>
        internal override void getExtraJson(StringBuilder sb)
        {
            sb.Append("\"isDialog\":true,");
            sb.Append("\"width\":" + width.ToString() + ",");
            sb.Append("\"height\":" + height.ToString() + ",");
        }

        /// <summary>
        /// A leading '.' is removed from the name ('.ok' becomes 'ok') and empty strings become
        /// null, so an empty name gets an automatic '_nn' name from MacroParm. A radioButton
        /// becomes an option of the last radioButtons group if there is one, else a field; only
        /// another radioButtons control changes that group, so controls added between them don't
        /// end it.
        /// </summary>
        public MacroFormControl AddControl(string name, string text = null, float left = -1, float top = -1, float width = 0, float height = 0,
            FVInpEnum inputType = FVInpEnum.display, string tipText = null, string htmlStyle = null, OrderedDictionary options = null)
        {
            MacroFormControl ctl = new MacroFormControl(
                string.IsNullOrEmpty(name) ? null :
                name.StartsWith(".") ? name.Substring(1) : name,
                string.IsNullOrEmpty(text) ? null : text, left, top, width, height, inputType, string.IsNullOrEmpty(tipText) ? null : tipText,
                string.IsNullOrEmpty(htmlStyle) ? null : htmlStyle, options);
            if (ctl.inputType == FVInpEnum.radioButton)
            {
                if (activeControl != null && activeControl.inputType == FVInpEnum.radioButtons)
                    activeControl.AddChildControl(ctl);
                else
                    AddParm(ctl);
            }
            else
            {
                AddParm(ctl);
                if (ctl.inputType == FVInpEnum.radioButtons)
                    activeControl = ctl;
            }
            return ctl;
        }

        /// <summary>
        /// The same text is used for both the title and the fieldset legend.
        /// </summary>
        public void SetCaption(string captionText)
        {
            title = fieldSetLegend = captionText;
        }
    }

    /// <summary>
    /// One named form field with a label, text, description, input type and optional ordered
    /// options, serialized as one JSON object.
    /// </summary>
    public class MacroParm
    {
        /// <summary>
        /// Returns '_nn1', '_nn2' and so on from a static counter that all instances share and
        /// nothing resets.
        /// </summary>
        public static string GetNextNoName()
        {
            string r = "_nn" + noNameCounter.ToString();
            noNameCounter++;
            return r;
        }
        public static int noNameCounter = 1;

        #region ConstructorsAndPublicAccess
        public string label;
        public string name;
        public OrderedDictionary options;
        private string m_text;
        public virtual string text
        {
            get { return m_text; }
            set {
                // Any real change of text sets the changed flag. The initial value set in the
                // constructor does not.
                if (m_text != value)
                {
                    m_changed = true;
                    m_text = value;
                }
            }
        }
        public string description;
        public FVInpEnum inputType;

        /// <summary>
        /// Allow test to see of the user explicitly changed a text value.
        /// </summary>
        public bool changed
        {
            get { return m_changed; }
        }

        private bool m_changed = false;

        public MacroParm(string label, string name, string text = null, string description = null, FVInpEnum inputType = FVInpEnum.text,
            OrderedDictionary options = null)
        {
            this.label = label;
            // A null name is replaced by the next automatic '_nn' name.
            this.name = name == null ? GetNextNoName() : name;
            this.m_text = text;
            this.description = description;
            this.inputType = inputType;
            this.options = options;
        }

        /// <summary>
        /// Creates the options dictionary on first use; an existing name keeps its position and
        /// takes the new value.
        /// </summary>
        public virtual void AddOption(string name, object option)
        {
            if (this.options == null)
                this.options = new OrderedDictionary();
            if (options.Contains(name))
                options[name] = option;
            else
                options.Add(name, option);
        }

        #endregion

        /// <summary>
        /// Sets changed only when the value differs, so posting the same text leaves changed false;
        /// the text setter repeats the same comparison.
        /// </summary>
        internal virtual void setText(string newValue)
        {
            if (newValue != text)
            {
                m_changed = true;
                text = newValue;
            }
        }

        internal virtual void getExtraJson(StringBuilder sb)
        {
        }

        /// <summary>
        /// Writes the display text of one option; MacroFormControl overrides this to nest child
        /// controls.
        /// </summary>
        internal virtual void getOptionJson(StringBuilder sb, DictionaryEntry de)
        {
            sb.Append("\"text\":\"" + HttpUtility.JavaScriptStringEncode(de.Value.ToString()) + "\"");
        }

        /// <summary>
        /// Writes nothing when there are no options; otherwise appends a leading comma and an nvps
        /// array with one {"val":key,...} object per option in insertion order.
        /// </summary>
        internal virtual void getOptionsJson(StringBuilder sb)
        {
            if (options != null)
            {
                bool hadOne = false;
                sb.Append(",\"nvps\":[");
                foreach (DictionaryEntry de in options)
                {
                    if (hadOne)
                        sb.Append(",");
                    else
                        hadOne = true;
                    sb.Append("{\"val\":\"" + HttpUtility.JavaScriptStringEncode(de.Key.ToString()) + "\",");
                    getOptionJson(sb, de);
                    sb.Append("}");
                }
                sb.Append("]");
            }
        }

        /// <summary>
        /// Optional members are left out when null (or, for text, when empty); type is the enum
        /// member name, and subclass members and options follow, each adding its own leading comma.
        /// </summary>
        internal virtual string getJson()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{\"name\":\"" + name + "\"");
            if (label != null) sb.Append(",\"label\":\"" + HttpUtility.JavaScriptStringEncode(label) + "\"");
            if (!string.IsNullOrEmpty(text)) sb.Append(",\"val\":\"" + HttpUtility.JavaScriptStringEncode(text) + "\"");
            if (description != null) sb.Append(",\"desc\":\"" + HttpUtility.JavaScriptStringEncode(description) + "\"");
            sb.Append(",\"type\":\"" + inputType.ToString() + "\"");
            getExtraJson(sb);
            getOptionsJson(sb);
            sb.Append("}");
            return sb.ToString();
        }

    }

    /// <summary>
    /// Positioned form control; its label is always null and its tip text is stored as the
    /// description.
    /// </summary>
    public class MacroFormControl : MacroParm
    {
        public float left;
        public float top;
        public float width;
        public float height;
        public string htmlStyle;

        public MacroFormControl(string name, string text = null, float left = 0f, float top = 0f, float width = 0, float height = 0,
            FVInpEnum inputType = FVInpEnum.display, string tipText = null, string htmlStyle = null, OrderedDictionary options = null) :
            base(null, name, text, tipText, inputType, options)
        {
            this.left = left;
            this.top = top;
            this.width = width;
            this.height = height;
            this.htmlStyle = htmlStyle;
        }

        /// <summary>
        /// The child is stored in this control's options under its own name, so it is serialized
        /// inside the parent as one of the group's options.
        /// </summary>
        internal void AddChildControl(MacroFormControl childCtl)
        {
            this.AddOption(childCtl.name, childCtl);
        }

        /// <summary>
        /// String options serialize as text, while control options serialize as a nested "ctl"
        /// object built by the child's own getJson.
        /// </summary>
        internal override void getOptionJson(StringBuilder sb, DictionaryEntry de)
        {
            string s = de.Value as string;
            if (s != null)
            {
                base.getOptionJson(sb, de);
            }
            else
            {
                MacroFormControl c = de.Value as MacroFormControl;
                if (c != null)
                    sb.Append("\"ctl\":" + c.getJson());
            }
        }

        /// <summary>
        /// Every control reports x and y; width and height are written only for groupbox controls.
        /// </summary>
        internal override void getExtraJson(StringBuilder sb)
        {
            sb.Append(",\"x\":" + left.ToString());
            sb.Append(",\"y\":" + top.ToString());
            if (inputType == FVInpEnum.groupbox)
            {
                sb.Append(",\"width\":" + width.ToString());
                sb.Append(",\"height\":" + height.ToString());
            }
        }

    }
    
    /// <summary>
    /// Describes one macro type from a loaded assembly: a probe instance is created once to copy
    /// its descriptive data, and GetNewServerMacro creates working instances.
    /// </summary>
    internal class ServerMacroAsm
    {
        public string macroName;
        public string description;
        public string runFromScreenID;
        public List<Recog> runFromScreen;
        public Assembly asm;
        public Type serverMacroType;
        public bool valid;
        public string loadErrorMessage;
        public List<string> hostNames;
        public List<string> groupNames;
        public double version;
        public System.IO.FileInfo fi;

        public ServerMacroAsm(Assembly asm, System.IO.FileInfo fi, Type serverMacroType)
        {
            this.asm = asm;
            this.fi = fi;
            this.serverMacroType = serverMacroType;
            ServerMacro obj = null;

            try
            {
                // Uses the parameterless constructor; a type that is not a ServerMacro yields null
                // and is marked invalid without throwing.
                obj = Activator.CreateInstance(serverMacroType) as ServerMacro;
                if (obj == null)
                {
                    this.valid = false;
                    this.loadErrorMessage = "Type " + serverMacroType.ToString() + " is not a child of the ServerMacro class and cannot be loaded...";
                }
                else
                {
                    this.valid = true;
                    // string.Copy throws on null, so a macro whose name or description is null
                    // ends up invalid through the catch; the lists are copied into new List
                    // instances.
                    this.macroName = string.Copy(obj.name);
                    this.description = string.Copy(obj.description);
                    if (obj.runFromScreen != null)
                        this.runFromScreen = new List<Recog>(obj.runFromScreen);
                    else
                        this.runFromScreen = null;
                    if (obj.runFromScreenID != null)
                        this.runFromScreenID = string.Copy(obj.runFromScreenID);
                    else
                        this.runFromScreenID = null;
                    if (obj.hostNames != null)
                        this.hostNames = new List<string>(obj.hostNames);
                    else
                        this.hostNames = null;
                    if (obj.groupNames != null)
                        this.groupNames = new List<string>(obj.groupNames);
                    else
                        this.groupNames = null;
                    this.version = obj.version;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and kept in loadErrorMessage instead of being thrown.
                this.valid = false;
                this.loadErrorMessage = "Exception during creation of type: " + ex.ToString();
                Privitec.JalleBex.SCWebSvc.WriteToLog("MacroHost", this.loadErrorMessage, '\t', ".log");
            }
        }
        
        /// <summary>
        /// Returns null for an invalid type or when construction fails. This path uses the
        /// constructor that takes the MacroHost, and on failure the exception message is stored on
        /// the host.
        /// </summary>
        public ServerMacro GetNewServerMacro(MacroHost host)
        {
            ServerMacro res = null;
            if (valid)
            {
                try
                {
                    res = Activator.CreateInstance(this.serverMacroType, host) as ServerMacro;
                }
                catch (Exception ex)
                {
                    host.message = ex.Message;
                    Privitec.JalleBex.SCWebSvc.WriteToLog("MacroHost", "Exception during creation of ServerMacro " + this.macroName + ": " + ex.ToString(), '\t', ".log");
                }
            }
            return res;
        }
    }
}
