#region Using Directives

using System;
using System.DirectoryServices;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;

#endregion

namespace SytaLin
{
	/// <summary>
	/// Provides access to the IIS metabase (IIS 5 and 6) for setting up
	/// web applications, virtual folders and application pools.
	///
	/// The instance property IISPath holds the metabase path used by
	/// SetDotNetVersion and defaults to "IIS://LOCALHOST/W3SVC/1/ROOT".
	/// All other operations are static.
	/// </summary>
    public class IIS6Admin
    {
        #region IISPath

        public string IISPath = "IIS://LOCALHOST/W3SVC/1/ROOT";

        #endregion

        public static int FWEnumSize = 0;
        private static string[] ASPNETFolders = null;
        private static string s_FWBinFolder;
        private static FrameworkVersionEnum s_FWBinFolderVersion;

        static IIS6Admin()
        {
            FWEnumSize = Enum.GetValues(typeof(FrameworkVersionEnum)).Length;
        }
        

        #region IISAccess

        /// <summary>
        /// Determines the Server Type for the local
        /// IIS Server.
        /// </summary>
        public enum WebServerTypes
        {
            IIS4 = 0,
            IIS5 = 1,
            IIS6 = 2,
            IIS7 = 3,
            IIS7_5 = 4
        }

        public IIS6Admin()
        {
        }

