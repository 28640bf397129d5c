/*
 * Holds the item viewer's appearance settings and supplies a helper that paints rounded boxes.
 * ReadXmlValues fills the colour, font, margin and width fields from the "ItemViewer"
 * configuration, and each Get call pairs an element name with the value used when that element is
 * absent. CreateStateFont builds the state font and brush from the m_state fields that
 * ReadXmlValues fills, so it yields the configured font only after those values are read.
 * RoundedBox is a stateless static painter that draws a gradient box with a drop shadow.
 */
using System;

using System.Windows.Forms;
using System.Drawing;

namespace VelriRen
{
    public class ItemViewerOptions : VelriRen.SchemaOptions
    {
        public float activeTypeWidth;
        /// <summary>
        /// LogTaskStart.DrawType adds this gap to the active span width to place its box.
        /// </summary>
        public float activeColumnGap = 4;

        protected override string GetConfigFileName()
        {
            return GetConfigFileName("ItemViewer");
        }
 
        protected override FontStyle headerStyle
        {
            get
            {
                return FontStyle.Regular;
            }
        }

        protected override void CreateStateFont()
        {
            // Disposing the old font and brush before replacing them releases their GDI handles
            // each time they are rebuilt.
            if (m_stateFontLive != null)
            {
                m_stateFontLive.Dispose();
            }

            if (m_stateBrush != null)
            {
                m_stateBrush.Dispose();
            }

            // Always bold, whatever the configuration says.
            m_stateFontLive = new Font(m_stateFont, m_stateFontSize, FontStyle.Bold);
            m_stateBrush = new SolidBrush(m_stateFontColor);
            
        }

        protected override void ReadXmlValues()
        {

            // Set first, because the getElementValue calls below read from rootElem.
            rootElem = cfgDoc.DocumentElement;

            Bar0Color = GetXmlColor("Bar0Color", Color.FromArgb(215,218,235));
            
            Bar1Color = GetXmlColor("Bar1Color", Color.FromArgb(235, 229, 215));


            // Font and Size do not appear in the cfgDoc if their value are the defaults
            m_stateFont = getElementValue(rootElem, "StateFont", "Arial");
            m_stateFontSize = GetXmlFloat("StateFontSize", (float)9);
            m_stateFontColor = GetXmlColor("StateFontColor", Color.DarkCyan);

            

            m_headerFont = getElementValue(rootElem, "HeaderFont", "Arial");
            m_headerFontSize = GetXmlFloat("HeaderFontSize", (float)9);
            m_headerFontColor = GetXmlColor("HeaderFontColor", Color.DarkBlue);

            m_typeFont = getElementValue(rootElem, "TypeFont", "Arial");
            m_typeFontSize = GetXmlFloat("TypeFontSize", (float)9);
            m_typeFontColor = GetXmlColor("TypeFontColor", Color.DarkGreen);

            m_bodyFont = getElementValue(rootElem, "BodyFont", "Arial");
            m_bodyFontSize = GetXmlFloat("BodyFontSize", (float)8.5);
            m_bodyFontColor = GetXmlColor("BodyFontColor", Color.Black);

            m_blocksLeftMargin = GetXmlFloat("BlocksLeftMargin", (float)0.25);
            m_blocksRightMargin = GetXmlFloat("BlocksRightMargin", (float)0.45);

            

            m_connectorWidth = GetXmlInt("ConnectorWidth", 2);
            m_boxBorderWidth = GetXmlInt("BoxBorderWidth", 2);


        }

    }


    public class RoundedBox
    {
        /// <summary>
        /// These are static, so changing them affects every box painted afterwards.
        /// </summary>
        public static int _shadowOffSet = 5;
        public static int _roundCornerRadius = 8;


        static public void PaintBackground(Graphics g, Rectangle BoxRect, Color gradientStartColor, Color gradientEndColor, Color borderColor, int borderWidth)
        {
            int top = BoxRect.Y;
            int boxHeight = BoxRect.Height;
            // Both values are clamped to width-2 and height-2. For a 20x4 box this gives
            // min(5,18,2) = 2 for the shadow and min(8,18,2) = 2 for the radius.
            int shadowOffSet = Math.Min(Math.Min(RoundedBox._shadowOffSet, BoxRect.Width - 2), boxHeight - 2);
            int roundedCornerRadius = Math.Min(Math.Min(RoundedBox._roundCornerRadius, BoxRect.Width - 2), boxHeight - 2);


            // The clamps can go negative for tiny boxes, so this check keeps a box with width or
            // height of 1 or less from painting at all.
            if (BoxRect.Width > 1 && boxHeight > 1)
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                // Both rectangles shrink by offset+1 so the box and its shadow together fit inside
                // BoxRect. For a 100x40 box with offset 5, r1 is 94x34 at (x,y) and r2 is 94x34 at
                // (x+5,y+5), ending at x+99.
                Rectangle r1 = new Rectangle(BoxRect.X, top, BoxRect.Width - shadowOffSet - 1, boxHeight - shadowOffSet - 1);
                Rectangle r2 = new Rectangle(BoxRect.X + shadowOffSet, top + shadowOffSet, BoxRect.Width - shadowOffSet - 1, boxHeight - shadowOffSet - 1);

                System.Drawing.Drawing2D.GraphicsPath p2 = SchemaType.GetRoundPath(r2, roundedCornerRadius);
                System.Drawing.Drawing2D.GraphicsPath p = SchemaType.GetRoundPath(r1, roundedCornerRadius);

                // Draw drop shadow
                if (roundedCornerRadius > 0)
                {
                    using (System.Drawing.Drawing2D.PathGradientBrush textureShadowBrush = new System.Drawing.Drawing2D.PathGradientBrush(p2))
                    {
                        textureShadowBrush.WrapMode = System.Drawing.Drawing2D.WrapMode.Clamp;
                        // On a path gradient, position 0 is the path boundary, so the shadow fades
                        // from transparent at its edge to 180-alpha gray within the outer tenth.
                        System.Drawing.Drawing2D.ColorBlend blend = new System.Drawing.Drawing2D.ColorBlend(3);
                        blend.Colors = new Color[] { Color.Transparent, Color.FromArgb(180, Color.DimGray), Color.FromArgb(180, Color.DimGray) };
                        blend.Positions = new float[] { 0.0f, 0.1f, 1.0f };
                        textureShadowBrush.InterpolationColors = blend;
                        g.FillPath(textureShadowBrush, p2);
                    }
                }


                // Paint Link Box
                {
                    // The box is filled after the shadow, so it covers the shadow's top-left part
                    // and leaves the offset rim visible.
                    System.Drawing.Drawing2D.LinearGradientBrush lgb1 = new System.Drawing.Drawing2D.LinearGradientBrush(
                        r1,
                        gradientStartColor,
                        gradientEndColor,
                        System.Drawing.Drawing2D.LinearGradientMode.BackwardDiagonal);

                    g.FillPath(lgb1, p);
                    // The border is drawn at alpha 180, letting the gradient show through
                    // slightly.
                    g.DrawPath(new Pen(Color.FromArgb(180, borderColor), borderWidth), p);
                    
                }
            }
        }

    
        
    }
}
