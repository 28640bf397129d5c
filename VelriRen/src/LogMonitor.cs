/*
 * Parses the tester's Monitor entries in a log into accept or reject status, comments, entered
 * keys, a key override and per-field edits. It then turns them into work items and draws them as a
 * side bar. CheckText splits a Monitor line's text. When that text starts with FieldChanges,
 * ReadLines then takes the tab-indented edit lines and any further Monitor lines that follow, and
 * hands back the first line it does not own. GetWorkItem and DrawSideBar both read the parsed
 * fields. The edit summary from GetBodyText is cached after its first use, so all parsing has to
 * finish before either is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;

namespace VelriRen
{
    public class LogMonitor
    {
        /// <summary>
        /// Taken from the static LogLine.activeOptions when this object is created, so it reflects
        /// whichever options were active at that moment.
        /// </summary>
        private LogViewerOptions options;
        public SizeF size;
        private SizeF headerSize;
        private SizeF bodySize;
        public DateTime timeStamp;
        public string text;
        public bool hasExtraLines;
        public bool accepted;
        public string keyOverride;
        public string comment;
        public string VTKeys;
        public string status;
        /// <summary>
        /// Null until ReadLines meets the first tab-indented edit line; a non-null list is enough
        /// to make HasUserChanges true.
        /// </summary>
        public List<MonitorChange> userChanges;
        /// <summary>
        /// Cache for GetBodyText, filled on its first call.
        /// </summary>
        private string bodyText;

        protected string timeStampString { get { return timeStamp.ToString("HH:mm:ss:fff"); } }

        /// <summary>
        /// True when any field edits were read or a key override was parsed. It selects the blue
        /// header, the change summary in the side bar and the changes work item.
        /// </summary>
        public bool HasUserChanges
        {
            get
            {
                return userChanges != null || this.keyOverride != null;
            }
        }

        /// <summary>
        /// Rejection takes precedence over changes, the same order GetWorkItem uses.
        /// </summary>
        private string HeaderText
        {
            get
            {
                if (!accepted)
                    return "Monitor: REJECTED";
                if (HasUserChanges)
                    return "Monitor: Accepted\r\n(Changes!)";
                return "Monitor: Accepted";
            }
        }
        
        private Brush HeaderBrush
        {
            get
            {
                if (!accepted)
                    return Brushes.Red;
                if (HasUserChanges)
                    return Brushes.Blue;
                return Brushes.DarkBlue;
            }
        }

        public LogMonitor(DateTime timeStamp, string text)
        {
            this.timeStamp=timeStamp;
            this.text = text;
            options = LogLine.activeOptions;
            CheckText(text);
        }

        /// <summary>
        /// Cuts the text at the KeyOverride=, Comment= and Keys: markers, working from the end
        /// backwards, so each earlier value stops where the next marker begins. Indices are found
        /// on the uncut text, so this works when the markers present appear in the order status=,
        /// Keys:, Comment=, KeyOverride=. Example: "Accepted status=OK Keys: Enter Comment=fine,
        /// KeyOverride=PF3" gives keyOverride "PF3", comment "fine", VTKeys "Enter" and status "OK
        /// " (status is not trimmed).
        /// </summary>
        private void CheckText(string text)
        {
            // A FieldChanges line only announces the edit block, so accepted and the other fields
            // stay unset until a later Monitor line is passed in.
            hasExtraLines = text.StartsWith("FieldChanges");
            if (hasExtraLines)
                return;
            // Anything not starting with Accepted, including empty text, counts as a rejection.
            accepted = text.StartsWith("Accepted");
            int keys = text.IndexOf("Keys:");
            int stat = text.IndexOf("status=");
            int comment = text.IndexOf("Comment=");
            int keyOver = text.IndexOf("KeyOverride=");
            if (keyOver != -1)
            {
                // The offsets 12, 8, 5 and 7 used here and below are the lengths of the marker
                // strings, so each Substring starts just after its marker.
                keyOverride = text.Substring(keyOver + 12);
                text = text.Substring(0, keyOver);
            }

            if (comment != -1)
            {
                this.comment = text.Substring(comment + 8).Trim();
                if (this.comment.EndsWith(","))
                    this.comment = this.comment.Substring(0, this.comment.Length - 1);
                text = text.Substring(0, comment);
            }
            if (keys != -1)
            {
                VTKeys = text.Substring(keys + 5).Trim();
                // An empty key list is stored as null so DrawSideBar skips the VTKeys box.
                if (string.IsNullOrEmpty(VTKeys))
                    VTKeys = null;
                text = text.Substring(0, keys);
            }
            if (stat != -1)
            {
                status = text.Substring(stat + 7); 
            }
        }

        /// <summary>
        /// Returns at most one item, chosen in the order rejection, then user changes, then a bare
        /// comment. An accepted entry with none of these yields null. The timestamp is formatted as
        /// HH:mm:ss:fff.
        /// </summary>
        public FVWorkItem GetWorkItem(LogInfo info)
        {
            if(!accepted)
            {
                return new FVWorkItem(ItemSourceEnum.LogMonitorReject, this.timeStampString,info, "Tester Rejected a Screen Transition", (this.comment==null)?"No comment":"Comment="+this.comment);
            }

            if(HasUserChanges)
            {
                return new FVWorkItem(ItemSourceEnum.LogMonitorChanges, this.timeStampString,info, "Tester made some changes to the screen before accepting", "Changes="+GetBodyText()+((this.comment == null) ? "\r\nNo comment" : "\r\nComment=" + this.comment));
            }
            if(!string.IsNullOrEmpty(comment))
            {
                return new FVWorkItem(ItemSourceEnum.LogMonitorComment, this.timeStampString, info, "Tester entered comments regarding a screen transition", "Comment=" + this.comment);
            }
            return null;
        }

        /// <summary>
        /// Stacks the header, the change summary, a boxed key list and a boxed comment from top to
        /// bottom inside rect. Every height is measured with rect.Width as the wrap width and a cap
        /// of 500 or 1000.
        /// </summary>
        public void DrawSideBar(Graphics g, RectangleF rect)
        {
            headerSize = new SizeF(rect.Width, 500);
            headerSize = g.MeasureString(HeaderText, options.HeaderFont, headerSize);
            RectangleF headerRect = new RectangleF(rect.X, rect.Y, headerSize.Width, headerSize.Height);
            g.DrawString(HeaderText,options.HeaderFont,HeaderBrush,headerRect);
            RectangleF bodyRect;
            // Without changes the body has zero height, so the next block starts right under the
            // header.
            if (HasUserChanges)
            {
                bodySize = new SizeF(rect.Width, 1000);
                bodySize = g.MeasureString(GetBodyText(), options.BodyFont, bodySize);
                bodyRect = new RectangleF(rect.X, headerRect.Y + headerRect.Height+4, bodySize.Width, bodySize.Height);
                g.DrawString(GetBodyText(), options.BodyFont, Brushes.DarkBlue, bodyRect);
            }
            else
                bodyRect=new RectangleF(rect.X, headerRect.Y + headerRect.Height, headerSize.Width, 0);
            // Vertical room taken by the keys block, so the comment block lands below it.
            float extraVertSpace=0;
            if (VTKeys != null)
            {
                SizeF size2 = new SizeF(rect.Width, 1000);
                size2 = g.MeasureString(VTKeys, options.BodyFont, size2);
                // Each boxed block has its label 4 below what precedes it and its box 20 below,
                // and the box spans the full width of rect.
                g.DrawString("VTKeys:", options.BodyFont, Brushes.Blue, rect.X + 2, bodyRect.Y + bodyRect.Height + 4);
                RectangleF keysRect = new RectangleF(rect.X, bodyRect.Y + bodyRect.Height + 20, size2.Width, size2.Height);
                Rectangle boxRect = new Rectangle((int)(keysRect.X - 1), (int)(keysRect.Y), (int)rect.Width, (int)(keysRect.Height + 2));
                g.DrawRectangle(Pens.Black, boxRect);
                g.DrawString(VTKeys, options.BodyFont, Brushes.Black, keysRect);
                // Example: a keys box 30 high gives 50 here, which puts the comment label 54 below
                // the body and 4 below the bottom of the keys box.
                extraVertSpace = boxRect.Height + 20;
            }
            if (this.comment != null)
            {
                SizeF size2 = new SizeF(rect.Width, 1000);
                size2 = g.MeasureString(comment, options.BodyFont, size2);
                g.DrawString("Comments:", options.BodyFont, Brushes.Blue, rect.X + 2, bodyRect.Y + bodyRect.Height + extraVertSpace + 4);
                RectangleF labelRect = new RectangleF(rect.X, bodyRect.Y + bodyRect.Height + extraVertSpace + 20, size2.Width, size2.Height);
                Rectangle boxRect = new Rectangle((int)(labelRect.X - 1), (int)(labelRect.Y), (int)rect.Width, (int)(labelRect.Height + 2));
                g.DrawRectangle(Pens.Black,boxRect);
                g.DrawString(comment, options.BodyFont, Brushes.Black, labelRect);
            }
        }

        /// <summary>
        /// Builds the text once and caches it: an AID= line for a key override, then one line per
        /// edit as row,column,length=text, with row and column raised by one. Example: a change at
        /// row 0, column 4, length 10 with text ABC gives 1,5,10=ABC. Edits added after the first
        /// call are not reflected.
        /// </summary>
        private string  GetBodyText()
        {
            if (bodyText == null)
            {
                int x;
                int y;
                StringBuilder builder = new StringBuilder();
                if (this.keyOverride != null)
                    builder.Append("AID="+this.keyOverride);
                if (this.userChanges != null)
                {
                    foreach (MonitorChange change in this.userChanges)
                    {
                        x = change.row + 1;
                        y = change.column + 1;
                        // Separators go only between entries, so no line break leads or trails.
                        if (builder.Length > 0) builder.Append("\r\n");
                        builder.Append(x.ToString() + "," + y.ToString() + "," + change.length.ToString() + "=" + change.text);
                    }
                }
                bodyText = builder.ToString();
            }
            return bodyText;
        }

        /// <summary>
        /// Consumes the block that follows a FieldChanges Monitor line. Returns the first line that
        /// belongs to something else, or null at end of stream, so the caller can go on parsing
        /// from it.
        /// </summary>
        public string ReadLines(StreamReader sr)
        {
            string line;
            DateTime timeStamp;
            int logLevel;
            string type;
            string text;
            while (!sr.EndOfStream)
            {
                line = sr.ReadLine();
                // Tab-indented lines are field edits in the form "row,col,len=text". An untabbed
                // line ends the block unless it is another Monitor line. Empty lines are skipped.
                if (line.Length == 0)
                    continue;
                if (!line.StartsWith("\t"))
                {
                    if (!char.IsDigit(line[0]))
                        return line;
                    // Later Monitor lines update this same object, so they set accepted, the
                    // comment and the keys for the edits already collected.
                    type = LogLine.ParseLogLine(line, out timeStamp, out logLevel, out text);
                    if (type != "Monitor")
                        return line;
                    this.timeStamp = timeStamp;
                    CheckText(text);
                    this.text = text;
                }
                else
                {
                    if (this.userChanges == null)
                        userChanges = new List<MonitorChange>();
                    string[] parts;
                    string[] xy;
                    // Splitting into at most two parts keeps any '=' inside the edited text.
                    // Example: a tab followed by 3,10,5=A=B gives row 3, column 10, length 5 and
                    // text A=B. Non-numeric coordinates make int.Parse throw.
                    parts = line.Trim().Split(new char[] { '=' }, 2);
                    xy = parts[0].Split(',');
                    userChanges.Add(new MonitorChange(int.Parse(xy[0]), int.Parse(xy[1]), int.Parse(xy[2]), parts[1]));
                }
            }
            return null;
        }
    }

    /// <summary>
    /// One field edit read from a tab-indented line; row and column hold the numbers as read, and
    /// GetBodyText adds one to each for display.
    /// </summary>
    public class MonitorChange
    {
        public int row;
        public int column;
        public int length;
        public string text;
        public MonitorChange(int row, int column, int length, string text)
        {
            this.row = row;
            this.column = column;
            this.length = length;
            this.text = text;
        }
    }
}
