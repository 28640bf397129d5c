/*
 * Draws a tooltip for one session icon in a QListViewer: a rounded box with a triangular pointer
 * back to the icon, showing the session ID and, when session info is present, its status, host
 * name, owner, idle time and connection count. The constructor positions the tip at once.
 * DrawSessionTipText sizes the width from the info strings via SetWidth, then reruns Position.
 * Position caches the icon's scrolled corner, so the rectangle is rebuilt only when the icon moves
 * or the view scrolls. It flips the box left of or above the icon when it would overflow,
 * recording this in cornerAt, which the paint code uses to pick the pointer corner and colour.
 */
using System.Windows.Forms;
using System.Drawing;
using Microsoft.ManagementConsole;
using System;

namespace OBVOZA
{
    public class QVToolTip {
        /// <summary>
        /// Icon corner from the last Position call, with Y already reduced by the viewer's lastTop;
        /// -1 forces a recompute.
        /// </summary>
        int lastParentX = -1,lastParentY = -1;
        /// <summary>
        /// dataTab is the x offset of the value column; labels are right-aligned in an 80-wide box,
        /// so values start 2 px past them.
        /// </summary>
        const int tipWidthStart = 150, tipHeightStart = 100,dataTab = 82;
        int tipWidth = tipWidthStart,tipHeight = tipHeightStart;
        public QVSession qvSession;
        static SolidBrush tipBrush,tipDataBrush;
        static Font tipFont,tipDataFont;
        QListViewer parentViewer;
        static string tipFontString = "Arial";
        static float tipFontSize = 8;
        public Rectangle rect;
        /// <summary>
        /// 0 means right of and below the icon; +1 when moved to the left, +2 when moved above, so
        /// the range is 0 to 3.
        /// </summary>
        int cornerAt;
        static Pen borderPen;
        /// <summary>
        /// Stays false while info is null, so SetWidth runs again on each paint until info arrives.
        /// </summary>
        bool sessionSized;
        public bool rolloverTip;

        public QVToolTip(QVSession qvSession,QListViewer viewer,bool rollover)
        {
            this.qvSession = qvSession;
            this.parentViewer = viewer;
            rolloverTip = rollover;

            Position();
        }

        /// <summary>
        /// Fonts, brushes and pen are created once and shared by every tip.
        /// </summary>
        static QVToolTip() {
            tipFontString = "Arial";
            tipFontSize = 8;

            tipFontString = "Arial";
            tipFont = new Font(tipFontString,tipFontSize);

            tipBrush = new SolidBrush(Color.Black);
            tipDataBrush = new SolidBrush(Color.Navy);
            tipDataFont = new Font(tipFontString,tipFontSize,FontStyle.Bold);
            borderPen = new Pen(tipBrush);
        }
        public void SetWidth(Graphics g)
        {
            // Width is the larger of 150 and dataLeft (92) plus the widest measured value; a
            // widest value of 80 gives 172.
            float maxWidth = tipWidthStart, dataLeft = dataTab+10;

            if (qvSession.info != null) {
                FVSession session = qvSession.info;
                SizeF size;

                size = g.MeasureString(session.HostAddr,tipDataFont);
                maxWidth = Math.Max(maxWidth,dataLeft+size.Width);
                size = g.MeasureString(session.LUName,tipDataFont);
                maxWidth = Math.Max(maxWidth,dataLeft+size.Width);
                size = g.MeasureString(session.LUOwnerShip,tipDataFont);
                maxWidth = Math.Max(maxWidth,dataLeft+size.Width);
                size = g.MeasureString(session.HostName,tipDataFont);
                maxWidth = Math.Max(maxWidth,dataLeft+size.Width);
                sessionSized = true;
                // Clearing the cache makes the next Position call lay out with the new width.
                lastParentX = -1;
            }
            tipWidth = (int)Math.Ceiling(maxWidth);
        }

