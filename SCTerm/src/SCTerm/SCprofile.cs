/*
 * Builds the client profile page. Page_Load reads the request and the application's appSettings
 * and writes three pieces of output into string buffers, which DomainScript, HeadScript and
 * DocBody return as text. The head buffer holds a script defining InitSettings, which registers
 * hosts, styles, fonts and options on the parent window, then calls parent.SetProfile and marks
 * parent.profileReady. Browser details (agent and touch query values, user agent, platform) decide
 * which fonts, styles and cursor are chosen, and GenFeatureJS places the feature flags ahead of
 * InitSettings. When sign-on is required, unauthenticated requests get only a redirect script.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Configuration;
using System.Configuration;
using System.Web.Profile;
using System.Web.Security;
using System.Web.Services;
using System.Web.SessionState;
using System.Text;
using Privitec.JalleBex;
using ValvoRa;
using System.Net.Sockets;

namespace SCTerm
{  
    public class SCprofile : System.Web.UI.Page, IRequiresSessionState    
    {
        /// <summary>
        /// Fonts offered only to Windows clients; names are wrapped in '*' so a lookup matches a
        /// whole name, e.g. "*Consolas*" is found but "*Console*" is not.
        /// </summary>
        private const string windowsOnlyFonts = "*Lucida Console*Consolas*";        
        protected DefaultProfile Profile { get { return (DefaultProfile)Context.Profile; } }
        /// <summary>
        /// Head script text built by Page_Load; it is empty until Page_Load runs.
        /// </summary>
        private StringBuilder hs = new StringBuilder();
        /// <summary>
        /// Body markup; it stays empty when preferences are hidden or sign-in is required.
        /// </summary>
        private StringBuilder db = new StringBuilder();
        /// <summary>
        /// document.domain script; written only when the setDomain setting exists.
        /// </summary>
        private StringBuilder ds = new StringBuilder();

        protected global::SCTerm.Global ApplicationInstance
        {
            get { return (global::SCTerm.Global)Context.ApplicationInstance; }
        }

        protected string DomainScript()
        {
            return ds.ToString();
        }

        protected string HeadScript()
        {
            return hs.ToString();
        }

        protected string DocBody()
        {
            return db.ToString();
        }

        /// <summary>
        /// Returns a script that publishes the flags from HostConnection.GetFVTermFeatures on
        /// parent.FVTFeatures as an object of seven booleans, and hands the raw flags back through
        /// the out parameter for Page_Load's later checks.
        /// </summary>
        string GenFeatureJS(out FVTermFeatures FVFeatures)
        {
            string jsSupports = Request.QueryString["jsSupports"]; // caller supports F, freeze and/or P, defineProperty
            bool doFreeze = false;
            bool doProperty = false;

            // num->bit: 1=MACROS, 2=MSOFFICE, 4=FILEXFER, 8=JSAPI, 16=PRINTING, 32=SERVEXT, 64=MULTIPROT
            FVFeatures = HostConnection.GetFVTermFeatures();
            // Without jsSupports, both options stay off and a plain assignment is emitted.
            if (jsSupports != null)
            {
                doFreeze = jsSupports.Contains("F");
                doProperty = jsSupports.Contains("P");
            }

            StringBuilder fj = new StringBuilder();
            fj.Append("parent.profWin=window;\r\n");
            // With "P", defineProperty is given only a value, so under JavaScript defaults the
            // property is neither writable nor configurable. For example, jsSupports="FP" with
            // only MACROS set yields Object.defineProperty(parent,'FVTFeatures',
            // {value:{MACROS:true,MSOFFICE:false,...}}); followed by
            // Object.freeze(parent.FVTFeatures);.
            if (doProperty)
            {
                fj.Append("Object.defineProperty(parent,'FVTFeatures', {value:");
            }
            else
            {
                fj.Append("parent['FVTFeatures']=");
            }
            fj.Append("{MACROS:");
            fj.Append(FVFeatures.HasFlag(FVTermFeatures.MACROS) ? "true" : "false");
            fj.Append(",MSOFFICE:");
            fj.Append(FVFeatures.HasFlag(FVTermFeatures.MSOFFICE) ? "true" : "false");
            fj.Append(",FILEXFER:");
            fj.Append(FVFeatures.HasFlag(FVTermFeatures.FILEXFER) ? "true" : "false");
            fj.Append(",JSAPI:");
            fj.Append(FVFeatures.HasFlag(FVTermFeatures.JSAPI) ? "true" : "false");
            fj.Append(",PRINTING:");
            fj.Append(FVFeatures.HasFlag(FVTermFeatures.PRINTING) ? "true" : "false");
            fj.Append(",SERVEXT:");
            fj.Append(FVFeatures.HasFlag(FVTermFeatures.SERVEXT) ? "true" : "false");
            fj.Append(",MULTIPROT:");
            fj.Append(FVFeatures.HasFlag(FVTermFeatures.MULTIPROT) ? "true" : "false");
            fj.Append("}");
            if (doProperty)
            {
                fj.Append("});\r\n"); // for defineProperty
            }
            else
            {
                fj.Append(";\r\n");
            }
            // Freezing stops the flag object's own properties from being changed; this is
            // independent of how the property itself was defined.
            if (doFreeze)
            {
                fj.Append("Object.freeze(parent.FVTFeatures);\r\n");
            }
            return fj.ToString();
        }

        /// <summary>
        /// Output is produced in this order: the sign-in script or domain script, then the head
        /// script with feature flags and InitSettings, then the settings icon.
        /// </summary>
        void Page_Load(object sender, EventArgs e) // html for client settings
        {
            bool isIPad, isAndroid;
            bool isTouch;
            bool isWindows = false;
            bool isMac;
            bool joinFontScaling = false;
            Dictionary<string, string> hostList = new Dictionary<string, string>();
            int webServicesLevel = 0;
            string defaultFont;
            string lcAgent = Request.QueryString["agent"];
            string browserTouch = Request.QueryString["touch"];
            string ua = Request.UserAgent.ToLowerInvariant();

            SCWebSvc.CleanupSessionCookies(Request);
            // agent and touch come from the query string; a missing agent is treated as empty
            // before lowercasing.
            if (lcAgent == null)
            {
                lcAgent = "";
            }
            lcAgent = lcAgent.ToLowerInvariant();
            isIPad = lcAgent == "ipad";
            isAndroid = ua.Contains("android");
            // Touch is set by an iPad agent, an agent of "touch" or touch=true; it later forces a
            // Block cursor and a 48-pixel settings icon.
            isTouch = isIPad || lcAgent == "touch" || browserTouch == "true";
            isWindows = ua.Contains("windows");
            // Android starts from a different monospace font; termFont, MacTermFont or AndroidFont
            // can replace it in the loop below.
            defaultFont = isAndroid ? "Droid Sans Mono" : "Courier New";

            // Defaults used when no matching setting appears; the per-protocol styles left null
            // fall back to tnCSS after the loop.
            string tnCSS = "SCStyle.css";
            string tnvtCSS = null;
            string f5250CSS = null;
            string f3270CSS = null;
            int lineSep = 4;
            string displayPreferences = "yes";
            string displayReportLink = "no";
            string hostStartup = "Emulator";
            string clipBoardAccess = "auto";

            string startBlink = "BlockBlink";
            string textMacDevice = "";
            string webServicesControl = "no";
            string autoStart = "false";
            string limit2WriteStructured = "false";
            string configVersion = SCWebSvc.serverInfo;
            string hotSpotClass = "SCHS";

            // When sign-on is required and the user is not authenticated, only a script that
            // points the parent at the sign-in page and an empty InitSettings are emitted, so no
            // settings reach the client and ds and db stay empty.
            if (SCWebSvc.AZSignonRequired && !Request.IsAuthenticated)
            {
                hs.Append("<script type=\"text/javascript\">\n");
                hs.Append("parent.switchTo='AZSignin.aspx'\n;"); // use onload to avoid dupe pop
                hs.Append("function InitSettings(){} // to prevent onload problem\n");
                hs.Append("</script>\n");
                return;
            }

            // An iPad counts as Mac, as does any browser platform containing MAC in any case.
            if (isIPad || Request.Browser.Platform.ToUpper().IndexOf("MAC") != -1)
            {
                isMac = true;
            }
            else
            {
                isMac = false;
            }

            StringBuilder fonts = new StringBuilder("*");
            StringBuilder postInit = new StringBuilder();

            NameValueCollection appConfig = ConfigurationManager.AppSettings;
            string theDomain = appConfig.Get("setDomain");
            // The value is written as-is into document.domain.
            if (theDomain != null) // e.g., a shared parent domain
            {
                ds.Append("<script type=\"text/javascript\">\n");
                ds.Append("document.domain='" + theDomain + "';\n");
                ds.Append("</script>\n");
            }

            string checkHTML; // print the settings definition code
            hs.Append("<script type=\"text/javascript\">\n");
            FVTermFeatures fvFeatures;
            // Feature flags are computed first so that the AutoLoadMacros case below can check
            // fvFeatures.
            checkHTML = GenFeatureJS(out fvFeatures);
            hs.Append(checkHTML);
            hs.Append("function InitSettings()\n{\n");
            // The first try acts as a readiness probe: if parent.AddHost throws, InitSettings
            // reschedules itself in 100 ms and returns, and it repeats until the parent is ready.
            hs.Append("try\n{"); // first try to add a host for early errors
            hs.Append("parent.AddHost('default;default (first defined)');\n");
            hs.Append("}catch(e){\n");
            hs.Append("window.setTimeout('InitSettings()',100);\n"); // ensure initialized
            hs.Append("return;\n}\n"); // stop
            hs.Append("try\n{\n");
            // topReloading is tested in the emitted script; when it is true, nothing else in
            // InitSettings runs.
            hs.Append("if (topReloading)\n\treturn;\n");
            hs.Append("parent.JSTimeStamp='" + SCWebSvc.JSTimeStamp + "';\n");

            // Prefix checks run before the exact-name switch and each ends with continue, so a key
            // is handled by the first branch it matches; for example, any key beginning with
            // "font" never reaches the switch.
            for (int i = 0; i < appConfig.Count; i++) // collect fonts,  hosts, css
            {
                string kw = appConfig.GetKey(i);
                if (kw.StartsWith("host"))
                {
                    string hostOption = appConfig.Get(i);
                    // Only the text before the first ';' is kept for lookup, e.g. "a;b" stores
                    // "a", while the full value goes to parent.AddHost.
                    string hostSub = hostOption.Split(new char[] { ';' })[0];

                    // hostList maps the setting key to that text; the TermHost setting later names
                    // one of these keys.
                    hostList.Add(kw, hostSub); // store settings for each host
                    hs.Append("parent.AddHost('" + hostOption + "');");
                    continue;
                }
                // Numbered DeviceID keys go to postInit so that SetHostDevice runs after
                // SetProfile; "DeviceID3" gives parent.SetHostDevice(3,'value'). The bare DeviceID
                // key falls through to the switch.
                if (!kw.Equals("DeviceID") && kw.StartsWith("DeviceID"))
                {
                    postInit.Append("parent.SetHostDevice(" + kw.Substring(8) + ",'" + appConfig.Get(i) + "');");
                    continue;
                }
                if (kw.StartsWith("FileXfer_for_Host"))
                {
                    // The suffix after the 17-character prefix becomes the host number, e.g.
                    // "FileXfer_for_Host2" gives parent.SetHostXfers(2,'value'); this call is also
                    // deferred to postInit.
                    postInit.Append("parent.SetHostXfers(" + kw.Substring(17) + ",'" + appConfig.Get(i) + "');");
                    continue;
                }

                if (kw.StartsWith("css"))
                {
                    // For a key such as "cssForHost1", where the three characters after "css"
                    // equal "for" in any case, the style is set for "Host1"; other css keys add a
                    // general style sheet.
                    if (kw.Length > 6 && kw.Substring(3, 3).ToLower() == "for") // css for HostN
                    {
                        hs.Append("parent.SetHostCSS('" + kw.Substring(6) + "','" + appConfig.Get(i) + "');");
                    }
                    else
                    {
                        hs.Append("parent.AddSty('" + appConfig.Get(i) + "');");
                    }
                    continue;
                }
                if (kw.StartsWith("font")) // load font names, only the names supported for the platform
                {
                    string fontName = "*" + appConfig.Get(i) + "*";
                    bool fontThisPlatform = true;
                    // Windows-only fonts are dropped for other platforms; every other font is
                    // added to the '*'-separated list, e.g. "*Courier New*Consolas*" on Windows.
                    if (!isWindows && windowsOnlyFonts.Contains(fontName))
                    {
                        fontThisPlatform = false;
                    }

                    if (fontThisPlatform)
                    {
                        fonts.Append(appConfig.Get(i) + "*");
                    } 

                    continue;
                }
                // MacFont keys add fonts only for Mac clients; on other clients the key reaches
                // the switch, which has no case for it, so it is ignored.
                if (isMac && kw.StartsWith("MacFont"))
                {
                    fonts.Append(appConfig.Get(i) + "*");
                    continue;
                }

                switch (kw)
                {
                    case "AutoStart": // allow auto connection to the defined host
                        // Only an exact "yes" enables it; any other value, including "Yes", gives
                        // false.
                        autoStart = appConfig.Get(i) == "yes" ? "true" : "false";
                        continue;
                    case "HotSpotClass": // how to mark clickable Hot Spots
                        hotSpotClass = appConfig.Get(i);
                        continue;
                    case "StretchFonts": // whether to line up font cells
                        joinFontScaling = appConfig.Get(i) == "yes" ? true : false;
                        continue;
                    case "ExtendedPFKeys":
                        // Accepts yes or true in any case; the indexOf guard stops the extra PF
                        // keys being appended twice when InitSettings runs again.
                        if (" yes true ".Contains(appConfig.Get(i).ToLower()))
                        {
                            hs.Append("if (parent.pfList.indexOf('_PF25')==-1){");
                            // IBM doc says for 3270 commands, but I use for 5250 as well
                            hs.Append("parent.pfList+='_PF25=PF25_PF26=PF26_PF27=PF27_PF28=PF28_PF29=PF29_PF30=PF30_PF31=PF31_PF32=PF32_PF33=PF33_PF34=PF34_PF35=PF35_PF36=PF36';");
                            // The lowercase copy is rebuilt so that it matches the extended list.
                            hs.Append("parent.pfListlc = parent.pfList.toLowerCase();}");
                        }
                        continue;
                    case "windowTitle":
                    case "WindowTitle":
                        hs.Append("parent.winTitle='" + appConfig.Get(i) + "';\n");
                        continue;
                    case "windowSessionText":
                    case "WindowSessionText":
                        hs.Append("parent.winSessionText='" + appConfig.Get(i) + "';\n");
                        continue;
                    case "autoUpgrades":
                    case "AutoUpgrades":
                        if (" yes true ".Contains(appConfig.Get(i).ToLower()))
                        {
                            hs.Append("parent.autoUpgrade=true;\n");
                        }
                        continue;
                    case "AutoLoadMacros":
                        if (appConfig.Get(i) == "yes" && fvFeatures.HasFlag(FVTermFeatures.MACROS))
                        {
                            hs.Append("parent.autoLoadMacros=true;\n");
                        }
                        continue;
                    case "UseWebSockets":
                        // WebSockets stay off unless the value is "yes" and the server reports IIS
                        // 8 or later; for example, IIS 7.5 forces false.
                        limit2WriteStructured = appConfig.Get(i) == "yes" ? "true" : "false";
                        if (limit2WriteStructured == "true") // websockets
                        { // involves dispatching to the right protocol handler using session address
                            double iisVersion = SCDispatcher.GetIISVersion(Request);
                            if (iisVersion < 8)
                            { // websockets only supported on IIS 8 and above
                                limit2WriteStructured = "false";
                            }
                        }
                        continue;
                    case "clickSendString":
                        // The value is stored on SCWebSvc, so it outlives this request; the client
                        // only receives the mouSendClk flag.
                        SCWebSvc.clickSendString = appConfig.Get(i);
                        hs.Append("parent.mouSendClk=1;\n");
                        continue;
                    case "IEActiveX":
                        // This value and the numeric settings that follow are written unquoted, so
                        // each config value must already be a valid JavaScript expression.
                        hs.Append("parent.IEActiveX=" + appConfig.Get(i) + ";\n");
                        continue;
                    case "historySaveSize":
                        hs.Append("parent.histSaveSize=" + appConfig.Get(i) + ";\n");
                        continue;
                    case "screenHistoryMax":
                        hs.Append("parent.screenHistoryMax=" + appConfig.Get(i) + ";\n");
                        continue;
                    case "httpConnections":
                        hs.Append("parent.httpConnections=" + appConfig.Get(i) + ";\n");
                        continue;
                    case "WSMaxRetries":
                        hs.Append("parent.wsAutoRetryMax=" + appConfig.Get(i) + ";\n");
                        continue;
                    case "keepEntryBlanks":
                        hs.Append("parent.keepBlanks=" + appConfig.Get(i) + ";\n");
                        continue;
                    case "defPage":
                        hs.Append("parent.defPage='" + appConfig.Get(i) + "';\n");
                        continue;
                    case "HideTrayIcons":
                        hs.Append("parent.HideIcons('" + appConfig.Get(i) + "');\n");
                        continue;
                    case "ShowTrayIcons":
                        hs.Append("parent.ShowIcons('" + appConfig.Get(i) + "');\n");
                        continue;
                    case "DeviceID":
                        // The bare DeviceID fills parent.hostDeviceID only while it is still
                        // '*none'.
                        hs.Append("if (parent.hostDeviceID=='*none') parent.hostDeviceID='" + appConfig.Get(i) + "';");
                        continue;
                    case "displayReportLink":
                    case "DisplayReportLink":
                        displayReportLink = appConfig.Get(i);
                        // A "no" in any case suppresses the link; any other value is passed to the
                        // client.
                        if (displayReportLink.ToLower() != "no")
                        {
                            hs.Append("parent.displayReportLink='" + displayReportLink + "';\n");
                        }
                        continue;
                    case "displayActiveSessions":
                    case "DisplayActiveSessions":
                        // Any value other than an exact "no" shows active sessions.
                        hs.Append("parent.displayActiveSessions=" + (appConfig.Get(i) != "no" ? "true" : "false") + ";\n");
                        continue;
                    case "displayPreferences":
                        displayPreferences = appConfig.Get(i);
                        continue;
                    case "displayHelpMenu":
                        if (appConfig.Get(i) == "no")
                        {
                            hs.Append("parent.showHelpMenu=false;\n");
                        }
                        continue;
                    case "PrintFont80":
                        hs.Append("parent.prt80FS='" + appConfig.Get(i) + "';");
                        continue;
                    case "PrintFont132":
                        hs.Append("parent.prt132FS='" + appConfig.Get(i) + "';");
                        continue;
                    case "PrintFont160":
                        hs.Append("parent.prt160FS='" + appConfig.Get(i) + "';");
                        continue;
                    case "WSFastRecovery":
                        if (appConfig.Get(i) == "yes")
                        {
                            hs.Append("parent.fastRecoveryMode=true;\n");
                        }
                        continue;
                    case "WSMonitorHealth":
                        if (appConfig.Get(i) == "yes")
                        {
                            hs.Append("parent.useHealthChecker=true;\n");
                        }
                        continue;
                    case "entryStyle":
                        hostStartup = appConfig.Get(i);
                        continue;
                    case "clipBoardAccess":
                        clipBoardAccess = appConfig.Get(i);
                        continue;
                    case "cursorStyle":
                        // Touch clients always get a non-blinking Block cursor, whatever the
                        // setting says; other clients get the configured style in place of
                        // BlockBlink.
                        if (isTouch)
                        {
                            startBlink = "Block";
                        }
                        else
                        {
                            startBlink = appConfig.Get(i);
                        }
                        continue;
                    case "cursorBackground":
                        hs.Append("parent.csrNoEntry='" + appConfig.Get(i) + "';");
                        continue;
                    case "cursorDataDark":
                        hs.Append("parent.csrDark='" + appConfig.Get(i) + "';");
                        continue;
                    case "cursorDataLight":
                        hs.Append("parent.csrLight='" + appConfig.Get(i) + "';");
                        continue;
                    case "cursorDataOpacity":
                        hs.Append("parent.csrOpacity=" + appConfig.Get(i) + ";");
                        continue;
                    case "lineSep":
                        // int.Parse throws on a non-integer value, which fails the page load;
                        // webServicesLevel below behaves the same way.
                        lineSep = int.Parse(appConfig.Get(i));
                        continue;
                    case "loadBalancerCookie":
                        hs.Append("parent.lbCookie='" + appConfig.Get(i) + "';");
                        continue;
                    case "scrollHistoryMax":
                        int histLen = 0;
                        // Unlike lineSep, an invalid value becomes 0 instead of throwing.
                        int.TryParse(appConfig.Get(i), out histLen);
                        hs.Append("parent.scrMax=" + histLen + ";");
                        continue;
                    case "doubleClickEnters":
                        // "no" disables the feature and "yes" means 500; a number is used as is,
                        // e.g. "750" gives parent.DCEnters=750; an unparsable value or 0 emits
                        // nothing.
                        string dclVal = appConfig.Get(i).ToLower();
                        if (dclVal != "no")
                        {
                            int dclk = 0;
                            if (dclVal == "yes")
                            {
                                dclk = 500;
                            }
                            else
                            {
                                int.TryParse(appConfig.Get(i), out dclk);
                            }
                            if (dclk != 0)
                            {
                                hs.Append("parent.DCEnters=" + dclk + ";");
                            }
                        }
                        continue;
                    case "VTMacros":
                        if (appConfig.Get(i).ToLower() == "yes")
                        {
                            hs.Append("parent.VTMacros=true;");
                        }
                        continue;
                    case "webServicesLevel":
                        webServicesLevel = int.Parse(appConfig.Get(i));
                        continue;
                    case "webServicesControl":
                        webServicesControl = appConfig.Get(i);
                        continue;
                    case "termCSS":
                        // termCSS applies only to non-Mac clients and MacTermCSS only to Mac
                        // clients, so neither overrides the other.
                        if (isMac)
                        {
                            continue;
                        }
                        tnCSS = appConfig.Get(i);
                        continue;
                    case "TNVTCSS":
                        tnvtCSS = appConfig.Get(i);
                        continue;
                    case "TN5250CSS":
                        f5250CSS = appConfig.Get(i);
                        continue;
                    case "TN3270CSS":
                        f3270CSS = appConfig.Get(i);
                        continue;
                    case "MacTermCSS":
                        if (!isMac)
                        {
                            continue;
                        }
                        tnCSS = appConfig.Get(i);
                        continue;
                    case "termFont":
                        // termFont is for clients that are neither Mac nor Android; MacTermFont
                        // and AndroidFont cover those two cases.
                        if (isMac || isAndroid)
                        {
                            continue;
                        }
                        defaultFont = appConfig.Get(i);
                        continue;
                    case "MacTermFont":
                        if (!isMac)
                        {
                            continue;
                        }
                        defaultFont = appConfig.Get(i);
                        continue;
                    case "AndroidFont":
                        if (!isAndroid)
                        {
                            continue;
                        }
                        defaultFont = appConfig.Get(i);
                        continue;
                    case "TermHost":
                    case "termHost":
                        textMacDevice = appConfig.Get(i);
                        continue;
                }
            }

            // TryGetValue sets its out argument to null on a miss, so the empty string is
            // restored. For example, TermHost="host2" resolves to host2's text before ';', and an
            // unknown key resolves to "".
            if (textMacDevice != null)
            {
                if (!hostList.TryGetValue(textMacDevice, out textMacDevice))
                {
                    textMacDevice = "";
                }
            }
            string isEmulator;
            // "emulator" in any case, including the default "Emulator", selects emulator startup.
            if (hostStartup.ToLower().Equals("emulator"))
            {
                isEmulator = "true";
            }
            else
            {
                isEmulator = "false";
            }

            // Protocol-specific styles not set in config use the terminal style chosen above.
            if (tnvtCSS == null)
            {
                tnvtCSS = tnCSS;
            }
            if (f5250CSS == null)
            {
                f5250CSS = tnCSS;
            }
            if (f3270CSS == null)
            {
                f3270CSS = tnCSS;
            }

            // issue the settings change based on matched configuration entries
            // parameter for text setting for position marker
            hs.Append("parent.SetProfile('" + displayPreferences + "','" + defaultFont + "','" + tnCSS + "','" + tnvtCSS + "','" + f5250CSS + "','" + f3270CSS + "',");
            // The SetProfile call built across these lines takes its arguments by position, so
            // adding or moving a value needs the same change in the client function; string values
            // are quoted, booleans and numbers are not.
            hs.Append((joinFontScaling ? "true" : "false") + "," + webServicesLevel + ",");
            hs.Append(lineSep + ",");
            hs.Append(isEmulator + ",'" + textMacDevice + "','" + webServicesControl + "'," + (autoStart == "true" ? "true" : "false") + "," + limit2WriteStructured + ",'");
            hs.Append(configVersion + "','" + startBlink + "','" + clipBoardAccess + "','" + hotSpotClass + "');\n");

            // Fonts and the deferred postInit calls come after SetProfile, and profileReady is set
            // last, so it stays unset if any earlier statement throws into the catch below.
            hs.Append("parent.EnableFonts('" + fonts.ToString() + "');\n");
            hs.Append(postInit.ToString());
            hs.Append("parent.profileReady=true;\n");
            hs.Append("}catch(e){\n");
            // Errors inside the second try are reported in an alert that includes the stack when
            // the browser provides one.
            hs.Append("\tvar stack=(e.stack) ? '\\n\\nStack=' + e.stack : '';\n");
            hs.Append("alert('SCprofile script error: '+e.message+stack);\n}\n");
            hs.Append("}\n");
            hs.Append("</script>\n");

            if (displayPreferences != "no")
            {
                // Touch clients get a 48-pixel settings icon and other clients 24 pixels; no icon
                // is written when displayPreferences is "no".
                string iClkSz = isTouch ? "48" : "24";
                db.Append("<img src=\"img/settings_" + iClkSz + ".png\" width=\"" + iClkSz + "\" height=\"" + iClkSz + "\" style=\"cursor:hand;cursor:pointer;\" onmousedown=\"parent.OpenTSettings(5);\" title=\"Click to open/close Settings Page\"/>");
            }
        }
    }
}