        public static List<PoolInfo> AppPools
        {
            get
            {
                try
                {
                    List<PoolInfo> list = new List<PoolInfo>();
                    DirectoryEntry de = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");
                    if (de != null)
                    {
                        foreach (DirectoryEntry d in de.Children)
                            list.Add(new PoolInfo(d.Name, null, null));
                    }

                    return list;
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static bool SetDefaultDoc(string siteName, string appName, string defaultDoc)
        {

            try
            {
                AppInfo appInfo = null;

                DirectoryEntry appEntry = IIS6Admin.FindApplication(siteName, appName, out appInfo);
                appEntry.Properties["DefaultDoc"].Value = defaultDoc;
                appEntry.CommitChanges();
                return true;
            }
            catch (Exception ex)
            {
                IISAdmin.LogException("SetDefaultDoc (IIS6) for " + siteName + ":" + appName + "-" + defaultDoc, ex);
            }
            return false;
        }

        public static bool ChangeDotNetVersion(string siteName, string targetName, string newVersion, out string message)
        {
            
            try
            {
                message = "ok";
                
                DirectoryEntry site = IIS6Admin.GetSite(siteName);
                DirectoryEntry root = site.Children.Find("Root", "IIsWebVirtualDir");

                IEnumerator childEntries;
                // Enumerate through the applications of the site root
                childEntries = root.Children.GetEnumerator();

                while (childEntries.MoveNext())
                {
                    DirectoryEntry de = (DirectoryEntry)childEntries.Current;
                    if (de.Name == targetName)
                    { 
                        
                        FrameworkVersionEnum newVersionEnum = (newVersion == ("v2.0") ? FrameworkVersionEnum.Version_2__0 : FrameworkVersionEnum.Version_4__0);
                        de.Properties["ScriptMaps"].Value = IIS6Admin.GetIISScriptMap(newVersionEnum);
                        de.CommitChanges();


                        return true;
                    }
                }

                message = targetName + " not found in " + siteName;
                return false;
            }
            catch (Exception ex)
            {
                message = ex.ToString();
            }

            return false;
        }


        public static bool CheckVirtualFolder(string siteName, string folderName, string path, string friendlyName, FrameworkVersionEnum frameworkVersion, string poolName, bool CreateAlways, bool fromUI)
        {

            DirectoryEntry site = IIS6Admin.GetSite(siteName);
            DirectoryEntry  root = site.Children.Find("Root", "IIsWebVirtualDir");
            DirectoryEntry newEntry;
            string cleanPath = path;
            cleanPath = path.Substring(0, 1).ToUpper() + path.Substring(1);
            if (cleanPath.EndsWith("\\")) cleanPath = cleanPath.Substring(0,cleanPath.Length -1);

            root.RefreshCache();
            
            try { 
                newEntry = null;
                DirectoryEntries entries = root.Children;

                IEnumerator de = entries.GetEnumerator();
                while(de.MoveNext()){
                    DirectoryEntry existing = (DirectoryEntry) de.Current;
                    
                    if (existing.Name == folderName) {
                        if (!CreateAlways && existing.Properties["Path"] != null && existing.Properties["Path"].Value != null && ((string)existing.Properties["Path"][0]).ToLower() == cleanPath.ToLower()) {
                            // possibly a folder we've built before
                            IIS6Admin.AddExtensions(existing, frameworkVersion, new String[]{".fvp"});
                            root.Close();
                            return true;
                        }
                        root.Invoke("Delete", new String[] {existing.SchemaClassName,folderName});
                        root.CommitChanges();
                    }
                }                
            } catch (Exception ex) {
                string msg = ex.Message;
                
		#if DEBUG
				Console.WriteLine(msg);
				#endif

                newEntry = null;
            }

            if (newEntry == null) {
                try {
                    
                    newEntry = root.Children.Add(folderName, "IIsWebVirtualDir");
                    newEntry.Properties["AccessRead"][0] = true;
                    newEntry.Properties["AccessScript"][0] = true;
                    if (IISAdmin.IISVersion.Major < 6)
                    {
                        newEntry.Properties["AppIsolated"][0] = 2;
                    }
                    newEntry.Properties["EnableDirBrowsing"][0] = true;
                    newEntry.Properties["Path"][0] = cleanPath;
                    newEntry.Invoke("AppCreate", false);
                    newEntry.Properties["AppFriendlyName"][0] = friendlyName;
                    newEntry.Properties["ScriptMaps"].Value = IIS6Admin.GetIISScriptMap(frameworkVersion);
                    if (IISAdmin.IISVersion.Major >= 6 && newEntry.Properties["AppPoolId"] != null) {
                        newEntry.Properties["AppPoolId"].Value = poolName;
                    }
                    newEntry.CommitChanges();
                    root.CommitChanges();
                } catch (Exception ex2) {
                    string msg = ex2.Message;
					#if DEBUG
					Console.WriteLine(msg);
					#endif
                    newEntry = null;
                }
            } else {
                try {
                   
                    newEntry.Properties["ScriptMaps"].Value = IIS6Admin.GetIISScriptMap(frameworkVersion);
                    if (IISAdmin.IISVersion.Major >= 6 && newEntry.Properties["AppPoolId"] != null) {
                        newEntry.Properties["AppPoolId"].Value = poolName;
                    }
                    newEntry.CommitChanges();
                    root.CommitChanges();
                } catch (Exception ex3) {
                    string msg = ex3.Message;
					#if DEBUG
					Console.WriteLine(msg);
					#endif

                    newEntry = null;
                }
            }
            try {
                // commit all the way up
                if (newEntry != null) { newEntry.CommitChanges(); }
                root.CommitChanges();
                if (newEntry != null) {  newEntry.Close(); }
                root.Close();
              
            } catch (Exception ex4) {
                string msg = ex4.Message;
				#if DEBUG
				Console.WriteLine(msg);
				#endif

                newEntry = null;                

            }
            return newEntry != null;
        }

        private static string CheckASPNetFolder(FrameworkVersionEnum fwVersion) {
            string folder = FindFrameworkBinFolder(fwVersion);
            if (folder == null) return null;
            if (!File.Exists(folder + @"\"+"aspnet_isapi.dll")) return null;
            
            return folder;
            
        }

        public static string FindFrameworkBinFolder(FrameworkVersionEnum fwVersion)
        {
            if (s_FWBinFolderVersion == fwVersion && s_FWBinFolder != null) return s_FWBinFolder;



            String frameworkInstallRoot = Environment.GetEnvironmentVariable("windir")
                            + @"\Microsoft.net\Framework";
            DirectoryInfo frameworkInstallRootInfo = new DirectoryInfo(frameworkInstallRoot);
            String mostRecentFW = null;

            string matchString;
            switch (fwVersion) {
                case FrameworkVersionEnum.Version_1__1:
                default:
                    matchString = "V1.1.*";
                    break;
                case FrameworkVersionEnum.Version_2__0:
                    matchString = "V2.0.*";
                    break;
                case FrameworkVersionEnum.Version_3__0:
                    matchString = "v3.0";
                    break;
                case FrameworkVersionEnum.Version_3__5:
                    matchString = "v3.5";
                    break;
                case FrameworkVersionEnum.Version_4__0:
                    matchString = "v4.0.*";
                    break;
                case FrameworkVersionEnum.Version_4__5:
                    matchString = "v4.0.*";
                    break;
            }


            DirectoryInfo[] versions = frameworkInstallRootInfo.GetDirectories(matchString);
            for (int i = 0; i < versions.Length; i++) {
                if (versions[i].Name.CompareTo(mostRecentFW) > 0
                        && versions[i].Name.IndexOf('.') != -1) {
                    mostRecentFW = versions[i].Name;
                }
            }

            s_FWBinFolderVersion = fwVersion;
            if (mostRecentFW != null) {
                // Extra check for 4.5
                if (fwVersion == FrameworkVersionEnum.Version_4__5) {
                    string installVersion = null;
                    RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full");
                    if (key != null) {
                        installVersion = (string)key.GetValue("Version", null);
                        Version parsedInstallVersion;
                        if (!Version.TryParse(installVersion, out parsedInstallVersion) || parsedInstallVersion < new Version(4, 5)) installVersion = null;
                    }
                    if (installVersion == null) {
                        s_FWBinFolder = null;
                        mostRecentFW =null;
                    }

                }

                if (mostRecentFW != null) {
                    s_FWBinFolder = frameworkInstallRoot + @"\" + mostRecentFW;
                }
            } else {
                s_FWBinFolder = null;
            }
            return s_FWBinFolder;
               
        }

        public static void AddExtensions(DirectoryEntry vdir, FrameworkVersionEnum frameworkVersion, string[] extensions) {

            string aspNETFolder = GetASPNETFolder(frameworkVersion);
            if (aspNETFolder == null) {
                throw new Exception(".NET Framework version " + frameworkVersion.ToString() + " has no compatible versions installed on this machine--please install this version or select a version that is installed");
            }

            System.Collections.ArrayList a = new ArrayList();
            foreach (object o in vdir.Properties["ScriptMaps"]) a.Add(o);
            foreach (string s in extensions) {
                bool found = false;
                string toFind = s + ",";
                foreach (string x in a) {
                    if (x.StartsWith(toFind)){
                        found = true;
                        break;
                    }
                }
                if (!found) {
                    a.Add(toFind + aspNETFolder + @"\"+"aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
                }
            }
            vdir.Properties["ScriptMaps"].Value = a.ToArray();
            vdir.CommitChanges();
        }
        private static void VerifyASPNETFolders()
        {

            if (ASPNETFolders == null)
            {
                // *** grab asp.net folders
                ASPNETFolders = new String[FWEnumSize];
                ASPNETFolders[0] = CheckASPNetFolder(FrameworkVersionEnum.Version_1__1);
                ASPNETFolders[1] = CheckASPNetFolder(FrameworkVersionEnum.Version_2__0);
                ASPNETFolders[2] = CheckASPNetFolder(FrameworkVersionEnum.Version_3__0);
                ASPNETFolders[3] = CheckASPNetFolder(FrameworkVersionEnum.Version_3__5);
                ASPNETFolders[4] = CheckASPNetFolder(FrameworkVersionEnum.Version_4__0);
                ASPNETFolders[5] = CheckASPNetFolder(FrameworkVersionEnum.Version_4__5);
            }

        }

        private static string GetASPNETFolder(FrameworkVersionEnum frameworkVersion)
        {        
            int idx = (int) frameworkVersion;

            VerifyASPNETFolders();

            for (; idx >= 0; idx--) {
                if (ASPNETFolders[idx] != null) break;
            }

            string aspNETFolder = null;
            if (idx >= 0) {
                aspNETFolder = ASPNETFolders[idx];
            }
            return aspNETFolder;
        }

        public static object[] GetIISScriptMap(FrameworkVersionEnum frameworkVersion)
        {


           string aspNETFolder = GetASPNETFolder(frameworkVersion);
           if (aspNETFolder == null) {
              throw new Exception(".NET Framework version " + frameworkVersion.ToString() + " has no compatible versions installed on this machine--please install this version or select a version that is installed");
           }

            System.Collections.ArrayList a = new ArrayList();
            a.Add(".ad," + aspNETFolder+ @"\"+"aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".adprototype," + aspNETFolder+ @"\"+"aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".asax," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".ascx," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".ashx," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".asmx," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".aspx," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".axd," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".browser," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".cd," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".compiled," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".config," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".cs," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".csproj," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".dd," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".exclude," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".fvp," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".java," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".java," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".jsl," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".jsl," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".licx," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".master," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".mdb," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".ldd," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".ldb," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".lddprototype," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".ldf," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".mdf," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".msgx," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".refresh," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".rem," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".resx," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".resources," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".sd," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".sdm," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".sdmDocument," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".sitemap," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".skin," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".soap," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".svc," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".vb," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".vbproj," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".vjsproj," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".vjsproj," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            a.Add(".vsdisco," + aspNETFolder + @"\" + "aspnet_isapi.dll,1,GET,HEAD,POST,DEBUG");
            a.Add(".webinfo," + aspNETFolder + @"\" + "aspnet_isapi.dll,5,GET,HEAD,POST,DEBUG");
            return a.ToArray();
        }

        public bool SetDotNetVersion(WebServerTypes ServerType, string virtualFolder, string dotNetFolder, out string errorMessage)
        {
            if ((ServerType != WebServerTypes.IIS6) && (ServerType != WebServerTypes.IIS5))
            {
                errorMessage = "SetDotNetVersion only supported for IIS 5 and IIS 6";
                return false;
            }

            errorMessage = null;
            Process p = new Process();
            string output = "";

            try
            {
                string iisPath = this.IISPath.Substring(this.IISPath.IndexOf("W3SVC"));

                string aspNetRegIis =
                        System.IO.Path.GetFullPath(
                        System.Environment.SystemDirectory + @"\..\Microsoft.NET\Framework\v" + dotNetFolder) + @"\" + "aspnet_regiis.exe";

                string args = "-s \"" + (iisPath + "/" + virtualFolder).Replace("\"", "") + "\"";

                p.StartInfo.FileName = aspNetRegIis;
                p.StartInfo.Arguments = args;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Minimized;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                output = p.StandardOutput.ReadToEnd();
                p.Dispose();

            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            return true;
        }

        public static DirectoryEntry FindApplication(string siteName, string appName, out AppInfo appInfo)
        {
            appInfo = null;
            try
            {
                DirectoryEntry site = IIS6Admin.GetSite(siteName);
                if (site == null)
                {
                    return null;
                }

                DirectoryEntry root = site.Children.Find("Root", "IIsWebVirtualDir");

                IEnumerator childEntries;
                // Enumerate through the applications of the site root
                childEntries = root.Children.GetEnumerator();

                while (childEntries.MoveNext())
                {
                    DirectoryEntry de = (DirectoryEntry)childEntries.Current;
                    if (de.Name == appName)
                    {
                        PropertyValueCollection appRootP = de.Properties["AppRoot"];
                        PropertyValueCollection appFriendlyNameP = de.Properties["AppFriendlyName"];
                        PropertyValueCollection pathP = de.Properties["Path"];
                        PropertyValueCollection poolP = de.Properties["AppPoolId"];



                        appInfo =
                            new AppInfo(de.Name,
                                (appRootP.Value == null) ? "n.a." : appRootP.Value.ToString(),
                                (appFriendlyNameP.Value == null) ? "n.a." : appFriendlyNameP.Value.ToString(),
                                (pathP.Value == null) ? "n.a." : pathP.Value.ToString(),
                                (poolP.Value == null) ? "n.a." : poolP.Value.ToString(), siteName);

                        return de;

                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return null;
        }

        public static List<AppInfo> ListApplications(string siteName)
        {

            List<AppInfo> list = new List<AppInfo>();
            try
            {

                DirectoryEntry site = IIS6Admin.GetSite(siteName);
                DirectoryEntry root = site.Children.Find("Root", "IIsWebVirtualDir");

                IEnumerator childEntries;
                // Enumerate through the applications of the site root
                childEntries = root.Children.GetEnumerator();

                while (childEntries.MoveNext())
                {

                    DirectoryEntry de = (DirectoryEntry)childEntries.Current;

                    PropertyValueCollection appRootP = de.Properties["AppRoot"];
                    PropertyValueCollection appFriendlyNameP = de.Properties["AppFriendlyName"];
                    PropertyValueCollection pathP = de.Properties["Path"];
                    PropertyValueCollection poolP = de.Properties["AppPoolId"];




                    list.Add(new AppInfo(de.Name,
                                (appRootP.Value == null) ? "n.a." : appRootP.Value.ToString(),
                                (appFriendlyNameP.Value == null) ? "n.a." : appFriendlyNameP.Value.ToString(),
                                 (pathP.Value == null) ? "n.a." : pathP.Value.ToString(),
                                (poolP.Value == null) ? "n.a." : poolP.Value.ToString(), siteName));
                }

                return list;
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            return null;
        }

        #region IIS Access Methods

        /// <summary>
        /// Determines if a particular web site exists
        /// </summary>
        /// <param name="siteName"></param>
        /// <returns></returns>
        public static bool SiteExists(string siteName)
        {
            DirectoryEntry site = GetSite(siteName);
            return (site != null);
        }

        /// <summary>
        ///		Finds the appropriate Web site within the IIS configuration
        ///		based on the Web site name.
        /// </summary>
        /// <param name="siteName"></param>
        private static DirectoryEntry GetSite(string siteName)
        {

            DirectoryEntry de = new DirectoryEntry("IIS://localhost/W3SVC");
            IEnumerator childEntries = de.Children.GetEnumerator();
            DirectoryEntry deCurrentSite = null;

            while (childEntries.MoveNext())
            {

                deCurrentSite = (DirectoryEntry)childEntries.Current;

                // *** Only match the precise classname
                if (deCurrentSite.SchemaClassName == "IIsWebServer" &&
                    deCurrentSite.Properties["ServerComment"][0].ToString() == siteName)
                {
                    return deCurrentSite;
                }

            }
            return null;
        }


        #endregion


        /// <summary>
        /// Returns the location for a given application.
        /// </summary>
        /// <param name="siteName">Name of the Web site</param>
        /// <param name="appName">Name of the Virtual Directory</param>
        /// <returns></returns>
        public static string GetAppLocation(string siteName, string appName)
        {

            try
            {
                AppInfo info = null;
                DirectoryEntry deFound = IIS6Admin.FindApplication(siteName, appName, out info);
                if (deFound != null)
                    return info.appPath;

                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }

        public static string GetAppPool(string siteName, string appName)
        {

            try
            {
                AppInfo info = null;
                DirectoryEntry deFound = IIS6Admin.FindApplication(siteName, appName, out info);
                if (deFound != null)
                    return info.appPoolId;

                return null;
            }
            catch (Exception)
            {
                return null;
            }

        }

        public static void RecycleAppPool(string poolName)
        {
            using (DirectoryEntry de = new DirectoryEntry("IIS://localhost/W3SVC/AppPools/" + poolName))
            {
                if (de != null)
                {
                    de.Invoke("Recycle", null);
                }
            }

            System.Threading.Thread.Sleep(2000);
        }

        public static void StopAppPool(string poolName)
        {
            using (DirectoryEntry de = new DirectoryEntry("IIS://localhost/W3SVC/AppPools/" + poolName))
            {
                if (de != null)
                {
                    de.Invoke("Stop", null);
                }
            }
            System.Threading.Thread.Sleep(2000);
        }

        public static void StartAppPool(string poolName)
        {
            using (DirectoryEntry de = new DirectoryEntry("IIS://localhost/W3SVC/AppPools/" + poolName))
            {
                if (de != null)
                {
                    de.Invoke("Start", null);
                }
            }
        }

        public static bool CreateAppPool(string name)
        {
            try
            {
                // Only IIS 6 has real app pools
                if (IISAdmin.IISVersion.Major < 6)
                {
                    return false;
                }

                DirectoryEntry de = new DirectoryEntry("IIS://localhost/W3SVC/AppPools");

                foreach (DirectoryEntry d in de.Children)
                {
                    if (d.Name.Trim().ToLower() == name.Trim().ToLower())
                    {
                        return true;
                    }
                }

                // Doesn't exist 
                DirectoryEntry newPool = de.Children.Add(name, "IIsApplicationPool");
                newPool.CommitChanges();
                de.CommitChanges();
                return true;

            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                return false;
            }
        }


      
        public static List<SiteInfo> Sites
        {

            get
            {
                List<SiteInfo> list = new List<SiteInfo>();
                DirectoryEntry de = new DirectoryEntry("IIS://localhost/W3SVC");
                IEnumerator childEntries = de.Children.GetEnumerator();
                DirectoryEntry deCurrentSite = null;

                while (childEntries.MoveNext())
                {

                    deCurrentSite = (DirectoryEntry)childEntries.Current;

                    // *** Only match the precise classname
                    if (deCurrentSite.SchemaClassName == "IIsWebServer")
                    {
                        string siteName = deCurrentSite.Properties["ServerComment"][0].ToString();
                        string serverPath = null;
                        string iisPath = deCurrentSite.Path;
                        string serverPort = "80";

                        PropertyValueCollection bindings = deCurrentSite.Properties["ServerBindings"];
                        if (bindings != null)
                        {
                            foreach (string binding in bindings)
                            {
                                string[] parts = binding.Split(':');
                                serverPort = parts[1];
                            }
                        }
                        int portNumber = 0;
                        int.TryParse(serverPort, out portNumber);

                        foreach (DirectoryEntry de2 in deCurrentSite.Children)
                        {
                            if (de2.SchemaClassName == "IIsWebVirtualDir")
                            {
                                serverPath = de2.Properties["path"][0].ToString();
                                break;
                            }

                        }
                        SiteInfo info = new SiteInfo(siteName, serverPath, iisPath, portNumber);
                        list.Add(info);
                    }

                }
                return list;
            }
        }
        #endregion


    }

    public class NiceEnumConverter : EnumConverter
    {

        public NiceEnumConverter(Type t) : base(t) { }

        public override object ConvertFrom(
           System.ComponentModel.ITypeDescriptorContext context,
           System.Globalization.CultureInfo culture,
           object value)
        {
            if (value is string)
            {
                string rawvalue = ((string)value).Trim().ToUpper();
                return base.ConvertFrom(context, culture, rawvalue.Replace(".", "__").Replace(" (", "_xx").Replace(" ","_").Replace(")","_x"));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(
           System.ComponentModel.ITypeDescriptorContext context,
           System.Globalization.CultureInfo culture,
           object value, System.Type destinationType)
        {

            if (destinationType == typeof(string))
            {
                string niceValue = (string)base.ConvertTo(context, culture, value, destinationType);
                return niceValue.Replace("_xx", " (").Replace("_x", ")").Replace("__", ".").Replace("_", " ");
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

    }

}
