/*
 * Draws a rounded box with a shaded area behind it: a path-gradient fill on a rectangle shifted by
 * the offset, then a linear-gradient fill and a border on the unshifted rectangle on top. The
 * static offset and radius are public and shared by every call.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace VelriRen
{
    public class RoundedBox
    {
        public static int _shadowOffSet = 5;
        public static int _roundCornerRadius = 8;
        
        /// <summary>
        /// depth is the bounding size of each arc, so the corner radius is half of it. The arcs run
        /// clockwise from the top-left, and GraphicsPath joins consecutive arcs with straight
        /// edges.
        /// </summary>
        public static GraphicsPath GetRoundPath(Rectangle r, int depth)
        {
            GraphicsPath gp = new GraphicsPath();
            gp.AddArc(r.X, r.Y, depth, depth, 180, 90);
            gp.AddArc(r.X + r.Width - depth, r.Y, depth, depth, 270, 90);
            gp.AddArc(r.X + r.Width - depth, r.Y + r.Height - depth, depth, depth, 0, 90);
            gp.AddArc(r.X, r.Y + r.Height - depth, depth, depth, 90, 90);
            gp.AddLine(r.X, r.Y + r.Height - depth, r.X, r.Y + depth / 2);
            return gp;
        }

        public static void PaintBackground(Graphics g, Rectangle BoxRect, Color gradientStartColor, Color gradientEndColor, Color borderColor, int borderWidth)
        {
            int x = BoxRect.X;
            int y = BoxRect.Y;
            int width = BoxRect.Width;
            int height = BoxRect.Height;
            // Offset and radius are clamped to two less than the smaller side; for example, a 6 by
            // 20 box gets offset 4 and radius 4.
            int offset = Math.Min(Math.Min(_shadowOffSet, width - 2), height - 2);
            int cRadius = Math.Min(Math.Min(_roundCornerRadius, width - 2), height - 2);

            // Just in case...
            if (width <= 1 || height <= 1)
                return;

            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Both rectangles shrink by offset+1; for example, 100 by 40 with offset 5 gives 94 by
            // 34, placed at (x,y) and at (x+5,y+5).
            Rectangle shadow = new Rectangle(x, y, width - offset - 1, height - offset - 1);
            Rectangle boxRect = new Rectangle(x + offset, y + offset, width - offset - 1, height - offset - 1);

            GraphicsPath sp = GetRoundPath(boxRect, cRadius);
            GraphicsPath bp = GetRoundPath(shadow, cRadius);

            LinearGradientBrush lgb;

            if (cRadius > 0)
            {
                using (PathGradientBrush pgb = new PathGradientBrush(sp))
                {
                    pgb.WrapMode = WrapMode.Clamp;

                    ColorBlend ct = new ColorBlend(3);
                    ct.Colors = new Color[] { Color.Transparent, Color.FromArgb(180, Color.DimGray), Color.FromArgb(180, Color.DimGray) };
                    // Position 0 is the path's edge, so the fill fades from transparent at the
                    // border to grey a tenth of the way in and stays grey to the centre.
                    ct.Positions = new float[] { 0, .1f, 1 };
                    pgb.InterpolationColors = ct;

                    g.FillPath(pgb, sp);
                }
            }

            {
                lgb = new LinearGradientBrush(shadow, gradientStartColor, gradientEndColor, LinearGradientMode.BackwardDiagonal);

                g.FillPath(lgb, bp);
                g.DrawPath(new System.Drawing.Pen(Color.FromArgb(180, borderColor), borderWidth), bp);
            }
        }
    }
}
