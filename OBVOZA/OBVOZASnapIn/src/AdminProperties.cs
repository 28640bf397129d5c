using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace OBVOZA
{
    /// <summary>
    /// The "Admin Settings" page's control: the server's Access Code (shown only) and one box per
    /// value of the service's //Admin configuration; SaveControlValues writes the edited values back
    /// into that node of the server's config document.
    /// </summary>
    public class AdminProperties : UserControl
    {
        private XmlNode adminNode;
        private Dictionary<XmlNode, TextBox> valueBoxes = new Dictionary<XmlNode, TextBox>();

        public AdminProperties(AdminPropertyPage page, string accessCode, XmlNode adminNode)
        {
            this.adminNode = adminNode;
            this.AutoScroll = true;

            int y = 10;
            AddRow("Access Code", new Label { Text = accessCode, AutoSize = true }, ref y);
            if (adminNode == null)
            {
                AddRow("", new Label { Text = "No admin settings available from this server", AutoSize = true }, ref y);
                return;
            }
            AddValueRows(adminNode, "", ref y);
        }

        // Every element that holds text (no child elements) gets a box, named by its path below Admin.
        private void AddValueRows(XmlNode parent, string prefix, ref int y)
        {
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Element)
                    continue;
                if (child.SelectSingleNode("*") != null)
                {
                    AddValueRows(child, prefix + child.Name + "/", ref y);
                    continue;
                }
                TextBox box = new TextBox { Text = child.InnerText, Width = 220 };
                valueBoxes.Add(child, box);
                AddRow(prefix + child.Name, box, ref y);
            }
        }

        private void AddRow(string name, Control value, ref int y)
        {
            Controls.Add(new Label { Text = name, Location = new Point(10, y + 3), Size = new Size(200, 18) });
            value.Location = new Point(215, y);
            Controls.Add(value);
            y += 26;
        }

        /// <summary>
        /// Writes the changed values into the config document; message lists them.
        /// </summary>
        public void SaveControlValues(out string message)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<XmlNode, TextBox> entry in valueBoxes)
            {
                if (entry.Key.InnerText == entry.Value.Text)
                    continue;
                entry.Key.InnerText = entry.Value.Text;
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(entry.Key.Name).Append('=').Append(entry.Value.Text);
            }
            message = sb.ToString();
        }
    }
}
