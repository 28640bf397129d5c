/*
 * Defines the schema types for a task's start method, built from XML, plus the event arguments for
 * a text search. StartMethod reads its name, starting state and child Parameter elements, makes
 * itself clickable with the starting state as target, and renders a bold header and a parameter
 * list. Parameter reads its name and type attributes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Drawing;

namespace VelriRen
{
    public class SearchInfoArgs : EventArgs
    {
        public string searchText;
        public int searchOffset;
        public bool found;
        /// <summary>
        /// found always begins false.
        /// </summary>
        public SearchInfoArgs(string searchText, int searchOffset)
        {
            this.searchOffset = searchOffset;
            this.searchText = searchText;
            this.found = false;
        }
    }

    public class StartMethod : StateChange
    {
        public string Name;
        public string StartingState;
        List<Parameter> parameters;

        public StartMethod(XmlElement elem, SchemaType parent)
            : base(parent)
        {
            entryType = EntryTypeEnum.Call;
            // "Execute" is passed as the default when Name is absent.
            Name = TaskSchema.GetAttr(elem, "Name", "Execute");
            StartingState = TaskSchema.GetAttr(elem, "StartingState", null);
            IsClickable = true;
            // Target may be null when no StartingState attribute is given.
            Target = StartingState;
            parameters = new List<Parameter>();
            // The relative XPath selects only direct child elements named Parameter.
            XmlNodeList paramNodes = elem.SelectNodes("Parameter");
            foreach (XmlElement paramElem in paramNodes)
            {
                parameters.Add(new Parameter(paramElem, this));
            }
        }
        public override bool HasExternalEntry { get { return true; } }

        Font m_HeaderFont;
        public override string HeaderText { get { return Name + " (StartingState=" + StartingState + ")"; } }
        protected override Font HeaderFont
        {
            get
            {
                // Created once on first use and reused for later headers of this instance.
                if (m_HeaderFont == null)
                    m_HeaderFont = new Font("Arial", 12, FontStyle.Bold);
                return m_HeaderFont;
            }
        }
        /// <summary>
        /// Body appears only when there are parameters, so a shown body is never empty.
        /// </summary>
        public override bool HasBody { get { return parameters.Count > 0; } }
        public override string BodyText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                bool started = false;
                foreach (Parameter param in parameters)
                {
                    if (started)
                        sb.Append(", ");
                    else
                    {
                        sb.Append("Parameters: ");
                        started = true;
                    }
                    // The case-sensitive match hides only "String"; e.g. a:String, n:Int32 gives
                    // "Parameters: a, (Int32) n".
                    if (param.Type == "String")
                        sb.Append(param.Name);
                    else
                        sb.Append("(" + param.Type + ") " + param.Name);
                }
                return sb.ToString();
            }
        }
    }
    public class Parameter : SchemaType
    {
        public string Name;
        public string Type;

        public Parameter(XmlElement elem, SchemaType parent)
            : base(parent)
        {
            Name = TaskSchema.GetAttr(elem, "Name", null);
            Type = TaskSchema.GetAttr(elem, "Type", null);
        }
        public override string HeaderText { get { return "Name: " + Name + "; Type: " + Type; } }
    }
}
