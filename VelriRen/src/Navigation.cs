/*
 * Builds a navigation from an XML element, using its From, To, Description and Failed attributes
 * and its ScreenChange children. It renders the navigation into a single bitmap with a header, a
 * close icon and one box per screen change. Setting ImageWidth re-renders the bitmap only when the
 * width changes, and reading imageSize forces a first render at width 300. MouseOver tests the
 * close icon and the change thumbnails against the layout from the last render, and leaves the
 * hovered change in mouseOverChange.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Drawing;
namespace VelriRen
{
    public class Navigation
    {
        public string fromScreen;
        public string toScreen;
        public string description;
        public bool brokenNavigation;
        public List<ScreenChange> changes;
        public Image navImage;
        public RectangleF navRect;
        public Image closeIcon;
        private RectangleF closeIconRect;
        private SizeF m_imageSize;
        private const float leftRightMargin = 6;
        private const float topBottomMargin = 4;
        private const float headerGap = 4;
        private SchemaOptions options;
        private float m_imageWidth;
        private SizeF HeaderSize;

        /// <summary>
        /// Creates one Navigation per direct Navigation child element, in document order.
        /// </summary>
        public static List<Navigation> ParseNavigationsElem(XmlElement elem, SchemaOptions options)
        {
            List<Navigation> list = new List<Navigation>();
            XmlNodeList nodeList;
            nodeList = elem.SelectNodes("Navigation");
            foreach (XmlElement e in nodeList)
                list.Add(new Navigation(e, options));
            return list;
        }


        /// <summary>
        /// Reading this before any width is set renders the image at width 300, so the size
        /// returned is always a measured one.
        /// </summary>
        public SizeF imageSize
        {
            get 
            {
                if (m_imageWidth == 0)
                    ImageWidth = 300;
                return m_imageSize;     
            }
        }

        private string NavHeader
        {
            get { return "Navigation from " + fromScreen + " to " + toScreen; }
        }

        public float ImageWidth
        {
            get { return m_imageWidth; }
            set
            {
                if (m_imageWidth != value)
                {
                    m_imageWidth = value;
                    SizeAndCreateImage(m_imageWidth);
                }
            }
        }

        /// <summary>
        /// Missing attributes fall back to defaults, and an unparsable Failed value leaves
        /// brokenNavigation false. After the listed changes, one more ScreenChange is added for the
        /// last change's destination screen so the final screen is shown too; with no changes
        /// nothing is added.
        /// </summary>
        public Navigation(XmlElement elem, SchemaOptions options)
        {
            this.options = options;
            m_imageWidth = 0;
            XmlNodeList nodeList;
            changes = new List<ScreenChange>();
            bool.TryParse(TaskSchema.GetAttr(elem, "Failed", "False"), out brokenNavigation);
            fromScreen = TaskSchema.GetAttr(elem, "From", "!!unknown");
            toScreen = TaskSchema.GetAttr(elem, "To", "!!unknown");
            description = TaskSchema.GetAttr(elem, "Description", "Navigation...");
            nodeList = elem.SelectNodes("ScreenChange");
            ScreenChange lastChange = null;
            foreach (XmlElement e in nodeList)
            {
                lastChange = new ScreenChange(e, options);
                changes.Add(lastChange);
            }
            if (lastChange != null)
            {
                changes.Add(new ScreenChange(lastChange.toScreen, options));
            }

        }

        public void CloseImages()
        {
            if (this.changes != null)
            {
                foreach (ScreenChange change in this.changes)
                {
                    change.CloseImage();
                }
            }
        }

        /// <summary>
        /// Renders in two passes. The first measures the header and every change box on a throwaway
        /// bitmap 1000 high to find the total height, giving each box its y position. The second
        /// draws onto a bitmap of exactly that size. closeIcon must be set before this runs because
        /// it is drawn directly.
        /// </summary>
        private void SizeAndCreateImage(float width)
        {
            float boxWidth = width - 2 * leftRightMargin;
            float yLocation;
            SizeF changeSize;
            Bitmap bm = new Bitmap((int)width, 1000);
            Graphics g = Graphics.FromImage(bm);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            HeaderSize = new SizeF(boxWidth, 500);
            HeaderSize = g.MeasureString(NavHeader, options.HeaderFont, HeaderSize);
            // Example: a header 20 high puts the first change box at 4 + 20 + 8 = 32.
            yLocation = topBottomMargin + HeaderSize.Height + 2 * topBottomMargin;
            foreach (ScreenChange change in changes)
            {
                changeSize = change.CalculateBoxSize(g, 2.6999998f, yLocation, boxWidth, false);
                yLocation += changeSize.Height;
            }
            yLocation += 5;
            m_imageSize = new SizeF(width, yLocation);
            bm.Dispose();
            g.Dispose();

            bm = new Bitmap((int)m_imageSize.Width, (int)m_imageSize.Height);
            g = Graphics.FromImage(bm);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            Rectangle boxRect = new Rectangle(0, 0, (int)m_imageSize.Width, (int)m_imageSize.Height);
            RoundedBox.PaintBackground(g, boxRect, Color.FromArgb(94, 189, 157), Color.FromArgb(199, 243, 228), Color.FromArgb(55, 81, 72), 2);
            // A 10 × 10 icon placed 20 from the right edge; MouseOver tests this rectangle.
            closeIconRect = new RectangleF(boxRect.Width - 20, 5, 10, 10);
            g.DrawImage(closeIcon, closeIconRect);
            yLocation = topBottomMargin;
            RectangleF headerRect = new RectangleF(leftRightMargin, yLocation, HeaderSize.Width, HeaderSize.Height);
            g.DrawString(NavHeader, options.HeaderFont, options.HeaderBrush, headerRect);

            Pen p = new Pen(new SolidBrush(Color.FromArgb(31, 48, 42)), 2);
            yLocation = headerRect.Y + headerRect.Height + topBottomMargin;
            g.DrawLine(p, leftRightMargin, yLocation, width - 2 * leftRightMargin, yLocation);
            foreach (ScreenChange change in changes)
                change.PaintBox(g);
            // The previous image is disposed before it is replaced.
            if (navImage != null)
                navImage.Dispose();
            navImage = bm;
            p.Dispose();
            g.Dispose();
        }

        /// <summary>
        /// The close icon is checked first. Otherwise mouseOverChange is reset to null and then set
        /// to the first change whose thumbnail contains the point.
        /// </summary>
        public ClickTypeEnum MouseOver(int x, int y, out string tipText)
        {
            tipText = null;
            if (this.closeIconRect.Contains(x, y))
            {
                tipText = "Click to Close this Navigation Window";
                return ClickTypeEnum.CloseNavigation;
            }
            this.mouseOverChange = null;
            if (changes == null)
                return ClickTypeEnum.None;
            foreach (ScreenChange change in changes)
            {
                if (change.thumbRect.Contains(x, y))
                {
                    this.mouseOverChange = change;
                    return ClickTypeEnum.ScreenMagnify;
                }
            }
            return ClickTypeEnum.None;
        }

        /// <summary>
        /// Set by MouseOver for the caller to read after a ScreenMagnify result.
        /// </summary>
        public ScreenChange mouseOverChange;
    }
}