        public void Position() 
        {
            // Subtracting lastTop puts the icon in scrolled viewer coordinates.
            int upperLeftX = qvSession.upperLeft.X,upperLeftY = qvSession.upperLeft.Y - parentViewer.lastTop;

            if (upperLeftX == lastParentX && upperLeftY == lastParentY) {
                return;
            }

            int windowWidth = parentViewer.ActiveWidth, windowHeight = parentViewer.Height;
            int pY = upperLeftY;

            lastParentY = pY;
            lastParentX = upperLeftX;

            // Default placement starts 1 px right of the icon, with the top at the icon's vertical
            // middle.
            upperLeftX += parentViewer.iconWidth +1;
            pY += parentViewer.iconHeight /2 ;
            cornerAt = 0;

            // If the tip overflows on the right, its right edge goes to the icon's left X; an icon
            // at X 400 with width 150 gives X 250.
            if (upperLeftX + tipWidth > windowWidth)
            {
               upperLeftX = qvSession.upperLeft.X - tipWidth;
                cornerAt++;
            } 
            // If the tip overflows at the bottom, its bottom edge moves to the icon's vertical
            // middle.
            if (pY + tipHeight > windowHeight)
            {
                cornerAt+=2;
                pY = upperLeftY + parentViewer.iconHeight/2 -tipHeight;
            } 
            rect = new Rectangle(upperLeftX,pY,tipWidth,tipHeight);
        }
        public void DrawSessionTipText(PaintEventArgs e) 
        {
            if (!sessionSized)
               SetWidth(e.Graphics);

            Position();

            int dLeft = rect.Left, dTop = rect.Top+2;
             
            // right and bot are the box's inner extents, relative to rect, excluding the shadow.
            int right = rect.Width-  VelriRen.RoundedBox._shadowOffSet-1, 
                bot   = rect.Height- VelriRen.RoundedBox._shadowOffSet-1, segment = 12;

            // A tip above the icon (cornerAt 2 or 3) fills its pointer with the second background
            // colour, otherwise the first.
            Color boxInnerColor = cornerAt < 2 ? Color.FromArgb(0xff,0xfa,0x94) : Color.FromArgb(0xff,0xf4,0xc5);

            VelriRen.RoundedBox.PaintBackground(e.Graphics,rect,Color.FromArgb(0xff,0xfa,0x94),Color.FromArgb(0xff,0xf4,0xc5),Color.Black,1);

            // The pointer tip uses the scrolled upperLeft.Y, like Position, which subtracts
            // lastTop.
            Point iconPtr = new Point(qvSession.upperLeft.X+parentViewer.iconWidth/2,qvSession.upperLeft.Y-parentViewer.lastTop+parentViewer.iconHeight/2), 
                p2,p3; 

            // The pointer's base spans the corner nearest the icon, 12 px along each edge; the
            // third point is the icon centre.
            switch (cornerAt) {
                case 0:
                    p2 = new Point(rect.X + segment,rect.Y);
                    p3 = new Point(rect.X,rect.Y+ segment);
                    break;
                case 1:
                    p2 = new Point(rect.X + right - segment,rect.Y);
                    p3 = new Point(rect.X + right,rect.Y+ segment);
                    break;
                case 2:
                    p2 = new Point(rect.X,rect.Y + bot-segment);
                    p3 = new Point(rect.X + segment,rect.Y+ bot);
                    break;
                default:
                    p2 = new Point(rect.X+right,rect.Y + bot-segment);
                    p3 = new Point(rect.X+right-segment,rect.Y+bot);
                    break;
            }

            Point[] pts = new Point[] {iconPtr,p2,p3};    
            e.Graphics.FillPolygon(new SolidBrush(boxInnerColor),pts);
            // Only the two sides from the icon are stroked, so the base merges into the box.
            e.Graphics.DrawLine(borderPen,iconPtr,p2);
            e.Graphics.DrawLine(borderPen,iconPtr,p3);

            e.Graphics.DrawString(qvSession.sessionID.ToString(),tipDataFont,tipDataBrush,dLeft+5,dTop);

            if (qvSession.info != null) 
            {
                StringFormat sFormat = new StringFormat();

                sFormat.Alignment = StringAlignment.Far;
                dTop +=2;
                // Rows are 15 px apart: labels right-aligned in an 80 px column, values drawn at
                // dataTab.
                RectangleF fRect = new RectangleF(dLeft,dTop,80,15);

                e.Graphics.DrawString("Status:",tipFont,tipBrush,fRect,sFormat);
                e.Graphics.DrawString(qvSession.info.LUStatus,tipDataFont,tipDataBrush,dLeft+dataTab,fRect.Y);
                fRect.Y += 15;
                e.Graphics.DrawString("Host Name:",tipFont,tipBrush,fRect,sFormat);
                e.Graphics.DrawString(qvSession.info.HostName,tipDataFont,tipDataBrush,dLeft+dataTab,fRect.Y);
                fRect.Y += 15;
                e.Graphics.DrawString("Owner:",tipFont,tipBrush,fRect,sFormat);
                e.Graphics.DrawString(qvSession.info.LUOwnerShip,tipDataFont,tipDataBrush,dLeft+dataTab,fRect.Y);
                fRect.Y += 15;
                e.Graphics.DrawString("Host Idle Time:",tipFont,tipBrush,fRect,sFormat);
                e.Graphics.DrawString(qvSession.info.HostIdleSeconds.ToString(),tipDataFont,tipDataBrush,dLeft+dataTab,fRect.Y);
                fRect.Y += 15;
                e.Graphics.DrawString("Connections:",tipFont,tipBrush,fRect,sFormat);
                e.Graphics.DrawString(qvSession.info.LUConnectCount.ToString(),tipDataFont,tipDataBrush,dLeft+dataTab,fRect.Y);
            }
        }
    }
}
