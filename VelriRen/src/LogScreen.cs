/*
 * Holds one terminal screen captured in the log and paints it. The constructor parses the screen
 * name, the ID text and the recorded cursor from the header line, and ReadLines then collects the
 * tab-indented rows and the column width. DrawScreen paints the rows and records the rectangle and
 * character size that DrawCursor and GetCursorDesc use, so it must run before them. ScreenSizeInfo
 * carries the measured layout for one screen size and shares one Courier New font per pixel size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace VelriRen
{
    public class LogScreen
    {
        public string ScreenName;
        public string ScreenIDInfo;
        private bool before;
        public int cursorRow;
        public int cursorColumn;
        public int columns;
        public List<string> rows;
        public DateTime timeStamp;

        /// <summary>
        /// Expects text such as "Screen: Main ID7;opts;Cursor:5,10". The first semicolon part,
        /// split on spaces, gives ScreenName "Main" and ScreenIDInfo "ID7", and a third part gives
        /// cursorRow 5 and cursorColumn 10. Without a third part the cursor stays 0, which
        /// DrawCursor treats as no recorded cursor.
        /// </summary>
        public LogScreen(bool before, DateTime timeStamp, string text)
        {
            rows = new List<string>();
            this.before = before;
            this.timeStamp = timeStamp;

            string beginLine = text.Trim();
            string[] righthalf = beginLine.Split(';');
            string[] parts = righthalf[0].Split(' ');
            ScreenName = parts[1];
            ScreenIDInfo = parts[2];
            if (righthalf.Length > 2)
            {
                string[] crsr = righthalf[2].Split(':');
                string[] posn = crsr[1].Split(',');
                cursorRow = Int32.Parse(posn[0]);
                cursorColumn = Int32.Parse(posn[1]);
            }
        }

        public bool ContainsText(string text)
        {
            // Only the rows are lower-cased, so the caller's text must already be lower case to
            // match.
            foreach (string row in rows)
            {
                if (row.ToLower().Contains(text))
                {
                    return true;
                }
            }
            return false;
        }

        int checkRow = -1;
        int checkCol = -1;
        public void ClearActiveCursor()
        {
            checkCol = checkRow = -1;
        }

        public string GetCursorDesc(int X, int Y)
        {
            if (lastScreenInfo == null) return null;

            // Maps a pixel to a 1-based cell using the last drawn layout. With an 8x16 character,
            // a rectangle at (100,50) and a point at (125,90), col 3.125 becomes 4 and row 2.5
            // becomes 3, giving "3,4". The cell is also kept for the white hover cursor. Returns
            // null until DrawScreen has run.
            float col = (X - lastRect.X) / lastScreenInfo.charSize.Width;
            checkCol = (int)col + 1;

            float row = (Y - lastRect.Top) / lastScreenInfo.charSize.Height;
            checkRow = (int)row + 1;
            return checkRow.ToString() + "," + checkCol.ToString();
        }

        RectangleF lastRect;
        ScreenSizeInfo lastScreenInfo;

        public void DrawScreen(PaintEventArgs e, ScreenSizeInfo info, RectangleF rect)
        {
            lastRect = rect;
            lastScreenInfo = info;
            e.Graphics.FillRectangle(Brushes.Black, rect);
            // Each row starts at the left edge and is drawn in light green on black, one character
            // height below the row before it.
            float y = rect.Top;
            for(int i=0;i<rows.Count;i++)
            {
                e.Graphics.DrawString(rows[i], info.font, Brushes.LightGreen, rect.Left, y);
                y += info.charSize.Height;
            }
        }

        // draws the cursors on top of existing screen lines
        public void DrawCursor(Graphics g)
        {
            if (cursorRow > 0)
            {
                DrawCursor(g, Pens.Tomato, cursorRow - 1, cursorColumn - 1);           // the cursor position recorded in the log...
            }
            if (checkRow != -1)
            {
                DrawCursor(g, Pens.White, checkRow - 1, checkCol - 1); // ...and the current mouse over position.
            }
        }
        // draws given cursor (box around 1 column) on the screen 
        public void DrawCursor(Graphics g, Pen drawPen, int row, int column)
        {
            // Row and column are 0-based here. The box sits 2 pixels right of and 1 pixel below
            // the cell and is 1.15 characters wide. It relies on lastRect and lastScreenInfo,
            // which DrawScreen sets.
            g.DrawRectangle(drawPen,
                new Rectangle((int)(lastRect.Left + lastScreenInfo.charSize.Width * column) + 2,
                              (int)(lastRect.Top + lastScreenInfo.charSize.Height * row) + 1,
                              Convert.ToInt32(lastScreenInfo.charSize.Width * 1.15),
                              Convert.ToInt32(lastScreenInfo.charSize.Height)));
        }

        /// <summary>
        /// Each int array holds a row, a start column and a length, all as 0-based cells. With an
        /// 8x16 character, {2,5,3} highlights row 2 from column 5 at x offset 40 and y offset 32,
        /// with width 24 plus 5.6 truncated to 29, and redraws those 3 characters in dark blue on
        /// yellow.
        /// </summary>
        public void DrawChanges(PaintEventArgs e, ScreenSizeInfo info, List<int[]> changes, RectangleF rect)
        {
            float y = rect.Top;
            foreach (int[] change in changes)
            {
                string part = rows[change[0]].Substring(change[1], change[2]);
                Rectangle rf = new Rectangle(
                    (int)(rect.Left + change[1] * info.charSize.Width),
                    (int)(y + change[0] * info.charSize.Height),
                    (int)(info.charSize.Width * change[2] + info.charSize.Width * 0.7f),
                    (int)info.charSize.Height);
                e.Graphics.FillRectangle(Brushes.Yellow, rf);
                e.Graphics.DrawString(part, info.font, Brushes.DarkBlue, rf);
            }
        }

        /// <summary>
        /// Uses the same cell layout as DrawChanges, but draws each change's own text in white on
        /// blue instead of the row's text.
        /// </summary>
        public void DrawMonitorChanges(PaintEventArgs e, ScreenSizeInfo info, List<MonitorChange> changes, RectangleF rect)
        {
            float y = rect.Top;
            Rectangle rf;
            foreach (MonitorChange change in changes)
            {
                rf = new Rectangle(
                    (int)(rect.Left + change.column * info.charSize.Width),
                    (int)(y + change.row * info.charSize.Height),
                    (int)(info.charSize.Width * change.length + info.charSize.Width * 0.7f),
                    (int)info.charSize.Height);
                e.Graphics.FillRectangle(Brushes.Blue, rf);
                e.Graphics.DrawString(change.text, info.font, Brushes.White, rf);
            }
        }

        /// <summary>
        /// Allows for a partial read of a screen to get some idea of what is on
        /// the screen without scanning to the end of the screen, but then,
        /// with the return value, allows the remainder of the screen to be read
        /// later.
        /// </summary>
        public string ReadLines(StreamReader sr)
        {
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                // Screen lines begin with a tab; empty lines are skipped, and the first other line
                // ends the screen and is handed back.
                if (line.Length == 0)
                    continue;
                if (line.Substring(0, 1) != "\t") // end of the screen;
                {
                    return line;
                }
                else // a line of the screen
                {
                    // detect the screen width from the column ruler line.
                    if (line.Substring(2,1).Trim() == "")
                    {
                        string colline = line.Substring(2).Trim();
                        if (colline.StartsWith("1234")) // valid 1234567890 start: 
                        {
                            columns = colline.Length;
                        }
                        // Any width from 81 to 131 is rounded up to 132, so a 100-character ruler
                        // gives 132 columns, while 80 and 132 stay as they are.
                        if (columns > 80 && columns < 132)
                        {
                            columns = 132;
                        }
                    }
                    else
                    {
                        rows.Add(line.Substring(4));
                    }
                }
            }
            // Reaching the end of the stream with no line after the screen returns null.
            return null;
        }
    }
    public class ScreenSizeInfo
    {
        /// <summary>
        /// Fonts are cached per pixel size under a lock, so every ScreenSizeInfo with the same font
        /// size shares one Font object.
        /// </summary>
        static Dictionary<float, Font> screenFonts = new Dictionary<float, Font>();
        public static Font GetFont(float size)
        {
            Font f;
            lock (screenFonts)
            {
                if (screenFonts.TryGetValue(size, out f))
                {
                    return f;
                }
                f = new Font("Courier New", size,FontStyle.Regular,GraphicsUnit.Pixel);
                screenFonts.Add(size, f);
                return f;
            }
        }
        /// <summary>
        /// A base width of 640, 24 rows and 80 columns give the key "640_24_80".
        /// </summary>
        public static string ScreenSizeKey(float baseWidth, int rows, int columns)
        {
            return baseWidth.ToString() + "_" + rows.ToString() + "_" + columns.ToString();
        }

        public int rows;
        public int columns;
        public float baseWidth;
        public float screenWidth;
        public float screenHeight;
        public SizeF charSize;
        public float fontSize;
        public Font font;

        public ScreenSizeInfo(int rows, int columns, float baseWidth, float screenWidth, float screenHeight, SizeF charSize, float fontSize)
        {
            this.font = GetFont(fontSize); 
            this.rows = rows;
            this.columns = columns;
            this.baseWidth = baseWidth;
            this.screenWidth = screenWidth;
            this.screenHeight = screenHeight;
            this.charSize = charSize;
            this.fontSize = fontSize;
        }
    }
}
