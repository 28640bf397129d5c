// Stand-in for IIS's configuration API, Microsoft.Web.Administration 7.0.0.0 (IIS is not on this machine).
// Only the members SytaLin (002) calls. The sites, applications, application pools and web.config sections
// are kept in one XML file laid out like IIS's applicationHost.config: %OUT%/iis/applicationHost.config
// (or ../iis/ beside this assembly's folder when OUT is unset). A missing file is seeded with
// "Default Web Site" (id 1, binding *:80:, application "/" in DefaultAppPool, root folder out/inetpub/wwwroot).
// Changes are saved by CommitChanges; pool Start/Stop/Recycle act at once, as in IIS. No worker processes run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public sealed class ServerManager : IDisposable
    {
        internal readonly XDocument doc;

        public ServerManager()
        {
            string file = StorePath;
            if (!File.Exists(file))
                Seed(file);
            doc = XDocument.Load(file);
        }

        internal static string StorePath
        {
            get
            {
                string outDir = Environment.GetEnvironmentVariable("OUT");
                if (string.IsNullOrEmpty(outDir))
                    outDir = Path.Combine(Path.GetDirectoryName(typeof(ServerManager).Assembly.Location), "..");
                return Path.Combine(outDir, "iis", "applicationHost.config");
            }
        }

        static void Seed(string file)
        {
            string root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "inetpub", "wwwroot"));
            Directory.CreateDirectory(root);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            new XDocument(new XElement("configuration", new XElement("system.applicationHost",
                new XElement("applicationPools",
                    new XElement("add", new XAttribute("name", "DefaultAppPool"), new XAttribute("managedRuntimeVersion", "v4.0"),
                        new XAttribute("managedPipelineMode", "Integrated"), new XAttribute("state", "Started"),
                        new XElement("processModel", new XAttribute("identityType", "ApplicationPoolIdentity")))),
                new XElement("sites",
                    new XElement("site", new XAttribute("name", "Default Web Site"), new XAttribute("id", 1),
                        new XElement("application", new XAttribute("path", "/"), new XAttribute("applicationPool", "DefaultAppPool"),
                            new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", root))),
                        new XElement("bindings",
                            new XElement("binding", new XAttribute("protocol", "http"), new XAttribute("bindingInformation", "*:80:")))))))).Save(file);
        }

        XElement Host { get { return doc.Root.Element("system.applicationHost"); } }

        public SiteCollection Sites { get { return new SiteCollection(this, Host.Element("sites")); } }

        public ApplicationPoolCollection ApplicationPools { get { return new ApplicationPoolCollection(this, Host.Element("applicationPools")); } }

        public void CommitChanges()
        {
            doc.Save(StorePath);
        }

        public void Dispose()
        {
        }

        internal static XElement Find(XElement parent, string name, string key, string value)
        {
            return parent.Elements(name).FirstOrDefault(e => string.Equals((string)e.Attribute(key), value, StringComparison.OrdinalIgnoreCase));
        }
    }

    public sealed class SiteCollection : IEnumerable<Site>
    {
        readonly ServerManager sm;
        readonly XElement x;

        internal SiteCollection(ServerManager sm, XElement x) { this.sm = sm; this.x = x; }

        public int Count { get { return x.Elements("site").Count(); } }

        public Site this[string name]
        {
            get
            {
                XElement e = ServerManager.Find(x, "site", "name", name);
                return e == null ? null : new Site(sm, e);
            }
        }

        public IEnumerator<Site> GetEnumerator() { return x.Elements("site").Select(e => new Site(sm, e)).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Site
    {
        readonly ServerManager sm;
        readonly XElement x;

        internal Site(ServerManager sm, XElement x) { this.sm = sm; this.x = x; }

        public string Name { get { return (string)x.Attribute("name"); } }

        public long Id { get { return (long)x.Attribute("id"); } }

        public ApplicationCollection Applications { get { return new ApplicationCollection(sm, x); } }

        public IEnumerable<Binding> Bindings
        {
            get { return x.Elements("bindings").Elements("binding").Select(e => new Binding(e)); }
        }
    }

    public sealed class Binding
    {
        readonly XElement x;

        internal Binding(XElement x) { this.x = x; }

        public string Protocol { get { return (string)x.Attribute("protocol"); } }

        public string BindingInformation { get { return (string)x.Attribute("bindingInformation"); } }
    }

    public sealed class ApplicationCollection : IEnumerable<Application>
    {
        readonly ServerManager sm;
        readonly XElement site;

        internal ApplicationCollection(ServerManager sm, XElement site) { this.sm = sm; this.site = site; }

        public Application this[string path]
        {
            get
            {
                XElement e = ServerManager.Find(site, "application", "path", path);
                return e == null ? null : new Application(sm, e);
            }
        }

        public Application Add(string path, string physicalPath)
        {
            // IIS reports a duplicate entry with a COMException carrying this message, not an
            // InvalidOperationException.
            if (this[path] != null)
                throw new InvalidOperationException("Cannot add duplicate collection entry of type 'application' with unique key attribute 'path' set to '" + path + "'");
            XElement e = new XElement("application", new XAttribute("path", path),
                new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
            site.Add(e);
            return new Application(sm, e);
        }

        public IEnumerator<Application> GetEnumerator() { return site.Elements("application").Select(e => new Application(sm, e)).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class Application
    {
        readonly ServerManager sm;
        readonly XElement x;

        internal Application(ServerManager sm, XElement x) { this.sm = sm; this.x = x; }

        public string Path { get { return (string)x.Attribute("path"); } }

        public string ApplicationPoolName
        {
            get { return (string)x.Attribute("applicationPool") ?? "DefaultAppPool"; }
            set { x.SetAttributeValue("applicationPool", value); }
        }

        public VirtualDirectoryCollection VirtualDirectories { get { return new VirtualDirectoryCollection(x); } }

        /// <summary>The application's web.config sections, kept under its entry in the store.</summary>
        public Configuration GetWebConfiguration()
        {
            // IIS reads and writes the web.config in the application's folder here, but this stub
            // reads and writes no file in that folder.
            XElement cfg = x.Element("webConfiguration");
            if (cfg == null)
                x.Add(cfg = new XElement("webConfiguration"));
            return new Configuration(cfg);
        }
    }

    public sealed class VirtualDirectoryCollection
    {
        readonly XElement app;

        internal VirtualDirectoryCollection(XElement app) { this.app = app; }

        public int Count { get { return app.Elements("virtualDirectory").Count(); } }

        public VirtualDirectory this[int index] { get { return new VirtualDirectory(app.Elements("virtualDirectory").ElementAt(index)); } }

        public VirtualDirectory this[string path]
        {
            get
            {
                XElement e = ServerManager.Find(app, "virtualDirectory", "path", path);
                return e == null ? null : new VirtualDirectory(e);
            }
        }
    }

    public sealed class VirtualDirectory
    {
        readonly XElement x;

        internal VirtualDirectory(XElement x) { this.x = x; }

        public string PhysicalPath { get { return (string)x.Attribute("physicalPath"); } }
    }
}
