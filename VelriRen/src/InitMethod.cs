/*
 * Turns an XML element into a displayable call entry. The header shows the element's Name
 * attribute, with "Start" passed as the fallback. The body shows the element's inner text with
 * control characters removed, and it appears only when that text is non-empty. The bold header
 * font is built on first use and cached for later paints.
 */
using System;

using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;

namespace VelriRen
{
    public class InitMethod : SchemaType
    {

        public String Name;
        public String Parameters;

        public InitMethod(XmlElement elem, SchemaType parent) : base(parent)
        {
            StringBuilder stParameters = new StringBuilder();

            entryType = EntryTypeEnum.CallReturn;
            
            Name = TaskSchema.GetAttr(elem, "Name", "Start");

            char[] raw = elem.InnerText.ToCharArray();

            // Characters below 32 (tab, CR, LF and the other control codes) are dropped rather
            // than replaced, so "a\n\tb" becomes "ab" and multi-line text collapses into one line.
            foreach (char c in raw)
            {
                if (c >= 32)
                {
                    stParameters.Append(c);
                }
            }
            Parameters = stParameters.ToString();
        }

        private Font m_HeaderFont;

        public override String HeaderText { get { return Name; } }

        public override bool HasBody
        {
            get { return !String.IsNullOrEmpty(Parameters);  }
        }
        protected override Font HeaderFont
        {
            get {
                // Created once per instance on first access and reused by every later paint.
                if (m_HeaderFont == null)
                {
                    m_HeaderFont = new Font("Arial", 12, FontStyle.Bold);
                }
                return m_HeaderFont;
            }
        }
        protected override Color HeaderColor
        {
            get
            {
                return Color.DarkBlue;
            }
        }


        public override string BodyText
        {
            get
            {
                return Parameters;
            }
        }

    }
}
