/*
 * Parses one alert log line and draws it as a box in the log view, either as text details or as a
 * captured terminal screen. The constructor sorts the text three ways: texts starting with "Stuck"
 * split into a header and a body; texts whose first semicolon part starts with "Screen:" become
 * screen alerts, and ReadScreen fills their LogScreen afterwards; all others are scanned for
 * labelled details. For text alerts the sizing and drawing overrides defer to LogLine, and for
 * screen alerts they paint the screen and a name badge. GetWorkItem gives each kind its own source
 * and wording.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen
{
    class LogAlert : LogLine
    {
        /// <summary>
        /// Most overrides branch on this flag and then use alertScreen, so for a screen alert
        /// ReadScreen must run before any sizing, drawing or HeaderText call.
        /// </summary>
        public bool hasScreen;
        public bool stuckScreen;
        private LogScreen alertScreen;
        /// <summary>
        /// CalculateBodySize fills this and DrawBody reads it, so the body must be sized before it
        /// is drawn.
        /// </summary>
        private ScreenSizeInfo sizeInfo;

        List<string> textParts;
        string targetScreens;
        string activeScreen;
        string taskName;
        string alertSource;
        string headerText;

        public LogAlert(DateTime timeStamp, int LogLevel, string type, string text)
            : base(LogTypeEnum.TaskStart, timeStamp, LogLevel, type, text)
        {
            int i;
            // This check runs first and is case-sensitive. A stuck alert skips the part split, so
            // hasScreen stays false and textParts stays null.
            if (text.StartsWith("Stuck"))
            {
                stuckScreen = true;
                // A "Stuck" text with no "..." keeps the whole text as header and an empty body;
                // otherwise the header is the text before "..." and the body the text after it.
                i = text.IndexOf("...");
                headerText = i < 0 ? text : text.Substring(0, i);
                bodyText = i < 0 ? "" : text.Substring(i + 3).Replace("/", "/ ");
                return;
            }
            // split full text into parts: one is a copy of the screen
            textParts = GetTextParts(text);

            // 0th part: Screen or details
            if (textParts[0].StartsWith("Screen:"))
            {
                // Nothing more is parsed for a screen alert, because its name, ID and rows come
                // from ReadScreen.
                hasScreen = true;
            }
            else   //details
            {
                string[] parts;
                foreach (string line in textParts)
                {
                    // Split on the first ':' only, so a value holding a colon is kept whole; a
                    // part with no colon yields no parts[1] and matches no
                    // case.
                    parts = line.Trim().Split(new char[] { ':' }, 2);
                    // A "Starting Screen" part replaces the base text with the whole part, label
                    // included. The other values keep everything after the colon, including a
                    // leading space, so "ActiveScreen: Main" stores " Main".
                    switch (parts[0])
                    {
                        case "Starting Screen": this.text = line; break;
                        case "TargetScreen(s)": targetScreens = parts[1]; break;
                        case "ActiveScreen": activeScreen = parts[1]; break;
                        case "Action": taskName = parts[1]; break;    //not displayed
                        case "Alert Source": alertSource = parts[1]; break;
                    }
                }
            }
        }
        public override FVWorkItem GetWorkItem(LogInfo info)
        {
            if (stuckScreen)
            {
                return new FVWorkItem(ItemSourceEnum.LogAlertStuck, timeStampString, info, "Administration Alert-stuck navigating from screen",
                            "During a NextScreen operation, the navigation engine was unable to move from one screen after repeated attempts.\r\nAlert Information: " + BodyText);
            }
            if (!hasScreen)
            {
                return base.GetWorkItem(info);
            }
            // The name test ignores case, so "Default" or "DEFAULT" gives LogAlertDefault, and any
            // other screen name gives LogAlertMissingScreen.
            ItemSourceEnum source = alertScreen.ScreenName.ToLower() == "default" ? ItemSourceEnum.LogAlertDefault : ItemSourceEnum.LogAlertMissingScreen;
            return new FVWorkItem(source, timeStampString, info, "Administration Alert-screen not found",
                    "During a NextScreen operation, none of the screens in the list or requested screens were found.\r\nAlert Information: " + BodyText);
        }
        public override void ClearCursorArtifacts()
        {
            if (alertScreen != null)
            {
                alertScreen.ClearActiveCursor();
            }
        }

        protected override SolidBrush HeaderBrush
        {
            get
            {
                return (SolidBrush)Brushes.Red;
            }
        }

        public override SizeF CalculateBodySize(PaintEventArgs e, float width)
        {
            if (!hasScreen)
            {
                return base.CalculateBodySize(e, width);
            }

            // Uses the size info from LogNextScreen for this width, row count and column count.
            // New info is calculated from the Graphics only when none is returned.
            sizeInfo = LogNextScreen.GetScreenSizeInfo(width, alertScreen.rows.Count, alertScreen.columns);
            if (sizeInfo == null)
            {
                sizeInfo = LogNextScreen.CalculateNewScreenSize(e.Graphics, width, alertScreen.rows.Count, alertScreen.columns);
            }
            BodySize = new SizeF(sizeInfo.screenWidth, sizeInfo.screenHeight);
            return BodySize;
        }
        public override LogClickTypeEnum MouseOver(int X, int Y, out string tipText)
        {
            tipText = null;
            // Inside the body, the screen answers with a 1-based "row,column" tip and also sets
            // the white hover cursor. Outside the body, the hover cursor is cleared so the next
            // paint leaves it out.
            if (BodyRect.Contains(X, Y))
            {
                string screenTip = null;
                if (alertScreen != null)
                {
                    screenTip = alertScreen.GetCursorDesc(X, Y);
                }
                if (screenTip != null)
                {
                    tipText = screenTip;
                    return LogClickTypeEnum.OverScreen;
                }
            }
            else
            {
                ClearCursorArtifacts();
            }

            return base.MouseOver(X, Y, out tipText);
        }

        protected override void DrawBody(PaintEventArgs e)
        {
            if (!hasScreen)
            {
                base.DrawBody(e);
                return;
            }

            RectangleF rect = new RectangleF(BodyRect.X, BodyRect.Y, sizeInfo.screenWidth, sizeInfo.screenHeight);
            // DrawScreen must run first because it fills the black background and stores the
            // rectangle and character size that DrawCursor uses to place its boxes.
            alertScreen.DrawScreen(e, sizeInfo, rect);
            alertScreen.DrawCursor(e.Graphics);
        }
        private SizeF screenNameSize;
        public override SizeF CalculateHeaderSize(PaintEventArgs e, float width)
        {
            base.CalculateHeaderSize(e, width);
            if (!hasScreen)
            {
                // in this case, the header size has to completely cover the short details line
                return HeaderSize;
            }
            // With a screen, the header takes the full width and is at least as tall as the screen
            // name drawn in the screen-name font, measured within a 300-pixel height.
            HeaderSize.Width = width;
            screenNameSize = new SizeF(width, 300);
            screenNameSize = e.Graphics.MeasureString(alertScreen.ScreenName, LogNextScreen.screenNameFont, screenNameSize);
            HeaderSize.Height = Math.Max(HeaderSize.Height, screenNameSize.Height);
            return HeaderSize;
        }
        private RectangleF screenNameRect;
        public override SizeF CalculateBoxSize(PaintEventArgs e, float panelWidth, float boxTop, bool paint)
        {
            SizeF size = base.CalculateBoxSize(e, panelWidth, boxTop, paint);
            if (!hasScreen)
            {
                return size;
            }
            // Right-aligns the name rectangle with the body's right edge on the header's row,
            // using the screenNameSize from the latest CalculateHeaderSize call.
            screenNameRect = new RectangleF(BodyRect.X + BodyRect.Width - screenNameSize.Width, this.HeaderRect.Y, screenNameSize.Width, screenNameSize.Height);
            return size;
        }

        protected override void DrawHeader(PaintEventArgs e)
        {
            if (!hasScreen)
            {
                //single line of text
                base.DrawHeader(e);
                return;
            }
            //"Active screen:" and screen name
            e.Graphics.DrawString("Active Screen", options.HeaderFont, Brushes.DarkBlue, HeaderRect);
            // The badge enlarges the name rectangle by 2 pixels to the left, 1 pixel up, 9 pixels
            // in width and 10 pixels in height around the text.
            Rectangle boxRect = new Rectangle(
                (int)(screenNameRect.X - 2), 
                (int)(screenNameRect.Y - 1), 
                (int)(screenNameRect.Width + 9), 
                (int)(screenNameRect.Height + 10));
            RoundedBox.PaintBackground(e.Graphics, boxRect, Color.LightGreen, Color.White, Color.DarkGreen, 1);
            e.Graphics.DrawString(alertScreen.ScreenName, LogNextScreen.screenNameFont, Brushes.Blue, screenNameRect);
        }

        /// <summary>
        /// Builds the screen from this line's text, which LogScreen parses for the name, ID and
        /// cursor, and then reads the tab-indented screen lines that follow. Returns the first line
        /// after the screen for the caller to handle next, or null at the end of the stream.
        /// </summary>
        public string ReadScreen(StreamReader sr)
        {
            //first line has screen name and options
            alertScreen = new LogScreen(false, timeStamp, text);

            return alertScreen.ReadLines(sr);
        }
        /// <summary>
        /// Splits the text on semicolons that are outside double quotes and trims each part, with
        /// the quotes kept in the parts. For example, a; "b;c" ;d gives a, "b;c" and d. A text with
        /// no semicolon gives one part, and the final add means the list is never empty.
        /// </summary>
        private List<string> GetTextParts(string text)
        {
            bool inQuote = false;
            List<string> parts = new List<string>();
            int start = 0;
            
            for (int i = 0; i < text.Length; i++)
            {
                if (inQuote)
                {
                    if (text[i] == '"')
                    {
                        inQuote = false;
                    }
                    continue;
                }
                else if (text[i] == '"')
                {
                    inQuote = true;
                    continue;
                }
                else if (text[i] == ';')
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            parts.Add(text.Substring(start, text.Length - start).Trim());
            return parts;
        }

        #region override properties

        public override bool HasBody
        {
            get
            {
                return true;
            }
        }
        public override string HeaderText
        {
            get
            {
                // Screen alerts show the screen ID info, stuck alerts show the text before "...",
                // and detail alerts show the base text, which a "Starting Screen" part may have
                // replaced.
                if (hasScreen) return alertScreen.ScreenIDInfo;
                if (stuckScreen) return this.headerText;
                return text;
            }
        }


        private string bodyText = null;
        public override string BodyText
        {
            get
            {
                if (stuckScreen)
                {
                    return bodyText;
                }
                // For detail and screen alerts, the body is built once and cached in bodyText,
                // with CRLF only between entries. A target of A and a source of B give "Waiting
                // For: A", then CRLF, then "Source/Stack Trace: B". Screen alerts have no details,
                // so their body is the empty string.
                if (bodyText == null)
                {
                    StringBuilder sb = new StringBuilder();
                    if (targetScreens != null)
                    {
                        sb.Append("Waiting For: " + targetScreens);
                    }
                    if (activeScreen != null)
                    {
                        CheckCR(sb);
                        sb.Append("Actual Screen: " + activeScreen);
                    }
                    if (alertSource != null)
                    {
                        CheckCR(sb);
                        sb.Append("Source/Stack Trace: " + alertSource);
                    }
                    bodyText = sb.ToString();
                }
                return bodyText;
            }
        }
        #endregion
        /// <summary>
        /// Adds a line break only when something has already been written, so the body never starts
        /// with a blank line.
        /// </summary>
        private void CheckCR(StringBuilder sb)
        {
            if (sb.Length > 0) sb.Append("\r\n");
        }
    }
}
