// Stand-in for IIS's configuration API (Microsoft.Web.Administration 7.0.0.0): application pools and the
// web.config sections, kept in the store file of ServerManager. Only the members SytaLin (002) calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1
    }

    public sealed class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        readonly ServerManager sm;
        readonly XElement x;

        internal ApplicationPoolCollection(ServerManager sm, XElement x) { this.sm = sm; this.x = x; }

        public ApplicationPool this[string name]
        {
            get
            {
                XElement e = ServerManager.Find(x, "add", "name", name);
                return e == null ? null : new ApplicationPool(sm, e);
            }
        }

        public ApplicationPool Add(string name)
        {
            if (this[name] != null)
                throw new InvalidOperationException("Cannot add duplicate collection entry of type 'add' with unique key attribute 'name' set to '" + name + "'");
            XElement e = new XElement("add", new XAttribute("name", name), new XAttribute("state", "Started"),
                new XElement("processModel", new XAttribute("identityType", ProcessModelIdentityType.ApplicationPoolIdentity)));
            x.Add(e);
            return new ApplicationPool(sm, e);
        }

        public IEnumerator<ApplicationPool> GetEnumerator() { return x.Elements("add").Select(e => new ApplicationPool(sm, e)).GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class ApplicationPool
    {
        readonly ServerManager sm;
        readonly XElement x;

        internal ApplicationPool(ServerManager sm, XElement x) { this.sm = sm; this.x = x; }

        public string Name { get { return (string)x.Attribute("name"); } }

        public string ManagedRuntimeVersion
        {
            get { return (string)x.Attribute("managedRuntimeVersion"); }
            set { x.SetAttributeValue("managedRuntimeVersion", value); }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            // This property can only be set here, unlike the real class, which can also read it.
            set { x.SetAttributeValue("managedPipelineMode", value); }
        }

        public ProcessModel ProcessModel { get { return new ProcessModel(x.Element("processModel")); } }

        /// <summary>No worker processes run behind the stand-in: always empty.</summary>
        public WorkerProcessCollection WorkerProcesses { get { return new WorkerProcessCollection(); } }

        /// <summary>
        /// Here Recycle stamps the time and, like Stop and Start, commits the whole store, which
        /// also saves any other pending edits of this ServerManager. The real methods act on the
        /// running pool and write no configuration.
        /// </summary>
        public void Recycle()
        {
            if ((string)x.Attribute("state") != "Started")
                throw new InvalidOperationException("The application pool '" + Name + "' is not started");
            x.SetAttributeValue("lastRecycle", DateTime.Now.ToString("o"));
            sm.CommitChanges();
        }

        public void Stop()
        {
            x.SetAttributeValue("state", "Stopped");
            sm.CommitChanges();
        }

        public void Start()
        {
            x.SetAttributeValue("state", "Started");
            sm.CommitChanges();
        }
    }

    public sealed class ProcessModel
    {
        readonly XElement x;

        internal ProcessModel(XElement x) { this.x = x; }

        public ProcessModelIdentityType IdentityType
        {
            get
            {
                string t = x == null ? null : (string)x.Attribute("identityType");
                return t == null ? ProcessModelIdentityType.ApplicationPoolIdentity : (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), t);
            }
        }

        public string UserName { get { return x == null ? "" : (string)x.Attribute("userName") ?? ""; } }
    }

    public sealed class WorkerProcessCollection
    {
        public int Count { get { return 0; } }

        public WorkerProcess this[int index] { get { throw new ArgumentOutOfRangeException("index"); } }
    }

    public sealed class WorkerProcess
    {
        public int ProcessId { get { return 0; } }
    }

    /// <summary>An application's web.config, its sections kept as XML under the application's store entry.</summary>
    public sealed class Configuration
    {
        readonly XElement x;

        internal Configuration(XElement x) { this.x = x; }

        /// <summary>
        /// Any path is accepted here, and missing elements along it are created, whereas IIS throws
        /// for a section its schema does not define.
        /// </summary>
        public ConfigurationSection GetSection(string sectionPath)
        {
            XElement e = x;
            foreach (string name in sectionPath.Split('/'))
            {
                XElement c = e.Element(name);
                if (c == null)
                    e.Add(c = new XElement(name));
                e = c;
            }
            return new ConfigurationSection(e);
        }
    }

    public class ConfigurationElement
    {
        internal readonly XElement x;

        internal ConfigurationElement(XElement x) { this.x = x; }

        /// <summary>
        /// Reading gives the stored string or null, unlike IIS, which returns the value typed by
        /// its schema, such as a bool or an int. Writing stores a bool as lower-case text.
        /// </summary>
        public object this[string attributeName]
        {
            get { return (string)x.Attribute(attributeName); }
            set { x.SetAttributeValue(attributeName, value is bool ? value.ToString().ToLower() : value); }
        }

        public ConfigurationElementCollection GetCollection(string collectionName)
        {
            XElement c = x.Element(collectionName);
            if (c == null)
                x.Add(c = new XElement(collectionName));
            return new ConfigurationElementCollection(c);
        }
    }

    public sealed class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement x) : base(x) { }
    }

    public sealed class ConfigurationElementCollection : ConfigurationElement, IEnumerable<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement x) : base(x) { }

        public int Count { get { return x.Elements().Count(); } }

        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(new XElement(elementTagName));
        }

        public ConfigurationElement Add(ConfigurationElement element)
        {
            x.Add(element.x);
            return element;
        }

        public ConfigurationElement AddAt(int index, ConfigurationElement element)
        {
            x.Elements().ElementAt(index).AddBeforeSelf(element.x);
            return element;
        }

        public void Remove(ConfigurationElement element)
        {
            element.x.Remove();
        }

        public IEnumerator<ConfigurationElement> GetEnumerator()
        {
            return x.Elements().Select(e => new ConfigurationElement(e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
