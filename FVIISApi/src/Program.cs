/*
 * Installer helper for an IIS web application that runs either from the command line or as a
 * window. Main dispatches the first argument to a query, setup, backup, upgrade or pool start/stop
 * step, and opens SetupForm when there are no arguments. The steps share state through a registry
 * key under HKEY_LOCAL_MACHINE opened by GetRK. DoInsQuery writes the FVTermInfo values (AppName,
 * AppPath, SiteName, AppPool) that DoInsAction, DoFVTermBackup and DoFVTermUpgrade later read, so
 * insquery has to run first. Setup configures the virtual folder, registers ASP.NET 4 and grants
 * folder rights through SetFVTermAccess, SetAccess and CanonicalizeDacl. Backup copies listed
 * files into an InsBackup folder, and upgrade merges settings and marked page sections from those
 * copies back into the installed files.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.IO;

using System.Windows.Forms;
using Microsoft.Win32;
using System.Security.AccessControl;
using System.Security.Principal;

using SytaLin;
using System.Xml.Linq;

namespace FVIISApi
{
    static class Program
    {
        /// <summary>
        /// Pool name used by the stoppool and startpool commands. DoInsQuery also records it as
        /// AppPool whenever no pool id is found or the found pool does not report v4.0.
        /// </summary>
        public const string FVTERMPOOLNAME = "FVTerm v4.0";
        /// <summary>
        /// Marker pair around the part of a page that DoFVTermUpgrade carries over from the backup
        /// copy into the installed copy. Both markers must be present in both files, or the page is
        /// left alone.
        /// </summary>
        private const string PreserveStart = "<!--Preserve Start-->";
        private const string PreserveEnd = "<!--Preserve End-->";

        /// <summary>
        /// Windows Forms dialogs and SetupForm need a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Visual styles and the text rendering default have to be set before any window or
            // message box is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string message = null;
            // Only the first argument is lower-cased, so command names are case-insensitive, while
            // the optional second argument must be exactly "quiet".
            string cmd = (args.Length > 0) ? args[0].ToLower() : "no command";
            if (args.Length > 0)
            {
                // The exit code starts at 1 and is replaced only by a nonzero error code from a
                // step. Every command that finishes without an error, including stoppool and
                // startpool, therefore exits with 1. An exception reaching Main gives -1 and an
                // unknown command gives -8.
                int result = 1;
                // Quiet suppresses dialogs only for insquery failures, unknown commands and
                // exceptions; setup, backup and upgrade failures always show a message box.
                bool asQuiet = (args.Length>1 && ((string)args[1] == "quiet"));
                try
                {
                    bool isInsQuery = (cmd == "insquery");
                    bool isInsSetup = (cmd == "inssetup");
                    bool isInsBackup = (cmd == "insbackup");
                    bool isInsUpgrade = (cmd == "insupgrade");
                    bool isStopPool = (cmd == "stoppool");
                    bool isStartPool = (cmd == "startpool");

                    if (isStopPool)
                    {
                        // Both pool commands act on FVTERMPOOLNAME only, whatever AppPool is
                        // recorded in the registry.
                        IISAdmin.StopAppPool(FVTERMPOOLNAME);
                    }
                    else if (isStartPool)
                    {
                        IISAdmin.StartAppPool(FVTERMPOOLNAME);
                    }
                    else if (isInsQuery)
                    {
                        // DoInsQuery returns -8 when only IIS Express is present but its per-user
                        // folder does not exist yet, -9 when no IIS version is found, and -2 on an
                        // exception.
                        int iErr = DoInsQuery(ref message);
                        if (iErr != 0)
                        {
                            if (!asQuiet) MessageBox.Show(message, "Installation query problem with Internet Information Services Setup");
                            result = iErr;
                        }
                    }
                    else if (isInsSetup)
                    {
                        // Relies on the registry values that insquery stored; a missing FVTermInfo
                        // subkey makes DoInsAction return -1.
                        int iErr = DoInsAction(ref message);
                        if (iErr != 0)
                        {
                            MessageBox.Show(message, "Installation setup problem with Internet Information Services Setup");
                            result = iErr;
                        }
                    }
                    else if (isInsBackup)
                    {
                        // Must run while the old files are still in the application folder, since
                        // it copies them into InsBackup. It returns -7 if web.config is absent
                        // there.
                        int iErr = DoFVTermBackup(ref message);
                        if (iErr != 0)
                        {
                            MessageBox.Show(message, "FVTerm Backup problem with Internet Information Services Setup");
                            result = iErr;
                        }
                    }
                    else if (isInsUpgrade)
                    {
                        // Reads the InsBackup copies made by insbackup and writes into the files
                        // currently in the application folder, so it belongs after the new files
                        // are in place.
                        int iErr = DoFVTermUpgrade(ref message);
                        if (iErr != 0)
                        {
                            MessageBox.Show(message, "FVTerm Upgrade problem with Internet Information Services Setup");
                            result = iErr;
                        }
                    }
                    else
                    {
                        // message is still null on this path, so the dialog body is empty and only
                        // the caption names the command.
                        if (!asQuiet) MessageBox.Show(message, cmd + " Is an unknown command");
                        result = -8;
                    }
                }
                catch (Exception ex)
                {
                    // Catches mainly failures of the pool commands, since the Do helpers catch
                    // their own exceptions and return -2.
                    if (!asQuiet) MessageBox.Show(message, cmd + " Exception: " + ex.ToString());
                    result = -1;
                }
                // Set as well as returned, so the process exit code is the same either way.
                Environment.ExitCode = result;
                return result;
            }
            // With no arguments the interactive SetupForm runs until it is closed, and the process
            // then returns 1.
            Application.Run(new SetupForm());
            return 1;
        }

        /// <summary>
        /// Returns 0 when it completes, including when InsBackup is missing and nothing is done,
        /// and -2 after any exception. An exception is also shown in two dialogs: the exception
        /// text and the step log gathered in sb.
        /// </summary>
        public static int DoFVTermUpgrade(ref string message)
        {
            // Step log, appended as the upgrade proceeds and shown only when an exception occurs,
            // to show how far the upgrade got.
            StringBuilder sb = new StringBuilder();
            try
            {
                int result = 0;
                message = null;
                // Read access is enough because only AppPath is read; DoInsQuery must already have
                // created FVTermInfo.
                using (RegistryKey rk = GetRK(false))
                {
                    using (RegistryKey iisCfg = rk.OpenSubKey("FVTermInfo", false))
                    {
                        // GetValue gives null when AppPath was never stored, and that is turned
                        // into an exception and so into the -2 result.
                        string FVTermPath = iisCfg.GetValue("AppPath") as string;
                        if (FVTermPath == null) throw new Exception("FVTermPath not available during FVTermBackup");
                        // AppPath may hold environment variables. A trailing backslash is ensured
                        // because later paths are built by plain concatenation.
                        FVTermPath = Environment.ExpandEnvironmentVariables(FVTermPath);
                        if (!FVTermPath.EndsWith("\\")) FVTermPath += "\\";

                        string bakFolder = FVTermPath + "InsBackup";
                        sb.Append("bakFolder=" + bakFolder + "\r\n");
                        // Without an InsBackup folder there is nothing to merge, and the method
                        // returns 0.
                        if (Directory.Exists(bakFolder))
                        {
                            // Walks the backups list in order, so web.config is handled first.
                            // Each entry is either a page with preserve markers or web.config;
                            // other listed files are not touched here.
                            foreach (string file in backups)
                            {
                                if (hasPreserveSections.Contains(file))
                                {
                                    string oldName = Path.Combine(bakFolder,file);
                                    string newName = Path.Combine(FVTermPath,file);
                                    sb.Append("doing " + file + ": " + oldName + "\r\n");
                                    string oldPage = File.ReadAllText(oldName);
                                    // Example: backup page a<!--Preserve Start-->X<!--Preserve
                                    // End-->b and installed page c<!--Preserve
                                    // Start-->Y<!--Preserve End-->d give c<!--Preserve
                                    // Start-->X<!--Preserve End-->d. IndexOf finds the first
                                    // occurrence, so only the first marked section is carried
                                    // over.
                                    int ix1 = oldPage.IndexOf(PreserveStart);
                                    int ix2 = oldPage.IndexOf(PreserveEnd);
                                    if (ix1 != -1 && ix2 != -1)
                                    {
                                        // Moves ix1 past the start marker so preserveText excludes
                                        // both markers; the installed page keeps its own markers
                                        // and everything outside them.
                                        ix1 = ix1 + PreserveStart.Length;
                                        string preserveText = oldPage.Substring(ix1, ix2 - ix1);
                                        // Reading newName throws if the page is absent from the
                                        // application folder, and that ends the whole upgrade with
                                        // -2.
                                        string newPage = File.ReadAllText(newName);
                                        int newIX1 = newPage.IndexOf(PreserveStart);
                                        int newIX2 = newPage.IndexOf(PreserveEnd);
                                        if (newIX1 != -1 && newIX2 != -1)
                                        {
                                            newIX1 = newIX1 + PreserveStart.Length;
                                            File.WriteAllText(newName, newPage.Substring(0, newIX1) + preserveText + newPage.Substring(newIX2));
                                        }
                                    }
                                }
                                else if (file == "web.config")
                                {
                                    // When the backup web.config exists, it is copied to
                                    // web.config.old, read, and then deleted below. When it does
                                    // not exist, the .old copy from an earlier run is read
                                    // instead, so a repeated upgrade still finds its source.
                                    string cfgName = bakFolder + "\\web.config";
                                    sb.Append("doing web.config:" + cfgName + "\r\n");
                                    if (!File.Exists(cfgName))
                                    {
                                        sb.AppendLine("cfgName Exists");
                                        cfgName += ".old";
                                    }
                                    else
                                    {
                                        sb.AppendLine("copying " + cfgName + " to " + cfgName + ".old");
                                        File.Copy(cfgName, cfgName + ".old",true);
                                    }
                                    // Neither the backup nor its .old copy exists, so there is
                                    // nothing to merge from.
                                    if (!File.Exists(cfgName))
                                        throw new Exception("Backup web.config not found!");
                                    string xmlCfg;
                                    using (StreamReader sr = new StreamReader(cfgName))
                                    {
                                        xmlCfg = sr.ReadToEnd();
                                    }
                                    if (!cfgName.EndsWith(".old"))
                                    {
                                        sb.AppendLine("Deleting " + cfgName);
                                        File.Delete(cfgName);
                                    }
                                    // get to appSettings hive..seems backup is not returning valid xml for some reason, so hacking through text here now............
                                    int ix1 = xmlCfg.IndexOf("<appSettings>");
                                    // Plain text search for the first opening and closing
                                    // appSettings tags; both must exist or the upgrade stops with
                                    // an exception.
                                    int ix2 = xmlCfg.IndexOf("</appSettings>");
                                    if (ix1 == -1 || ix2 == -1)
                                        throw new Exception("web.config has no <appSettings> hive!");
                                    // 13 is the length of <appSettings>, so ix1 now points just
                                    // after the opening tag. sbXML starts with everything up to
                                    // and including that tag.
                                    ix1 += 13;
                                    StringBuilder sbXML = new StringBuilder(xmlCfg.Substring(0, ix1));
                                    string appSettings = xmlCfg.Substring(ix1, ix2 - ix1);

                                    // Each AddNewSetting call appends a setting only if its key is
                                    // absent from the original appSettings text. New entries
                                    // therefore land right after the opening tag, ahead of the
                                    // existing ones, and existing values are never changed. For
                                    // example, a backup that already has AutoStart keeps its own
                                    // value and gets no second AutoStart entry.
                                    AddNewSetting(appSettings, sbXML, "AutoStart", "yes", new string[] { "<!--Set to no for new users to see menu instead of default host-->" });
                                    
                                    AddNewSetting(appSettings, sbXML, "UseWebSockets", "no", new string[] { "<!--Set to yes to activate websockets support with web clients-->" });
                                    
                                    AddNewSetting(appSettings, sbXML, "SecureSessions", "httpOnly", new string[] { "<!--Set to yes to enable javascript access to sessionkey, no for no secure session-->" });
                                    
                                    AddNewSetting(appSettings, sbXML, "IEActiveX", "{'on':[6],'off':[7,8,9,10]}", new string[] { "<!--Controls default ActiveX Keyboard installing-->" });

                                    AddNewSetting(appSettings, sbXML, "AndroidFont", "Droid Sans Mono", new string[] { "<!-- Android support for Courier New is spotty -->" });

                                    AddNewSetting(appSettings, sbXML, "StretchFonts", "yes", new string[] { "<!-- For browsers supporting transforms..stretch to fit window?-->" });
                                    
                                    // Appends the original text from just after <appSettings>
                                    // onward, that is the old settings and the rest of the file,
                                    // which completes the merged document.
                                    sbXML.Append(xmlCfg.Substring(ix1));
                                    sb.AppendLine("File.Copy (" + FVTermPath + "web.config , " + FVTermPath + "web.config.bak)");
                                    // The installed web.config is kept as web.config.bak and then
                                    // replaced by the merged backup configuration, so the old
                                    // site's settings take the place of the newly installed file.
                                    File.Copy(FVTermPath + "web.config", FVTermPath + "web.config.bak", true);
                                    sb.AppendLine("File.Delete (" + FVTermPath + "web.config)");
                                    File.Delete(FVTermPath + "web.config");
                                    using (StreamWriter sw = new StreamWriter(FVTermPath + "web.config"))
                                    {
                                        sw.Write(sbXML.ToString());
                                    }
                                    // The merged file is reloaded as XML and patched. WasModified
                                    // records whether any element or attribute was added or
                                    // changed, so the file is saved only when needed.
                                    bool WasModified = false;
                                    XDocument doc = XDocument.Load(FVTermPath + "web.config");
                                    // IIS 7 and later read handlers and static content from
                                    // system.webServer; the else branch covers older IIS with
                                    // system.web/httpHandlers.
                                    if (IISAdmin.IIS7Available)
                                    {
                                        // Missing container elements are created on demand, so the
                                        // checks below always have a parent to add to.
                                        XElement system_webServer = doc.Root.Element("system.webServer");
                                        if (system_webServer == null)
                                        {
                                            system_webServer = new XElement("system.webServer");
                                            doc.Root.Add(system_webServer);
                                            WasModified = true;
                                        }
                                        XElement handlers = system_webServer.Element("handlers");
                                        //Check add handlers
                                        if (handlers == null)
                                        {
                                            handlers = new XElement("handlers");
                                            system_webServer.Add(handlers);
                                            WasModified = true;
                                        }
                                        // Elements returns a lazy query, so each later scan
                                        // re-reads handlers and also sees entries added by the
                                        // earlier blocks.
                                        IEnumerable<XElement> handlerAdds = handlers.Elements("add");
                                        bool chkHandler = false;
                                        // Each of the three handler blocks looks for an add
                                        // element by its name attribute and appends a complete
                                        // entry only when none matches, so rerunning the upgrade
                                        // does not duplicate handlers.
                                        if (handlerAdds != null)
                                            foreach (XElement addElem in handlerAdds)
                                            {
                                                if (addElem.Attribute("name").Value == "FVWSHandler")
                                                {
                                                    chkHandler = true;
                                                    break;
                                                }
                                            }
                                        if (!chkHandler)
                                        {
                                            WasModified = true;
                                            XElement addElem = new XElement("add");
                                            addElem.Add(new XAttribute("name", "FVWSHandler"),
                                                        new XAttribute("verb", "*"),
                                                        new XAttribute("path", "RennoRia"),
                                                        new XAttribute("type", "RennoRia.FVWSHandler, RennoRia"),
                                                        new XAttribute("resourceType", "Unspecified"));
                                            handlers.Add(addElem);
                                        }


                                        chkHandler = false;
                                        if (handlerAdds != null)
                                            foreach (XElement addElem in handlerAdds)
                                            {
                                                if (addElem.Attribute("name").Value == "FVPrintHandler")
                                                {
                                                    chkHandler = true;
                                                    break;
                                                }
                                            }
                                        if (!chkHandler)
                                        {
                                            WasModified = true;
                                            XElement addElem = new XElement("add");
                                            addElem.Add(new XAttribute("name", "FVPrintHandler"),
                                                        new XAttribute("verb", "*"),
                                                        new XAttribute("path", "*.fvp"),
                                                        new XAttribute("type", "JalleBex.FVPrintHandler, JalleBex"),
                                                        new XAttribute("resourceType", "Unspecified"));
                                            handlers.Add(addElem);
                                        }
                                        chkHandler = false;
                                        if (handlerAdds != null)
                                            foreach (XElement addElem in handlerAdds)
                                            {
                                                if (addElem.Attribute("name").Value == "FVSessionFolder")
                                                {
                                                    chkHandler = true;
                                                    break;
                                                }
                                            }
                                        if (!chkHandler)
                                        {
                                            WasModified = true;
                                            XElement addElem = new XElement("add");
                                            addElem.Add(new XAttribute("name", "FVSessionFolder"),
                                                        new XAttribute("verb", "*"),
                                                        new XAttribute("path", "*.fvsf"),
                                                        new XAttribute("type", "FVExtensions.FVSessionFolder, FVSessionFolder"),
                                                        new XAttribute("resourceType", "Unspecified"));
                                            handlers.Add(addElem);
                                        }

                                        //As of 26-5-2015: webconfig backup does not have XML 'webServer' element. Its added here
                                        // Check staticContent
                                        XElement staticContent = system_webServer.Element("staticContent");
                                        if (staticContent == null)
                                        {
                                            staticContent = new XElement("staticContent");
                                            system_webServer.Add(staticContent);
                                            WasModified = true;
                                        }
                                        // Ensures one remove entry and, further down, one mimeMap
                                        // entry for each of .woff and .woff2. Matching is on the
                                        // fileExtension attribute; children without it are
                                        // ignored, and missing entries are appended after the
                                        // existing children.
                                        IEnumerable<XElement> staticContents = staticContent.Elements("remove");
                                        bool chkWoffRemove = false;
                                        bool chkWoff2Remove = false;

                                        if (staticContents != null)
                                            foreach (XElement content in staticContents)
                                            {
                                                XAttribute fileExtension = content.Attribute("fileExtension");
                                                if (fileExtension != null)
                                                {
                                                    if (fileExtension.Value == ".woff") chkWoffRemove = true;
                                                    else if (fileExtension.Value == ".woff2") chkWoff2Remove = true;
                                                }
                                            }

                                        if (!chkWoffRemove)
                                        {
                                            XElement content = new XElement("remove");
                                            content.Add(new XAttribute("fileExtension", ".woff"));
                                            staticContent.Add(content);
                                            WasModified = true;
                                        }

                                        if (!chkWoff2Remove)
                                        {
                                            XElement content = new XElement("remove");
                                            content.Add(new XAttribute("fileExtension", ".woff2"));
                                            staticContent.Add(content);
                                            WasModified = true;
                                        }
                                 
                                        // Same scan as above, this time over mimeMap children,
                                        // reusing the staticContents variable.
                                        staticContents = staticContent.Elements("mimeMap");
                                        bool chkWoffMimeMap = false;
                                        bool chkWoff2MimeMap = false;

                                        if (staticContents != null)
                                            foreach (XElement content in staticContents)
                                            {
                                                XAttribute fileExtension = content.Attribute("fileExtension");
                                                if (fileExtension != null)
                                                {
                                                    if (fileExtension.Value == ".woff") chkWoffMimeMap = true;
                                                    else if (fileExtension.Value == ".woff2") chkWoff2MimeMap = true;
                                                }
                                            }
                                        if (!chkWoffMimeMap)
                                        {
                                            XElement content = new XElement("mimeMap");
                                            content.Add(new XAttribute("fileExtension", ".woff"));
                                            content.Add(new XAttribute("mimeType", "application/woff"));
                                            staticContent.Add(content);
                                            WasModified = true;
                                        }

                                        if (!chkWoff2MimeMap)
                                        {
                                            XElement content = new XElement("mimeMap");
                                            content.Add(new XAttribute("fileExtension", ".woff2"));
                                            content.Add(new XAttribute("mimeType", "application/woff2"));
                                            staticContent.Add(content);
                                            WasModified = true;
                                        }

                                        //As of 27-5-2015: webconfig backup does not have XML 'webServer'->'defaultDocument' element. Its added here
                                        XElement defaultDocument = system_webServer.Element("defaultDocument");
                                        if (defaultDocument == null)
                                        {
                                            defaultDocument = new XElement("defaultDocument");
                                            system_webServer.Add(defaultDocument);
                                            WasModified = true;
                                        }
                                        // The enabled attribute is forced to true whether it was
                                        // missing or held another value.
                                        XAttribute defaultDocumentEnabled = defaultDocument.Attribute("enabled");
                                        if (defaultDocumentEnabled == null)
                                        {
                                            WasModified = true;
                                            defaultDocument.Add(new XAttribute("enabled", "true"));
                                        }
                                        else if (defaultDocumentEnabled.Value != "true")
                                        {
                                            WasModified = true;
                                            defaultDocumentEnabled.Value = "true";
                                        }

                                        XElement files = defaultDocument.Element("files");
                                        if (files == null)
                                        {
                                            WasModified = true;
                                            files = new XElement("files");
                                            defaultDocument.Add(files);
                                        }
                                        // scterm.html is added as a default document only when the
                                        // files list is empty; an existing list, even one without
                                        // that page, is left as it is.
                                        IEnumerable<XElement> addFiles = files.Elements("add");
                                        if ((addFiles == null) || (addFiles.Count() == 0))
                                        {
                                            WasModified = true;
                                            XElement addFile = new XElement("add");
                                            addFile.Add(new XAttribute("value", "scterm.html"));
                                            files.Add(addFile);
                                        }
                                     
                                    }
                                    else  //IIS 6.x ....
                                    {
                                        // Older IIS branch: only the print handler is ensured, and
                                        // it is matched by its path *.fvp rather than by a name
                                        // attribute.
                                        XElement system_web = doc.Root.Element("system.web");
                                        if (system_web == null)
                                        {
                                            system_web = new XElement("system.web");
                                            doc.Root.Add(system_web);
                                            WasModified = true;
                                        }
                                        XElement httpHandlers = system_web.Element("httpHandlers");
                                        //Check add handlers
                                        if (httpHandlers == null)
                                        {
                                            httpHandlers = new XElement("httpHandlers");
                                            system_web.Add(httpHandlers);
                                            WasModified = true;
                                        }
                                        IEnumerable<XElement> handlerAdds = httpHandlers.Elements("add");
                                        bool chkHandler = false;
                                        if (handlerAdds != null)
                                            foreach (XElement addElem in handlerAdds)
                                            {
                                                if (addElem.Attribute("path").Value == "*.fvp")
                                                {
                                                    chkHandler = true;
                                                    break;
                                                }
                                            }
                                        if (!chkHandler)
                                        {
                                            WasModified = true;
                                            XElement addElem = new XElement("add");
                                            addElem.Add(new XAttribute("verb", "*"),
                                                        new XAttribute("path", "*.fvp"),
                                                        new XAttribute("type", "JalleBex.FVPrintHandler, JalleBex"));
                                            httpHandlers.Add(addElem);
                                        }
                                    }
                                    // Saved only when at least one check changed the document;
                                    // otherwise the text-merged file written above stays as it is.
                                    if (WasModified) doc.Save(FVTermPath + "web.config");
                                }
                            }
                        }
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                message = ex.ToString();
                MessageBox.Show(message, "Exception Changing Existing FVTerm Configuration");
                MessageBox.Show(sb.ToString(), "Log Changing Existing FVTerm Configuration");
            }
            // Reached only through the catch block.
            return -2;
        }

        /// <summary>
        /// Appends each comment line and then the add element, each on a new line indented six
        /// spaces. The presence test is a plain text search for &lt;add key="name", so a key
        /// written with other spacing or quoting counts as missing.
        /// </summary>
        static void AddNewSetting (string appSettings, StringBuilder sb, string setting, string value, string[] comments)
        {
            if (appSettings.IndexOf("<add key=\"" + setting + "\"") == -1)
             {
                 if (comments != null)
                 {
                     foreach (string comment in comments) sb.Append("\r\n      " + comment);
                 }
                 sb.Append("\r\n      <add key=\"" + setting + "\" value=\"" + value + "\" />");
            }
        }

        /// <summary>
        /// web.config has to stay first: DoFVTermBackup checks backups[0] to decide whether any
        /// backup happens, and DoFVTermUpgrade processes this list in order.
        /// </summary>
        static string[] backups = new string[] {"web.config",    //ORDER IS IMPORTANT (This needs to be first)
                                                "SCTerm.html",
                                                "welcome.htm",
                                                "TopMenu.html",
                                                "SCKeyDefs.js",
                                                "SCHSDefs.js",
                                                "SC3270Clr.css",
                                                "SC3270.css",
                                                "SC5250Clr.css",
                                                "SCColor.css",
                                                "SCStyle5251.css",
                                                "SCStyleVT.css"};
        /// <summary>
        /// Pages whose preserve-marked section is carried over on upgrade. Only names that are also
        /// in backups are processed, because the upgrade loops over backups.
        /// </summary>
        static string[] hasPreserveSections = new string[] {"SCTerm.html","welcome.htm","TopMenu.html","ShowKeys.htm"};

       /// <summary>
       /// Returns 0 after copying, -7 when web.config is absent from the application folder (no
       /// copies are made), and -2 with the exception text in message on failure.
       /// </summary>
       public static int DoFVTermBackup(ref string message)
        {
            try
            {
                int result = 0;
                message = null;

                using (RegistryKey rk = GetRK(false))
                {
                    using (RegistryKey iisCfg = rk.OpenSubKey("FVTermInfo", false))
                    {
                        string FVTermPath = iisCfg.GetValue("AppPath") as string;
                        if (FVTermPath == null) throw new Exception("FVTermPath not available during FVTermBackup");
                        FVTermPath = Environment.ExpandEnvironmentVariables(FVTermPath);
                        if (!FVTermPath.EndsWith("\\")) FVTermPath += "\\";

                        // backups[0] is web.config; whether it exists decides whether the backup
                        // happens at all.
                        string webConfigName = FVTermPath + backups[0];  //webconfig is first
                        if (File.Exists(webConfigName))
                        {
                            string bakFolder = FVTermPath + "InsBackup";
                            // CreateDirectory does nothing if InsBackup already exists, and each
                            // copy overwrites the previous one. Listed files missing from the
                            // application folder are skipped, and any older copy of them stays in
                            // InsBackup.
                            Directory.CreateDirectory(bakFolder);
                            foreach (string file in backups)
                            {
                                string path = FVTermPath + file;
                                if (File.Exists(path))
                                    File.Copy(path, bakFolder + "\\" + file, true);  //Overwrite if file exists
                            }
                        }
                        else
                        {
                            message = webConfigName + " not found...no backup performed";
                            return -7;
                        }
                    }
                }
                   
                return result;
            }
            catch (Exception ex)
            {
                message = ex.ToString();
            }
            return -2;
        }
        /// <summary>
        /// Detects IIS, records its version and locates the IIS app named FVTerm, storing the
        /// results under FVTermInfo for the later setup, backup and upgrade steps. Returns 0 on
        /// success, -8 or -9 with a message when IIS cannot be used, and -2 on an exception.
        /// </summary>
        public static int DoInsQuery(ref string message)
        {
            try
            {
                int result = 0;
                message = null;

                using (RegistryKey rk = GetRK(true))  // needs to be writable for IISVersion
                {
                    // Full IIS takes precedence; the IIS Express version is used only when full
                    // IIS is not available.
                    Version v = IISAdmin.IISAvailable ? IISAdmin.IISVersion : IISAdmin.IISExpressVersion;
                    // IIS Express counts as unusable until its per-user IISExpress folder exists
                    // under the Documents folder.
                    if (!IISAdmin.IISAvailable && IISAdmin.IISExpressAvailable 
                            && !Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "IISExpress")))
                    {
                        message = "IIS Is not installed...IIS Express is installed but has not been run for the first time yet...";
                        result = -8;
                    }
                    else if ((v != null) && v.Major != 0)
                    {
                        // Stores major.minor only; for example, version 10.0.17763 is written as
                        // 10.0.
                        rk.SetValue("IISVersion", v.Major.ToString() + "." + v.Minor.ToString(), RegistryValueKind.String);


                        // Search order for the app: the default site first, then every site, then
                        // every site again with the extra true argument passed to GetAppInfo. The
                        // first hit wins.
                        string siteMoniker = IISAdmin.DefaultWebsiteName;
                        AppInfo fvAppInfo = IISAdmin.GetAppInfo(siteMoniker, "FVTerm");
                        List<SiteInfo> siteInfo = null;
                        if (fvAppInfo == null)
                        {
                            siteInfo = IISAdmin.Sites;
                            foreach (SiteInfo site in siteInfo)
                            {
                                fvAppInfo = IISAdmin.GetAppInfo(site.name, "FVTerm");
                                if (fvAppInfo != null) break;
                            }
                        }
                        if (fvAppInfo == null)
                        {
                            // siteInfo is always set here, because this block is reached only when
                            // the previous one ran and found nothing.
                            foreach (SiteInfo site in siteInfo)
                            {
                                fvAppInfo = IISAdmin.GetAppInfo(site.name, "FVTerm", true);
                                if (fvAppInfo != null) break;
                            }
                        }

                        // CreateSubKey opens FVTermInfo for writing, creating it if absent; values
                        // from earlier runs are overwritten.
                        using (RegistryKey iisCfg = rk.CreateSubKey("FVTermInfo", RegistryKeyPermissionCheck.ReadWriteSubTree))
                        {

                            if (fvAppInfo != null)
                            {
                                iisCfg.SetValue("AppName", fvAppInfo.name, RegistryValueKind.String);
                                iisCfg.SetValue("AppPath", Environment.ExpandEnvironmentVariables(fvAppInfo.appPath), RegistryValueKind.String);
                                iisCfg.SetValue("SiteName", fvAppInfo.siteName, RegistryValueKind.String);
                                // IIS versions below 6 get the placeholder n.a. as AppPool.
                                if (v.Major < 6)
                                {
                                    iisCfg.SetValue("AppPool", "n.a.");
                                }
                                else
                                {
                                    // check apppool framework version ..if issue..null it!
                                    if (!string.IsNullOrEmpty(fvAppInfo.appPoolId))
                                    {
                                        // A pool whose managed version is not exactly v4.0 is
                                        // dropped, and so is a missing pool id; both end up as
                                        // FVTERMPOOLNAME. For example, an app found in a v2.0 pool
                                        // is recorded with FVTERMPOOLNAME.
                                        string fwver = IISAdmin.GetAppPoolManagedVersion(fvAppInfo.appPoolId);
                                        if (fwver != "v4.0") fvAppInfo.appPoolId = null;  //its v2.0
                                    }
                                    if (string.IsNullOrEmpty(fvAppInfo.appPoolId)) fvAppInfo.appPoolId = FVTERMPOOLNAME;
                                    iisCfg.SetValue("AppPool", fvAppInfo.appPoolId);
                                }
                            }
                            else
                            {
                                // No existing app was found, so defaults are recorded, with the
                                // app folder placed under the default site's folder. For example,
                                // a site folder %SystemDrive%\inetpub\wwwroot gives an expanded
                                // path ending in \wwwroot\FVTerm.
                                SiteInfo site = IISAdmin.GetSiteInfo(siteMoniker);
                                iisCfg.SetValue("AppName", "FVTerm", RegistryValueKind.String);
                                iisCfg.SetValue("AppPath", Environment.ExpandEnvironmentVariables(site.defaultFolder) + "\\FVTerm", RegistryValueKind.String);
                                iisCfg.SetValue("SiteName", siteMoniker, RegistryValueKind.String);
                                if (v.Major < 6)
                                {
                                    iisCfg.SetValue("AppPool", "n.a.");
                                }
                                else
                                {
                                    iisCfg.SetValue("AppPool", FVTERMPOOLNAME);
                                }
                            }
                        }
                    }
                    else
                    {
                        message = "IIS Is not installed...";
                        result = -9;
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                message = ex.ToString();
            }

            return -2;
             
        }
        /// <summary>
        /// Creates the AppPath folder recorded by DoInsQuery if it does not exist yet; returns 0,
        /// or -2 with the exception text.
        /// </summary>
        public static int CreateFVTerm(ref string message)
        {
            try
            {
                int result = 0;
                message = null;
                using (RegistryKey rk = GetRK(true))
                {
                    using (RegistryKey iisCfg = rk.OpenSubKey("FVTermInfo"))
                    {
                        string appPath = Environment.ExpandEnvironmentVariables((string)iisCfg.GetValue("AppPath"));
                        if (!Directory.Exists(appPath))
                        {
                            Directory.CreateDirectory(appPath);
                        }

                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                message = ex.ToString();
            }

            return -2;
        }
        
        /// <summary>
        /// Overload without UI: asUI false is passed on to CheckVirtualFolder.
        /// </summary>
        public static int DoInsAction(ref string message)
        {
            return DoInsAction(ref message, false);
        }
        /// <summary>
        /// Reads the FVTermInfo values and applies them to IIS in a fixed order: virtual folder,
        /// ASP.NET 4 registration, folder permissions, then the default document. Returns 0, -1
        /// when a registry key cannot be opened, -3 when SetDefaultDoc reports failure, and -2 on
        /// an exception.
        /// </summary>
        public static int DoInsAction(ref string message, bool asUI)
        {
            try
            {
                int result = 0;
                message = null;

                using (RegistryKey rk = GetRK(true))
                {
                    // GetRK creates the key if it is missing, so null here means it could be
                    // neither opened nor created.
                    if (rk == null)
                    {
                        message = "Failure opening/creating Registry key SOFTWARE\\Privitec\\Viewer\\IISConfig--Check Registry Access Security";
                        return -1;
                    }


                    using (RegistryKey iisCfg = rk.OpenSubKey("FVTermInfo"))
                    {
                        if (iisCfg == null)
                        {
                            message = "Failure opening Registry key SOFTWARE\\Privitec\\Viewer\\IISConfig\\FVTermInfo--Check Registry Access Security";
                            return -1;
                        }
                        // A missing AppName or AppPath value makes ExpandEnvironmentVariables
                        // throw, which ends in the -2 path.
                        string appName = Environment.ExpandEnvironmentVariables((string)iisCfg.GetValue("AppName"));
                        string appPath = Environment.ExpandEnvironmentVariables((string)iisCfg.GetValue("AppPath"));
                        string appPool = (string)iisCfg.GetValue("AppPool");
                        string siteName = (string)iisCfg.GetValue("SiteName");

                        
                        // The true argument and asUI are passed straight to CheckVirtualFolder;
                        // the framework string is the name of the Version_4__0 enum value.
                        IISAdmin.CheckVirtualFolder(siteName, appName, appPath, "Privitec Viewer Terminal Emulator", FrameworkVersionEnum.Version_4__0.ToString(), appPool, true,asUI);

                        RegisterASPNET4();

                        // SetFVTermAccess catches and displays its own exceptions, so a permission
                        // failure does not stop the default document step.
                        SetFVTermAccess(appPath, appPool);

                        //  3.4 trigger: Set default
                        if (!IISAdmin.SetDefaultDoc(siteName, "FVTerm", "scterm.html"))
                        {
                            return -3;
                        }

                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                // The message starts with two flags, whether the IIS major version is above 6 and
                // IIS7Available, ahead of the exception text.
                message = ((IISAdmin.IISVersion.Major > 6)).ToString()
                              + "," + (IISAdmin.IIS7Available)
                              + "," + ex.ToString();
            }
            return -2;
        }

        /// <summary>
        /// Grants user full control on the folder. When the ACL is rejected as not canonical, it is
        /// reordered by CanonicalizeDacl and written once more. Other InvalidOperationExceptions
        /// and unknown identities end the method without an exception, showing only the optional
        /// dialogs.
        /// </summary>
        public static void SetAccess(string appPath, string user, bool UIInfo)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(appPath);
            if (dirInfo == null)
            {
                if (UIInfo) MessageBox.Show("Access not set for " + user + " on " + appPath + " (No DirectoryInfo)");
                return;
            }
            DirectorySecurity security = dirInfo.GetAccessControl(AccessControlSections.Access);
            if (security == null)
            {
                if (UIInfo) MessageBox.Show("Access not set for " + user + " on " + appPath + " (No AccessControl available)");
                return;
            }
            FileSystemAccessRule accessRule;

            // ObjectInherit plus ContainerInherit with PropagationFlags.None makes the rule apply
            // to the folder, its files and all nested subfolders.
            accessRule = new FileSystemAccessRule(user
                                            , FileSystemRights.FullControl
                                            , InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit
                                            , PropagationFlags.None
                                            , AccessControlType.Allow);
            // Check for canonization error and try to fix it..........
            for (int tries = 0; tries < 2; tries++)
            {
                // At most two attempts: a first attempt that fails with a non-canonical ACL is
                // followed by canonicalizing and one retry, and any other outcome leaves through a
                // return.
                try
                {
                    security.AddAccessRule(accessRule);
                    dirInfo.SetAccessControl(security);
                    if (UIInfo) MessageBox.Show("Access set for " + user + " on " + appPath);
                }
                catch (InvalidOperationException ioex)
                {
                    // Only the non-canonical error is retried, and the test is on the exception
                    // message text.
                    if (ioex.Message.Contains("not in canonical"))
                    {
                        try
                        {
                            // CanonicalizeDacl only reorders the in-memory security object; the
                            // next loop pass writes it together with the new rule.
                            CanonicalizeDacl(security);
                        }
                        catch (Exception ex3)
                        {
                            MessageBox.Show("Exception during CanonicalizeDacl: " + ex3.ToString());
                        }
                        continue;
                    }
                    return;
                }

                catch (IdentityNotMappedException)   
                {
                    if (UIInfo) MessageBox.Show("Access NOT set for " + user + " on " + appPath + " (Identity Not mapped...)");
                    return;
                }
                // Reached after a successful write, so no further attempt is made.
                return;
            }
        }

        /// <summary>
        /// Rebuilds the access list in canonical order: explicit deny, explicit object deny,
        /// explicit allow, explicit object allow, then inherited entries, each group keeping its
        /// original relative order. For example, [allow A, inherited C, deny B] becomes [deny B,
        /// allow A, inherited C]. Does nothing if the rules are already canonical.
        /// </summary>
        internal static void CanonicalizeDacl(NativeObjectSecurity objectSecurity)
        {
            if (objectSecurity == null)
                throw new ArgumentNullException("objectSecurity");

            if (objectSecurity.AreAccessRulesCanonical)
                return;

            // Works on an SDDL round trip of the access section only, so owner and audit parts are
            // not touched.
            RawSecurityDescriptor descriptor = new RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access));
            List<CommonAce> implicitDenyDacl, implicitDenyObjectDacl, inheritedDacl, implicitAllowDacl, implicitAllowObjectDacl;
            implicitDenyDacl = new List<CommonAce>();
            implicitDenyObjectDacl = new List<CommonAce>();
            inheritedDacl = new List<CommonAce>();
            implicitAllowDacl = new List<CommonAce>();
            implicitAllowObjectDacl = new List<CommonAce>();

            foreach (CommonAce ace in descriptor.DiscretionaryAcl)
            {
                // Inherited entries of any type stay together in one group, after all explicit
                // ones.
                if ((ace.AceFlags & AceFlags.Inherited) == AceFlags.Inherited)
                {
                    inheritedDacl.Add(ace);
                }
                else
                {
                    // Explicit entries of other ACE types match no case and are left out of the
                    // lists, which the count check below detects.
                    switch (ace.AceType)
                    {
                        case AceType.AccessAllowed:
                            implicitAllowDacl.Add(ace);
                            break;

                        case AceType.AccessDenied:
                            implicitDenyDacl.Add(ace);
                            break;

                        case AceType.AccessAllowedObject:
                            implicitAllowObjectDacl.Add(ace);
                            break;

                        case AceType.AccessDeniedObject:
                            implicitDenyObjectDacl.Add(ace);
                            break;
                    }
                }
            }

            int aceIndex = 0;
            // The new list gets the same revision and a capacity for the original number of
            // entries.
            RawAcl newDacl = new RawAcl(descriptor.DiscretionaryAcl.Revision, descriptor.DiscretionaryAcl.Count);

            // aceIndex is shared by the five inserts, so each group is appended after the previous
            // one.
            implicitDenyDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            implicitDenyObjectDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            implicitAllowDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            implicitAllowObjectDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));
            inheritedDacl.ForEach(x => newDacl.InsertAce(aceIndex++, x));

            // if no entries were lost in processing, then commit the DACL
            if (aceIndex == descriptor.DiscretionaryAcl.Count)
            {
                // commit the new canonical DACL
                descriptor.DiscretionaryAcl = newDacl;
                // Writing the SDDL back replaces the object's access section with the reordered
                // list. When the counts differ, the object is left unchanged.
                objectSecurity.SetSecurityDescriptorSddlForm(descriptor.GetSddlForm(AccessControlSections.Access));
            }
        }

        /// <summary>
        /// Overload without UI: no dialogs, except the one for an exception.
        /// </summary>
        public static void SetFVTermAccess(string appPath, string appPool)
        {
            SetFVTermAccess(appPath, appPool, false);
        }
        /// <summary>
        /// Looks up the Windows user of the named pool and grants full control through SetAccess on
        /// the app folder, a shared program-data folder, a folder under ALLUSERSPROFILE and the
        /// system Temp folder. It adds IIS_IUSRS on IIS 7, or NETWORK SERVICE and IIS_WPG on older
        /// IIS. A null pool or path cancels the method; exceptions are shown in a dialog whatever
        /// UIInfo says, and are not rethrown.
        /// </summary>
        public static void SetFVTermAccess(string appPath, string appPool, bool UIInfo)
        {
            DirectoryInfo dirInfo = null;
            // step records the grant in progress so the exception dialog can say where it failed.
            string step = "starting...";
            try
            {
                string appPoolUser = null;
                // Built-in account names passed to SetAccess: IIS_IUSRS for IIS 7 and later,
                // NETWORK SERVICE and IIS_WPG otherwise.
                string NETWORK_SERVICE_User = "NETWORK SERVICE";
                string IUSRToken_User = "IIS_IUSRS";
                string ASPNETToken_User = "IIS_WPG";
                if (appPool == null)
                {
                    if (UIInfo) System.Windows.Forms.MessageBox.Show("appPool is null...SetFVTermAccess cancelled");
                    return;
                }
                if (appPath == null)
                {
                    if (UIInfo) System.Windows.Forms.MessageBox.Show("appPath is null...SetFVTermAccess cancelled");
                    return;
                }

                // The first pool with a matching name supplies windowsUser; pools without a name
                // are skipped.
                List<PoolInfo> pools = IISAdmin.AppPools;
                if (pools != null)
                {
                    foreach (PoolInfo pinfo in pools)
                    {
                        if (pinfo.name == null)
                        {
                            if (UIInfo) System.Windows.Forms.MessageBox.Show("Pool with no name encountered...");  //This should never happen! (Internal Error)
                        }
                        else if (pinfo.name == appPool)
                        {
                            appPoolUser = pinfo.windowsUser;
                            break;
                        }
                    }
                }
                if (appPoolUser == null)
                {
                    if (UIInfo) System.Windows.Forms.MessageBox.Show("Pool User for " + appPool + " not found...");
                    // If the pool user cannot be found, rights go to the IIS worker account rather
                    // than Everyone.
                    appPoolUser = IISAdmin.IIS7Available ? IUSRToken_User : NETWORK_SERVICE_User;  //This case should not happen since the default pool always has user
                }

                // Set access to Pool User account, SYSTEM, and IIS Process Account to appPath directory and subitems
 
                appPath = Environment.ExpandEnvironmentVariables(appPath);
                // The pool user gets access on every IIS version; the extra accounts depend on
                // IIS7Available.
                SetAccess(appPath, appPoolUser, UIInfo);  //WIN8 / XP
                if (IISAdmin.IIS7Available)
                {
                    step = "Setting Access for '" + IUSRToken_User + "' on '" + appPath + "'";
                    SetAccess(appPath, IUSRToken_User, UIInfo);
                }
                else
                {
                    step = "Setting Access for '" + NETWORK_SERVICE_User + "' on '" + appPath + "'";
                    SetAccess(appPath, NETWORK_SERVICE_User, UIInfo);
                    step = "Setting Access for '" + ASPNETToken_User + "' on '" + appPath + "'";
                    SetAccess(appPath, ASPNETToken_User, UIInfo);
                }

                // Set access to Pool User account and Network Service on programsettings user temp directory; create if not there
                // Vista/Windows 7 Logon UI
                string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Alnevo\\FlowMacros";
                // The shared folder under the common application data folder is created if absent
                // before rights are set on it.
                if (!Directory.Exists(programData))
                    Directory.CreateDirectory(programData);
                SetAccess(programData, appPoolUser, UIInfo);
                if (!IISAdmin.IIS7Available)  step = "Setting Access for '" + NETWORK_SERVICE_User + "' on '" + programData + "'";
                if (!IISAdmin.IIS7Available) SetAccess(programData, NETWORK_SERVICE_User, UIInfo);  //XP

                //Vista/Windows 7 temp dir
                string userTemp = Environment.ExpandEnvironmentVariables("%ALLUSERSPROFILE%\\Privitec");
                // Created if missing under the all-users profile before the pool user gets rights
                // on it.
                if (!Directory.Exists(userTemp))
                    Directory.CreateDirectory(userTemp);
                step = "Setting Access for '" + appPoolUser + "' on '" + userTemp + "'";
                SetAccess(userTemp, appPoolUser, UIInfo);
                if (!IISAdmin.IIS7Available) SetAccess(userTemp, NETWORK_SERVICE_User, UIInfo); //XP

                // XP
                string systemTemp = Environment.ExpandEnvironmentVariables("%SYSTEMROOT%\\Temp");
                // The system Temp folder is not created here; only rights are added to it.
                step = "Setting Access for '" + appPoolUser + "' on '" + systemTemp + "'";
                SetAccess(systemTemp, appPoolUser, UIInfo); //Win8
                if (!IISAdmin.IIS7Available)
                {
                    step = "Setting Access for '" + NETWORK_SERVICE_User + "' on '" + systemTemp + "'";
                    SetAccess(systemTemp, NETWORK_SERVICE_User, UIInfo);  //Win8
                }

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("During: '" + step + "' Exception-appPath=" + appPath + ", DirInfo="
                    + (dirInfo == null ? "No DirInfo!" : dirInfo.FullName) + ", pool=" + appPool + "," + ex.ToString(), "exception");
            }
 
        }

        /// <summary>
        /// Runs aspnet_regiis -ir for .NET 4. The Framework64 copy is chosen when the process is
        /// 64-bit (IntPtr.Size is 8), or when it is a 32-bit process on 64-bit Windows, where
        /// PROCESSOR_ARCHITEW6432 is set.
        /// </summary>
        static void RegisterASPNET4()
        {
            string registerPath = @"C:\Windows\Microsoft.NET\Framework\v4.0.30319\aspnet_regiis.exe";

            if (IntPtr.Size == 8 || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                registerPath = @"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\aspnet_regiis.exe";
            // The tool's output and exit code are not examined; a failure to start it throws to
            // the caller.
            RunProcess(registerPath, "-ir");
        }

        /// <summary>
        /// Starts the program without a window and with redirected streams, then reads standard
        /// output to its end. This waits until the program closes that stream, and the text read is
        /// discarded.
        /// </summary>
        private static void RunProcess(string processName, string arguments)
        {
            ProcessStartInfo processInfo = new ProcessStartInfo(processName);
            if (!string.IsNullOrEmpty(arguments))
            {
                processInfo.Arguments = arguments;
            }
            processInfo.CreateNoWindow = true;
            processInfo.ErrorDialog = true;
            processInfo.RedirectStandardError = true;
            processInfo.RedirectStandardInput = true;
            processInfo.RedirectStandardOutput = true;
            // UseShellExecute must be false for stream redirection to be allowed.
            processInfo.UseShellExecute = false;
            using (Process proc = new Process())
            {
                proc.StartInfo = processInfo;
                proc.Start();

                string info = proc.StandardOutput.ReadToEnd();
            }
        }
    

        /// <summary>
        /// Opens the installer's configuration key under HKEY_LOCAL_MACHINE with the requested
        /// access, creating it when absent. A key created here is writable regardless of writeable.
        /// Callers own the returned key and dispose of it in using blocks.
        /// </summary>
        public static RegistryKey GetRK(bool writeable)
        {
            string subkey = @"SOFTWARE\Privitec\Viewer\IISConfig";
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(subkey, writeable);
            if (rk == null)
            {
                rk = Registry.LocalMachine.CreateSubKey(subkey);
            }
            return rk;
        }
    }
}
