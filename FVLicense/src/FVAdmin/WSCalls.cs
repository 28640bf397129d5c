using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace FVLicense.FVAdmin
{
    /// <summary>
    /// Client of the Privitec maintenance-validation web service. The service's address is the
    /// setting HKLM\SOFTWARE\Privitec\Viewer\Settings\MaintServiceUrl. A request is a form POST
    /// (request, product, accessCode, asOf); the answer is a MaintInfo element:
    /// &lt;MaintInfo valid="true|false" accessCode=".."&gt;&lt;Message/&gt;&lt;Caption/&gt;&lt;CustName/&gt;
    /// &lt;MaintExpires/&gt;&lt;MaintKey/&gt;&lt;ServerName/&gt;&lt;ClusterServer/&gt;...&lt;/MaintInfo&gt;
    /// </summary>
    public class WSCalls
    {
        /// <summary>
        /// Opens HKLM\SOFTWARE\Privitec\Viewer or \Studio. Never null: the key is created when it is missing.
        /// </summary>
        public static RegistryKey GetRK(bool forStudio, bool writeable)
        {
            string name = forStudio ? @"SOFTWARE\Privitec\Studio" : @"SOFTWARE\Privitec\Viewer";
            return Registry.LocalMachine.OpenSubKey(name, writeable) ?? Registry.LocalMachine.CreateSubKey(name);
        }

        /// <summary>
        /// Keeps the last message of the service with its time, beside the access code it is about.
        /// </summary>
        public static void SaveMessage(bool forStudio, string msg)
        {
            using (RegistryKey key = GetRK(forStudio, true))
            {
                key.SetValue("MaintMessage", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg);
            }
        }

        /// <summary>
        /// Asks the service whether maintenance (or a subscription) for the access code covers a build of
        /// asOf. The service may hand back the code in its canonical form.
        /// </summary>
        public bool CheckAccessCode(bool forStudio, DateTime asOf, ref string accessCode, out MaintInfoEx mi, out string msg)
        {
            string caption;
            XmlElement resp = Call("CheckAccessCode", forStudio, asOf, accessCode, out mi, out msg, out caption);
            if (resp != null && resp.HasAttribute("accessCode"))
                accessCode = resp.GetAttribute("accessCode");
            return resp != null && resp.GetAttribute("valid") == "true";
        }

        /// <summary>
        /// Asks the service for the active maintenance of the stored access code, with the servers of a
        /// cluster licence.
        /// </summary>
        public bool CheckActiveMaintenance(bool forStudio, DateTime asOf, out MaintInfoEx mi, out string msg, out string caption)
        {
            string accessCode;
            using (RegistryKey key = GetRK(forStudio, false))
            {
                accessCode = key.GetValue("Access Code", "") as string;
            }
            XmlElement resp = Call("CheckActiveMaintenance", forStudio, asOf, accessCode, out mi, out msg, out caption);
            return resp != null && resp.GetAttribute("valid") == "true";
        }

        private XmlElement Call(string request, bool forStudio, DateTime asOf, string accessCode, out MaintInfoEx mi, out string msg, out string caption)
        {
            mi = null;
            msg = null;
            caption = null;
            string url;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Privitec\Viewer\Settings"))
            {
                url = key == null ? null : key.GetValue("MaintServiceUrl") as string;
            }
            if (string.IsNullOrEmpty(url))
            {
                msg = "The address of the maintenance validation service is not set (MaintServiceUrl).";
                return null;
            }
            try
            {
                NameValueCollection form = new NameValueCollection();
                form["request"] = request;
                form["product"] = forStudio ? "Studio" : "Viewer";
                form["accessCode"] = accessCode ?? "";
                form["asOf"] = asOf.ToString("yyyy-MM-dd");
                XmlDocument doc = new XmlDocument();
                using (WebClient wc = new WebClient())
                {
                    doc.LoadXml(Encoding.UTF8.GetString(wc.UploadValues(url, form)));
                }
                XmlElement resp = doc.DocumentElement;
                msg = Text(resp, "Message");
                caption = Text(resp, "Caption");
                if (resp.SelectSingleNode("MaintExpires") != null)
                {
                    mi = new MaintInfoEx();
                    mi.custName = Text(resp, "CustName");
                    mi.maintExpires = Text(resp, "MaintExpires");
                    mi.maintKey = Text(resp, "MaintKey");
                    mi.serverName = Text(resp, "ServerName");
                    List<string> servers = new List<string>();
                    foreach (XmlNode n in resp.SelectNodes("ClusterServer"))
                        servers.Add(n.InnerText);
                    mi.clusterServerNames = servers.ToArray();
                }
                return resp;
            }
            catch (Exception ex)
            {
                msg = "The maintenance validation service could not be reached: " + ex.Message;
                return null;
            }
        }

        private static string Text(XmlElement parent, string name)
        {
            XmlNode n = parent.SelectSingleNode(name);
            return n == null ? null : n.InnerText;
        }
    }
}
