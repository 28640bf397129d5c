using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Privitec.JalleBex
{
    public partial class CfgHelper
    {
        /// <summary>
        /// Writes config's appSettings (added, changed and removed keys) into the web.config as it was, the rest of
        /// the file unchanged; the app restarts with it, as after any change of web.config. The macro manager's admin
        /// settings call it where they called config.Save(ConfigurationSaveMode.Minimal): under Mono that save writes
        /// the whole file anew from its merged sections (handlers and controls dropped, invalid pages and roleManager
        /// entries added), after which the app no longer starts, and holds back the app's restart for some seconds.
        /// </summary>
        public static void SaveAppSettings(System.Configuration.Configuration config)
        {
            XDocument xdoc = XDocument.Load(config.FilePath);
            XElement xappSettings = XGetElement(xdoc.Element("configuration"), "appSettings");
            Dictionary<string, XElement> settings = new Dictionary<string, XElement>();
            foreach (XElement el in xappSettings.Elements("add").ToList())
            {
                string key = (string)el.Attribute("key");
                if (config.AppSettings.Settings[key] == null)
                    el.Remove();        // removed from config
                else
                    settings[key] = el;
            }
            foreach (KeyValueConfigurationElement item in config.AppSettings.Settings)
                AddOrUpdateSetting(xappSettings, settings, item.Key, item.Value);
            SaveWebConfig(xdoc, config.FilePath);
        }

        /// <summary>
        /// Writes xdoc as the web.config at path. Mono restarts the app at the first change of the file and ends the
        /// old app's threads, the one that writes too: the file is written whole beside it, then put in its place.
        /// </summary>
        public static void SaveWebConfig(XDocument xdoc, string path)
        {
            xdoc.Save(path + ".new");
            File.Replace(path + ".new", path, null);
        }
    }
}
