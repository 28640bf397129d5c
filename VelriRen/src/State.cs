/*
 * Builds one state node of a schema diagram from an XML element and draws it as an expandable box.
 * The constructor reads the attributes, turns Action and StateChange child elements into child
 * nodes and keeps any Navigations list for FindNavigation. It also decides whether the state
 * counts as overridden. That flag then drives the box colours, whether a body is drawn and the
 * text shown in it. MouseOver turns pointer positions into expand/collapse or click-subscriber
 * hits, using tip text held by the viewer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace VelriRen
{
    public class State : SchemaType
    {
        const string overrideText = "(Has been overridden)";
        const string newMethodText = "(New Handler)";
        SchemaViewer viewer;

        public string Name;
        string m_screenID;
        public List<Navigation> navigations;

        bool m_overridden;
        bool newMethod;
        string activeModifierText;
        /// <summary>
        /// Setting this true also sets the body text to the override label. Setting it false leaves
        /// the text as it was.
        /// </summary>
        bool overridden
        {
            get { return m_overridden; }
            set
            {
                m_overridden = value;
                if (m_overridden == true)
                    activeModifierText = overrideText;
            }
        }

        public override string ScreenID
        {
            get { return m_screenID; }
        }

        public State(XmlElement elem, SchemaType parent)
            : base(parent)
        {
            viewer = viewerObject;

            Name = TaskSchema.GetAttr(elem, "Name", "unknown!");
            m_screenID = TaskSchema.GetAttr(elem, "ScreenID", "unknown!");
            // The "unknown!" default marks a missing attribute, so a state without ScreenID
            // reports null.
            if (m_screenID == "unknown!")
                m_screenID = null;

            if (Name == "doReturn")
                this.entryType = EntryTypeEnum.Return;

            string attrib = TaskSchema.GetAttr(elem, "Override", "false");
            overridden = attrib == "true";
            attrib = TaskSchema.GetAttr(elem, "NewMethod", "false");
            newMethod = attrib == "true";
            // The order matters here: assigning overridden first writes the override label, and
            // the next line replaces it with the new-handler label.
            if (newMethod == true)
            {
                overridden = true;
                activeModifierText = newMethodText;
            }

            // process it's children
            foreach (XmlNode xn in elem.ChildNodes)
            {
                XmlElement el = xn as XmlElement;
                if (el != null)
                {
                    switch (el.Name)
                    {
                        case "Action":
                            m_children.Add(new Action(el, this));
                            break;
                        case "StateChange":
                            m_children.Add(new StateChange(el, this));
                            break;
                        case "Navigations":
                            // If there are several Navigations elements, each one replaces the
                            // list, so only the last one is kept. Element names not matched here
                            // are ignored.
                            navigations = Navigation.ParseNavigationsElem(el, options);
                            break;
                        default:
                            break;
                    }
                }
            }

            // this state is not expanded by default
            if (Name == "doIDResumeState")
                IsExpanded = false;

            // Going through the setter again, so a state named in the viewer's active overrides
            // shows the override label even if NewMethod had set the new-handler label.
            if (viewer.ActiveOverrides != null && viewer.ActiveOverrides.Contains(this.Name))
                overridden = true;
        }

        /// <summary>
        /// Returns the first navigation in list order that matches, or null when there is none. For
        /// a null fromScreen, that is the first entry whose description starts with "Home" or whose
        /// own fromScreen is null.
        /// </summary>
        public Navigation FindNavigation(string fromScreen)
        {
            if (navigations == null)
                return null;

            foreach(Navigation nav in navigations)
            {
                if (fromScreen == null && nav.description.StartsWith("Home"))
                    return nav;
                if (nav.fromScreen == fromScreen)
                    return nav;
            }

            return null;
        }

        /// <summary>
        /// The 1000-unit height is only the layout limit given to MeasureString. The measured size
        /// is stored in BodySize for later drawing.
        /// </summary>
        public override SizeF CalculateBodySize(PaintEventArgs e, float width)
        {
            if (!overridden)
                return base.CalculateBodySize(e, width);

            BodySize = new SizeF(width, 1000f);
            BodySize = e.Graphics.MeasureString(activeModifierText, BodyFont, BodySize);
            return BodySize;
        }

        protected override void DrawBody(PaintEventArgs e)
        {
            if (!overridden)
                base.DrawBody(e);

            e.Graphics.DrawString(activeModifierText, BodyFont, options.BodyBrush, BodyRect.X, BodyRect.Y);
        }

        public override void PaintBox(PaintEventArgs e, bool recurse)
        {
            // Background goes first and the expand icon last, so the icon stays on top of what
            // base.PaintBox draws.
            if (overridden)
                PaintBackground2(e, Color.AliceBlue, Color.Azure);
            else
                PaintBackground2(e);

            base.PaintBox(e, recurse);

            IsClickable = true;
            e.Graphics.DrawImage(IsExpanded ? imgMinus : imgPlus, this.expandRect);
        }

        public override ClickTypeEnum MouseOver(MouseEventArgs e, out string tipText)
        {
            tipText = null;
            // The expand rectangle is tested before the box. A point inside both counts as
            // expand/contract.
            if (expandRect.Contains(e.X, e.Y))
            {
                if (IsExpanded)
                    tipText = "Click to hide children of this element...";
                else
                    tipText = "Click to expand and display children of this element...";
                return ClickTypeEnum.ExpandContract;
            }
            if (BoxRect.Contains(e.X, e.Y))
            {
                if (viewer != null)
                {
                    // Left-click and right-click tips are joined with nothing between them. If
                    // neither is set, the box gives no tip and no click type.
                    string tips = "";
                    if (viewer.stateLeftClickText != null)
                        tips += viewer.stateLeftClickText;
                    if (viewer.stateRightClickText != null)
                        tips += viewer.stateRightClickText;
                    if (tips != "")
                    {
                        tipText = tips;
                        return ClickTypeEnum.ClickEventSubscriber;
                    }
                }
                return ClickTypeEnum.None;
            }

            return ClickTypeEnum.None;
        }

        protected override float topBoxMargin
        {
            get { return 15; }
        }

        protected override SolidBrush HeaderBrush
        {
            get { return options.StateBrush; }
        }
        protected override Font HeaderFont
        {
            get { return options.StateFont; }
        }
        protected override Color HeaderColor
        {
            get { return options.StateFontColor; }
        }

        public override bool HasStateChangeIn { get { return true; } }
        public override bool HasExternalReturn { get { return Name == "doReturn"; } }
        /// <summary>
        /// The body appears only when overridden, and it then holds the override or new-handler
        /// label.
        /// </summary>
        public override bool HasBody { get { return overridden; } }
        public override string HeaderText
        {
            get { return Name; }
        }
    }
}
