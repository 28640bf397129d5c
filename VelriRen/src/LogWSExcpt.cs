/*
 * Models an exception log entry that holds either plain exception text or a captured screen. The
 * constructor splits the text on commas that fall outside double quotes. A first part starting
 * with "Screen:" marks a screen entry; otherwise that part is the header and the remaining parts
 * form the body. Screen entries need ReadScreen to load their LogScreen before layout. Layout
 * sizes the body from the screen's grid through LogNextScreen, and drawing paints the screen, its
 * cursor and a green screen-name badge. When no usable screen is present, CalculateBodySize clears
 * hasScreen, and the header, box and drawing code fall back to the base text rendering.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using VelriRen;

namespace VelriRen
{
    public class LogWSExcpt : LogLine
    {
        List<string> textParts;
        LogScreen exceptScreen;
        ScreenSizeInfo sizeInfo;
        public bool hasScreen;
        string exceptText;
        RectangleF screenNameRect;
        SizeF screenNameSize;

        public LogWSExcpt( DateTime timeStamp, int LogLevel, string type, string text)
            : base( LogTypeEnum.TaskStart, timeStamp, LogLevel, type, text)
        {
            textParts = GetTextParts(text);
            // GetTextParts always adds a final part, so textParts[0] exists even for empty text.
            if (textParts[0].StartsWith("Screen:"))
                hasScreen = true;
            else
                exceptText = textParts[0];
        }

        public override FVWorkItem GetWorkItem(LogInfo info)
        {
            // Non-screen exceptions whose text lacks "monitor" (any case) get a dedicated work
            // item; exceptText is only read when hasScreen is false, which the && guarantees.
            if (!hasScreen && !exceptText.ToLower().Contains("monitor"))
                return new FVWorkItem(ItemSourceEnum.LogWSExcept, this.timeStampString, info, "Exception during execution", this.text);
            return base.GetWorkItem(info);
        }

        public override void ClearCursorArtifacts()
        {
            if (exceptScreen != null)
                exceptScreen.ClearActiveCursor();
        }
        protected override SolidBrush HeaderBrush { get { return (SolidBrush)Brushes.Red; } }

        public override SizeF CalculateBodySize(PaintEventArgs e, float width)
        {
            // Turning hasScreen off here is what makes the later header, box and draw calls use
            // the text path, so this must run before them.
            if (!hasScreen || exceptScreen == null || exceptScreen.rows.Count == 0 || exceptScreen.columns == 0)
            {
                hasScreen = false;
                return base.CalculateBodySize(e,width);
            }
            // Reuses a size already computed for this width and grid, and measures a new one only
            // when none is found.
            sizeInfo = LogNextScreen.GetScreenSizeInfo(width, exceptScreen.rows.Count, exceptScreen.columns);
            if (sizeInfo == null)
                sizeInfo = LogNextScreen.CalculateNewScreenSize(e.Graphics, width, exceptScreen.rows.Count, exceptScreen.columns);
            BodySize = new SizeF(sizeInfo.screenWidth, sizeInfo.screenHeight);
            return BodySize;
        }

        public override LogClickTypeEnum MouseOver(int X, int Y, out string tipText)
        {
            tipText = null;
            // Inside the body, a cursor description from the screen becomes the tooltip. Leaving
            // the body clears the cursor highlight, and every other case falls through to the
            // base.
            if (BodyRect.Contains(X, Y))
            {
                string cursorText = null;
                if (exceptScreen != null)
                    cursorText = exceptScreen.GetCursorDesc(X, Y);
                if (cursorText != null)
                {
                    tipText = cursorText;
                    return LogClickTypeEnum.OverScreen;
                }
            }
            else
                ClearCursorArtifacts();
            return base.MouseOver(X, Y, out tipText);
        }

        protected override void DrawBody(PaintEventArgs e)
        {
            if (!hasScreen)
            {
                base.DrawBody(e);
                return;
            }
            // Uses the sizeInfo stored by CalculateBodySize, placed at the body's top-left.
            RectangleF screenRect = new RectangleF(BodyRect.X, BodyRect.Y, sizeInfo.screenWidth, sizeInfo.screenHeight);
            exceptScreen.DrawScreen(e, sizeInfo, screenRect);
            exceptScreen.DrawCursor(e.Graphics);
        }
        public override SizeF CalculateHeaderSize(PaintEventArgs e, float width)
        {
            base.CalculateHeaderSize(e, width);
            if (!hasScreen)
                return HeaderSize;
            // if hasScreen, override to try to fit screen name in the same height
            HeaderSize.Width = width;
            // Wraps the name to the full width with at most 300 height, then grows the header
            // height if the name is taller.
            screenNameSize = new SizeF(width, 300);
            screenNameSize = e.Graphics.MeasureString(exceptScreen.ScreenName, LogNextScreen.screenNameFont, screenNameSize);
            HeaderSize.Height = Math.Max(HeaderSize.Height, screenNameSize.Height);
            return HeaderSize;
        }
        public override SizeF CalculateBoxSize(PaintEventArgs e, float panelWidth, float boxTop, bool paint)
        {
            SizeF size = base.CalculateBoxSize(e, panelWidth, boxTop, paint);
            if (!hasScreen)
                return size;
            // Right-aligns the name with the body's right edge at the header's top, using
            // screenNameSize from CalculateHeaderSize.
            screenNameRect = new RectangleF(BodyRect.X + BodyRect.Width - screenNameSize.Width, HeaderRect.Y, screenNameSize.Width, screenNameSize.Height);
            return size;
        }

        protected override void DrawHeader(PaintEventArgs e)
        {
            if (!hasScreen)
            {
                base.DrawHeader(e);
                return;
            }
            e.Graphics.DrawString("Active Screen", options.HeaderFont, Brushes.DarkBlue, HeaderRect);
            // paint background
            Rectangle screenBox = new Rectangle((int)(screenNameRect.X - 2), (int)(screenNameRect.Y - 1), (int)(screenNameRect.Width + 9), (int)(screenNameRect.Height + 10));
            RoundedBox.PaintBackground(e.Graphics, screenBox, Color.LightGreen, Color.White, Color.DarkGreen, 1);
            e.Graphics.DrawString(exceptScreen.ScreenName, LogNextScreen.screenNameFont, Brushes.Blue, screenNameRect);
        }

        /// <summary>
        /// Replaces any earlier screen and returns the result of ReadLines unchanged.
        /// </summary>
        public string ReadScreen(StreamReader sr)
        {
            exceptScreen = new LogScreen(false, timeStamp, text);
            return exceptScreen.ReadLines(sr);
        }
        /// <summary>
        /// Quotes stay in the parts and each part is trimmed; e.g. a,"b,c", d gives a, "b,c" and d.
        /// Adjacent commas give empty parts.
        /// </summary>
        private List<string> GetTextParts(string text)
        {
            bool inQuote = false;
            List<string> ret = new List<string>();
            int offset = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (inQuote)
                {
                    if (text[i] == '"')
                        inQuote = false;
                }
                else
                {
                    if (text[i] == '"')
                        inQuote = true;
                    else if (text[i] == ',')
                    {
                        ret.Add(text.Substring(offset, i - offset).Trim());
                        offset = i + 1;
                    }
                }
            }
            ret.Add(text.Substring(offset, text.Length - offset).Trim());
            return ret;
        }
        /// <summary>
        /// Always true, even when BodyText is empty.
        /// </summary>
        public override bool HasBody { get { return true; } }
        public override string HeaderText
        {
            get
            {
                if (hasScreen)
                    return exceptScreen.ScreenIDInfo;
                return exceptText;
            }
        }
        public override string BodyText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                bool started = false;
                // Starts at 1 because part 0 is the header or screen marker; a single part yields
                // an empty body.
                for (int i = 1; i < textParts.Count; i++)
                {
                    if (started)
                        sb.Append("\n");
                    else
                        started = true;
                    sb.Append(textParts[i]);
                }
                return sb.ToString();
            }
        }
    }
}
