/*
 * Models a task schema as a tree of nodes that are drawn as boxes stacked top to bottom, each with
 * an optional icon, a header and an optional body. CalculateBoxSize does the layout: it measures
 * the node, places its rectangles, optionally paints it, then stacks each expanded child below it
 * and adds up their heights. The Farm* methods walk the same tree to collect clickable nodes,
 * state-change senders and screen images, and to load icons. StateChange resolves its target State
 * by name on first use and registers itself with that State as a sender; SetSenderSlots then
 * numbers each State's senders from their laid-out box positions. Action and StateChange take
 * their data from XML element attributes and inner text.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;

namespace VelriRen
{
    #region SupportTypes
    /// <summary>
    /// Base node for schema boxes. Children, Parent and the layout rectangles are public and are
    /// filled in by the layout pass. Subclasses change layout by overriding the margin, padding and
    /// text properties.
    /// </summary>
    public abstract class SchemaType 
    {
        #region DrawingData
        private const int RoundCornerRadius = 4;

        //Precalculated object data
        public EntryTypeEnum entryType;
        /// <summary>
        /// Holds this node's own width at first, then its total height including expanded children
        /// once CalculateBoxSize overwrites Height.
        /// </summary>
        public SizeF BoxSize;
        public SizeF BodySize;
        public SizeF HeaderSize;
        /// <summary>
        /// The node's own box only, without children, in whole pixels; SetSenderSlots compares the
        /// Top values of these rectangles.
        /// </summary>
        public Rectangle BoxRect;
        public Rectangle OpenCloseRect;
        /// <summary>
        /// Gets a 2x2 placeholder at header mid-height when there is no icon, so it is always a
        /// usable anchor and hit area.
        /// </summary>
        public RectangleF IconRect;
        public RectangleF HeaderRect;
        public RectangleF BodyRect;
        public bool IsExpanded;
        /// <summary>
        /// Null only at the root; viewerObject and SchemaTop climb this chain.
        /// </summary>
        public SchemaType Parent;
        public ScreenImage screenImage;
        /// <summary>
        /// BoxTop and BoxHeight are written only as a side effect of PaintBackground2.
        /// </summary>
        public int BoxTop;
        public int BoxHeight;

        //Painting Constants
        const int _shadowOffSet = 5;
        const int _roundCornerRadius = 8;

        //Painting Colors
        private Color _gradientStartColor = Color.SlateGray;
        /// <summary>
        /// Default gradient and border used by the parameterless PaintBackground2 overload.
        /// </summary>
        private Color _gradientEndColor = Color.WhiteSmoke;
        private Color _borderColor = Color.DarkBlue;
        private int _borderWidth = 2;
        /// <summary>
        /// Cache for SchemaTop, filled on the first lookup.
        /// </summary>
        private TaskSchema m_schemaTop;
        #endregion

        

        #region Constructor
        /// <summary>
        /// Every node starts expanded, not clickable, with empty child and sender lists, and shares
        /// the SchemaOptions singleton for fonts, brushes and margins.
        /// </summary>
        public SchemaType(SchemaType parent)
        {
             
            Parent = parent;
            IsClickable = false;
            options = SchemaOptions.Instance;
            m_children = new List<SchemaType>();
            StateSenders = new List<SchemaType>();
            IsExpanded = true;
            entryType = EntryTypeEnum.none;

        }
        #endregion

        #region Virtual Properties
        public virtual bool HasExternalEntry { get { return false; } }
        public virtual bool HasExternalReturn { get { return false; } }
        public virtual bool HasStateChangeOut { get { return false; } }
        public virtual bool HasStateChangeIn { get { return false; } }
        public virtual bool HasBody { get { return false; } }
        public virtual bool HasChildren { get { return (m_children.Count > 0); } }
        public virtual string HeaderText { get { return ""; } }
        public virtual string BodyText { get { return ""; } }
        protected virtual Font HeaderFont { get { return options.HeaderFont; } }
        protected virtual SolidBrush HeaderBrush { get { return options.HeaderBrush; } }
        protected virtual Font BodyFont { get { return options.BodyFont; } }
        protected virtual SolidBrush BodyBrush { get { return options.BodyBrush; } }
        protected virtual Color HeaderColor { get { return options.HeaderFontColor; } }
        protected virtual Color BodyColor { get { return options.BodyFontColor; } }
        protected virtual Image IconImage { get { return null; } }
        /// <summary>
        /// With the defaults, CalculateBoxSize starts the header 8 + 4 = 12 px below the box top
        /// and leaves 8 + 4 = 12 px below the content; subclasses shrink these values.
        /// </summary>
        protected virtual float iconIndent { get { return 6;} } // between header and edge of icon
        protected virtual float topBoxPadding { get { return 8;}}// 8 between box total top and icon/header
        protected virtual float topBoxMargin { get { return 4;}}// 4 between box total top and topBoxPadding
        protected virtual float headerMargins { get { return 8;}}// 8 before and after header (ie width of header = width of box -16

        protected virtual float bodyLeftMargin { get { return 16; } } // body left edge from start of header icon
        protected virtual float headerBodyGap { get { return 10; } } // height of headerBody (from box edge) including left margin to body

        protected virtual float bottomBoxPadding { get { return 8;}}
        protected virtual float bottomBoxMargin { get { return 4;}}
        #endregion

        #region Virtual Functions
        /// <summary>
        /// Unlike the other Farm methods, this visits children whether or not the node is expanded.
        /// It reads pointer images 1 and 2, so that list needs at least three images.
        /// </summary>
        public virtual void FarmIcon(ImageList actionIcons, ImageList conditionIcons,ImageList pointerIcons)
        {
            imgPlus = pointerIcons.Images[1];
            imgMinus = pointerIcons.Images[2];

            if (HasChildren)
            {
                foreach (SchemaType st in Children)
                {
                    st.FarmIcon(actionIcons,conditionIcons,pointerIcons);
                }
            }
        }

        /// <summary>
        /// Calls GetTargetState on each visited node, which in StateChange also links the sender to
        /// its State. Collapsed subtrees are skipped, so their changes are not collected or linked
        /// here.
        /// </summary>
        public virtual void FarmStateChanges(TaskSchema top, List<SchemaType> changes)
        {
            State tg = GetTargetState(top);

            if (tg != null)
            {
                changes.Add(this);
            }

            if (HasChildren && IsExpanded)
            {
                foreach (SchemaType st in Children)
                {
                    st.FarmStateChanges(top,changes);
                }
            }
        }

        /// <summary>
        /// Hit test hook; the base node reports no hotspot and no tooltip.
        /// </summary>
        public virtual ClickTypeEnum MouseOver(MouseEventArgs e, out string tipText)
        {
            tipText = null;
            return ClickTypeEnum.None;
        }

        /// <summary>
        /// Only nodes in expanded subtrees are collected, so a collapsed branch's clickables drop
        /// out of the list.
        /// </summary>
        public virtual void FarmClickables(List<SchemaType> clickableList)
        {
            if (IsClickable)
            {
                clickableList.Add(this);
            }

            if (HasChildren && IsExpanded)
            {
                foreach (SchemaType st in Children)
                {
                    st.FarmClickables(clickableList);
                }
            }
        }

        /// <summary>
        /// The base node adds nothing itself and only passes both arguments on to the children of
        /// expanded nodes.
        /// </summary>
        public virtual void FarmHistory(string historyList, List<SchemaType> historyPath)
        {
            if (HasChildren && IsExpanded)
            {
                foreach (SchemaType st in Children)
                {
                    st.FarmHistory(historyList, historyPath);
                }
            }
        }

        /// <summary>
        /// Groups nodes by the key that sfc builds from ScreenID: the first node with a key creates
        /// the ScreenImage and later nodes with that key join it as associates. Nodes with a null
        /// ScreenID are passed over, but their children are still visited.
        /// </summary>
        public virtual void FarmScreens(ScreenFarmControl sfc,string schemaDirectory, Dictionary<string, ScreenImage> imageList, int thumbNailWidth)
        {
            if (ScreenID != null)
            {
                ScreenImage tmp;

                string key = sfc.getScreenKey( ScreenID);

                if (imageList.TryGetValue(key, out tmp))
                {
                    tmp.AddAssociate(this);
                    
                }
                else
                {

                    tmp = new ScreenImage(options, this, ScreenID, thumbNailWidth);
                    imageList.Add(key, tmp);
                }
            }

            if (HasChildren && IsExpanded)
            {
                foreach (SchemaType st in Children)
                {
                    st.FarmScreens(sfc, schemaDirectory, imageList, thumbNailWidth);
                }
            }
        }

        public virtual void ClearScreenImages()
        {
            if (HasChildren && IsExpanded)
            {
                foreach (SchemaType st in Children)
                {
                    st.ClearScreenImages();
                }
            }
        }

        /// <summary>
        /// Numbers this node's senders 0..n-1. Senders whose box top is above this box take the low
        /// slots in reverse list order, and the rest follow. Example: senders A (above), B (below),
        /// C (above) give top=2, so A=1, C=0, B=2. Box tops must already be laid out.
        /// </summary>
        public virtual void SetSenderSlots()
        {
            if (StateSenders.Count > 0)
            {
                if (StateSenders.Count == 1)
                {
                    StateSenders[0].senderSlot = 0;
                }
                else
                {
                    int topSenderSlots = 0;
                    int lowSenderSlots = 0;

                    foreach (SchemaType sc in StateSenders)
                    {
                        if (sc.BoxRect.Top < this.BoxRect.Top)
                        {
                            topSenderSlots++;
                        }
                        else
                        {
                            lowSenderSlots++;
                        }
                    }
                    // Slots for senders at or below this box start right after the block reserved
                    // for those above.
                    int addLowNum = topSenderSlots;
                    // The first sender above gets the highest of the upper slots, and each later
                    // one gets one less.
                    topSenderSlots--;
                    foreach (SchemaType sc in StateSenders)
                    {
                        if (sc.BoxRect.Top < this.BoxRect.Top)
                        {
                            sc.senderSlot = topSenderSlots--;
                        }
                        else
                        {
                            sc.senderSlot = addLowNum++;
                        }
                    }
                }
            }

            // Visits all children regardless of expansion, so collapsed nodes keep their old slot
            // numbers.
            if (HasChildren)
            {
                foreach (SchemaType st in Children)
                {
                    st.SetSenderSlots();
                }
            }
        }
        #endregion

        const int _displayIconSize = 16;

        protected List<SchemaType> m_children;
        /// <summary>
        /// Nodes whose target is this one, added through AddStateSender when
        /// StateChange.GetTargetState finds this State.
        /// </summary>
        public List<SchemaType> StateSenders;
        protected SchemaOptions options;
        public int senderSlot = 0;
        /// <summary>
        /// A 10x10 area at the box's upper left, set during layout.
        /// </summary>
        public RectangleF expandRect;
        public bool IsClickable = false;
        protected Image imgPlus;
        protected Image imgMinus;

        /// <summary>
        /// Climbs to the root and returns that TaskSchema's owningViewer, or null if the root is
        /// some other node type.
        /// </summary>
        protected SchemaViewer viewerObject
        {
            get
            {
                SchemaType sc = this;
                while (sc.Parent != null)
                {
                    sc = sc.Parent;
                }

                TaskSchema ts = sc as TaskSchema;

                if (ts != null)
                {
                    return ts.owningViewer;
                }

                return null;
            }
        }
        #region Properties

        public List<SchemaType> Children
        {
            get { return m_children; }
        }

        public virtual String ScreenID
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Stops only on a node whose exact runtime type is TaskSchema, so the node needs such an
        /// ancestor (or must be one). The first result is cached for later calls.
        /// </summary>
        protected TaskSchema SchemaTop
        {
            get
            {
                if (m_schemaTop==null)
                {
                    SchemaType sc = this;
                    while (sc.GetType()!=typeof(TaskSchema))
                    {
                        sc = sc.Parent;
                    }
                    m_schemaTop = sc as TaskSchema;

                }
                return m_schemaTop;
            }
        }
        #endregion

        #region Functions

        public virtual State GetTargetState(TaskSchema top)
        {
            return null;
        }

        /// <summary>
        /// Convenience overload that resolves against the schema root found through SchemaTop.
        /// </summary>
        public virtual State GetTargetState()
        {
           return GetTargetState(SchemaTop); 
        }

        public virtual void AddStateSender(SchemaType sender)
        {
            StateSenders.Add(sender);
        }

        /// <summary>
        /// Measures the body text wrapped at the given width, with a 1000 px height cap. It stores
        /// the result in BodySize and returns it; without a body it records zero height at the
        /// given width.
        /// </summary>
        public virtual SizeF CalculateBodySize(System.Windows.Forms.PaintEventArgs e, float width)
        {    
            if (HasBody)
            {
                BodySize = new SizeF(width, 1000.0f);
                BodySize = e.Graphics.MeasureString(BodyText, BodyFont, BodySize);
                return BodySize;
            }
            else
            {
                return BodySize = new SizeF(width, 0);
            }
        }

        /// <summary>
        /// Wraps the header text at the given width with a 1000 px height cap; HeaderSize keeps the
        /// measured size for the later placement steps.
        /// </summary>
        public virtual SizeF CalculateHeaderSize(System.Windows.Forms.PaintEventArgs e, float width)
        {
            HeaderSize = new SizeF(width, 1000.0f);
            HeaderSize = e.Graphics.MeasureString(HeaderText, HeaderFont, HeaderSize);
            return HeaderSize;
        }

        /// <summary>
        /// Draws this node's icon, header and body, plus an entry arrow, and recurses into expanded
        /// children only when asked. CalculateBoxSize passes recurse=false because it already
        /// visits the children itself.
        /// </summary>
        public virtual void PaintBox(PaintEventArgs e, bool recurse)
        {
            if (IconImage != null)
            {
                DrawIcon(e);
            }

            DrawHeader(e);

            if (HasBody)
            {
                DrawBody(e);
            }

            Pen degePen = null;
            // Call draws an arrowhead at the box end, Return at the left end, CallReturn at both;
            // any other entry type draws no line.
            switch (entryType)
            {
                case EntryTypeEnum.Call:
                    degePen = new Pen(Brushes.Blue, 3);
                    degePen.CustomEndCap = new AdjustableArrowCap(3,5);

                    break;
                case EntryTypeEnum.CallReturn:
                    degePen = new Pen(Brushes.Blue, 3);
                    degePen.CustomEndCap = new AdjustableArrowCap(3, 5);
                    degePen.CustomStartCap = new AdjustableArrowCap(3, 5);

                    break;
                case EntryTypeEnum.Return:
                    degePen = new Pen(Brushes.Blue, 3);
                    degePen.CustomStartCap = new AdjustableArrowCap(3, 5);

                    break;

            }
            if (degePen != null)
            {
                // The arrow runs from x=0 to the box's left edge, 2 px below the header's top.
                float degy = HeaderRect.Top +2;
                e.Graphics.DrawLine(degePen, (float)0.0, degy, (float)BoxRect.X, degy);
                // A new pen is made on every paint, so it is disposed here to release its GDI+
                // handle.
                degePen.Dispose();
            }

            if (recurse && HasChildren && IsExpanded)
            {
                foreach (SchemaType st in Children)
                {
                    st.PaintBox(e, true);
                }
            }
        }

        protected virtual void DrawIcon(PaintEventArgs e)
        {
          e.Graphics.DrawImage(IconImage,IconRect);
        }

        protected virtual void DrawHeader(PaintEventArgs e)
        {
            e.Graphics.DrawString(HeaderText, HeaderFont, HeaderBrush, HeaderRect);
        }

        protected virtual void DrawBody(PaintEventArgs e)
        {
            e.Graphics.DrawString(BodyText, BodyFont, BodyBrush, BodyRect);
        }

        /// <summary>
        /// Lays out this node and its expanded subtree starting at boxTop, and paints along the way
        /// when paint is true. Returns the total height of the subtree, so the caller can place the
        /// next sibling at boxTop plus that height.
        /// </summary>
        public virtual SizeF CalculateBoxSize(System.Windows.Forms.PaintEventArgs e, float boxTop, bool paint)
        {
            //create local copies of these options since we want to change them
            float boxeswide = options.BlockRightMargin - options.BlockLeftMargin;
            float boxeleft = options.BlockLeftMargin;

            // Example with the defaults: boxTop 100 puts the icon and header at y=112.
            float nextTop = boxTop + topBoxPadding + topBoxMargin; //the box will always be 8+4 below the top of the last box

            // The header is measured before boxeswide is reduced for the icon, so its wrap width
            // does not leave room for the icon.
            CalculateHeaderSize(e, boxeswide-(this.headerMargins*2));
            Image img = IconImage;

            // Example: margins 20..420 and a 16 px icon give boxeswide 400-(12+16)=372, the icon
            // at x=26 and the header at 26+16+6+8=56.
            if (img != null)
            {
                boxeswide = boxeswide - (iconIndent * 2 + img.Width);
                boxeleft = boxeleft + iconIndent;
                IconRect = new RectangleF(boxeleft, nextTop, img.Width, img.Height);
                boxeleft = boxeleft + img.Width + iconIndent; //header left edge
            }
            else
            {
                IconRect = new RectangleF(boxeleft, nextTop + HeaderSize.Height/2, 2, 2);
            }

            HeaderRect = new RectangleF(boxeleft + headerMargins, nextTop, HeaderSize.Width, HeaderSize.Height);

            // Sits 2 px right of the header's left edge (after the icon) and 1 px below the top
            // margin.
            expandRect = new RectangleF(boxeleft + 2, boxTop + topBoxMargin + 1, 10, 10);

            // A header narrower than half the remaining width leaves room for the body on its
            // right; otherwise the body goes below it.
            if (HeaderSize.Width < boxeswide * 0.5)  //suited for body to the right of the header
            {
                if (HasBody)
                {
                    CalculateBodySize(e, boxeswide - HeaderSize.Width - bodyLeftMargin);
                                                  
                    // Example: a header 20 high and a body 30 high start the body 4 px down and
                    // grow the box by 4+30=34 px.
                    if (BodySize.Height > HeaderSize.Height * 0.8)   //if body is tall then put body just below the header
                    {
                           nextTop = nextTop + HeaderSize.Height * 0.2f;
                           BodyRect = new RectangleF(boxeleft + HeaderSize.Width + bodyLeftMargin, nextTop, BodySize.Width, BodySize.Height);
                           nextTop = nextTop + BodySize.Height;
  
                    }
                    else //put the body next to the Header
                    {
                        // The short body's bottom sits 2 px above the header's bottom, and the box
                        // grows by the taller of the two.
                        BodyRect = new RectangleF(boxeleft + HeaderSize.Width + bodyLeftMargin, nextTop + (HeaderSize.Height - BodySize.Height - 2), BodySize.Width, BodySize.Height);
                          nextTop = nextTop + Math.Max(BodySize.Height,HeaderSize.Height);
                            
                     }
                }
                else
                {
                    nextTop = nextTop + HeaderSize.Height;
                }
            }
            else //put the body under the header if the header is too wide to look good
            {
                nextTop = nextTop+HeaderSize.Height;

                if (HasBody)
                {
                    // The body starts headerBodyGap below the header and is indented by
                    // headerMargins plus bodyLeftMargin.
                    nextTop = nextTop + headerBodyGap;
                    CalculateBodySize(e, boxeswide - bodyLeftMargin + headerMargins);
                    BodyRect = new RectangleF(boxeleft + headerMargins +bodyLeftMargin, nextTop, BodySize.Width, BodySize.Height);
                    nextTop = nextTop + BodySize.Height;
                }
            }

            // Trailing space from bottomBoxMargin and bottomBoxPadding ends this node's own box.
            nextTop = nextTop + bottomBoxMargin + bottomBoxPadding;

            BoxSize = new SizeF(boxeswide, nextTop - boxTop);
            // The box always starts at BlockLeftMargin even though its width is the icon-reduced
            // boxeswide; its height covers this node only.
            BoxRect = new Rectangle((int)options.BlockLeftMargin, (int)boxTop, (int)BoxSize.Width, (int)(nextTop - boxTop));

            // Paints with recurse=false because the loop below reaches the children, which paint
            // themselves through the same paint flag.
            if (paint)
            {
                PaintBox(e, false);
            }

            // Each child begins where the previous sibling's subtree ended, and its returned
            // height already includes its own descendants.
            if (HasChildren && IsExpanded)
            {
                foreach (SchemaType st in Children)
                {
                    SizeF csch;
                    csch = st.CalculateBoxSize(e, nextTop, paint);
                    nextTop = nextTop + csch.Height;
                }
            }

            // Widens BoxSize to the whole subtree, while BoxRect keeps the node's own height.
            BoxSize.Height = nextTop - boxTop;

            return BoxSize;  //return the total size of the box including children
        }

        protected void PaintBackground2(PaintEventArgs e)
        {
           PaintBackground2(e,_gradientStartColor,_gradientEndColor);
        }

        /// <summary>
        /// Insets the painted box by topBoxMargin at the top, so the margin stays unpainted, and
        /// records the result in BoxTop and BoxHeight.
        /// </summary>
        protected void PaintBackground2(PaintEventArgs e, Color gradientStart, Color gradientEnd)
        {

            int bt = BoxTop = (int)(BoxRect.Y + topBoxMargin);
            int bh = BoxHeight = (int)(BoxRect.Height - topBoxMargin);

            Rectangle box = new Rectangle(BoxRect.X, bt, BoxRect.Width, bh);

            RoundedBox.PaintBackground(e.Graphics, box, gradientStart, gradientEnd, _borderColor, _borderWidth);
        }

        /// <summary>
        /// Builds corner arcs clockwise from the top-left, each with the given depth as its
        /// diameter, then adds a line up the left edge that ends depth/2 below the top.
        /// </summary>
        public static GraphicsPath GetRoundPath(Rectangle r, int depth)
        {
            GraphicsPath gp = new GraphicsPath();
            gp.AddArc(r.X, r.Y, depth, depth, 180, 90); //default is 10,10 but that seemed a bit much
            gp.AddArc(r.X + r.Width - depth, r.Y, depth, depth, 270, 90);
            gp.AddArc(r.X + r.Width - depth, r.Y + r.Height - depth, depth, depth, 0, 90);
            gp.AddArc(r.X, r.Y + r.Height - depth, depth, depth, 90, 90);
            gp.AddLine(r.X, r.Y + r.Height - depth, r.X, r.Y + depth / 2);
            return gp;
        }
        #endregion

    }

    /// <summary>
    /// Action node whose header is its Type and whose body is its description, with a blue header.
    /// </summary>
    public class Action : SchemaType
    {
        public String Type;
        public String Description;

        SolidBrush m_headerBrush;
        Image m_icon;

        public Action(XmlElement elem, SchemaType parent)
            : base(parent)
        {
            Type = TaskSchema.GetAttr(elem, "Type", "unknown!");
            if (Type == "Navigate")
            {
                // Navigate actions read the Description attribute and fall back to the element
                // text when GetAttr returns the "!!" default.
                Description = TaskSchema.GetAttr(elem, "Description", "!!");
                if (Description == "!!")
                {
                    Description = elem.InnerText;
                }
            }
            else
           {
            Description = elem.InnerText;
            }
        }



            /// <summary>
            /// With 1 px top and bottom margin and padding, consecutive actions sit close together:
            /// the header starts at boxTop+2.
            /// </summary>
            protected override float topBoxMargin { get { return 1; } }
            protected override float topBoxPadding { get { return 1; } }

        /// <summary>
        /// The brush is created once per instance on first use and reused for every later paint.
        /// </summary>
        protected override SolidBrush HeaderBrush
        {
            get
            {
                if (m_headerBrush == null)
                {
                    m_headerBrush = new SolidBrush(Color.Blue);
                }
                return m_headerBrush;
            }
        }


        protected override float bottomBoxMargin { get { return 1; } }
        protected override float bottomBoxPadding { get { return 1; } }

        protected override Image IconImage
        {
            get
            {
                return m_icon;
            }
        }

        /// <summary>
        /// The icon is looked up by the key "action_" + Type + ".gif"; ImageList returns null for
        /// an unknown key, and the layout then uses the no-icon placement.
        /// </summary>
        public override void FarmIcon(ImageList actionIcons, ImageList conditionIcons, ImageList pointerIcons)
        {
            String iconName = "action_" + Type + ".gif";
            m_icon = actionIcons.Images[iconName];

            base.FarmIcon(actionIcons, conditionIcons, pointerIcons);
        }

        public override bool HasBody
        {
            get
            {
                return true;
            }
        }

        public override String HeaderText
        {
            get
            {
                return Type;
            }
        }

        public override String BodyText
        {
            get
            {
                return Description;
            }
        }

    }

    /// <summary>
    /// Clickable condition node that points to a named State. It can show the target's name as a
    /// dark label, a navigation icon and T/F markers next to its icon.
    /// </summary>
    public class StateChange : SchemaType
    {        
        /// <summary>
        /// Gap between the navigation icon and the header text, included in the header width.
        /// </summary>
        private const float navIconPad = 2;
        public String Target;
        public String Statement;
        public String Type;
        /// <summary>
        /// Passed to the target State's FindNavigation to pick the navigation this change uses;
        /// "n.a." when the attribute is absent.
        /// </summary>
        public String atScreen;
        public Navigation navigation;
        protected Image navIcon;
        protected Image closeIcon;
        protected RectangleF navIconRect;
        Font trueFont;
        /// <summary>
        /// Cache for the resolved target; while no State is matched it stays null and the lookup
        /// runs again on each call.
        /// </summary>
        State m_targetState = null;
        /// <summary>
        /// Size of the target name plus two spaces, measured in CalculateHeaderSize and reused when
        /// drawing.
        /// </summary>
        SizeF targetSize = new SizeF();
        Image m_icon;

        public StateChange(XmlElement elem, SchemaType parent)
            : base(parent)
        {
            // A 7 px bold font for the T/F labels drawn beside the icon.
            trueFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold, GraphicsUnit.Pixel);
            Target = TaskSchema.GetAttr(elem, "Target", "unknown!");
            Type = TaskSchema.GetAttr(elem, "Type", "ScreenTest");
            atScreen = TaskSchema.GetAttr(elem, "AtScreen", "n.a.");
            Statement = elem.InnerText;
            IsClickable = true;
        }

        /// <summary>
        /// Leaves Target, Type, Statement and the fonts unset and the node not clickable.
        /// </summary>
        public StateChange(SchemaType parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Releases the navigation's images before the base walk visits expanded children.
        /// </summary>
        public override void ClearScreenImages()
        {
            if (navigation != null)
            {
                navigation.CloseImages();
            }

            base.ClearScreenImages();
        }

        /// <summary>
        /// For an exact StateChange showing a target label or navigation, the text is wrapped in
        /// the width left after the nav icon (plus 2) and the label. The label width is then added
        /// back and the height raised to at least 24. Example: 300 with a 16 px icon and a 60 px
        /// label wraps the text at 222. Subclasses take the base path.
        /// </summary>
        public override SizeF CalculateHeaderSize(System.Windows.Forms.PaintEventArgs e, float width)
        {

            if (GetType() == typeof(StateChange) && (SchemaViewer.stateChangeDisplayTarget || navigation != null))
            {
                float navIconAdjust = (navIcon == null) ? 0 : navIcon.Width + navIconPad;
                float availableWidth = width - navIconAdjust;

                if (SchemaViewer.stateChangeDisplayTarget)
                {
                    targetSize = e.Graphics.MeasureString(Target + "  ", HeaderFont);
                    availableWidth -= targetSize.Width;
                }
                else
                {
                    targetSize.Width = 0;
                }

                HeaderSize = new SizeF(availableWidth, 1000.0f);
                HeaderSize = e.Graphics.MeasureString(HeaderText, HeaderFont, HeaderSize);
                HeaderSize.Height = Math.Max(24, HeaderSize.Height);

                HeaderSize.Width = HeaderSize.Width + targetSize.Width;

                return HeaderSize;
            }
            else
            {
                base.CalculateHeaderSize(e, width);

                // Conditions other than Always also get at least 24 px of height, enough for the
                // T/F labels drawn at the icon.
                if (Type != "Always")
                {
                    HeaderSize.Height = Math.Max(24, HeaderSize.Height);
                }

                return HeaderSize;

            }
        }

        /// <summary>
        /// Moves the icon past the target label (plus 4) when the label is shown, otherwise 3 px
        /// right for non-Always types. T is drawn at the upper left and F lower right of the icon.
        /// Only exact StateChange instances get this placement.
        /// </summary>
        protected override void DrawIcon(PaintEventArgs e)
        {
            if (GetType() == typeof(StateChange))
            {
                RectangleF newIconRect;
                if (SchemaViewer.stateChangeDisplayTarget)
                {
                    newIconRect = new RectangleF(IconRect.X + targetSize.Width + 4, IconRect.Y, IconRect.Width, IconRect.Height);
                }
                else
                {
                    newIconRect = IconRect;
                    if (Type != "Always")
                    {
                        newIconRect.X = newIconRect.X + 3;
                    }

                }

                e.Graphics.DrawImage(IconImage, newIconRect);

                if (Type != "Always")
                {
                    e.Graphics.DrawString("T", trueFont, Brushes.DarkBlue, newIconRect.X - 4, newIconRect.Y + 7);
                    e.Graphics.DrawString("F", trueFont, Brushes.DarkBlue, newIconRect.X + 7, newIconRect.Y + 17);
                }
            }
            else
            {
                base.DrawIcon(e);
            }
        }


        protected override float headerMargins { get { return 2; } }

        /// <summary>
        /// Paints the target name white on a dark blue block at the icon's position, with light
        /// gray triangles cutting its left corners. The nav icon follows the label, and the header
        /// text is shifted past both. PaintBox calls this after DrawIcon, which has already moved
        /// the icon past the label.
        /// </summary>
        protected override void DrawHeader(PaintEventArgs e)
        {
            if (GetType() == typeof(StateChange) &&( SchemaViewer.stateChangeDisplayTarget || navigation !=null))
            {
                float navIconAdjust = (navIcon == null) ? 0 : navIcon.Width + navIconPad;
                float trueAdjust = 0;
                RectangleF textHeaderRect = new RectangleF(HeaderRect.X + navIconAdjust, HeaderRect.Y, HeaderRect.Width, HeaderRect.Height);

                if (SchemaViewer.stateChangeDisplayTarget)
                {
                    RectangleF targetRect = new RectangleF(IconRect.X, IconRect.Y, targetSize.Width, targetSize.Height);
                    e.Graphics.FillRectangle(Brushes.DarkBlue, targetRect.X, targetRect.Y, targetSize.Width, targetSize.Height);

                    float degeYTop = targetRect.Y - 1;
                    float degeXTop = targetRect.X - 1;
                    e.Graphics.FillPolygon(Brushes.LightGray, new PointF[] { new PointF(degeXTop, degeYTop), 
                    new PointF(degeXTop + 9, degeYTop), new PointF(degeXTop, degeYTop + 9) });

                    float degeYBottom = targetRect.Y + targetRect.Height + 1;
                    float degeXBottom = targetRect.X - 1;
                    e.Graphics.FillPolygon(Brushes.LightGray, new PointF[] { new PointF(degeXBottom, degeYBottom),
                new PointF(degeXBottom + 9, degeYBottom), new PointF(degeXBottom , degeYBottom-9)});


                    // Indents the name 3 px so it clears the corner triangles.
                    targetRect.X += 3;
                    e.Graphics.DrawString(Target, HeaderFont, Brushes.White, targetRect);
                    textHeaderRect.X = textHeaderRect.X + targetSize.Width;
                    textHeaderRect.Width = textHeaderRect.Width - targetSize.Width;
                    trueAdjust = targetSize.Width;

                }

                if (navIcon != null)
                {
                    navIconRect
                        = new RectangleF(HeaderRect.X + trueAdjust, HeaderRect.Y, navIcon.Width, navIcon.Height);
                    e.Graphics.DrawImage(navIcon, navIconRect);

                }
                e.Graphics.DrawString(HeaderText, HeaderFont, HeaderBrush, textHeaderRect);

            }
            else
            {
                    base.DrawHeader(e);
            }
        }

        /// <summary>
        /// The icon area, which also covers the target label's start when it is shown, gives the
        /// state-change tooltip. The nav icon area gives the navigation tooltip.
        /// </summary>
        public override ClickTypeEnum MouseOver(MouseEventArgs e, out string tipText)
        {
            tipText = null;

            if (IconRect.Contains(e.X, e.Y))
            {
                tipText = "Click to highlight the path to "+Target+" and Double-Click to scroll to "+ Target + ".";
                return ClickTypeEnum.StateChange;
            }

            // navIconRect is only given a size in DrawHeader when a nav icon exists, and nav icons
            // are only set together with a navigation, so before that it matches no point.
            if (navIconRect.Contains(e.X, e.Y))
            {
                if (navigation.brokenNavigation)
                {
                    tipText = "This StateChange includes navigation that is currently invalid: click to view current navigation logic...";
                }
                else
                {
                    tipText = "Click to view screen navigation involved in the navigation state "+Target;
                }

                return ClickTypeEnum.Navigation;
            }

            return ClickTypeEnum.None;
        }

        /// <summary>
        /// No margins and 3 px padding above, so the content starts at boxTop+3 and ends flush with
        /// the box bottom.
        /// </summary>
        protected override float topBoxMargin { get { return 0; } }
        protected override float topBoxPadding { get { return 3; } }

        protected override float bottomBoxMargin { get { return 0; } }
        protected override float bottomBoxPadding { get { return 0; } }

        protected override Image IconImage
        {
            get
            {
                return m_icon;
            }
        }

        /// <summary>
        /// Also picks up the close icon that GetTargetState hands to the navigation, so this must
        /// run before targets are resolved for the navigation to receive it.
        /// </summary>
        public override void FarmIcon(ImageList actionIcons, ImageList conditionIcons, ImageList pointerIcons)
        {
            String iconName = "condition_" + Type + ".gif";
            m_icon = conditionIcons.Images[iconName];
            closeIcon = pointerIcons.Images["close.gif"];

            base.FarmIcon(actionIcons, conditionIcons, pointerIcons);
        }

        /// <summary>
        /// Searches only the schema root's direct children and takes the first State whose Name
        /// equals Target. On a match it registers this node as that State's sender once, because
        /// the cache stops later lookups. It also fetches the navigation for atScreen and chooses
        /// inquiry icon 1 for broken navigation or 0 otherwise.
        /// </summary>
        public override State GetTargetState(TaskSchema top)
        {
            if (m_targetState == null)
            {
                foreach (SchemaType st in top.Children)
                {
                    State sst = st as State;

                    if (sst != null && sst.Name == Target)
                    {
                        m_targetState = sst;
                        sst.AddStateSender(this);
                        navigation = sst.FindNavigation(atScreen);

                        if (navigation != null)
                        {
                            navigation.closeIcon = closeIcon;

                            if (navigation.brokenNavigation)
                            {
                                navIcon = top.inquiryIcons.Images[1];
                            }
                            else
                            {
                                navIcon = top.inquiryIcons.Images[0];
                            }
                        }
                        else
                        {
                            navIcon = null;
                        }
                        break;
                    }
                }
            }

            return m_targetState;
        }



        /// <summary>
        /// Marks this node as a source of state changes.
        /// </summary>
        public override bool HasStateChangeOut
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The condition statement from the element's inner text serves as the header.
        /// </summary>
        public override String HeaderText
        {
            get
            {
                return Statement;
            }
        }
    }
    #endregion
}//end namespace
