/*
 * Routes IIS administration calls to IIS7Admin (IIS 7 or later, or IIS Express), IIS6Admin (older
 * IIS) or IISExpressAdmin, choosing by versions read from the registry. IISAdmin lazily reads and
 * caches the IIS and IIS Express versions. Its static constructor hooks assembly resolution so
 * that references to Microsoft.Web.Administration bind to the version picked on the first read of
 * IISAdminAsm. Public methods test IIS7Available, IISAvailable and IISExpressPreferred and forward
 * to the matching backend. CheckVirtualFolder ties these together: it resolves the site, picks or
 * creates an application pool, then asks the backend to create the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Web.Administration;
using System.Reflection;
using Microsoft.Win32;
using System.DirectoryServices;

namespace SytaLin
{
    // using IISExpress config specific version of Microsoft.Web.Administration

    public class IISAdmin
    {
        /// <summary>
        /// Runs once, before any static member is used, so the resolve handler is in place before
        /// code touching Microsoft.Web.Administration types is first bound.
        /// </summary>
        static IISAdmin()
        {
            // setup the assembly load redirect for IISExpress Microsoft.Web.Administration 7.9
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Without this handler, a reference to a Microsoft.Web.Administration version that is
            // not directly loadable would fail to bind. The handler substitutes whichever version
            // IISAdminAsm loaded.
            currentDomain.AssemblyResolve += new ResolveEventHandler(currentDomain_AssemblyResolve);
        }

        private const string IISExpressAdminAsmVersion = "7.9.0.0";

        /// <summary>
        /// Site name tried first by DefaultWebsiteName. It matches the literal that
        /// IISExpressAdmin.SiteExists accepts.
        /// </summary>
        public const string defaultSiteName = "Default Web Site";

        /// <summary>
        /// Can only become true while IIS Express is installed; the setter enforces this.
        /// </summary>
        private static bool s_expressPreferred = false;
        
        /// <summary>
        /// Lazily filled by IISVersion. It stays at 0.0 when IIS is absent or the registry read
        /// fails.
        /// </summary>
        private static Version s_iisVersion = null;

        /// <summary>
        /// Holds the text of the exception from the one assembly load attempt. It stays null if the
        /// load succeeded or was never tried.
        /// </summary>
        public static string IISAdminLoadExcp = null;

        public static bool IISExpressPreferred
        {
            get { return s_expressPreferred; }

            set {
                // Setting true without IIS Express installed leaves the flag false. Callers should
                // read it back rather than assume the assignment took effect.
                if (value && IISExpressAvailable)
                {
                    s_expressPreferred = true;
                }
                else
                {
                    s_expressPreferred = false;
                }
            }
        }

        public static Version IISVersion
        {
            get
            {
                // The null check uses this snapshot. Since s_iisVersion is set to 0.0 before the
                // registry read, later calls skip the read even if it fails.
                Version ver = s_iisVersion;

                try
                {
                    if (ver == null)
                    {
                        // Placeholder so that a missing key, missing values or a thrown exception
                        // all leave 0.0, which IISAvailable treats as "no IIS".
                        s_iisVersion = new Version(0, 0);

                        using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
                        {
                            if (reg != null)
                            {
                                // The casts assume DWORD values. A value of another type throws,
                                // the catch below swallows it, and the result is 0.0. Example:
                                // MajorVersion 10 and MinorVersion 0 give version 10.0.
                                int majorVer = (int)reg.GetValue("MajorVersion", -1);
                                int minorVer = (int)reg.GetValue("MinorVersion", -1);
                                if (majorVer != -1 && minorVer != -1)
                                {
                                    s_iisVersion = new Version(majorVer, minorVer);
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                return s_iisVersion;
            }
        }

        public static Version IISExpressVersion
        {
            get { return IISExpressAdmin.IISExpressVersion; }
        }

        public static string IISExpressInstallPath
        {
            get { return IISExpressAdmin.IISExpressInstallPath; }
        }

        public static bool IISExpressAvailable
        {
            // IIS Express counts as installed when the registry yields any major version other
            // than 0.
            get { return IISExpressVersion.Major != 0; }
        }

        public static bool IIS7Available
        {
            get
            {
                // IIS Express alone makes this true even with no IIS, because IIS Express is
                // administered through the IIS 7 API. Full IIS needs major 7 or later and a
                // successful assembly load. Reading this triggers the one-time load in
                // IISAdminAsm.
                return IISExpressAvailable || (IISVersion.Major > 6 && IISAdminAsm != null);
            }
        }

        public static bool IISAvailable
        {
            get { return IISVersion.Major > 0; }
        }

        /// <summary>
        /// Only the name prefix is checked, so any requested version or culture of
        /// Microsoft.Web.Administration gets the single loaded assembly. Returning null leaves the
        /// binding failure to the runtime.
        /// </summary>
        static System.Reflection.Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (args.Name.StartsWith("Microsoft.Web.Administration"))
            {
                return IISAdminAsm;
            }
            
            return null;
        }

        /// <summary>
        /// Set before the load is attempted. A resolve event raised during that load therefore
        /// reads the still-null field instead of re-entering the load. A failed load is never
        /// retried.
        /// </summary>
        static bool asmAttempted = false;
        static System.Reflection.Assembly s_IISAdminAsm = null;

        public static Assembly IISAdminAsm
        {
            get
            {
                if (!asmAttempted)
                {
                    asmAttempted = true;

                    try
                    {
                        // && binds tighter than ||, so the Express version is chosen when Express
                        // is preferred, or when IIS is absent but Express is installed. Changing
                        // IISExpressPreferred after the first read has no effect on the version
                        // already loaded.
                        string adminVer = ((IISExpressPreferred) || (!IISAvailable) && IISExpressAvailable) ?
                            IISExpressAdminAsmVersion : "7.0.0.0"; // match windows version
                        s_IISAdminAsm =
                            System.Reflection.Assembly.Load(new System.Reflection.AssemblyName("Microsoft.Web.Administration, Version=" + adminVer + ", Culture=neutral, PublicKeyToken=31bf3856ad364e35, processorArchitecture=MSIL"));
                    }
                    catch (Exception ex)
                    {
                        // The failure is recorded instead of thrown, so callers see a null
                        // assembly and IIS7Available becomes false unless IIS Express is
                        // installed.
                        IISAdminLoadExcp = ex.ToString();
                        s_IISAdminAsm = null;
                    }
                }

                return s_IISAdminAsm;
            }
        }

        /// <summary>
        /// Get the default website name.
        /// </summary>

        public static string DefaultWebsiteName
        {
            get
            {
                // Selection order: a site literally named "Default Web Site", then the first site
                // on port 80, then the first on port 443, then the first listed site. The result
                // is null only when the list is empty.
                if (SiteExists(defaultSiteName))
                    return defaultSiteName;

                List<SiteInfo> sites = Sites;
                // A null list is treated as an enumeration failure and reported by exception,
                // unlike an empty list, which yields null.
                if (sites == null)
                    throw new Exception("Unable to enumerate any Web Sites in IIS");

                foreach (SiteInfo site in sites)
                {
                    if (site.port == 80)
                        return site.name;
                }

                foreach (SiteInfo site in sites)
                {
                    if (site.port == 443)
                        return site.name;
                }

                if (sites.Count > 0)
                    return sites[0].name;

                return null;
            }
        }

        public static SiteInfo GetSiteInfo(string siteName)
        {
            List<SiteInfo> sites = Sites;

            foreach (SiteInfo site in sites)
            {
                // Exact, case-sensitive comparison. The first match wins and null means no match.
                if (site.name == siteName)
                    return site;
            }

            return null;
        }

        public static int NumberOfSites()
        {
            if (IIS7Available)
                return IIS7Admin.NumberOfSites;

            List<SiteInfo> sites = IIS6Admin.Sites;
            return sites.Count;
        }

        public static List<AppInfo> ListApplications(string siteName)
        {
            // An IIS Express preference takes the Express branch even when IIS 7 or IIS 6 is
            // present. Null is returned only when no backend is available.
            if (IIS7Available && !IISExpressPreferred)
                return IIS7Admin.ListApplications(siteName);
            else if (IISAvailable && !IISExpressPreferred)
                return IIS6Admin.ListApplications(siteName);

            else if (IISExpressAvailable)
                return IISExpressAdmin.ListApplications(siteName);

            return null;
        }

        public static AppInfo GetAppInfo(string siteName, string appName)
        {
            return GetAppInfo(siteName, appName, false);
        }

        /// <summary>
        /// exact flag determines whether appName is exact naming which ignores siteName or fuzzy 
        /// which attempts to match by combining siteName and appName.
        /// fuzzy matching means it matches exact match as well as appName as a partial match even
        /// if the siteName is missing.
        /// </summary>
        public static AppInfo GetAppInfo(string siteName, string appName, bool fuzzy)
        {
            // Fuzzy mode compares lower-cased names. Example: appName "Foo" matches an application
            // named "/MySite/foo", because "/mysite/foo" ends with "/foo".
            if (fuzzy)
                appName = appName.ToLower();

            List<AppInfo> apps = null;

            // Unlike ListApplications, this ignores IISExpressPreferred. It uses IIS7Admin
            // whenever IIS 7 or Express is available, otherwise IIS6Admin.
            if (IIS7Available)
            {
                apps = IIS7Admin.ListApplications(siteName);
            }
            else
            {
                apps = IIS6Admin.ListApplications(siteName);
            }

            if (apps != null)
            {
                foreach (AppInfo app in apps)
                {
                    if (fuzzy)
                    {
                        string name = app.name.ToLower();
                        if (name == appName || name.EndsWith("/" + appName))
                            return app;
                        // In fuzzy mode the exact comparison below is never reached.
                        continue;
                    }

                    if (app.name == appName)
                        return app;
                }
            }

            return null;
        }

        public static string GetAppLocation(string siteName, string appName)
        {
            if (IIS7Available)
            {
                return IIS7Admin.GetAppLocation(siteName, appName);
            }

            return IIS6Admin.GetAppLocation(siteName, appName);
        }

        public static string GetAppPool(string siteName, string appName)
        {
            if (IIS7Available)
            {
                return IIS7Admin.GetAppPool(siteName, appName);
            }

            return IIS6Admin.GetAppPool(siteName, appName);
        }

        public static void LogException(string when, Exception ex)
        {
            try
            {
                // Appends to a file under the roaming application data folder. The separator lines
                // make each entry easy to find.
                string logFile = Environment.ExpandEnvironmentVariables(@"%appdata%\FVIISApi.log");
                using (StreamWriter writer = new StreamWriter(logFile, true))
                {
                    writer.WriteLine("************************************");
                    writer.WriteLine("Exception during: " + when);
                    writer.WriteLine("vvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvv");
                    writer.Write(ex.ToString() + "\r\n");
                }
            }
            catch (Exception)
            {
                // Logging failures are swallowed so that reporting an exception never raises a new
                // one.
                ; // give up
            }
        }

        public static bool SetDefaultDoc(string siteName, string appName, string defaultDoc)
        {
            // Under IIS 7 the default document is not set here and success is reported without any
            // change.
            if (IIS7Available)
                return true;  // iis 7 handles it per web.config

            return IIS6Admin.SetDefaultDoc(siteName, appName, defaultDoc);
        }

        public static bool ChangeDotNetVersion(string siteName, string targetName, string newVersion, out string message)
        {
            if (IIS7Available)
            {
                // The IIS 7 path receives only the target name; siteName is used only by
                // IIS6Admin.
                return IIS7Admin.ChangeDotNetVersion(targetName, newVersion, out message);
            }
            else
            {
                return IIS6Admin.ChangeDotNetVersion(siteName, targetName, newVersion, out message);
            }
        }
        /// <summary>
        /// Returns the .net version associated with the IIS application pool if found,
        /// otherwise returns null to indicate not available.
        /// Note that .net 4.0 classic will return v2.0 and .net 4.0 integrated mode v4.0
        /// </summary>
        public static string GetAppPoolManagedVersion(string poolName)
        {
            List<PoolInfo> pools = null;
            if (IIS7Available)
            {
                pools = IIS7Admin.AppPools;
            }
            else
            {
                pools = IIS6Admin.AppPools;
            }

            if (pools == null)
                return null;

            foreach (PoolInfo pool in pools)
            {
                // Pool names are compared case-insensitively, in contrast to the case-sensitive
                // site and application lookups.
                if (pool.name.ToLower() == poolName.ToLower())
                {
                    return pool.managedRuntimeVersion;
                }
            }

            return null;
        }

        public static List<PoolInfo> AppPools
        {
            get
            {
                if (IIS7Available)
                {
                    return IIS7Admin.AppPools;
                }
                else
                {
                    return IIS6Admin.AppPools;
                }
            }
        }

        public static bool SiteExists(string siteName)
        {
            // Unlike Sites, this falls through to IISExpressAdmin when neither IIS 7 nor IIS is
            // available.
            if (IIS7Available)
                return IIS7Admin.SiteExists(siteName);
            else if (IISAvailable)
                return IIS6Admin.SiteExists(siteName);
            else
                return IISExpressAdmin.SiteExists(siteName);
        }

        public static List<SiteInfo> Sites
        {
            get
            {
                if (IIS7Available)
                {
                    return IIS7Admin.Sites;
                }

                return IIS6Admin.Sites;
            }
        }

        public static void RecycleAppPool(string poolName)
        {
            try
            {
                // Exceptions from either backend are swallowed, so callers get no signal that the
                // recycle failed. StopAppPool and StartAppPool behave the same way.
                if (IIS7Available)
                {
                    IIS7Admin.RecycleAppPool(poolName);
                }
                else
                {
                    IIS6Admin.RecycleAppPool(poolName);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void StopAppPool(string poolName)
        {
            try
            {
                if (IIS7Available)
                {
                    IIS7Admin.StopAppPool(poolName);
                }
                else
                {
                    IIS6Admin.StopAppPool(poolName);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void StartAppPool(string poolName)
        {
            try
            {
                if (IIS7Available)
                {
                    IIS7Admin.StartAppPool(poolName);
                }
                else
                {
                    IIS6Admin.StartAppPool(poolName);
                }
            }
            catch (Exception)
            {
            }
        }

        public static bool CreateAppPool(string name, FrameworkVersionEnum frameworkVersion)
        {
            if (IIS7Available)
            {
                return IIS7Admin.CreateAppPool(name, frameworkVersion);
            }
            else
            {
                // The IIS 6 backend receives no framework version; frameworkVersion only affects
                // the IIS 7 path.
                return IIS6Admin.CreateAppPool(name); 
            }
        }

        #region VirtualFolder Creation
        public static bool CheckVirtualFolder(
            string siteName,
            string folderName,
            string path,
            string friendlyName,
            string frameworkVersion,
            string poolName,
            bool CreateAlways)
        {
            // Non-UI overload; it forwards with fromUI set to false.
            return CheckVirtualFolder(siteName, folderName, path, friendlyName, frameworkVersion,
                poolName, CreateAlways, fromUI: false);

        }
        /// <summary>
        /// Creates a virtual folder in IIS with the appropriate .NET Version.
        /// It also does early validation for whether the target folder exists in the right
        /// mode so you know up front that you have problems.
        /// </summary>
        public static bool CheckVirtualFolder(
            string siteName,
            string folderName,
            string path,
            string friendlyName,
            string frameworkVersion,
            string poolName,
            bool CreateAlways, bool fromUI)
        {
            // parse into Enum
            FrameworkVersionEnum dotNetVersionEnum = FrameworkVersionEnum.Version_4__0;
            // On a failed parse TryParse overwrites the initial value with 0, so the 4.0 default
            // is restored for a null or unrecognised string. A
            // numeric string such as "9" parses to the member with that value.
            if (!Enum.TryParse<FrameworkVersionEnum>(frameworkVersion, out dotNetVersionEnum))
                dotNetVersionEnum = FrameworkVersionEnum.Version_4__0;

            // Fetched before the site is resolved. It is null or empty when the backend returns no
            // pools, which skips the pool search below.
            List<PoolInfo> poolInfoList = IISAdmin.AppPools;

            // is there an existing pool?            
            bool poolExists = false;

            // default siteName
            if (string.IsNullOrEmpty(siteName))
            {
                // DefaultWebsiteName throws if the sites cannot be enumerated.
                siteName = DefaultWebsiteName;
            }
            // The site must exist before any pool is created, so a bad site name fails without
            // side effects.
            if (!SiteExists(siteName))
            {
                throw new Exception("Check Virtual Folder: Site Name \"" + siteName + "\" is not found on IIS Server");
            }

            // A search runs only when no pool name was given. A supplied name is never checked
            // against the list, so poolExists stays false and CreateAppPool is called for it
            // below, with its result ignored.
            if (string.IsNullOrEmpty(poolName) && poolInfoList != null && poolInfoList.Count > 0)
            {
                // either not supplied or doesn't exit - let's see if we can find one in IIS
                foreach (var pool in poolInfoList)
                {
                    // Pools whose names start with "FVTerm" are preferred. Below 4.0 only one whose
                    // runtime is null or "v2.0" qualifies. From 4.0 on, only one whose runtime
                    // is null or "v4.0" qualifies.
                    if (pool.name.StartsWith("FVTerm"))
                    {
                        // found one - check .net version - if Version is < 4.0 exact match is used
                        if ((int)dotNetVersionEnum < (int)FrameworkVersionEnum.Version_4__0)
                        {
                            // Example: for Version_3__5 (3, below 4), a pool reporting "v4.0" is
                            // skipped, while one reporting "v2.0" or no runtime is taken.
                            if (pool.managedRuntimeVersion != null && pool.managedRuntimeVersion != "v2.0")
                                continue;
                            poolName = pool.name;
                            poolExists = true;
                            break;
                        }
                        else if (pool.managedRuntimeVersion == null || pool.managedRuntimeVersion == "v4.0")
                        {
                            // Version >= 4.0 means the name doesn't have to match
                            poolName = pool.name;
                            poolExists = true;
                            break;
                        }
                    }
                }
                // explicitly look up Default
                if (string.IsNullOrEmpty(poolName))
                {
                    // Fallback when no suitable FVTerm pool exists. If DefaultAppPool is not in
                    // the list, poolExists stays false and it is created with the requested
                    // framework.
                    poolName = "DefaultAppPool";

                    // make sure it's there - we don't actually need it
                    foreach (var pool in poolInfoList)
                    {
                        if (pool.name == poolName)
                        {
                            poolExists = true;
                            break;
                        }
                    }
                }
            }

            // if provided we allow it top not exist yet since we may create it
            if (!poolExists)
                CreateAppPool(poolName, dotNetVersionEnum);

            // do the admin operation            
            if (IIS7Available)
            {
                // The IIS 7 path ignores friendlyName, the framework version and fromUI. The
                // framework version only reaches IIS 7 through pool creation above.
                return IIS7Admin.CheckVirtualFolder(siteName, folderName, path, poolName, CreateAlways);
            }
            else
            {
                // The IIS 6 backend also receives the parsed framework version and fromUI.
                return IIS6Admin.CheckVirtualFolder(siteName, folderName, path, friendlyName, dotNetVersionEnum, poolName, CreateAlways, fromUI);
            }
        }
        #endregion


    }

    /// <summary>
    /// Plain data holder for one application pool, filled by the backends and read by the pool
    /// lookups in IISAdmin.
    /// </summary>
    public class PoolInfo
    {
        public string name;
        /// <summary>
        /// Compared against "v2.0" and "v4.0" during pool selection. Null is accepted for either
        /// framework range.
        /// </summary>
        public string managedRuntimeVersion;
        public string windowsUser;

        public PoolInfo()
        {
        }

        public PoolInfo(string name, string managedRuntimeVersion, string userID)
        {
            this.name = name;
            this.managedRuntimeVersion = managedRuntimeVersion;
            // A null user ID is recorded as "Everyone"; the parameterless constructor leaves all
            // three fields null.
            if (userID == null)
                this.windowsUser = "Everyone";
            else
                this.windowsUser = userID;
        }
    }

    /// <summary>
    /// Reads the installed IIS Express version and install path from the registry. Its site and
    /// application queries return fixed results: only "Default Web Site" exists, and the lists are
    /// always empty.
    /// </summary>
    public class IISExpressAdmin
    {
        #region IISExpress

        private static Version s_iisExpressVersion;
        private static string s_iisExpressVersionString;

        public static Version IISExpressVersion
        {
            get
            {
                if (s_iisExpressVersion == null)
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\IISExpress", false))
                    {
                        if (key != null)
                        {
                            // The Version value, when present, takes precedence over scanning
                            // subkeys.
                            s_iisExpressVersionString = (string)key.GetValue("Version", null);

                            // no version so iterate the sub keys
                            if (s_iisExpressVersionString == null)
                            {
                                float version = 0;

                                // no version - list subkeys for floats
                                string[] subKeys = key.GetSubKeyNames();
                                foreach (string subKey in subKeys)
                                {
                                    float number;
                                    // Subkeys whose names parse as numbers compete, and the
                                    // largest wins. Example: subkeys "8.0" and "10.0" select
                                    // "10.0". Non-numeric subkeys are ignored.
                                    if (float.TryParse(subKey, out number))
                                    {
                                        if (number > version)
                                        {
                                            version = number;
                                            s_iisExpressVersionString = subKey;
                                        }
                                    }
                                }
                            }

                            if (s_iisExpressVersionString != null)
                            {
                                // Only the first two dot-separated parts are used. Example:
                                // "10.0.1234" gives major 10 and minor 0, and a part that does not
                                // parse leaves 0.
                                string[] versions = s_iisExpressVersionString.Split(new char[] { '.' });
                                int major=0;
                                int minor=0;

                                int.TryParse(versions[0], out major);
                                if (versions.Length > 1)
                                {
                                    int.TryParse(versions[1], out minor);
                                }

                                s_iisExpressVersion = new Version(major, minor);
                            }
                            else
                            {
                                // never found any match
                                s_iisExpressVersion = new Version(0, 0);  // not installed
                            }
                        }
                        else
                        {
                            // A missing key yields 0.0, which IISAdmin.IISExpressAvailable reads
                            // as "not installed". Caching it here avoids repeating the registry
                            // read.
                            s_iisExpressVersion = new Version(0, 0);  // not installed
                        }
                    }
                }

                return s_iisExpressVersion;
            }
        }

        private static string s_IISExpressInstallPath;

        public static string IISExpressInstallPath
        {
            get
            {
                // Unlike the version, a null result is not cached, so the registry is read again
                // on each call until an InstallPath value is found.
                if (s_IISExpressInstallPath == null)
                {
                    if (IISExpressVersion.Major != 0)
                    {
                        // Reads the InstallPath value under the subkey named after the detected
                        // major and minor version, for example IISExpress\10.0.
                        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(string.Format(@"Software\Microsoft\IISExpress\{0}.{1}", IISExpressVersion.Major, IISExpressVersion.Minor, false)))
                        {
                            if (key != null)
                            {
                                s_IISExpressInstallPath = (string)key.GetValue("InstallPath");
                            }
                        }
                    }
                }

                return s_IISExpressInstallPath;
            }
        }
        #endregion


        #region IISExpress Control through Helper App

        public static bool SiteExists(string siteName)
        {
            // Exact, case-sensitive match against the single site name this class reports. Every
            // other name returns false.
            if (siteName == "Default Web Site")
                return true;

            return false;
        }

        public static List<SiteInfo> Sites
        {
            get
            {
                // A new empty list is returned on every read, so DefaultWebsiteName-style scans
                // find nothing here.
                List<SiteInfo> sites = new List<SiteInfo>();

                return sites;
            }
        }

        public static List<AppInfo> ListApplications(string siteName)
        {
            List<AppInfo> apps = new List<AppInfo>();
            
            return apps;
        }

        #endregion
    }

    /// <summary>
    /// Members are numbered 0 to 9 in ascending framework order, so the integer comparison with
    /// Version_4__0 (4) in CheckVirtualFolder separates 1.1 to 3.5 (0 to 3) from 4.0 and later (4
    /// to 9).
    /// </summary>
    [System.ComponentModel.TypeConverter(typeof(NiceEnumConverter))]
    public enum FrameworkVersionEnum : int
    {
        Version_1__1 = 0,
        Version_2__0 = 1,
        Version_3__0 = 2,
        Version_3__5 = 3,
        /// <summary>
        /// Default used by CheckVirtualFolder when the version string does not parse.
        /// </summary>
        Version_4__0 = 4,
        Version_4__5 = 5,
        Version_4__6 = 6,
        Version_4__6__1 = 7,
        Version_4__6__2 = 8,
        Version_4__7 = 9
    }


}
