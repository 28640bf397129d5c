/*
 * Loads a task's XML file as the root of a schema tree. It reads the name, timestamp and three
 * feature flags from the root element. Comment, InitMethod, StartMethod and State children become
 * the comment text and child nodes. The overrides give the root its header text, a bold header
 * font and the state brush.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;


namespace VelriRen {
	public class TaskSchema : SchemaType {
		public string Name;
		public SchemaViewer owningViewer;
		public bool MonitorSupport;
		public bool SessionChaining;
		public bool ResumeSupport;
		public string Comment;
		public ImageList inquiryIcons;

		public DateTime timeStamp;

		Font m_HeaderFont;


		/// <summary>
		/// Returns the default only when the attribute is absent; an attribute that is present but
		/// empty returns an empty string.
		/// </summary>
		public static string GetAttr(XmlElement elem, string Name, string defaultValue) {
			XmlAttribute attr = elem.Attributes[Name];
			if (attr == null)
				return defaultValue;
			return attr.Value;
		}


		public TaskSchema(string xmlFileName, SchemaViewer owningViewer)
			: base(null) {
			this.owningViewer = owningViewer;
			XmlDocument doc = new XmlDocument();
			doc.Load(xmlFileName);
			XmlElement docElem = doc.DocumentElement;

			Name = GetAttr(docElem, "Name", "MissingName!");
			string timestampS = GetAttr(docElem, "TimeStamp", null);

			// A missing or unreadable TimeStamp is set to the minimum date.
			if (string.IsNullOrEmpty(timestampS))
				timeStamp = DateTime.MinValue;
			else {
				// The text must match this exact pattern, including the spaces around T and seven
				// fraction digits, under the invariant culture.
				if (!DateTime.TryParseExact(timestampS, "yyyy-MM-dd T HH:mm:ss.fffffffzzz", System.Globalization.DateTimeFormatInfo.InvariantInfo,
							System.Globalization.DateTimeStyles.None, out timeStamp))
					timeStamp = DateTime.MinValue;
			}

			// An unparsable flag leaves the field false, because bool.TryParse sets its output to
			// false on failure.
			bool.TryParse(GetAttr(docElem, "MonitorSupport", "False"), out MonitorSupport);
			bool.TryParse(GetAttr(docElem, "SessionChaining", "False"), out SessionChaining);
			bool.TryParse(GetAttr(docElem, "ResumeSupport", "False"), out ResumeSupport);
			Comment = "";
			// Children are added in document order. Other element names are ignored, and a later
			// Comment replaces an earlier one.
			foreach (XmlNode child in docElem.ChildNodes) {
				XmlElement element = child as XmlElement;
				if (element != null) {
					switch (element.Name) {
						case "Comment":
							Comment = element.InnerText;
							break;
						case "InitMethod":
							m_children.Add(new InitMethod(element, this));
							break;
						case "StartMethod":
							m_children.Add(new StartMethod(element, this));
							break;
						case "State":
							m_children.Add(new State(element, this));
							break;
					}
				}
			}
		}

		protected override SolidBrush HeaderBrush {
			get {
				return options.StateBrush;
			}
		}

		protected override Font HeaderFont {
			get {
				// The font is created on first use and then cached.
				if (m_HeaderFont == null) {
					m_HeaderFont = new Font("Arial", 15, FontStyle.Bold);
				}
				return m_HeaderFont;
			}
		}

		public override bool HasBody {
			get {
				return true;
			}
		}

		public override string HeaderText {
			get {
				return Name + " Task Method Logic";
			}
		}

		public override string BodyText {
			get {
				if (Comment != null) {
					return Comment;
				}
				else {
					return "";
				}
			}
		}
	}//class Schema
}//namespace VelriRen
