/*
 * Reads and rewrites the web client's configuration. A static constructor loads cluster server
 * entries from the registry once per process into shared static fields, and GetClusterServerInfo
 * looks them up. CfgHelperFactory builds a snapshot from four sources: the registry host
 * definitions, the running appSettings and authentication section, the IIS and .NET registry
 * entries, and the identity sections of web.config. GetCfgJSON serializes that snapshot to JSON.
 * SetCfgJSON deserializes an edited snapshot, compares it with a new snapshot, edits web.config as
 * XML through AddOrUpdateSetting and XGetElement, saves it and returns a JSON log of the changes.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Configuration;
using System.Configuration;
using Microsoft.Win32;

using Privitec.JalleBex;

namespace Privitec.JalleBex
{
    [Serializable]
    public partial class CfgHelper
    {
        /// <summary>
        /// Static, so it is shared by every request in the process; CfgHelperFactory overwrites it
        /// with each snapshot's instanceTimestamp.
        /// </summary>
        private static DateTime activeTimestamp = DateTime.MinValue;
        /// <summary>
        /// Filled by the static constructor from the cluster key's ServerName value; it becomes
        /// null if that value is missing or is not a string.
        /// </summary>
        public static string clusterServerName = "";
        /// <summary>
        /// Maps a cluster registry subkey name to { "address:port", credentials }; it stays null
        /// when the cluster registry key does not exist.
        /// </summary>
        public static Dictionary<string, string[]> clusterServerIPAddresses = null;


        /// <summary>
        /// Returns the address/credentials pair for a cluster server name. The result is a
        /// two-element array of nulls when no cluster data was loaded, and null when data exists
        /// but the name is not a key, because TryGetValue sets its out argument to default on a
        /// miss.
        /// </summary>
        public static string[] GetClusterServerInfo(string serverName)
        {
            // Default result for the case where the static constructor found no cluster key and
            // the dictionary is null.
            string[] ipInfo = new string[2];

            try
            {
                // The null check means that a missing Cluster key gives the empty pair instead of
                // an exception.
                if (clusterServerIPAddresses != null)
                    clusterServerIPAddresses.TryGetValue(serverName, out ipInfo);

            }
            catch (Exception) { }

            return ipInfo;
        }

        // reads the local machine registry to pickup current cluster information
        // if TryGetValue in GetClusterServerInfo fails due to webclient terminal.min.js file being too out of sync with
        // the server registry information.
        static CfgHelper()
        {
            // Runs once, before the first use of any static member of this class, so the cluster
            // table reflects the registry as it was when the process started.
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Privitec\\Viewer\\Settings\\Cluster", false))
                {
                    if (rk != null)
                    {
                        // Created only inside this check, so a null dictionary later means the
                        // Cluster key was absent.
                        clusterServerIPAddresses = new Dictionary<string, string[]>();

                        clusterServerName = rk.GetValue("ServerName") as string;

                        string[] subKeys = rk.GetSubKeyNames();  // first subkey is always cluster server
                        foreach (string keyName in subKeys)
                        {
                            try
                            {
                                // Each subkey has its own try, so one bad server entry is skipped
                                // and the rest still load.
                                using (RegistryKey serverKey = rk.OpenSubKey(keyName))  
                                {
                                    string server = serverKey.GetValue("Address") as string;
                                    // The cast needs a DWORD value; a missing or non-integer Port
                                    // throws here, and the inner catch drops that subkey.
                                    int port = (int)serverKey.GetValue("Port");
                                    string creds = serverKey.GetValue("Credentials", null) as string;
                                    clusterServerIPAddresses.Add(keyName, new string[] { server + ":" + port.ToString(), creds } );  

                                }
                            }
                            catch (Exception) { }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                // Only failures in opening or enumerating the Cluster key reach this point,
                // because per-server failures are caught inside the loop.
                SCWebSvc.WriteToLog("CfgHelper", "Exception reading cluster information: " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a new snapshot with CfgHelperFactory and serializes it as a CfgHelper graph into
        /// memory; the caller owns the returned reader and its stream.
        /// </summary>
        public static StreamReader GetCfgJSON( HttpRequest request, HttpServerUtility server)
        {
            MemoryStream stm = new MemoryStream();
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CfgHelper));
            serializer.WriteObject(stm, CfgHelperFactory(request, server));
            // Rewinds the stream after writing, so the reader starts at the JSON instead of at the
            // end of the stream.
            stm.Seek(0, SeekOrigin.Begin);
            return new StreamReader(stm);
        }

        /// <summary>
        /// Sets the value of the appSettings "add" element that has the given key, or appends a new
        /// key/value element when settings has no such key; it returns true only when it appended.
        /// A new element is added to the XML but not to the settings dictionary.
        /// </summary>
        static bool AddOrUpdateSetting(XElement xappSettings, Dictionary<string, XElement> settings, string key, string value)
        {
            XElement settingElem = null;
            bool addedSetting = false;

            if (!settings.TryGetValue(key, out settingElem))
            {
                addedSetting = true;
                settingElem = new XElement("add");
                settingElem.Add(new XAttribute("key", key), new XAttribute("value", value));
                xappSettings.Add(settingElem);
            }
            else
                settingElem.Attribute("value").Value = value;

            return addedSetting;
        }

        /// <summary>
        /// Overload for callers that only need the element and not the created flag.
        /// </summary>
        static XElement XGetElement(XElement parent, string name)
        {
            bool wasCreated;
            return XGetElement(parent, name, out wasCreated);
        }
        /// <summary>
        /// Returns the first child with the given name. If there is none, it appends an empty child
        /// and sets created to true. Even a plain lookup therefore changes the tree when the
        /// element is missing.
        /// </summary>
        static XElement XGetElement(XElement parent, string name, out bool created)
        {
            XElement value = parent.Element(name);
            if (value == null)
            {
                created = true;
                value = new XElement(name);
                parent.Add(value);
            }
            else
                created = false;

            return value;
        }
        /// <summary>
        /// Applies an edited configuration to web.config. The returned JSON reports every change
        /// logged through ChangeInfo. If anything throws before the save, status becomes
        /// "Exception" with the message and the file is not written, because the save is the last
        /// step of the try.
        /// </summary>
        public static StreamReader SetCfgJSON(Stream json, HttpRequest request, HttpServerUtility server)
        {
            ChangeInfo changeInfo = new ChangeInfo();


            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(CfgHelper));
                // The current state is rebuilt from the registry and the running configuration, so
                // that the comparisons below only write settings whose values differ.
                CfgHelper before = CfgHelperFactory(request, server);
                // The incoming JSON must describe a CfgHelper; later steps read after.hosts and
                // the AZ fields from it.
                CfgHelper after = serializer.ReadObject(json) as CfgHelper;
                // Either feature leads to httpRuntime targetFramework being set to 4.5 near the
                // end of the method.
                bool bNewAZAD = after.useAZADSignon || after.useWebSockets;
                bool changedMenu = false;
                string defaultHost = null;
                string newDefaultHost = null;

                // new web.config may have been installed by upgrade so it needs to be edited
                XDocument xdoc = XDocument.Load(server.MapPath("~/web.config"));
                XElement xconfig = xdoc.Element("configuration");
                XElement xappSettings = xconfig.Element("appSettings");
                // Descendants includes nested elements, but only "add" elements are indexed below.
                IEnumerable<XElement> xsettings = xappSettings.Descendants();
                XElement xsystemWeb = xconfig.Element("system.web");
                XElement xsystemWebRT = xsystemWeb.Element("httpRuntime");

                // Indexes appSettings by key. Two "add" elements with the same key make
                // Dictionary.Add throw, so the whole edit ends in the Exception status and nothing
                // is saved.
                Dictionary<string, XElement> xsettingsDict = new Dictionary<string, XElement>();
                foreach (XElement el in xsettings)
                {
                    if (el.Name == "add")
                        xsettingsDict.Add(el.Attribute("key").Value, el);
                }


                // work on settings first as they will be different if security model will change.
                if (before.useWebSockets != after.useWebSockets)
                {
                    // Each flag is written only when it differs from the current state, and a
                    // yes/no pair is logged for it.
                    AddOrUpdateSetting(xappSettings, xsettingsDict, "UseWebSockets", after.useWebSockets ? "yes" : "no");
                    changeInfo.Log("Use WebSockets", before.useWebSockets ? "yes" : "no", after.useWebSockets ? "yes" : "no", after.useWebSockets ? "Web Sockets will now be used when client browser supports them..." : "Web Socket support will not be used.");
                }

                if (before.displayPrefs != after.displayPrefs)
                {
                    AddOrUpdateSetting(xappSettings, xsettingsDict, "displayPreferences", after.displayPrefs ? "yes" : "no");
                    changeInfo.Log("Display Preferences", before.displayPrefs ? "yes" : "no", after.displayPrefs ? "yes" : "no", after.displayPrefs ? "Users can change emulator settings" : "Users have no control over settings");
                }

                if (before.autoStart != after.autoStart)
                {
                    AddOrUpdateSetting(xappSettings, xsettingsDict, "AutoStart", after.autoStart ? "yes" : "no");
                    changeInfo.Log("Auto Start", before.autoStart ? "yes" : "no", after.autoStart ? "yes" : "no", after.autoStart ? "Active Default Host Connection starts on load" : "Host Selection Menu displays on page load");
                }

                if (before.webInputStyle != after.webInputStyle)
                {
                    // This flag is written as "Browser"/"Emulator", not yes/no, which matches how
                    // CfgHelperFactory reads entryStyle.
                    AddOrUpdateSetting(xappSettings, xsettingsDict, "entryStyle", after.webInputStyle ? "Browser" : "Emulator");
                    changeInfo.Log("Input Field Style", before.webInputStyle ? "Native Browser" : "Terminal Emulator", after.webInputStyle ? "Native Browser" : "Terminal Emulator", after.webInputStyle ? "Input fields use native Browser Input elements" : "Input fields mimic typical Terminal Emulators");
                }

                if (before.useAZADSignon != after.useAZADSignon)
                {
                    AddOrUpdateSetting(xappSettings, xsettingsDict, "AZSignonRequired", after.useAZADSignon ? "yes" : "no");
                    changeInfo.Log("Azure AD Security", before.useAZADSignon ? "yes" : "no", after.useAZADSignon ? "yes" : "no", after.useAZADSignon ? "Using Azure AD" : "Not Using Azure AD");
                }

                // Runs whenever Azure AD is on in the new state, not only when it changes, so each
                // save re-ensures that the identity sections exist and carry the current
                // thumbprints and URI.
                if (after.useAZADSignon)
                {
                    // ensure .NET 4.5 Elements are in place
                    bool created = false;
                    XElement xconfigSections = xconfig.Element("configSections");

                    if (xconfigSections == null)
                    {
                        xconfigSections = new XElement("configSections");
                        // AddFirst is used because the .NET configuration system requires
                        // configSections to be the first child of configuration.
                        xconfig.AddFirst(xconfigSections);

                        created = true;
                    }

                    bool found47, found50;
                    found47 = found50 = false;
                    if (!created) // if we didn't also create section, search existing
                    {
                        // Scans the existing section declarations so that a section already
                        // declared is not added again.
                        foreach (var section in xconfigSections.Descendants("section"))
                        {
                            XElement xSection = section;
                            if (xSection.Attribute("name").Value == "system.identityModel")
                                found47 = true;
                            if (xSection.Attribute("name").Value == "system.identityModel.services")
                                found50 = true;
                        }
                    }

                    if (!found47)
                    {
                        XElement xsection = new XElement("section", new XAttribute("name", "system.identityModel"),
                                                                    new XAttribute("type", "System.IdentityModel.Configuration.SystemIdentityModelSection, System.IdentityModel, Version=4.0.0.0, Culture=neutral, PublicKeyToken=B77A5C561934E089"));
                        xconfigSections.Add(xsection);
                    }

                    if (!found50)
                    {
                        XElement xsection = new XElement("section", new XAttribute("name", "system.identityModel.services"),
                                                                    new XAttribute("type", "System.IdentityModel.Services.Configuration.SystemIdentityModelServicesSection, System.IdentityModel.Services, Version=4.0.0.0, Culture=neutral, PublicKeyToken=B77A5C561934E089"));
                        xconfigSections.Add(xsection);
                    }

                    // need system.webServer
                    XElement xwebServer = XGetElement(xconfig, "system.webServer");
                    XElement xvalidation = XGetElement(xwebServer, "validation"); // and validateIntegratedModeConfiguration = false
                    // The validation attribute is set every time, whether or not the element
                    // already existed.
                    xvalidation.SetAttributeValue("validateIntegratedModeConfiguration", "false");

                    bool gotaNewElement;
                    XElement xmodules = XGetElement(xwebServer, "modules", out gotaNewElement);

                    // The two found flags are reset and reused here for the two module
                    // registrations, which are checked the same way as the sections.
                    found47 = found50 = false;
                    if (!gotaNewElement)
                    {
                        foreach (var module in xmodules.Descendants("add"))
                        {
                            XElement xModule = module;
                            if (xModule.Attribute("name").Value == "WSFederationAuthenticationModule")
                                found47 = true;
                            if (xModule.Attribute("name").Value == "SessionAuthenticationModule")
                                found50 = true;
                        }
                    }
                    if (!found47)
                    {
                        XElement xadd = new XElement("add",
                            new XAttribute("name", "WSFederationAuthenticationModule"),
                            new XAttribute("type", "System.IdentityModel.Services.WSFederationAuthenticationModule, System.IdentityModel.Services, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"),
                            new XAttribute("preCondition", "managedHandler"));
                        xmodules.Add(xadd);
                    }
                    if (!found50)
                    {
                        XElement xadd = new XElement("add",
                            new XAttribute("name", "SessionAuthenticationModule"),
                            new XAttribute("type", "System.IdentityModel.Services.SessionAuthenticationModule, System.IdentityModel.Services, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"),
                            new XAttribute("preCondition", "managedHandler"));
                        xmodules.Add(xadd);
                    }

                    // Creates each level of
                    // system.identityModel/identityConfiguration/issuerNameRegistry that is
                    // missing. The registry's type attribute is added only when this call creates
                    // the element, so an existing type is left alone.
                    XElement xSidSection = XGetElement(xconfig, "system.identityModel", out gotaNewElement);

                    XElement xSidConfig = XGetElement(xSidSection, "identityConfiguration", out gotaNewElement);

                    XElement xIssuerRegistry = XGetElement(xSidConfig, "issuerNameRegistry", out gotaNewElement);

                    if (gotaNewElement) // need to add type attribute
                        xIssuerRegistry.Add(new XAttribute("type", "System.IdentityModel.Tokens.ConfigurationBasedIssuerNameRegistry"));

                    XElement xTrustedIssuers = XGetElement(xIssuerRegistry, "trustedIssuers", out gotaNewElement);

                    // Elements returns a possibly empty sequence, never null; only direct "add"
                    // children are examined.
                    IEnumerable<XElement> trustedIssuers = xTrustedIssuers.Elements("add");

                    bool found1, found2, found3, found4;
                    found1 = found2 = found3 = found4 = false;
                    if (trustedIssuers != null)
                    {
                        foreach (var trustedIssuer in trustedIssuers)
                        {
                            XAttribute attrName = trustedIssuer.Attribute("name");
                            XAttribute attrThumbprint = trustedIssuer.Attribute("thumbprint");

                            if (attrName != null)
                            {
                                // Four fixed issuer names map to azPrint through azPrint4. Entries
                                // with other names or without a name are left untouched.
                                switch (attrName.Value)
                                {
                                    case "FVTermAZ":
                                        if (attrThumbprint == null || attrThumbprint.Value != after.azPrint)
                                        {
                                            changeInfo.Log("Thumbprint1", attrThumbprint != null ? attrThumbprint.Value : "undefined", after.azPrint, "Changed First AZ certificate thumbprint");
                                            // SetAttributeValue with a null value removes the
                                            // attribute, so clearing a thumbprint in the edit
                                            // removes it from an existing entry.
                                            trustedIssuer.SetAttributeValue("thumbprint", after.azPrint);
                                        }
                                        found1 = true;
                                        break;
                                    case "FVTermAZ2":
                                        if (attrThumbprint == null || attrThumbprint.Value != after.azPrint2)
                                        {
                                            changeInfo.Log("Thumbprint2", attrThumbprint != null ? attrThumbprint.Value : "undefined", after.azPrint2, "Changed second AZ certificate thumbprint");
                                            trustedIssuer.SetAttributeValue("thumbprint", after.azPrint2);
                                        }
                                        found2 = true;
                                        break;
                                    case "FVTermAZ3":
                                        if (attrThumbprint == null || attrThumbprint.Value != after.azPrint3)
                                        {
                                            changeInfo.Log("Thumbprint3", attrThumbprint != null ? attrThumbprint.Value : "undefined", after.azPrint3, "Changed third AZ certificate thumbprint");
                                            trustedIssuer.SetAttributeValue("thumbprint", after.azPrint3);
                                        }
                                        found3 = true;
                                        break;
                                    case "FVTermAZ4":
                                        if (attrThumbprint == null || attrThumbprint.Value != after.azPrint4)
                                        {
                                            changeInfo.Log("Thumbprint4", attrThumbprint != null ? attrThumbprint.Value : "undefined", after.azPrint4, "Changed fourth AZ certificate thumbprint");
                                            trustedIssuer.SetAttributeValue("thumbprint", after.azPrint4);
                                        }
                                        found4 = true;
                                        break;
                                }
                            }
                        }

                        // A missing slot is added only when its new thumbprint is non-empty.
                        // Example: azPrint2 "" with no FVTermAZ2 entry adds nothing and logs
                        // nothing.
                        if (!found1 && !string.IsNullOrEmpty(after.azPrint))
                        {
                            XElement xissuer = new XElement("add");
                            xTrustedIssuers.Add(xissuer);
                            changeInfo.Log("Thumbprint1", "undefined", after.azPrint, "Added first AZ certificate thumbprint");
                            xissuer.Add(new XAttribute("thumbprint", after.azPrint), new XAttribute("name", "FVTermAZ"));
                        }
                        if (!found2 && !string.IsNullOrEmpty(after.azPrint2))
                        {
                            XElement xissuer = new XElement("add");
                            xTrustedIssuers.Add(xissuer);
                            changeInfo.Log("Thumbprint2", "undefined", after.azPrint2, "Added second AZ certificate thumbprint");
                            xissuer.Add(new XAttribute("thumbprint", after.azPrint2), new XAttribute("name", "FVTermAZ2"));
                        }
                        if (!found3 && !string.IsNullOrEmpty(after.azPrint3))
                        {
                            XElement xissuer = new XElement("add");
                            xTrustedIssuers.Add(xissuer);
                            changeInfo.Log("Thumbprint3", "undefined", after.azPrint3, "Added third AZ certificate thumbprint");
                            xissuer.Add(new XAttribute("thumbprint", after.azPrint3), new XAttribute("name", "FVTermAZ3"));
                        }
                        if (!found4 && !string.IsNullOrEmpty(after.azPrint4))
                        {
                            XElement xissuer = new XElement("add");
                            xTrustedIssuers.Add(xissuer);
                            changeInfo.Log("Thumbprint4", "undefined", after.azPrint4, "Added fourth AZ certificate thumbprint");
                            xissuer.Add(new XAttribute("thumbprint", after.azPrint4), new XAttribute("name", "FVTermAZ4"));
                        }
                    }

                    // Only the first "add" under audienceUris is read or written, so any further
                    // audience entries are kept as they are.
                    XElement xAudienceUris = XGetElement(xSidConfig, "audienceUris");
                    XElement xAud = XGetElement(xAudienceUris, "add", out gotaNewElement);
                    if (gotaNewElement)
                    {
                        changeInfo.Log("AZADUri", "undefined", after.azUri, "Added the Azure AD Application URI");
                        xAud.Add(new XAttribute("value", after.azUri));
                    }
                    else
                    {
                        XAttribute val = xAud.Attribute("value");
                        if (val == null || val.Value != after.azUri)
                        {
                            changeInfo.Log("AZADUri", val != null ? val.Value : "undefined", after.azUri, "Updated the Azure AD Application URI");
                            xAud.SetAttributeValue("value", after.azUri);
                        }
                    }

                    XElement xSecTokenHandlers = XGetElement(xSidConfig, "securityTokenHandlers");

                    // The handler add/remove pair gets its type attribute only when this call
                    // creates it; existing handler entries are not changed.
                    XElement xadd2 = XGetElement(xSecTokenHandlers, "add", out gotaNewElement);
                    if (gotaNewElement)
                        xadd2.Add(new XAttribute("type", "System.IdentityModel.Services.Tokens.MachineKeySessionSecurityTokenHandler, System.IdentityModel.Services, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));

                    XElement xremove = XGetElement(xSecTokenHandlers, "remove", out gotaNewElement);
                    if (gotaNewElement)
                        xremove.Add(new XAttribute("type", "System.IdentityModel.Tokens.SessionSecurityTokenHandler, System.IdentityModel, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"));

                    // certificateValidationMode is set only when the element is new, so an
                    // existing mode is kept.
                    XElement xCertVal = XGetElement(xSidConfig, "certificateValidation", out gotaNewElement);
                    if (gotaNewElement)
                        xCertVal.Add(new XAttribute("certificateValidationMode", "None"));

                    XElement xSIMS = XGetElement(xconfig, "system.identityModel.services", out gotaNewElement);
                    // An existing services section is emptied, and the block below always rebuilds
                    // it. Without the RemoveAll, adding requireSsl and the wsFederation attributes
                    // to old elements would throw for duplicate attributes.
                    if (!gotaNewElement)
                        xSIMS.RemoveAll();
                    {
                        // should only need to set the value for "requireSSL"
                        XElement xFedConfig = XGetElement(xSIMS, "federationConfiguration");
                        XElement xCookieHandler = XGetElement(xFedConfig, "cookieHandler");
                        xCookieHandler.Add(new XAttribute("requireSsl", "true"));

                        XElement xWSFed = XGetElement(xFedConfig, "wsFederation");
                        // The realm is taken from azUri, so the federation realm and the audience
                        // URI above stay in step.
                        xWSFed.Add(new XAttribute("passiveRedirectEnabled", "false"),
                                   new XAttribute("issuer", "https://login.windows.net/common/wsfed"),
                                   new XAttribute("realm", after.azUri),
                                   new XAttribute("requireHttps", "true"));
                    }
                }

                // Authentication and authorization are rewritten only when the Windows security
                // flag changes.
                if (before.windowsSecurity != after.windowsSecurity)
                {
                    string mode = after.windowsSecurity ? "Windows" : "None";
                    XElement xAuthentication = xsystemWeb.Element("authentication");
                    XElement xAuthorization = xsystemWeb.Element("authorization");
                    if (xAuthentication == null)
                    {
                        xAuthentication = new XElement("authentication");
                        xsystemWeb.Add(xAuthentication);
                    }

                    // Example: windowsSecurity true gives mode "Windows"; false gives mode "None".
                    xAuthentication.SetAttributeValue("mode", mode);

                    if (xAuthorization == null)
                    {
                        xAuthorization = new XElement("authorization");
                        xsystemWeb.Add(xAuthorization);
                    }
                    else
                        xAuthorization.RemoveAll();

                    // add in a deny users = "?" if server is no longer in Windows (implicit)
                    if (after.windowsSecurity)
                    {
                        changeInfo.Log("Security", "Macro Mode", "Windows", "Added rule to deny unrecognized users");
                        XElement xdeny = new XElement("deny");
                        xdeny.Add(new XAttribute("users", "?"));
                        xAuthorization.Add(xdeny);
                    }
                    else
                    {
                        changeInfo.Log("Security", "Windows", "Macro Mode", "One rule to allow all (*) users");
                    }
                    // The allow-all rule is always appended last. In Windows mode the deny "?"
                    // rule comes first, so anonymous users match it before they reach the allow
                    // rule.
                    XElement xallow = new XElement("allow");
                    xallow.Add(new XAttribute("users", "*"));
                    xAuthorization.Add(xallow);

                }

                // Hosts are matched by dictionary key between the current and the edited state;
                // hosts present only in after.hosts are not visited here and appear only through
                // the menu rebuild.
                foreach (var entry in before.hosts)
                {
                    CfgHost value;
                    if (after.hosts.TryGetValue(entry.Key, out value))
                    {
                        // Any change in menu membership triggers a full renumbering of the host
                        // entries below instead of an in-place edit.
                        if (entry.Value.includeInMenu != value.includeInMenu)
                        {
                            changedMenu = true;

                            if (value.includeInMenu)
                            {
                                changeInfo.Log("Host " + entry.Key, "InActive", "Active", "Description=" + value.description);
                            }
                            else
                            {
                                changeInfo.Log("Host " + entry.Key, "Active", "InActive", "Removed...");
                            }
                        }
                        // not a structural change, apply just a description change
                        else if (entry.Value.includeInMenu && entry.Value.description != value.description)
                        {
                            // A description-only change rewrites that host's own appSettings key
                            // as "name[:options];description", without renumbering.
                            changeInfo.Log("Host " + entry.Key + " Description", entry.Value.description, value.description, "");

                            AddOrUpdateSetting(xappSettings, xsettingsDict, entry.Value.keyName, value.name + (value.connectOptions != null ? ":" + value.connectOptions : "") + ";" + value.description);
                        }

                        // defaultHost records the name that lost default status and newDefaultHost
                        // the one that gained it, so that both ends can be logged.
                        if (entry.Value.defaultHost != value.defaultHost)
                        {
                            if (value.defaultHost)
                                newDefaultHost = value.name;
                            else
                                defaultHost = entry.Value.name;
                        }
                    }
                    else
                    {
                        // A host present before but absent from the edited data is logged only;
                        // its appSettings entry is not removed unless the menu is rebuilt.
                        changeInfo.Log("host", entry.Key, "Unknown", "Host lost in web client!");
                    }
                }


                // Rebuild path: first every current menu entry is removed, then after.hosts are
                // written as host1, host2 and so on in dictionary enumeration order.
                if (changedMenu)
                {
                    int i = 1;
                    string hostKey = "host";
                    XElement hostEl;
                    // Removal uses the keyNames recorded by CfgHelperFactory; a keyName that is
                    // not in the index is skipped.
                    foreach (var entry in before.hosts)
                    {
                        if (entry.Value.includeInMenu)
                        {
                            if (xsettingsDict.TryGetValue(entry.Value.keyName, out hostEl))
                                hostEl.Remove();
                        }
                    }
                    foreach (var entry in after.hosts)
                    {
                        if (entry.Value.includeInMenu)
                        {
                            XElement el = new XElement("add");
                            // Example: after.hosts A (in menu), B (not in menu), C (in menu,
                            // default) gives host1 = A, host2 = C, and TermHost = host2.
                            el.Add(new XAttribute("key", hostKey + i.ToString()),
                               new XAttribute("value", entry.Value.name + (entry.Value.connectOptions != null ? ":" + entry.Value.connectOptions : "") + ";" + entry.Value.description));

                            xappSettings.Add(el);
                            // While rebuilding, TermHost points to the new numbered key, because
                            // the old keyName may have shifted.
                            if (entry.Value.defaultHost)
                                AddOrUpdateSetting(xappSettings, xsettingsDict, "TermHost", hostKey + i.ToString());
                            i++;
                        }
                    }
                }
                else if (newDefaultHost != null)
                {
                    // Without renumbering, keyNames stay valid, so TermHost is set to the first
                    // host flagged as default.
                    foreach (var entry in after.hosts)
                    {
                        if (entry.Value.defaultHost)
                        {
                            AddOrUpdateSetting(xappSettings, xsettingsDict, "TermHost", entry.Value.keyName);
                            break;
                        }
                    }

                }

                // The default-host change is logged only when both the old and the new default
                // were seen.
                if (newDefaultHost != null && defaultHost != null)
                    changeInfo.Log("Default Host", defaultHost, newDefaultHost, "Will be default for new users");

                if (bNewAZAD)  // must specify .NET framework 4.5
                {
                    if (xsystemWebRT == null)
                    {
                        xsystemWebRT = new XElement("httpRuntime");
                        xsystemWeb.Add(xsystemWebRT);
                    }

                    // Sets only the targetFramework attribute, creating httpRuntime if needed;
                    // other httpRuntime attributes are kept.
                    xsystemWebRT.SetAttributeValue("targetFramework", "4.5");
                }

                // Writes to the same path that was loaded, and only after every edit above has
                // succeeded.
                SaveWebConfig(xdoc, server.MapPath("~/web.config"));
            }
            catch (Exception ex)
            {
                // Changes logged before the exception stay in changeInfo, although the file was
                // not saved.
                changeInfo.status = "Exception";
                changeInfo.message = ex.Message;
            }

            // The change log is serialized the same way as GetCfgJSON, into a rewound memory
            // stream that the caller owns.
            DataContractJsonSerializer jSerializer = new DataContractJsonSerializer(typeof(ChangeInfo));
            MemoryStream stm = new MemoryStream();
            jSerializer.WriteObject(stm, changeInfo);
            stm.Seek(0, SeekOrigin.Begin);
            return new StreamReader(stm);
        }

        /// <summary>
        /// drives configuration editing by using a set of defaults from the Viewer Admin Registry
        /// and the web.config of the web client
        /// </summary>
        public static CfgHelper CfgHelperFactory(HttpRequest request, HttpServerUtility server)
        {
            // Each call builds a new instance; the constructor supplies empty host, font and CSS
            // collections, which the code below fills.
            CfgHelper cfg = new CfgHelper();
            CfgHost host = null;

            // IISVersion drives both requirement checks further down (8.0 for Web Sockets, 7.5 for
            // Azure AD).
            cfg.IISVersion = SCDispatcher.GetIISVersion(request);

            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            AuthenticationSection auth = ConfigurationManager.GetSection("system.web/authentication") as AuthenticationSection;
            // The Hosts key and the authentication section must exist; no try surrounds this part,
            // so their absence throws to the caller.
            RegistryKey hostRK = Registry.LocalMachine.OpenSubKey("Software\\Privitec\\Viewer\\Settings\\Hosts");

            // Any authentication mode other than Windows gives false.
            cfg.windowsSecurity = auth.Mode == AuthenticationMode.Windows;
            string[] hostNames = hostRK.GetSubKeyNames(); // get all host entries added
            foreach (string hostName in hostNames)
            {
                string key = hostName;
                RegistryKey hostDefRK = hostRK.OpenSubKey(key);

                // if the member is already there, its description will be updated later
                cfg.hosts[key] = host = new CfgHost();

                // add each host to a list of host definitions that are the set of all possible hosts available
                host.name = key;
                // Registry entries give each host's address and protocol. Their description, menu
                // flag and default flag come from the appSettings loop below.
                host.address = hostDefRK.GetValue("Address") as string;
                host.protocol = hostDefRK.GetValue("Protocol") as string;

            }

            // TermHost holds an appSettings key such as "host2", not a host name; it is compared
            // with each key below.
            string defaultTermHost = appSettings["TermHost"];

            // Only the exact value "Browser" gives true; a missing or different entryStyle means
            // the emulator style.
            cfg.webInputStyle = appSettings["entryStyle"] == "Browser";

            // Iterates by index so that the key and value at the same position can be read
            // together.
            for (int i = 0; i < appSettings.Count; i++)
            {
                string key = appSettings.GetKey(i);
                if (key.StartsWith("host"))  // all user configurable host names begin with host)
                {
                    // The value is expected in the form "name[:options];description" and must
                    // contain a ';', since values[1] is read below.
                    string[] values = appSettings[i].Split(';'); // split description from host name

                    // find the host in possible host dictionary by its actual host name (not key or alias)
                    string hostName = values[0];  // hostName could contain 127.0.0.1:23 for AWS connect option
                    string connectOptions = null;
                    // Splits at the first colon. Example: "alpha:tn;Sales" gives name "alpha",
                    // connectOptions "tn" and description "Sales".
                    int colonPos = hostName.IndexOf(':');
                    if (colonPos != -1)
                    {
                        connectOptions = hostName.Substring(colonPos + 1);
                        hostName = hostName.Substring(0, colonPos);
                    }
                    // A host listed in appSettings but not in the registry is still added, with a
                    // message telling the administrator to add its definition.
                    if (!cfg.hosts.TryGetValue(hostName, out host))
                    {
                        host = new CfgHost();
                        //allow host to be used even though it is not a member of definitions in the registry
                        // such as when it is a cluster connection when the webclient is expected to connect
                        // to a cluster registered host
                        host.name = hostName;
                        host.message = "This Host is missing a definition in the Privitec Viewer Registry.  Either un-check it as an active FVTerm Host or be sure to add as a host definition using the Privitec Viewer Administration Console";
                        cfg.hosts[hostName] = host;
                    }

                    // Only the host whose key equals TermHost is marked as the default.
                    if (key == defaultTermHost)
                        host.defaultHost = true;
                    // Overwrites any registry-derived values for the host; keyName keeps the
                    // appSettings key so that SetCfgJSON can update or remove that entry.
                    host.connectOptions = connectOptions;
                    host.description = values[1];
                    host.includeInMenu = true;
                    host.keyName = key;

                    

                }
                else if (key.StartsWith("font"))  // key will be fontX where X is index
                {
                    // Font and CSS entries are collected in appSettings order, without sorting by
                    // their numeric suffix.
                    cfg.fontList.Add(appSettings[i]);
                }
                else if (key.StartsWith("MacFont")) // key will be MacFontX where X is index
                {
                    cfg.macFontList.Add(appSettings[i]);
                }
                else if (key.StartsWith("css"))  // key will be cssX, where X is index
                {
                    cfg.CSSList.Add(appSettings[i]);
                }
                else if (key == "termFont")  //default fonts
                {
                    cfg.defaultFontPC = appSettings[i];
                }
                else if (key == "MacTermFont")
                {
                    cfg.defaultFontMac = appSettings[i];
                }
                else if (key == "displayPreferences")
                {
                    cfg.displayPrefs = appSettings[i] == "yes";
                }
                else if (key == "MacTermCSS")
                {
                    cfg.defaultMacCSS = appSettings[i];
                }
                else if (key == "termCSS")
                {
                    cfg.defaultCSS = appSettings[i];
                }
                else if (key == "cursorStyle")
                {
                    cfg.defaultCursorStyle = appSettings[i];
                }
                else if (key == "AutoStart")
                {
                    cfg.autoStart = appSettings[i] == "yes";
                }
                else if (key == "UseWebSockets")
                {
                    cfg.useWebSockets = appSettings[i] == "yes";
                }
                else if (key == "AZSignonRequired")
                {
                    cfg.useAZADSignon = appSettings[i] == "yes";
                }
            }

            // The same HTML heading begins both reason messages; a null reason means that
            // requirement was met.
            string reasonStart = "<span style=\"font-weight:bold\">Missing Web Sockets Requirements:</span><br />";
            // Example: IISVersion 7.5 sets noWSReason here, while the Azure AD check below still
            // runs because 7.5 meets its minimum.
            if (cfg.IISVersion < 8.0)
            {
                cfg.noWSReason = reasonStart + "Internet Information Services (IIS) is at Version " + cfg.IISVersion.ToString() + " and Version 8.0 or higher is required";
            }
            else
            {
                try
                {
                    int wsValue = 0;
                    using (RegistryKey rkws = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\InetStp\\Components"))
                    {
                        // A WebSockets value of 0, or a missing one, means the IIS feature is not
                        // installed; a non-DWORD value throws and becomes the exception reason.
                        wsValue = (int)rkws.GetValue("WebSockets", 0);
                    }
                    if (wsValue == 0)
                        cfg.noWSReason = reasonStart + "The IIS Web Sockets Feature is not activated--please activate the Web Sockets IIS feature and re-run the FVTerm CfgAdmin tool...<br/><br/>Note that if you are using IIS Express or are sure that Web Sockets are active, you can directly edit the FVTerm web.config and set the value for UseWebSockets to 'yes' to activate their use with FVTerm...";
                }
                catch (Exception ex)
                {
                    cfg.noWSReason = reasonStart + "Exception " + ex.Message + " trying to determine if the IIS Web Sockets feature is enabled";
                }

            }

            // The Azure AD checks are independent of the Web Sockets checks, so both reasons can
            // be set.
            if (cfg.IISVersion < 7.5)
            {
                cfg.noAZADReason = reasonStart + "Internet Information Services (IIS) is at Version " + cfg.IISVersion.ToString() + " and Version 7.5 or higher is required";
            }
            else
            {
                try
                {
                    string netVersion = null;
                    using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full"))
                    {
                        if (rk != null)
                        {
                            netVersion = (string)rk.GetValue("Version", null);
                            Version parsedNetVersion;
                            // netVersion is cleared when it does not parse or is below 4.5.
                            // Example: "4.0.30319" → cleared, so the requirement message is set;
                            // "4.5.51209" → kept.
                            if (!Version.TryParse(netVersion, out parsedNetVersion) || parsedNetVersion < new Version(4, 5))
                                netVersion = null;
                        }
                    }
                    if (netVersion == null)
                    {
                        cfg.noAZADReason = reasonStart + "Azure AD Signon Integration requires .NET 4.5 to be installed on the server...";
                    }

                }
                catch (Exception ex)
                {
                    cfg.noAZADReason = reasonStart + "Exception " + ex.Message + " trying to read registry to determine if .NET 4.5 is installed";
                }
            }

            try
            {
                // This web.config is only read: XGetElement may add missing elements to this
                // in-memory copy, but the document is never saved here, so "created" simply means
                // that the element was absent.
                XDocument xdoc = XDocument.Load(server.MapPath("~/web.config"));
                XElement xconfig = xdoc.Element("configuration");
                XElement xissuerNameRegistry, xidentityConfiguration, xsystemIdentityModel;
                bool created;
                // Each nested level is read only when it already existed, so a missing section
                // leaves the AZ fields null.
                xsystemIdentityModel = XGetElement(xconfig, "system.identityModel", out created);
                if (!created)
                {
                    xidentityConfiguration = XGetElement(xsystemIdentityModel, "identityConfiguration", out created);
                    if (!created)
                    {
                        xissuerNameRegistry = XGetElement(xidentityConfiguration, "issuerNameRegistry", out created);
                        if (!created)
                        {
                            XElement xTrustedIssuers = XGetElement(xissuerNameRegistry, "trustedIssuers", out created);
                            if (!created)
                            {
                                // Only entries that have both a name and a thumbprint are copied
                                // into the four azPrint slots; entries with other names are
                                // skipped.
                                IEnumerable<XElement> trustedIssuers = xTrustedIssuers.Elements("add");
                                if (!created)
                                {
                                    foreach (var trustedIssuer in trustedIssuers)
                                    {
                                        XElement xtrust = trustedIssuer;
                                        XAttribute attrThumbprint = xtrust.Attribute("thumbprint");
                                        XAttribute attrName = xtrust.Attribute("name");
                                        if (attrThumbprint != null && attrName != null)
                                        {
                                            switch (attrName.Value)
                                            {
                                                case "FVTermAZ":
                                                    cfg.azPrint = attrThumbprint.Value;
                                                    break;
                                                case "FVTermAZ2":
                                                    cfg.azPrint2 = attrThumbprint.Value;
                                                    break;
                                                case "FVTermAZ3":
                                                    cfg.azPrint3 = attrThumbprint.Value;
                                                    break;
                                                case "FVTermAZ4":
                                                    cfg.azPrint4 = attrThumbprint.Value;
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        XElement xAudienceUri;
                        // The audience URI is read from the first "add" under audienceUris, the
                        // same element that SetCfgJSON writes.
                        XElement xAudienceUris = XGetElement(xidentityConfiguration, "audienceUris", out created);
                        if (!created)
                        {
                            xAudienceUri = XGetElement(xAudienceUris, "add", out created);
                            if (!created)
                            {
                                XAttribute attrUri = xAudienceUri.Attribute("value");
                                if (attrUri != null)
                                    cfg.azUri = attrUri.Value;
                            }
                        }
                    }
                }
            }
            catch (Exception) { };

            // The snapshot time and the shared static timestamp get the same value.
            activeTimestamp = cfg.instanceTimestamp = System.DateTime.Now;
            return cfg;
        }
        /// <summary>
        /// These public instance fields are what the JSON snapshot carries between GetCfgJSON and
        /// SetCfgJSON.
        /// </summary>
        public bool useAZADSignon;   // whether to use Azure AD Signon as security
        /// <summary>
        /// Keyed by registry subkey name, or by the appSettings host name for hosts without a
        /// registry definition.
        /// </summary>
        public Dictionary<string, CfgHost> hosts = null;
        public string defaultCSS;
        public string defaultMacCSS;
        public string defaultCursorStyle;
        public bool windowsSecurity;
        public bool useWebSockets;
        public bool displayPrefs;  // whether preferences button displays for host
        public bool autoStart;
        /// <summary>
        /// Null when Web Sockets are available; otherwise holds HTML text explaining which
        /// requirement is missing.
        /// </summary>
        public string noWSReason = null;
        public string noAZADReason = null;
        /// <summary>
        /// The four thumbprints correspond to the trusted issuer names FVTermAZ, FVTermAZ2,
        /// FVTermAZ3 and FVTermAZ4 in web.config.
        /// </summary>
        public string azPrint = null;
        public string azPrint2 = null;
        public string azPrint3 = null;
        public string azPrint4 = null;
        public string azUri = null;
        public DateTime instanceTimestamp;
        public List<string> CSSList = null;
        public List<string> fontList = null;
        public List<string> macFontList = null;
        /// <summary>
        /// Initial value only; CfgHelperFactory replaces it with the value from
        /// SCDispatcher.GetIISVersion.
        /// </summary>
        public double IISVersion = 6.0;
        public bool webInputStyle = false;
        public string defaultFontMac;
        public string defaultFontPC;
        /// <summary>
        /// Creates empty collections so that CfgHelperFactory can add to them directly; the
        /// timestamp set here is replaced at the end of the factory.
        /// </summary>
        public CfgHelper()
        {
            hosts = new Dictionary<string, CfgHost>();
            CSSList = new List<string>();
            fontList = new List<string>();
            macFontList = new List<string>();
            instanceTimestamp = System.DateTime.Now;

        }

    }

}
