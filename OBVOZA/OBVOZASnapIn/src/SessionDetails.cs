/*
 * Shows a session details reply as a two-column list of path and value. The constructor takes the
 * title's Identifier from the root's "Session" child, or from the root when there is none. It then
 * has AddValues walk the whole reply depth-first from the root, adding rows in document order.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace OBVOZA
{
    /// <summary>
    /// "View" on a session: every value of the service's details reply, one row each (attributes of
    /// an element as "Element/@name", element texts by their path).
    /// </summary>
    public class SessionDetails : Form
    {
        private FVServer server;
        private ListView lvDetails;

        public SessionDetails(FVServer server, XmlDocument details)
        {
            this.server = server;
            XmlNode session = details.DocumentElement.SelectSingleNode("Session");
            string id = OBVOZAObj.getAttribute(session == null ? details.DocumentElement : session, "Identifier");
            Text = "Session " + id + " Details @ " + server.IPAddress;
            ClientSize = new Size(520, 480);
            StartPosition = FormStartPosition.CenterScreen;

            lvDetails = new ListView();
            lvDetails.Dock = DockStyle.Fill;
            lvDetails.View = View.Details;
            lvDetails.FullRowSelect = true;
            lvDetails.Columns.Add("Item", 220);
            lvDetails.Columns.Add("Value", 280);
            Controls.Add(lvDetails);

            AddValues(details.DocumentElement, "");
        }

        private void AddValues(XmlElement elem, string path)
        {
            // Paths build downward, e.g. root "Reply" with child "Session" carrying Identifier="7"
            // gives the row "Reply/Session/@Identifier" = "7".
            string name = (path == "" ? elem.Name : path + "/" + elem.Name);
            foreach (XmlAttribute a in elem.Attributes)
                lvDetails.Items.Add(new ListViewItem(new string[] { name + "/@" + a.Name, a.Value }));
            bool hasChildElements = false;
            foreach (XmlNode n in elem.ChildNodes)
                if (n is XmlElement)
                {
                    hasChildElements = true;
                    AddValues((XmlElement)n, name);
                }
            // Only elements without child elements get a text row, because a parent's InnerText
            // would repeat all its children's texts; empty texts add no row.
            if (!hasChildElements && elem.InnerText != "")
                lvDetails.Items.Add(new ListViewItem(new string[] { name, elem.InnerText }));
        }
    }
}
