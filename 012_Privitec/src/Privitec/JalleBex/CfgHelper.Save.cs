using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;

namespace Privitec.JalleBex
{
    public partial class CfgHelper
    {
        /// <summary>
        /// Saves config, then writes its appSettings (added, changed and removed keys) into the web.config as it
        /// was, the rest of the file unchanged. The macro manager's admin settings call it where they called
        /// config.Save(ConfigurationSaveMode.Minimal): under Mono that save holds back the app restart and clears
        /// the cached sections as it should, but writes the whole file anew from its merged sections (handlers and
        /// controls dropped, invalid pages and roleManager entries added), after which the app no longer starts.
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
            config.Save(ConfigurationSaveMode.Minimal);
            xdoc.Save(config.FilePath);
        }
    }
}
