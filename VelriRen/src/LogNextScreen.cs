/*
 * Represents a NextScreen log entry: the keys sent, the screens before and after, any tester
 * Monitor data, and the row and column counts needed to draw them. ReadLines consumes the entry's
 * following lines. The NextLogNextScreen setter then hands this entry's after screen to the next
 * entry, whose SetPreScreen compares it against that entry's own before screen. DrawHeader and
 * DrawBody use the sizes, the layout and the name rectangles stored by CalculateHeaderSize,
 * CalculateBodySize and CalculateBoxSize, so those have to run first. showAfter selects which
 * screen the body shows; hovering a screen name or a text search flips it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;

namespace VelriRen
{
    public class LogNextScreen : LogLine
    {
        /// <summary>
        /// Ratio between the chosen font size and the width of one character.
        /// CalculateNewScreenSize multiplies by it to pick a font size and divides measured widths
        /// by it.
        /// </summary>
        protected const float fontFactor = 1.54f;
        private const float monitorIndent = 6;
        private const float headerGap = 5;
        private string misc;
        private string keys;
        /// <summary>
        /// The previous entry's after screen, kept only when its name matches beforeScreen; it is
        /// drawn in place of beforeScreen with the differences marked.
        /// </summary>
        private LogScreen preScreen;
        private LogScreen beforeScreen;
        private LogScreen afterScreen;
        /// <summary>
        /// Largest column and row counts over the before, after and pre screens; a maxRows of zero
        /// means there is no body to draw.
        /// </summary>
        int maxColumns;
        int maxRows;
        LogMonitor monitor;
        /// <summary>
        /// Runs of differing characters between preScreen and beforeScreen, each stored as [row,
        /// start column, length]; null until SetPreScreen finds matching names.
        /// </summary>
        List<int[]> changes;
        public static Font screenNameFont = new Font("Arial", 9, FontStyle.Bold);
        /// <summary>
        /// Shared cache of layouts keyed by display width, rows and columns, guarded by locking on
        /// the dictionary itself.
        /// </summary>
        private static Dictionary<string, ScreenSizeInfo> screenSizes = new Dictionary<string,ScreenSizeInfo>();
        private RectangleF beforeScreenRect;
        private RectangleF afterScreenRect;
        private SizeF keysScreenSize;
        private SizeF beforeScreenSize;
        private SizeF afterScreenSize;
        /// <summary>
        /// False shows the before (or pre) screen, true shows the after screen.
        /// </summary>
        private bool showAfter;
        private LogNextScreen m_nextLogNextScreen;

        /// <summary>
        /// Returns the cached layout for this width and these screen dimensions, or null when none
        /// has been computed yet.
        /// </summary>
        public static ScreenSizeInfo GetScreenSizeInfo(float width, int rows, int columns)
        {
            lock (screenSizes)
            {
                string key = ScreenSizeInfo.ScreenSizeKey(width, rows, columns);
                ScreenSizeInfo info;
                if (screenSizes.TryGetValue(key, out info))
                    return info;
            }
            return null;
        }

        /// <summary>
        /// Dictionary.Add throws if the key is already present, so callers look it up with
        /// GetScreenSizeInfo first.
        /// </summary>
        public static ScreenSizeInfo AddScreenSizeInfo(float width, int rows, int columns, float screenWidth, float screenHeight, SizeF charSize, float fontSize)
        {
            lock (screenSizes)
            {
                string key = ScreenSizeInfo.ScreenSizeKey(width, rows, columns);
                ScreenSizeInfo info = new ScreenSizeInfo(rows, columns, width, screenWidth, screenHeight, charSize, fontSize);
                screenSizes.Add(key, info);
                return info;
            }
        }

        /// <summary>
        /// Used for screen sizes that we haven't yet seen in logs and we need to figure out the screen size based upon the width and screen size
        /// </summary>
        public static ScreenSizeInfo CalculateNewScreenSize(Graphics g, float width, int maxRows, int maxColumns)
        {
            float screenWidth;
            float screenHeight;
            float charWidth;
            float charHeight;

            // Example: width 800 and 80 columns give 10 × 1.54 = 15.4, which rounds to font size
            // 15; 0.5 is the floor.
            float fontSize = (float)Math.Round(width / maxColumns * fontFactor);
            fontSize = Math.Max(fontSize, 0.5f);
            Font sizeFont = ScreenSizeInfo.GetFont(fontSize);
            charWidth = g.MeasureString("O", sizeFont).Width / fontFactor;
            // If the measured characters would overrun the width, the font is stepped down once by
            // 0.5 and measured again.
            if ((fontSize > 0.5f) && (Convert.ToInt32(charWidth * maxColumns) > width))
            {
                //for some reason the measurement is a little wrong if hug up against the edge, back off a 
                //smidge and get the correct value.
                fontSize -= 0.5f;
                sizeFont = ScreenSizeInfo.GetFont(fontSize);
                charWidth = g.MeasureString("O", sizeFont).Width / fontFactor;
            }
            // Adds 2 to the width and 10 to the height as margins around the character grid; for
            // example, 9 per character over 80 columns gives a width of 722.
            screenWidth = Convert.ToInt32(charWidth * maxColumns) + 2;
            charHeight = sizeFont.GetHeight();

            screenHeight = Convert.ToInt32(charHeight * maxRows) + 10;
            SizeF charSize = new SizeF(charWidth, charHeight);

            //we need our size to be based upon the displayed size and not the actual size rendered
            return LogNextScreen.AddScreenSizeInfo(width, maxRows, maxColumns, screenWidth, screenHeight, charSize, fontSize);
        }

        /// <summary>
        /// Links this entry to the following one. When this entry has an after screen, it also
        /// passes that screen to the next entry so it can be compared with that entry's before
        /// screen.
        /// </summary>
        public LogNextScreen NextLogNextScreen
        {
            set
            {
                this.m_nextLogNextScreen = value;
                if (this.afterScreen != null)
                {
                    this.m_nextLogNextScreen.SetPreScreen(this.afterScreen);
                }
            }
        }


        public LogNextScreen(DateTime timeStamp, int LogLevel, string type, string text)
            : base(LogTypeEnum.NextScreen,timeStamp,LogLevel,type,text)
        {
            // Drops the first five characters of the trimmed text; text shorter than five
            // characters makes Substring throw.
            clickable = true;
            keys = text.Trim().Substring(5);
            misc = "";
        }

        /// <summary>
        /// After the base check, a match in either screen also switches showAfter so that the
        /// matching screen is the one displayed. The before screen is checked first.
        /// </summary>
        public override bool ContainsText(String text)
        {
            if (base.ContainsText(text)) return true;
            if (beforeScreen != null && beforeScreen.ContainsText(text))
            {
                showAfter = false;
                return true;
            }
            if (afterScreen != null && afterScreen.ContainsText(text))
            {
                showAfter = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Records the before screen's name in the shared info, then prefers the Monitor's work
        /// item. Only when that is null is the response time checked against the delay limit. span
        /// is the time from this entry to its after screen, set in ReadLines.
        /// </summary>
        public override FVWorkItem GetWorkItem(LogInfo info)
        {
            FVWorkItem workItem = null;
            if (beforeScreen != null)
                info.activeScreen = beforeScreen.ScreenName;
            if (monitor != null)
            {
                workItem = monitor.GetWorkItem(info);
            }
            if (workItem == null && beforeScreen != null)
            {
                if (span.TotalMilliseconds>options.DelayFlagMilliseconds)
                {
                    return new FVWorkItem(ItemSourceEnum.LogHighResponseTime, this.timeStampString, info, "High Host Response Time", "The entry of screen " + beforeScreen.ScreenName + "took longer than "
                        + options.DelayFlagMilliseconds + " and should be investigated for possible missing screens in a NextScreen list or potential logic problems if the active screen timeout isn't increased");
                }
            }
            return workItem;
        }

        /// <summary>
        /// Hovering the name of the screen not currently shown switches to it and reports
        /// ShowScreenChange so the caller can repaint. Over the body, the tip comes from the screen
        /// DrawBody is showing: the after screen, else the pre screen, else the before screen.
        /// </summary>
        public override LogClickTypeEnum MouseOver(int X, int Y, out string tipText)
        {
            tipText = null;
            if (showAfter && this.beforeScreenRect.Contains(X, Y))
            {
                showAfter = false;
                tipText = null;
                return LogClickTypeEnum.ShowScreenChange;
            }
            if (!showAfter && this.afterScreenRect.Contains(X, Y))
            {
                showAfter = true;
                tipText = null;
                return LogClickTypeEnum.ShowScreenChange;
            }
            if (BodyRect.Contains(X,Y))
            {
                string desc = null;
                if (showAfter && afterScreen != null)
                    desc = afterScreen.GetCursorDesc(X,Y);
                else 
                {
                    if (preScreen != null)
                        desc = preScreen.GetCursorDesc(X,Y);
                    else if (beforeScreen != null)
                        desc = beforeScreen.GetCursorDesc(X,Y);
                }
                if (desc != null)
                {
                    tipText = desc;
                    return LogClickTypeEnum.OverScreen;
                }
            }
            return base.MouseOver(X,Y,out tipText);
        }

        public override void ClearCursorArtifacts()
        {
            if (preScreen != null)
                preScreen.ClearActiveCursor();
            if (beforeScreen != null)
                beforeScreen.ClearActiveCursor();
            if (afterScreen != null)
                afterScreen.ClearActiveCursor();
        }

        /// <summary>
        /// Acts only when preScreen has the same name as beforeScreen, so screens with different
        /// names are never compared. For each row it compares columns 0 to preScreen.columns - 1
        /// and records every run of differing characters. Example: ABCDEF against ABXYEF records
        /// [i, 2, 2]. A run reaching the last column gets the length columns - start. Both row
        /// strings must be at least preScreen.columns long.
        /// </summary>
        public void SetPreScreen(LogScreen preScreen)
        {
            if (beforeScreen != null && preScreen.ScreenName == beforeScreen.ScreenName)
            {
                this.preScreen = preScreen;
                this.maxColumns = Math.Max(this.maxColumns, preScreen.columns);
                this.maxRows = Math.Max(this.maxRows, preScreen.rows.Count);

                changes = new List<int[]>();
                // Only rows present in both screens are compared.
                int rows = Math.Min(preScreen.rows.Count, beforeScreen.rows.Count);

                for (int i = 0; i < rows; i++)
                {
                    int changedColumn = -1;
                    string preString = preScreen.rows[i];
                    string beforeString = beforeScreen.rows[i];
                    for (int j = 0; j < preScreen.columns; j++)
                    {
                        if (preString[j] != beforeString[j])
                        {
                            if (changedColumn == -1)
                                changedColumn = j;
                        }
                        else
                        {
                            if (changedColumn != -1)
                            {
                                AddChange(i, changedColumn, (j - changedColumn));
                                changedColumn = -1;
                            }
                        }
                    }
                    if (changedColumn != -1)
                        AddChange(i, changedColumn, (preScreen.columns - changedColumn));
                }
            }
        }

        private void AddChange(int row, int colStart, int length)
        {
            int[] nums = new int[3];
            nums[0] = row;
            nums[1] = colStart;
            nums[2] = length;
            changes.Add(nums);
        }

        private ScreenSizeInfo sizeInfo;
        private bool wrapBefore;
        private bool wrapAfter;

        /// <summary>
        /// Reuses a cached layout for this width and screen size. With no rows and no cached
        /// layout, it returns an empty size without computing one. The layout is kept in sizeInfo
        /// for DrawBody.
        /// </summary>
        public override SizeF CalculateBodySize(PaintEventArgs e, float width)
        {
            sizeInfo = GetScreenSizeInfo(width, maxRows, maxColumns);
            if (sizeInfo == null)
            {
                if (maxRows == 0)
                {
                    this.BodySize = new SizeF();
                    return this.BodySize;
                }
                sizeInfo = CalculateNewScreenSize(e.Graphics, width, maxRows, maxColumns);
            }

            this.BodySize = new SizeF(sizeInfo.screenWidth, sizeInfo.screenHeight);
            return this.BodySize;
        }

        /// <summary>
        /// Draws one of three views into a rectangle sized from sizeInfo: the after screen, or the
        /// pre screen with the changes against beforeScreen drawn over it, or beforeScreen alone.
        /// The Monitor side bar fills the space left of the body, and tester edits are drawn over
        /// the before view only.
        /// </summary>
        protected override void DrawBody(PaintEventArgs e)
        {
            RectangleF newBodyRect = new RectangleF(this.BodyRect.X, BodyRect.Y, sizeInfo.screenWidth, sizeInfo.screenHeight);
            if (showAfter && afterScreen != null)
            {
                afterScreen.DrawScreen(e, sizeInfo, newBodyRect);
                afterScreen.DrawCursor(e.Graphics);
            }
            else
            {
                if (beforeScreen != null)
                {
                    if (preScreen != null)
                    {
                        preScreen.DrawScreen(e, sizeInfo, newBodyRect);
                        // changes is non-null here because SetPreScreen creates it whenever it
                        // sets preScreen.
                        if (this.changes.Count > 0)
                            beforeScreen.DrawChanges(e, sizeInfo, changes, newBodyRect);
                        preScreen.DrawCursor(e.Graphics);
                    }
                    else
                    {
                        beforeScreen.DrawScreen(e, sizeInfo, newBodyRect);
                        beforeScreen.DrawCursor(e.Graphics);
                    }
                }
            }
            if (monitor != null)
            {
                // The side bar runs from x 6 to 6 short of the body's left edge; with BodyRect.X
                // at 200 it is 188 wide.
                RectangleF rect = new RectangleF(monitorIndent, this.BodyRect.Y, this.BodyRect.X - (2 * monitorIndent), newBodyRect.Height);
                monitor.DrawSideBar(e.Graphics, rect);
                if (!showAfter && monitor.userChanges != null && beforeScreen != null)
                    beforeScreen.DrawMonitorChanges(e, sizeInfo, monitor.userChanges, newBodyRect);
            }
        }

        /// <summary>
        /// Lays out the keys text and the two screen names. A name wraps onto a new line when it
        /// would not fit within width beside what precedes it, and wrapBefore and wrapAfter record
        /// this for CalculateBoxSize. Example: width 400, keys 300, before 80, after 90. Then 300 +
        /// 5 + 80 = 385 fits, but 385 + 5 + 90 = 480 does not, so only the after name wraps. The
        /// returned width is always the full width.
        /// </summary>
        public override SizeF CalculateHeaderSize(PaintEventArgs e, float width)
        {
            wrapAfter = wrapBefore = false;
            keysScreenSize = new SizeF(width, 200);
            keysScreenSize = e.Graphics.MeasureString(keys, options.HeaderFont, keysScreenSize);
            
            beforeScreenSize = new SizeF(width, 200);
            afterScreenSize = new SizeF(width, 200);
            if (beforeScreen != null)
            {
                beforeScreenSize = e.Graphics.MeasureString(beforeScreen.ScreenName, screenNameFont, beforeScreenSize);
            }
            else
                beforeScreenSize = new SizeF();
            if (afterScreen != null)
            {
                afterScreenSize = e.Graphics.MeasureString(afterScreen.ScreenName, screenNameFont, afterScreenSize);
            }
            else
                afterScreenSize = new SizeF();

            HeaderSize.Width = keysScreenSize.Width;
            HeaderSize.Height = keysScreenSize.Height;
            if ((HeaderSize.Width + headerGap + beforeScreenSize.Width) > width)
            {
                wrapBefore = true;
                HeaderSize.Height += beforeScreenSize.Height;
                HeaderSize.Width = Math.Max(HeaderSize.Width, beforeScreenSize.Width);
                if ((beforeScreenSize.Width + headerGap + afterScreenSize.Width) > width)
                {
                    wrapAfter = true;
                    HeaderSize.Height += afterScreenSize.Height;
                    HeaderSize.Width = Math.Max(HeaderSize.Width, afterScreenSize.Width);
                }
                else
                {
                    HeaderSize.Width = Math.Max(HeaderSize.Width, beforeScreenSize.Width + headerGap + afterScreenSize.Width);
                }
            }
            else
            {
                HeaderSize.Width += headerGap + beforeScreenSize.Width;
                HeaderSize.Height = Math.Max(HeaderSize.Height, beforeScreenSize.Height);
                if ((HeaderSize.Width + headerGap + afterScreenSize.Width) > width)
                {
                    wrapAfter = true;
                    HeaderSize.Height += afterScreenSize.Height;
                    HeaderSize.Width = Math.Max(HeaderSize.Width, afterScreenSize.Width);
                }
                else
                {
                    HeaderSize.Width += headerGap + afterScreenSize.Width;
                    HeaderSize.Height = Math.Max(HeaderSize.Height, afterScreenSize.Height);
                }
            }
            HeaderSize.Width = width;
            return HeaderSize;
        }

        /// <summary>
        /// The name of the screen currently shown gets a rounded green box, slightly larger than
        /// its text rectangle, before both names are drawn over it.
        /// </summary>
        protected override void DrawHeader(PaintEventArgs e)
        {
            e.Graphics.DrawString(keys, options.HeaderFont, Brushes.DarkBlue, HeaderRect);

            RectangleF rect=showAfter?afterScreenRect:beforeScreenRect;
            Rectangle boxRect = new Rectangle((int)(rect.X - 2), (int)(rect.Y - 1), (int)(rect.Width + 9), (int)(rect.Height + 10));
            RoundedBox.PaintBackground(e.Graphics, boxRect, Color.LightGreen, Color.White, Color.DarkGreen, 1);

            if (beforeScreen != null)
                e.Graphics.DrawString(beforeScreen.ScreenName, screenNameFont, Brushes.Blue, this.beforeScreenRect);
            if (afterScreen != null)
                e.Graphics.DrawString(afterScreen.ScreenName, screenNameFont, Brushes.Blue, this.afterScreenRect);
        }

        /// <summary>
        /// Lets the base class place the header and body, then right-aligns the screen name
        /// rectangles to the body's right edge using the wrap flags from CalculateHeaderSize.
        /// DrawHeader and MouseOver use these rectangles.
        /// </summary>
        public override SizeF CalculateBoxSize(PaintEventArgs e, float panelWidth, float boxTop, bool paint)
        {
            SizeF size = base.CalculateBoxSize(e, panelWidth, boxTop, false);
            if (!wrapBefore && !wrapAfter)
            {
                //put the screens up at the top
                afterScreenRect = new RectangleF(BodyRect.X + BodyRect.Width - afterScreenSize.Width, HeaderRect.Y, afterScreenSize.Width, afterScreenSize.Height);
                beforeScreenRect = new RectangleF(afterScreenRect.X - headerGap - beforeScreenSize.Width, HeaderRect.Y, beforeScreenSize.Width, beforeScreenSize.Height);
            }
            else
            {
                // When only the before name wraps, both names share the line below the keys.
                if (wrapBefore)
                {
                    beforeScreenRect = new RectangleF(BodyRect.X + BodyRect.Width - beforeScreenSize.Width, HeaderRect.Y + keysScreenSize.Height, beforeScreenSize.Width, beforeScreenSize.Height);
                    if (wrapAfter)
                    {
                        afterScreenRect = new RectangleF(BodyRect.X + BodyRect.Width - afterScreenSize.Width, beforeScreenRect.Y + beforeScreenSize.Height, afterScreenSize.Width, afterScreenSize.Height);
                    }
                    else
                    {
                        afterScreenRect = new RectangleF(BodyRect.X + BodyRect.Width - afterScreenSize.Width, beforeScreenRect.Y, afterScreenSize.Width, afterScreenSize.Height);
                        beforeScreenRect.X = afterScreenRect.X - headerGap - beforeScreenSize.Width;
                    }
                }
                else
                {
                    // Only the after name wraps, so the before name stays on the keys line and the
                    // after name goes below it.
                    beforeScreenRect = new RectangleF(BodyRect.X + BodyRect.Width - beforeScreenSize.Width, HeaderRect.Y, beforeScreenSize.Width, beforeScreenSize.Height);
                    afterScreenRect = new RectangleF(BodyRect.X + BodyRect.Width - afterScreenSize.Width, beforeScreenRect.Y + beforeScreenSize.Height, afterScreenSize.Width, afterScreenSize.Height);
                }
            }
            return size;
        }


        public override void PaintBox(PaintEventArgs e)
        {
            base.PaintBox(e);
        }

        /// <summary>
        /// maxRows stays zero when ReadLines found no Before screen.
        /// </summary>
        public override bool HasBody
        {
            get
            {
                return maxRows > 0;
            }
        }

        /// <summary>
        /// Reads the lines after the NextScreen line: an optional Monitor entry, then the Before
        /// screen, then Monitor or NextScreen lines up to an After line, whose screen it reads too.
        /// Returns the first line it did not consume, or null at end of stream, for the caller to
        /// parse next. A missing Before line leaves the entry without a body.
        /// </summary>
        public string ReadLines(StreamReader sr)
        {
            DateTime timeStamp = DateTime.MinValue;
            int logLevel;
            string type = "";
            string text = "";

            string nextLine = sr.ReadLine();
            if (nextLine == null)
                return nextLine;
            // An empty line or one not starting with a digit is not parsed and goes back to the
            // caller.
            if (nextLine.Length == 0 || !char.IsDigit(nextLine[0]))
                return nextLine;

            type=LogLine.ParseLogLine(nextLine, out timeStamp,out logLevel,out text);
            if (type == "Monitor")
            {
                monitor = new LogMonitor(timeStamp, text);
                // A FieldChanges Monitor owns the indented lines below it, and its ReadLines
                // already returns the next line; otherwise one more line is read.
                if (monitor.hasExtraLines)
                    nextLine = monitor.ReadLines(sr);
                else
                    nextLine = sr.ReadLine();
                type = LogLine.ParseLogLine(nextLine, out timeStamp, out logLevel, out text);
            }

            if (type != "Before")
                return nextLine;
            beforeScreen = new LogScreen(true, timeStamp, text);
            nextLine = beforeScreen.ReadLines(sr);
            maxColumns = beforeScreen.columns;
            maxRows = beforeScreen.rows.Count;
            // A Monitor line replaces any earlier monitor, and NextScreen lines are skipped. Any
            // other type ends the entry with no after screen. Setting nextLine to null asks for a
            // fresh line on the next pass.
            do
            {
                if (nextLine == null)
                    nextLine = sr.ReadLine();
                if (nextLine == null)
                    break;
                type = LogLine.ParseLogLine(nextLine, out timeStamp, out logLevel, out text);
                if (type == "Monitor")
                {
                    monitor = new LogMonitor(timeStamp, text);
                    if (monitor.hasExtraLines)
                        nextLine = monitor.ReadLines(sr);
                    else
                        nextLine = null;
                }
                else
                {
                    if (type == "After" || type == "NextScreen")
                        nextLine = null;
                    else
                        return nextLine;
                }
            } while (!sr.EndOfStream && type != "After" && type != "Before");
            // Reaching the end of the stream here leaves the entry without an after screen.
            if (sr.EndOfStream)
                return null;
            afterScreen = new LogScreen(false, timeStamp, text);
            nextLine = afterScreen.ReadLines(sr);
            // span is measured from the NextScreen line's timestamp, so it has to be taken before
            // that timestamp is replaced by the Monitor's below.
            span = afterScreen.timeStamp - this.timeStamp;
            maxColumns = Math.Max(maxColumns, afterScreen.columns);
            maxRows = Math.Max(maxRows, afterScreen.rows.Count);

            if (monitor != null)
                this.timeStamp = monitor.timeStamp;

            return nextLine;
        }

    }
}
