/*
 * Draws one legend line per entry of parent.recInfos, using each RecordingInfo's band positions so
 * its bands continue into the RecScreen controls below. The height is not recomputed while
 * painting, so CalculateHeight must be called whenever the recording list changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FVRecorder
{
    /// <summary>
    /// Legend above merged recordings: one line per recording in its band colour, the bands
    /// starting under it.
    /// </summary>
    public class RecMergeHeader : Control
    {
        const int lineHeight = 20;
        public static Color mergeHeaderBackColor = Color.FromArgb(230, 236, 246);

        ViewRecording parent;

        public RecMergeHeader(ViewRecording parent)
        {
            this.parent = parent;
            BackColor = mergeHeaderBackColor;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public void CalculateHeight()
        {
            // Each recording gets 20 pixels plus 8 of padding, so three recordings give 3 × 20 + 8
            // = 68.
            Height = parent.recInfos.Count * lineHeight + 8;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            int y = 4;
            foreach (RecordingInfo ri in parent.recInfos)
            {
                // the band runs from the recording's line down into the screens
                g.FillRectangle(ri.paintBrush, ri.xBand, y + 6, ri.bandWidth, Height - y - 6);
                g.DrawLine(RecordingInfo.bandBorderPen, ri.xLeftBorder, y + 6, ri.xLeftBorder, Height);
                g.DrawLine(RecordingInfo.bandBorderPen, ri.xRightBorder, y + 6, ri.xRightBorder, Height);
                g.DrawImage(ri.headerInnerCorner, ri.xLeftBorder, y);
                g.DrawImage(ri.headerTopRightCorner, ri.xRightBorder - 5, y);
                // Text starts right of all bands, at the same left edge that RecScreen uses for
                // its content (totalBandWidth + 4).
                int x = parent.totalBandWidth + 4;
                // A 2-pixel strip in the band colour joins the band's right border to its legend
                // text.
                g.FillRectangle(ri.paintBrush, ri.xRightBorder + 1, y + 6, x - ri.xRightBorder - 1, 2);
                g.DrawString(ri.recordingName + "  (" + ri.ScreenCount + " screens)", ri.RecFont, Brushes.Black, x, y);
                y += lineHeight;
            }
        }
    }
}
