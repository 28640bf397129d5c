/*
 * Reads a text log into a list of LogLine records and lays out and paints each record as a box
 * with span, type, header and body columns. ParseLogFile reads the file line by line and splits
 * each header line with ParseLogLine. It then picks a subclass by the type word. Records that own
 * continuation lines consume them from the shared reader and hand back the next header line. The
 * static activeOptions set by ParseLogFile is copied into every record built afterwards. Painting
 * code calls CalculateBoxSize to place the rectangles, and PaintBox draws them, either directly or
 * through CalculateBoxSize.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace VelriRen
{
    public class LogLine
    {
        /// <summary>
        /// Holds the continuation lines gathered by ReadExtraLines. Once it is set, even to an
        /// empty string, the record counts as having a body.
        /// </summary>
        protected string extraLines;
        public int LogLevel;
        public string type;
        public string text;

        /// <summary>
        /// The sizes and rectangles below are filled by the Calculate methods during layout and
        /// read by the Draw methods, so painting depends on layout having run first.
        /// </summary>
        public System.Drawing.SizeF BoxSize;
        public System.Drawing.SizeF BodySize;
        public System.Drawing.SizeF TypeSize;
        public System.Drawing.SizeF SpanSize;
        public System.Drawing.SizeF HeaderSize;

        public System.Drawing.Rectangle BoxRect;
        public System.Drawing.RectangleF TypeRect;
        public System.Drawing.RectangleF HeaderRect;
        public System.Drawing.RectangleF BodyRect;
        public System.Drawing.RectangleF SpanRect;

        /// <summary>
        /// Set once type and span text have been measured, so later layouts reuse TypeSize and
        /// SpanSize whatever width they pass.
        /// </summary>
        protected bool typeCalculated;

        protected LogViewerOptions options;
        private const string sampleLog = @"C:\Program Files\Privitec\Viewer\Studio\WSTests\ClientSupport_EnterAccount\Logs\Users_10_17_2008_15_35_39_550.log";

        /// <summary>
        /// Builds one LogInfo for the file and gives it to every line's virtual GetWorkItem. Only
        /// the non-null results are kept, so a list of plain lines gives an empty list.
        /// </summary>
        public static List<FVWorkItem> FindWorkItems(string logFileName, List<LogLine> lines)
        {
            List<FVWorkItem> workItems = new List<FVWorkItem>();

            LogInfo logInfo = new LogInfo(logFileName);

            FVWorkItem wi;
            foreach (LogLine line in lines)
            {
                wi = line.GetWorkItem(logInfo);

                if (null != wi)
                {
                    workItems.Add(wi);
                }
            }

            return workItems;
        }

        /// <summary>
        /// Reads fixed offsets: the first 12 characters as an HH:mm:ss:fff time, one digit at index
        /// 14 as the level, and from index 17 a type word ending at the first space. The rest,
        /// trimmed, is the text. The time has no date, so its date part comes from the current day.
        /// An unparsable time becomes DateTime.MinValue, but a bad level digit or a line too short
        /// throws.
        /// </summary>
        public static string ParseLogLine(string inLine, out DateTime timeStamp, out int LogLevel, out string text)
        {
            //INDEX  1         2         3         4
            //    12345678901234567890123456789012 
            //"16:54:52:618:4:WSTask Enter Usernam"

            if (!DateTime.TryParseExact(inLine.Substring(0, 12), "HH:mm:ss:fff", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.None, out timeStamp))
            {
                timeStamp = DateTime.MinValue;
            }
            LogLevel = int.Parse(inLine.Substring(14, 1));

            string remainder = inLine.Substring(17);

            string[] parts = remainder.Split(' ');
            string logType = parts[0];

            text = inLine.Substring(17 + logType.Length + 1).Trim();

            return logType;
        }

        public static List<LogLine> ParseLogFile(string fileName, LogViewerOptions options)
        {
            return ParseLogFile(fileName, options, false);
        }

        public static LogViewerOptions activeOptions;
        /// <summary>
        /// Sets the static options first because every record constructor copies them. A null file
        /// name falls back to the built-in sample log path. SystemException failures either
        /// propagate when pushExceptions is true, or show a message box and return null. The reader
        /// is closed in either case.
        /// </summary>
        public static List<LogLine> ParseLogFile(string fileName, LogViewerOptions options, bool pushExceptions)
        {
            activeOptions = options;
            
            List<LogLine> lines = new List<LogLine>();

            StreamReader sr = null;

            try
            {
                //Open the File
                if (null == fileName)
                {
                    fileName = sampleLog;
                }

                sr = new StreamReader(fileName);

                //keep reading until we reach the end
                bool needNewLine = true;
                DateTime timeStamp;
                int LogLevel;
                string text;
                string logType;
                string inLine = "";
                LogLine currentInfoLine = null;
                LogState currentStateInfoLine = null;
                LogNextScreen currentScreen = null;
                LogLine info;
                LogCodePoint cp;
                LogNextScreen ns;
                LogWSExcpt wx;
                LogAlert aa;
                LogState state;
                while (!sr.EndOfStream)
                {
                    if (needNewLine)
                    {
                        inLine = sr.ReadLine();
                    }
                    needNewLine = true;

                    //skip blank lines
                    if (0 == inLine.Length)
                    {
                        continue;
                    }

                    // A line not starting with a digit is a continuation. With no record yet it is
                    // dropped. Otherwise the current record absorbs it and the following
                    // continuation lines, and the returned header is parsed in this same pass.
                    // Null means the file ended.
                    if (!char.IsDigit(inLine[0]))
                    {
                        if (null == currentInfoLine)
                        {
                            continue;
                        }

                        inLine = currentInfoLine.ReadExtraLines(sr);

                        if (null == inLine)
                        {
                            break;
                        }
                    }

                    logType = ParseLogLine(inLine, out timeStamp, out LogLevel, out text);

                    // Each record's span is the time from its own stamp to the next header's
                    // stamp, so the last record in the file keeps a zero span.
                    if (null != currentInfoLine)
                    {
                        currentInfoLine.NextLineTimeStamp = timeStamp;
                    }

                    LogTypeEnum typeEnum = LogTypeEnum.SimpleInfo;

                    switch (logType)
                    {
                        // Subclass cases add their record and then continue, which skips the plain
                        // LogLine creation below the switch.
                        case "CodePoint":
                            cp = new LogCodePoint(timeStamp, LogLevel, logType, text);
                            currentInfoLine = cp;
                            lines.Add(cp);

                            // The returned line is the next header, or null at end of file, where
                            // the loop condition then stops.
                            inLine = cp.ReadLines(sr);
                            needNewLine = false;

                            continue;
                        //"14:55:04:321:4:NextScreen Username"
                        case "NextScreen":
                            ns = new LogNextScreen(timeStamp, LogLevel, logType, text);

                            lines.Add(ns);

                            inLine = ns.ReadLines(sr);
                            // Links the previous NextScreen record to this one, chaining screens
                            // in file order.
                            if (null != currentScreen)
                            {
                                currentScreen.NextLogNextScreen = ns;
                            }

                            currentInfoLine = currentScreen = ns;
                            needNewLine = false;

                            continue;
                        case "TaskExcpt":
                        case "NewSession":
                        case "WSExcpt":
                            wx = new LogWSExcpt(timeStamp, LogLevel, logType, text);

                            lines.Add(wx);

                            // Only records that report a screen read more lines. Otherwise the
                            // next header is read normally.
                            if (wx.hasScreen)
                            {
                                inLine = wx.ReadScreen(sr);
                                needNewLine = false;
                            }

                            currentInfoLine = wx;

                            continue;

                        case "AdminAlert2":
                        case "AdminAlert":
                            aa = new LogAlert(timeStamp, LogLevel, logType, text);
                            lines.Add(aa);

                            if (aa.hasScreen)
                            {
                                inLine = aa.ReadScreen(sr);
                                needNewLine = false;
                            }

                            currentInfoLine = aa;

                            continue;

                        case "WSTask":
                        case "TaskStart":
                            info = new LogTaskStart(timeStamp, LogLevel, logType, text);

                            currentInfoLine = info;
                            lines.Add(info);

                            inLine = ((LogTaskStart)info).ReadLines(sr);
                            needNewLine = false;

                            continue;

                        case "Execute":
                            state = new LogState(timeStamp, LogLevel, logType, text);

                            // The previous Execute record gets a span up to this Execute. That
                            // replaces the next-line span set above, so Execute spans run from one
                            // Execute to the next.
                            if (null != currentStateInfoLine)
                            {
                                currentStateInfoLine.NextLineTimeStamp = timeStamp;
                            }

                            currentInfoLine = currentStateInfoLine = state;

                            lines.Add(state);

                            continue;
                        // Navigation and any unknown type fall through to a plain LogLine. Only
                        // Navigation gets its own enum value; the rest stay SimpleInfo.
                        case "Navigation":
                            typeEnum = LogTypeEnum.Navigation;
                            break;
                    }

                    currentInfoLine = new LogLine(typeEnum, timeStamp, LogLevel, logType, text);

                    lines.Add(currentInfoLine);
                }
            }
            catch (SystemException e)
            {
                if (pushExceptions)
                {
                    throw e;
                }
                System.Windows.Forms.MessageBox.Show("Sorry, an exception occured while parsing the file \"" + fileName + "\" after collecting " + lines.Count.ToString() + " information blocks--graphical view is not possible for this file...(" + e.ToString() +")", "Log File Parsing Exception");
                return null;
            }
            finally
            {
                if (null != sr)
                sr.Close();
    
            }
            return lines;


        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily")]
        private const float intervalIndent = 45;

        /// <summary>
        /// Copies the static activeOptions, so a record built before any ParseLogFile call gets
        /// whatever that field holds at the time.
        /// </summary>
        public LogLine(LogTypeEnum logType, DateTime timeStamp, int LogLevel, string type, string text)
        {
            options = activeOptions;
            this.logType = logType;
            this.timeStamp = timeStamp;
            this.LogLevel = LogLevel;
            this.type = type;
            this.text = text;
        }

        public LogTypeEnum logType;
        public DateTime timeStamp;
        public TimeSpan span;

        public string timeStampString
        {
            get
            {
                return timeStamp.ToString("HH:mm:ss:fff");
            }
        }

        public bool clickable;

        public string spanText
        {
            get
            {
                // Shows the Seconds and Milliseconds components, e.g. a span of 1.250 s gives
                // "1.250" and 0.250 s gives "250".
                return ((span.Seconds > 0) ? span.Seconds + "." : "") + span.Milliseconds.ToString();
            }
        }

        protected virtual System.Drawing.Font HeaderFont
        {
            get
            {
                return options.HeaderFont;
            }
        }
        protected virtual System.Drawing.SolidBrush HeaderBrush
        {

            get
            {
                // Any type containing "except" in any case gets a red header. The same brush also
                // draws the type column.
                if (type.ToLower().Contains("except"))
                    return (System.Drawing.SolidBrush)System.Drawing.Brushes.Red;
                return options.HeaderBrush;
            }
        }

        protected virtual System.Drawing.Font BodyFont
        {
            get
            {
                return options.BodyFont;
            }
        }
        protected virtual System.Drawing.SolidBrush BodyBrush
        {
            get
            {
                return options.BodyBrush;
            }
        }
        protected virtual System.Drawing.Color HeaderColor
        {
            get
            {
                return options.HeaderFontColor;
            }
        }
        protected virtual System.Drawing.Color BodyColor
        {
            get
            {
                return options.BodyFontColor;
            }
        }

        protected virtual float topBoxPadding { get { return 8; } }
        protected virtual float topBoxMargin { get { return 4; } }

        protected virtual float bottomBoxPadding { get { return 8; } }
        protected virtual float bottomBoxMargin { get { return 4; } }

        public virtual bool HasBody
        {
            get
            {
                // True only after ReadExtraLines has run for this record. Subclasses such as
                // LogCodePoint override it.
                return extraLines != null;
            }
        }

        public string ClipCopyText
        {
            get
            {
                // Combines time, type, header and body with CRLF breaks. ContainsText searches
                // this same text.
                return timeStampString + ":" + type + "\r\n" + HeaderText + "\r\n" + BodyText;
            }
        }

        public virtual string HeaderText
        {
            get
            {
                return text;
            }
        }

        public virtual string BodyText
        {
            get
            {
                if (null != extraLines)
                    return extraLines;

                return "";
            }
        }

        public DateTime NextLineTimeStamp
        {
            set
            {
                // Setting the time of a later line stores the gap; reading it is done through span
                // and spanText.
                span = value - timeStamp;
            }
        }

        /// <summary>
        /// Only the record text is lowercased, so callers must pass search text in lowercase to get
        /// a match.
        /// </summary>
        public virtual bool ContainsText(string text)
        {
            return ClipCopyText.ToLower().Contains(text);
        }

        public virtual FVWorkItem GetWorkItem(LogInfo info)
        {
            return null;
        }

        public virtual void ClearCursorArtifacts()
        {
        }
        public virtual System.Drawing.SizeF CalculateBodySize(System.Windows.Forms.PaintEventArgs e, float width)
        {
            // A record without a body still reports the width, with zero height, so layout can add
            // nothing for it.
            if (!HasBody)
                return this.BodySize = new System.Drawing.SizeF(width, 0);

            // The 1000 height is the layout limit for MeasureString: text wraps at the width and
            // is measured up to that height.
            this.BodySize = new System.Drawing.SizeF(width, 1000f);

            this.BodySize = e.Graphics.MeasureString(BodyText, BodyFont, this.BodySize);

            return BodySize;
        }

        public virtual System.Drawing.SizeF CalculateHeaderSize(System.Windows.Forms.PaintEventArgs e, float width)
        {
            this.HeaderSize = new System.Drawing.SizeF(width, 1000f);
            this.HeaderSize = e.Graphics.MeasureString(HeaderText, HeaderFont, this.HeaderSize);

            return HeaderSize;
        }

        public virtual System.Drawing.SizeF CalculateTypeSize(System.Windows.Forms.PaintEventArgs e, float width)
        {
            if (typeCalculated)
            {
                return TypeSize;
            }

            this.TypeSize = new System.Drawing.SizeF(width, 1000f);
            this.TypeSize = e.Graphics.MeasureString(type, HeaderFont, this.TypeSize);

            this.SpanSize = new System.Drawing.SizeF(width, 1000f);
            this.SpanSize = e.Graphics.MeasureString(spanText, BodyFont, this.SpanSize);

            typeCalculated = true;

            return TypeSize;
        }

        /// <summary>
        /// Works down from boxTop: 8 padding plus 4 margin, the header row, an optional body with 5
        /// extra spacing, then 4 plus 8 at the bottom. Columns start at activeColumnGap and each
        /// one begins a gap after the previous one ends. With gap 5, span 40 and type 80, the span
        /// is at x 5, the type at 50 and the header at 135, with width panelWidth minus 135.
        /// Returns the box size, whose height is the vertical space the box takes.
        /// </summary>
        public virtual System.Drawing.SizeF CalculateBoxSize(System.Windows.Forms.PaintEventArgs e, float panelWidth, float boxTop, bool paint)
        {
            //Working around the box and moving down

            float currentTop = boxTop + topBoxPadding + topBoxMargin; //top padding and margin padding

            this.CalculateTypeSize(e, panelWidth);

            this.SpanRect = new System.Drawing.RectangleF(options.activeColumnGap, currentTop, options.activeSpanWidth, this.TypeSize.Height);
            this.TypeRect = new System.Drawing.RectangleF(options.activeColumnGap + this.SpanRect.X + this.SpanRect.Width, currentTop, options.activeTypeWidth, this.TypeSize.Height);
            this.CalculateHeaderSize(e, panelWidth - (options.activeColumnGap + this.TypeRect.X + this.TypeRect.Width));
            this.HeaderRect = new System.Drawing.RectangleF(options.activeColumnGap + this.TypeRect.X + this.TypeRect.Width, currentTop, this.HeaderSize.Width, this.HeaderSize.Height);

            // The row is as tall as the taller of the type and the wrapped header.
            currentTop += Math.Max(this.TypeSize.Height, this.HeaderSize.Height);

            if (HasBody)
            {
                currentTop += 5f; //content padding

                // The body is indented one gap past the header's left edge and fills the remaining
                // width, less one gap.
                this.CalculateBodySize(e, panelWidth - this.HeaderRect.X - options.activeColumnGap);
                this.BodyRect = new System.Drawing.RectangleF(this.HeaderRect.X + options.activeColumnGap, currentTop, this.BodySize.Width, this.BodySize.Height);

                currentTop += this.BodySize.Height;
            }

            currentTop += bottomBoxMargin + bottomBoxPadding; //margin padding and top padding

            this.BoxSize = new System.Drawing.SizeF(panelWidth - options.activeColumnGap, currentTop - boxTop);

            // BoxRect truncates the float layout to whole pixels.
            this.BoxRect = new System.Drawing.Rectangle((int)options.activeColumnGap, (int)boxTop, (int)this.BoxSize.Width, (int)(currentTop - boxTop));


            // With paint false only the geometry is updated, which supports layout passes or hit
            // testing without drawing.
            if (paint)
            {
                this.PaintBox(e);
            }

            this.BoxSize.Height = currentTop - boxTop;
            return this.BoxSize;
        }

        protected virtual void DrawHeader(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.DrawString(HeaderText, HeaderFont, HeaderBrush, HeaderRect);
        }

        protected virtual void DrawBody(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.DrawString(this.BodyText, this.BodyFont, this.BodyBrush, this.BodyRect);
        }

        protected virtual void DrawType(System.Windows.Forms.PaintEventArgs e)
        {
            e.Graphics.DrawString(type, HeaderFont, HeaderBrush, TypeRect);
        }
        /// <summary>
        /// Draws the span, type, header and then the body, using the rectangles from the last
        /// CalculateBoxSize call.
        /// </summary>
        public virtual void PaintBox(System.Windows.Forms.PaintEventArgs e)
        {
            DrawSpan(e);
            DrawType(e);
            DrawHeader(e);

            if (HasBody)
            {
                DrawBody(e);
            }
        }

        /// <summary>
        /// Only the span column produces a tooltip, showing the full time stamp. The base class
        /// reports every other point as None.
        /// </summary>
        public virtual LogClickTypeEnum MouseOver(int X, int Y, out string tipText)
        {
            tipText = null;
            if (SpanRect.Contains(X, Y))
            {
                tipText = timeStampString;
                return LogClickTypeEnum.OverSpan;
            }
            return LogClickTypeEnum.None;
        }

        private static System.Drawing.StringFormat spanFormat;

        /// <summary>
        /// The span text is right-aligned inside its rectangle.
        /// </summary>
        static LogLine()
        {

            LogLine.spanFormat = new System.Drawing.StringFormat();
            LogLine.spanFormat.Alignment = System.Drawing.StringAlignment.Far;
        }

        /// <summary>
        /// Thresholds are tested from largest to smallest, so the first one exceeded sets the
        /// colour. For example, with flag 1000 and warn 500, a 700 ms span is orange with dark blue
        /// text. A span at or below every threshold is green with white text.
        /// </summary>
        protected virtual System.Drawing.Brush GetSpanBrush(out System.Drawing.Brush textBrush)
        {
            if (span.TotalMilliseconds > options.DelayFlagMilliseconds)
            {
                textBrush = System.Drawing.Brushes.Black;
                return System.Drawing.Brushes.Red;
            }

            if (span.TotalMilliseconds > options.DelayWarnMilliseconds)
            {
                textBrush = System.Drawing.Brushes.DarkBlue;
                return System.Drawing.Brushes.Orange;
            }

            if (span.TotalMilliseconds > options.DelayInfoMilliseconds)
            {
                textBrush = System.Drawing.Brushes.DarkBlue;
                return System.Drawing.Brushes.GreenYellow;
            }
                
            textBrush = System.Drawing.Brushes.White;
            return System.Drawing.Brushes.Green;
        }

        protected virtual void DrawSpan(System.Windows.Forms.PaintEventArgs e)
        {
            System.Drawing.Brush textBrush;
            System.Drawing.Brush brush = GetSpanBrush(out textBrush);

            e.Graphics.FillRectangle(brush, SpanRect);
            e.Graphics.DrawString(this.spanText, this.BodyFont, textBrush, SpanRect, spanFormat);
        }

        /// <summary>
        /// Joins trimmed non-blank lines with "\n" until a line starting with a digit, which it
        /// returns as the next header. At end of stream it returns null. Unlike
        /// LogCodePoint.ReadLines, indentation is not required here.
        /// </summary>
        public string ReadExtraLines(System.IO.StreamReader sr)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();

                if (line.Trim() == "")
                    continue;

                if (char.IsDigit(line[0]))
                {
                    //end of this block
                    this.extraLines = sb.ToString();
                    return line;
                }

                string trimLine = line.Trim();                

                if (sb.Length > 0)
                    sb.Append("\n");

                sb.Append(trimLine);
            }

            this.extraLines = sb.ToString();
            return null;
        }
    }
}
