/*
 * Reads and changes IIS configuration through Microsoft.Web.Administration's ServerManager,
 * covering sites, their applications, application pools and default documents. Every method opens
 * its own ServerManager, so calls share no state and each change is saved by that method's own
 * CommitChanges. Read results come back as plain AppInfo, SiteInfo and PoolInfo records. Most
 * methods catch every exception and report failure as null, false or a message rather than
 * throwing. Stopping or recycling a pool blocks until that pool's first worker process has exited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Microsoft.Web.Administration;

namespace SytaLin {
    /// <summary>
    /// Plain record of one application's pool, path and folder, filled by ListApplications.
    /// </summary>
    public class AppInfo {
        public string name;
        public string appRoot;
        public string appFriendlyName;
        public string appPath;
        public string appPoolId;
        public string siteName;
        public AppInfo(string name, string appRoot, string appFriendlyName, string appPath, string appPoolId, string siteName) {
            this.name = name;
            this.appRoot = appRoot;
            this.appFriendlyName = appFriendlyName;
            this.appPath = appPath;
            this.appPoolId = appPoolId;
            this.siteName = siteName;
        }
    }
    public class IIS7Admin {
        /// <summary>
        /// Opens a fresh ServerManager on every read, so the count reflects the configuration at
        /// that moment.
        /// </summary>
        public static int NumberOfSites {
            get {
                var sm = new ServerManager();
                return sm.Sites.Count;
            }
        }
        /// <summary>
        /// Builds one AppInfo per application of the named site. Any exception, such as one raised
        /// for an unknown site name, makes it return null rather than a partial list.
        /// </summary>
        public static List<AppInfo> ListApplications(string siteName) {
            var result = new List<AppInfo>();
            var sm = new ServerManager();
            Site site;
            try {
                site = sm.Sites[siteName];
                foreach (var app in site.Applications) {
                    // Every field starts as "n.a."; only pool, path and root are overwritten
                    // below, so the friendly name and the name variable keep that text.
                    var name = "n.a.";
                    var pool = name;
                    var appRoot = name;
                    var appFriendlyName = name;
                    var appPath = name;

                    pool = app.ApplicationPoolName;
                    // Drops the leading slash: the application path "/shop" becomes "shop", and
                    // the root application "/" becomes an empty string.
                    appPath = app.Path.Substring(1);
                    // Only the first virtual directory's physical path is used; an application
                    // with no virtual directory keeps "n.a.".
                    if (app.VirtualDirectories.Count > 0) {
                        var virtDir = app.VirtualDirectories[0];
                        appRoot = virtDir.PhysicalPath;
                    }
                    // By position, the constructor receives the trimmed path as name, "n.a." as
                    // appRoot and the physical folder as appPath.
                    result.Add(new AppInfo(appPath, name, appFriendlyName, appRoot, pool, siteName));
                }
                return result;
            } catch (Exception) { 
                return null; 
            }
        }
        /// <summary>
        /// Puts defaultDoc at the front of the application's defaultDocument list and turns the
        /// feature on. appName is given without its leading slash. Any failure is logged through
        /// IISAdmin.LogException and returned as false.
        /// </summary>
        public static bool SetDefaultDoc(string siteName, string appName, string defaultDoc) {
            var sm = new ServerManager();
            try {
                var site = sm.Sites[siteName];
                var a = site.Applications["/" + appName];

                var config = a.GetWebConfiguration();
                var dsec = config.GetSection("system.webServer/defaultDocument");
                dsec["enabled"] = true;
                var files = dsec.GetCollection("files");
                var val = files.CreateElement("add");
                val["value"] = defaultDoc;
                // The match ignores case, so passing "Index.html" removes an existing "index.html"
                // before the new entry is inserted, and the list never holds this name twice.
                var existing = files.FirstOrDefault(f => string.Equals(f["value"] as string, defaultDoc, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                    files.Remove(existing);
                // AddAt(0) places the document ahead of all others so IIS tries it first; an empty
                // collection gets a plain Add instead.
                if (files.Count == 0)
                    files.Add(val);
                else
                    files.AddAt(0, val);
                // Nothing is saved until this call. A failure here is logged and returned as false
                // like any other.
                sm.CommitChanges();
                return true;
            } catch (Exception fault) {
                IISAdmin.LogException("SetDefaultDoc for " + siteName + ":" + appName + "-" + defaultDoc, fault);
                return false;
            }
        }
        /// <summary>
        /// Returns the physical path of the application's first virtual directory. If the site, the
        /// application or the directory is missing, the exception is logged and null is returned.
        /// </summary>
        public static string GetAppLocation(string siteName, string appName) {
            var sm = new ServerManager();
            try {
                var site = sm.Sites[siteName];
                var a = site.Applications["/" + appName];
                return a.VirtualDirectories[0].PhysicalPath;
            } catch (Exception fault) {
                IISAdmin.LogException("GetAppLocation for " + siteName + ":" + appName, fault);
                return null;
            }
        }
        /// <summary>
        /// Any exception during the lookup is reported as "not found".
        /// </summary>
        public static bool SiteExists(string siteName) {
            var sm = new ServerManager();
            try {
                var site = sm.Sites[siteName];
                return site != null;
            } catch (Exception) {
                return false;
            }
        }
        /// <summary>
        /// Returns null on any failure without logging it, so callers cannot tell an unknown site
        /// from an unknown application.
        /// </summary>
        public static string GetAppPool(string siteName, string appName) {
            var sm = new ServerManager();
            try {
                var site = sm.Sites[siteName];
                var a = site.Applications["/" + appName];
                return a.ApplicationPoolName;
            } catch (Exception) {
                return null;
            }
        }
        public static bool ChangeDotNetVersion(string poolName, string newVersion, out string message) {
            var sm = new ServerManager();
            // Stays "OK" on success; otherwise it holds either the not-found text or the full
            // exception text.
            message = "OK";
            try {
                var pool = sm.ApplicationPools[poolName];
                if (pool != null) {
                    pool.ManagedRuntimeVersion = newVersion;
                    sm.CommitChanges();
                    return true;
                } else {
                    message = "Pool " + poolName + " not found...";
                    return false;
                }
            } catch (Exception fault) {
                message = fault.ToString();
                return false;
            }
        }
        /// <summary>
        /// Describes each pool with its runtime version and the account its worker runs as: "IIS
        /// AppPool\&lt;pool&gt;" for ApplicationPoolIdentity, the user name for SpecificUser, and
        /// the enum name for any other identity type.
        /// </summary>
        public static List<PoolInfo> AppPools {
            get {
                var res = new List<PoolInfo>();
                var sm = new ServerManager();
                foreach (var pool in sm.ApplicationPools) {
                    string name = null;
                    switch (pool.ProcessModel.IdentityType) {
                        case ProcessModelIdentityType.ApplicationPoolIdentity:
                            name = "IIS AppPool\\" + pool.Name;
                            break;
                        case ProcessModelIdentityType.SpecificUser:
                            name = pool.ProcessModel.UserName;
                            break;
                        default:
                            name = pool.ProcessModel.IdentityType.ToString();
                            break;
                    }
                    res.Add(new PoolInfo(pool.Name, pool.ManagedRuntimeVersion, name));
                }
                return res;
            }
        }
        /// <summary>
        /// Enum values that cast to 4 or more select runtime "v4.0"; all others select "v2.0".
        /// </summary>
        public static bool CreateAppPool(string name, FrameworkVersionEnum frameworkVersion) {
            try {
                var v = (int)frameworkVersion >= 4? "v4.0" : "v2.0";
                // Names are compared after lowercasing both sides. An existing pool only has its
                // runtime changed, and the change is committed only when it differs; its pipeline
                // mode is left untouched.
                var ln = name.ToLower();
                var sm = new ServerManager();
                foreach (var p in sm.ApplicationPools) {
                    if (p.Name.ToLower() == ln) {
                        if (p.ManagedRuntimeVersion != v) {
                            p.ManagedRuntimeVersion = v;
                            sm.CommitChanges();
                        }
                        return true;
                    }
                }
                // Only newly created pools get the Integrated pipeline.
                var ap = sm.ApplicationPools.Add(name);
                ap.ManagedPipelineMode = ManagedPipelineMode.Integrated;
                ap.ManagedRuntimeVersion = v;
                sm.CommitChanges();
                return true;
            } catch (Exception) {
                return false;
            }
        }
        /// <summary>
        /// Lists only sites that have a binding whose protocol starts with "http", which covers
        /// both http and https. There is no try/catch here, so an exception while reading any site
        /// leaves the getter.
        /// </summary>
        public static List<SiteInfo> Sites {
            get {
                var sim = new List<SiteInfo>();
                using (var serverManager = new ServerManager()) {
                    foreach (Site site in serverManager.Sites) {
                        var name = site.Name;
                        var path = site.Applications["/"].VirtualDirectories["/"].PhysicalPath;
                        var bindings = site.Bindings.Where(b => {
                            return b.Protocol.ToLower().StartsWith("http");
                        });
                        if (bindings != null) {
                            var first = bindings.FirstOrDefault();
                            if (first != null) {
                                var port = 80;
                                // Binding information has the form "ip:port:host"; for example
                                // "*:8080:" gives port 8080. A part that fails to parse sets port
                                // to 0, so the default of 80 survives only when there is no colon.
                                var bi = first.BindingInformation.Split(':');
                                if (bi.Length > 1) {
                                    int.TryParse(bi[1], out port);
                                }
                                // The numeric site Id, as a string, becomes rootName.
                                sim.Add(new SiteInfo(name, path, site.Id.ToString(), port));
                            }
                        }
                    }
                }
                return sim;
            }
        }
        /// <summary>
        /// An unknown pool returns silently. Otherwise the call waits, polling every 100 ms, until
        /// the pool's first worker process exits; any other workers are not waited for.
        /// </summary>
        public static void RecycleAppPool(string poolName) {
            using (ServerManager manager = new ServerManager()) {
                ApplicationPool pool = manager.ApplicationPools[poolName];
                if (pool == null) return;
                Process wp = null;
                if (pool.WorkerProcesses.Count > 0) {
                    // The handle is taken before Recycle so that the old process can still be
                    // watched afterwards.
                    wp = Process.GetProcessById(pool.WorkerProcesses[0].ProcessId);
                }
                pool.Recycle();
                if (wp != null) {
                    while (!wp.HasExited)
                        System.Threading.Thread.Sleep(100);
                    wp.Dispose();
                }
            }
        }
        /// <summary>
        /// Works like RecycleAppPool but calls Stop, waiting the same way on the first worker
        /// process.
        /// </summary>
        public static void StopAppPool(string poolName) {
            using (ServerManager manager = new ServerManager()) {
                var pool = manager.ApplicationPools[poolName];
                if (pool == null) return;
                Process wp = null;
                if (pool.WorkerProcesses.Count > 0) {
                    wp = Process.GetProcessById(pool.WorkerProcesses[0].ProcessId);
                }
                pool.Stop();
                if (wp != null) {
                    while (!wp.HasExited)
                        System.Threading.Thread.Sleep(100);
                    wp.Dispose();
                }
            }
        }
        /// <summary>
        /// Starts the pool without waiting; an unknown pool is ignored.
        /// </summary>
        public static void StartAppPool(string poolName) {
            using (ServerManager manager = new ServerManager()) {
                var pool = manager.ApplicationPools[poolName];
                if (pool == null) return;
                pool.Start();
            }
        }
        /// <summary>
        /// Creates "/appName" mapped to path when absent, then assigns poolName in both cases and
        /// commits. An existing application keeps its folder, because path is used only on
        /// creation.
        /// </summary>
        public static bool CheckVirtualFolder(string siteName, string appName, string path, string poolName, bool CreateAlways) {
            try {
                using (ServerManager manager = new ServerManager()) {
                    var site = manager.Sites[siteName];
                    var app = site.Applications["/" + appName];
                    if (app == null) {
                        app = site.Applications.Add("/" + appName, path);
                    } 
                    app.ApplicationPoolName = poolName;
                    manager.CommitChanges();
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }

    public class SiteInfo {
        public string name;
        public string defaultFolder;
        public string rootName;
        public int port;
        public SiteInfo(string name, string defaultFolder, string rootName, int port) {
            this.name = name;
            // Expands variables such as %SystemDrive%, which IIS may keep unexpanded in physical
            // paths.
            this.defaultFolder = Environment.ExpandEnvironmentVariables(defaultFolder);
            this.rootName = rootName;
            this.port = port;
        }
    }
}
