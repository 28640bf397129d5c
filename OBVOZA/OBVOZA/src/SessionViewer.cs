/*
 * Draws a 3270-style screen from a character buffer and a per-position attribute table. The data
 * comes either from a recording or, in live mode, from the service. SetScreen is the only place
 * that rebuilds the buffer, the attribute table and the field lists. In live mode, Connect applies
 * the first reply, then a background thread repolls every 500 ms and marshals changed replies onto
 * the UI thread. The mouse and keys move cursorOffset and type into the buffer; an AID key sends
 * the changed input fields. Disconnect ends polling and stops a session this viewer started.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using FVTerminal;

namespace OBVOZA
{
   /// <summary>
   /// Terminal-screen control. It shows either a recorded screen (LoadScreen: the screen text, its
   /// fields and the changes the user typed on it) or a live session of the service (Connect /
   /// StartSession), following its updates and sending typed fields and AID keys to it.
   ///
   /// Admin-port requests of the live mode (FVTermServer.SessionCommand form):
   ///   monitor/{sessionID}  -> &lt;Monitor Identifier=".." ...&gt;&lt;Screen name="SIGNON" rows="24" cols="80"
   ///                           cursor="{offset}" updateCount="{host write count}"&gt;&lt;Text&gt;{rows*cols
   ///                           characters, or rows separated by new lines}&lt;/Text&gt;&lt;Fields&gt;{see
   ///                           ScreenAttr.Decode}&lt;/Fields&gt;&lt;/Screen&gt;&lt;/Monitor&gt;
   ///                           An ended or unknown session answers &lt;Error&gt;text&lt;/Error&gt;.
   ///   connect/{hostName}?options={options, ';'-separated name:value pairs; "record:yes" records
   ///                           the session} -> a new session on that host, the same reply as monitor.
   ///   sendkeys/{sessionID}?f={row,col,len=value}&amp;f=...&amp;keys={AID key, the same mnemonics as a
   ///                           recording's RecChanges line}: the fields are written (row, col 0-based),
   ///                           then the AID key is sent.
   ///   stop/{sessionID}       ends a session this viewer started.
   /// </summary>
   public class SessionViewer : UserControl
   {
      /// <summary>
      /// Lets the poll thread queue ApplyScreenDoc onto the UI thread through BeginInvoke.
      /// </summary>
      private delegate void ScreenDocDelegate(XmlDocument doc);

      public event ScreenChangeEvent changeEvent;
      /// <summary>
      /// Set from each applied reply; it becomes 0 when the attribute is missing or not numeric.
      /// </summary>
      public int updateCount;

      public string screenName;
      public string RecScreenName;
      public string screenShortDesc;
      public string screenComment;
      public string screenRecogText;

      public bool flgDrawAttrs;
      public bool ChangesAreAnimated = true;
      public string ExceptionInfo;

      private int m_rows = 24;
      private int m_cols = 80;
      /// <summary>
      /// The buffer holds rows*cols characters, row by row; the offset is row*cols+col. For
      /// example, row 2, column 5 on 80 columns is offset 165.
      /// </summary>
      private char[] buffer;
      /// <summary>
      /// Has the same length as the buffer; each entry refers to the shared ScreenAttr of the field
      /// covering that position.
      /// </summary>
      private ScreenAttr[] cellAttrs;
      private List<ScreenAttr> attrs;
      private List<ScreenField> fields;
      /// <summary>
      /// A value of -1 means no cursor: nothing is drawn, and key and character input are ignored.
      /// </summary>
      private int cursorOffset = -1;
      private List<FieldChange> changes;
      /// <summary>
      /// A value of -1 means no animation is running; otherwise it is how many typed characters are
      /// currently shown.
      /// </summary>
      private int animatedChars = -1;
      private System.Windows.Forms.Timer animateTimer;
      private ThumbSizeInfo m_tsi;
      private bool m_displayChanges;
      private AttrDrawing attrDrawing;
      private float drawingFontSize;
      /// <summary>
      /// Attribute byte 0x20 is protected, so positions without any field are not input positions.
      /// </summary>
      private static ScreenAttr defaultAttr = new ScreenAttr(0, 0, 0x20, 0);

      private FVTermServer server;
      private string sessionID;
      private bool startedSession;
      private Thread pollThread;
      /// <summary>
      /// This flag is volatile because the UI thread clears it and the poll thread reads it.
      /// </summary>
      private volatile bool polling;
      /// <summary>
      /// Lets the poll loop skip replies identical to the last applied one.
      /// </summary>
      private string lastScreenXml;

      public int screenRows { get { return m_rows; } }
      public int screenCols { get { return m_cols; } }

      public SessionViewer()
      {
         BackColor = Color.Black;
         DoubleBuffered = true;
         // Starts with a blank 24x80 screen so painting and the keys always have a buffer.
         SetScreen(null, m_rows, m_cols, null);
      }

      public ThumbSizeInfo activeThumbSizeInfo
      {
         get
         {
            // Created on first use from the current size, with a width of at least 200.
            if (m_tsi == null)
               m_tsi = new ThumbSizeInfo(m_rows, m_cols, Math.Max(Width, 200));
            return m_tsi;
         }
         set
         {
            m_tsi = value;
            // Assigning a new value also resizes the control to that value's width and height.
            Size = new Size(value.width, value.height);
            Invalidate();
         }
      }

      /// <summary>
      /// Shows the typed changes over the screen; switched on with ChangesAreAnimated they are
      /// typed in first.
      /// </summary>
      public bool DisplayChanges
      {
         get { return m_displayChanges; }
         set
         {
            m_displayChanges = value;
            // Animation starts only once the control has a window, stepping every 60 ms with no
            // pause.
            if (value && ChangesAreAnimated && IsHandleCreated)
               AnimateChanges(60, 0);
            Invalidate();
         }
      }

      //------------ screen buffer

      /// <summary>
      /// Shows a recorded screen: its text, its fields (ScreenAttr.Decode) and the changes typed
      /// on it before its AID key.
      /// </summary>
      public void LoadScreen(string text, string attrsEncoded, int rows, int cols, List<FieldChange> changes)
      {
         SetScreen(text, rows, cols, attrsEncoded);
         // Changes are kept separately from the buffer, so SetScreen does not clear them.
         this.changes = changes;
      }

      private void SetScreen(string text, int rows, int cols, string attrsEncoded)
      {
         m_rows = rows;
         m_cols = cols;
         // The buffer is refilled with spaces on every call, so text that is missing or too short
         // leaves blanks.
         buffer = new char[rows * cols];
         for (int i = 0; i < buffer.Length; i++)
            buffer[i] = ' ';
         if (text != null)
         {
            // With newlines, each line goes to its own row, cut at cols; missing rows stay blank.
            // Without newlines, the text fills the buffer in row order, so 1920 characters fill
            // 24x80.
            if (text.IndexOf('\n') != -1)
            {
               string[] lines = text.Replace("\r", "").Split('\n');
               for (int r = 0; r < rows && r < lines.Length; r++)
                  for (int c = 0; c < cols && c < lines[r].Length; c++)
                     buffer[r * cols + c] = lines[r][c];
            }
            else
               for (int i = 0; i < buffer.Length && i < text.Length; i++)
                  buffer[i] = text[i];
         }
         attrs = ScreenAttr.Decode(attrsEncoded);
         // Every position takes the attribute of the field it lies in; with 3270 wrap-around the
         // positions before the first field belong to the last one.
         cellAttrs = new ScreenAttr[buffer.Length];
         // The loop needs the fields in ascending offset order. For example, with fields at 10 and
         // 100 on 1920 positions, positions 0–9 and 100–1919 take the field at 100, and 10–99 take
         // the field at 10.
         ScreenAttr current = (attrs.Count > 0 ? attrs[attrs.Count - 1] : defaultAttr);
         int next = 0;
         for (int i = 0; i < buffer.Length; i++)
         {
            while (next < attrs.Count && attrs[next].offset <= i)
               current = attrs[next++];
            cellAttrs[i] = current;
         }
         // There is one ScreenField for each decoded attribute, including non-input ones.
         fields = new List<ScreenField>();
         foreach (ScreenAttr a in attrs)
            fields.Add(new ScreenField(this, a));
      }

      public string GetScreenText(int row, int col, int len)
      {
         StringBuilder sb = new StringBuilder(len);
         // Reading wraps from the end of the buffer to its start. For example, row 23, column 78,
         // length 4 on 24x80 reads positions 1918, 1919, 0 and 1.
         for (int i = row * m_cols + col; len > 0; i++, len--)
            sb.Append(buffer[i % buffer.Length]);
         return sb.ToString();
      }

      public int GetRowColumn(int offset, out int col)
      {
         // Offset 165 on 80 columns gives row 2, column 5.
         col = offset % m_cols;
         return offset / m_cols;
      }

      /// <summary>
      /// The screen text and the values typed on it, for searches.
      /// </summary>
      public string ScreenText
      {
         get
         {
            // The raw buffer comes first, then each typed value on its own line.
            StringBuilder sb = new StringBuilder(new string(buffer));
            if (changes != null)
               foreach (FieldChange fc in changes)
                  sb.Append('\n').Append(fc.value);
            return sb.ToString();
         }
      }

      //------------ drawing

      protected override void OnPaint(PaintEventArgs e)
      {
         base.OnPaint(e);
         ThumbSizeInfo tsi = activeThumbSizeInfo;
         // The drawing object is rebuilt only when the font size changes.
         if (attrDrawing == null || drawingFontSize != tsi.fontSize)
         {
            attrDrawing = new AttrDrawing(AttrProtocolEnum.For3270, tsi.fontSize, this);
            drawingFontSize = tsi.fontSize;
         }
         e.Graphics.FillRectangle(Brushes.Black, ClientRectangle);
         for (int r = 0; r < m_rows; r++)
         {
            int c = 0;
            while (c < m_cols)
            {
               // One run of positions with the same attribute
               int start = c;
               ScreenAttr a = cellAttrs[r * m_cols + c];
               // A run ends at a different attribute object, compared by reference, or at an
               // attribute byte position, so attribute bytes are never drawn as text.
               while (c < m_cols && cellAttrs[r * m_cols + c] == a && !IsAttrPosition(r * m_cols + c))
                  c++;
               // An empty run means this position is an attribute byte; with flgDrawAttrs a small
               // gray mark stands for it.
               if (c == start)
               {
                  if (flgDrawAttrs)
                     e.Graphics.FillRectangle(Brushes.DimGray, 2 + c * tsi.charWidth, 2 + r * tsi.charHeight + tsi.charHeight / 3,
                        tsi.charWidth / 2, tsi.charHeight / 3);
                  c++;
                  continue;
               }
               // Each run is drawn with one call, offset by a 2-pixel margin.
               attrDrawing.DrawScreenText(new string(buffer, r * m_cols + start, c - start), e,
                  (int)(2 + start * tsi.charWidth), (int)(2 + r * tsi.charHeight), a);
            }
         }
         if (cursorOffset >= 0 && cursorOffset < buffer.Length)
         {
            int cc;
            int cr = GetRowColumn(cursorOffset, out cc);
            // The cursor is a 2-pixel bar along the bottom of its cell.
            e.Graphics.FillRectangle(Brushes.White, 2 + cc * tsi.charWidth, 2 + (cr + 1) * tsi.charHeight - 2, tsi.charWidth, 2);
         }
         // Typed values are drawn while DisplayChanges is on, and also while an animation is
         // running.
         if ((DisplayChanges || animatedChars >= 0) && changes != null)
            DrawChanges(e.Graphics, tsi);
         // Error text fills the bottom two text lines in red.
         if (ExceptionInfo != null)
            e.Graphics.DrawString(ExceptionInfo, Font, Brushes.Red, new RectangleF(2, Height - 2 * Font.Height - 2, Width - 4, 2 * Font.Height));
      }

      /// <summary>
      /// This is a linear scan over all attributes, called for every cell while painting; only
      /// fields with a positive length occupy a position.
      /// </summary>
      private bool IsAttrPosition(int offset)
      {
         foreach (ScreenAttr a in attrs)
            if (a.IncludesAttrByte && a.offset == offset)
               return true;
         return false;
      }

      // Typed values over the screen; while animating only the first animatedChars characters
      private void DrawChanges(Graphics g, ThumbSizeInfo tsi)
      {
         // The font is created on each call and disposed at the end.
         Font f = new Font("Courier New", tsi.fontSize, FontStyle.Regular, GraphicsUnit.Pixel);
         // A remaining character budget. For example, with values "AB" and "CDE" and 3 characters
         // shown, "AB" is drawn in full, then only "C", and later values stop. At 0, nothing is
         // drawn.
         int shown = animatedChars;
         foreach (FieldChange fc in changes)
         {
            string value = fc.value;
            if (animatedChars >= 0)
            {
               if (shown <= 0)
                  break;
               if (value.Length > shown)
                  value = value.Substring(0, shown);
               shown -= value.Length;
            }
            // The box is at least one character wide plus 0.7 of a character, so an empty value
            // still shows as a yellow box.
            RectangleF rf = new RectangleF(2 + fc.column * tsi.charWidth, 2 + fc.row * tsi.charHeight,
               tsi.charWidth * Math.Max(value.Length, 1) + tsi.charWidth * 0.7f, tsi.charHeight);
            g.FillRectangle(Brushes.Yellow, rf);
            g.DrawString(value, f, Brushes.DarkBlue, rf.X, rf.Y);
         }
         f.Dispose();
      }

      /// <summary>
      /// Types the screen's changes one character every stepMs, holds the result pauseMs and
      /// returns to the plain screen.
      /// </summary>
      public void AnimateChanges(int stepMs, int pauseMs)
      {
         if (changes == null || changes.Count == 0)
            return;
         int total = 0;
         foreach (FieldChange fc in changes)
            total += fc.value.Length;
         // A running animation is discarded, so only one timer drives animatedChars.
         if (animateTimer != null)
            animateTimer.Dispose();
         animatedChars = 0;
         // The pause is counted in ticks, at least 1. For example, 60 ms steps with a 1000 ms
         // pause give 16 ticks. With 5 characters and 1 pause tick, the timer stops on tick 7 and
         // animatedChars returns to -1.
         int pauseTicks = Math.Max(1, pauseMs / Math.Max(1, stepMs));
         animateTimer = new System.Windows.Forms.Timer();
         animateTimer.Interval = Math.Max(1, stepMs);
         animateTimer.Tick += delegate
         {
            animatedChars++;
            if (animatedChars > total + pauseTicks)
            {
               animateTimer.Stop();
               animatedChars = -1;
            }
            Invalidate();
         };
         animateTimer.Start();
         Invalidate();
      }

      //------------ live session

      /// <summary>
      /// Follows an existing session of the service.
      /// </summary>
      public bool Connect(FVTermServer server, string sessionID)
      {
         // Ends any earlier poll loop and stops a session this viewer started before switching to
         // the new one.
         Disconnect();
         this.server = server;
         this.sessionID = sessionID;
         startedSession = false;
         ExceptionInfo = null;
         // The first screen is fetched synchronously; on a null reply the error is shown and no
         // poll thread starts.
         XmlDocument doc = server.SessionCommand("monitor", sessionID);
         if (doc == null)
         {
            ExceptionInfo = server.ExceptionInfo;
            Invalidate();
            return false;
         }
         ApplyScreenDoc(doc);
         polling = true;
         pollThread = new Thread(Poll);
         // A background thread does not keep the process alive after the forms close.
         pollThread.IsBackground = true;
         pollThread.Start();
         return true;
      }

      /// <summary>
      /// Starts a new session on a host of the service (recorded when record is true), follows it,
      /// and hands it to the auto starter if one is given.
      /// </summary>
      public bool StartSession(FVTermServer server, string hostName, string options, bool record, IAutoStarter autoStarter)
      {
         if (record)
            options = (String.IsNullOrEmpty(options) ? "" : options + ";") + "record:yes";
         XmlDocument doc = server.SessionCommand("connect", hostName, "options=" + HttpUtility.UrlEncode(options == null ? "" : options));
         // A reply without a non-empty Identifier counts as a failed connect.
         if (doc == null || doc.DocumentElement == null || OBVOZAObj.getAttribute(doc.DocumentElement, "Identifier") == "")
         {
            ExceptionInfo = server.ExceptionInfo;
            Invalidate();
            return false;
         }
         if (!Connect(server, OBVOZAObj.getAttribute(doc.DocumentElement, "Identifier")))
            return false;
         // Set only after Connect, because Connect resets it; this is what makes Disconnect stop
         // the session.
         startedSession = true;
         if (autoStarter != null)
            autoStarter.DoAutoStart(this, doc.DocumentElement);
         return true;
      }

      public void Disconnect()
      {
         // Clearing the flag ends the poll loop after its current sleep or request; the thread is
         // not waited for.
         polling = false;
         if (startedSession && server != null)
            server.SessionCommand("stop", sessionID);
         startedSession = false;
      }

      protected override void Dispose(bool disposing)
      {
         // Disposing the control also stops a session it started.
         Disconnect();
         base.Dispose(disposing);
      }

      private void Poll()
      {
         while (polling)
         {
            Thread.Sleep(500);
            // Checked again after sleeping, so a Disconnect during the sleep sends no further
            // request.
            if (!polling)
               break;
            XmlDocument doc = server.SessionCommand("monitor", sessionID);
            // A null reply ends polling, yet it still reaches ApplyScreenDoc, which then only
            // repaints, showing ExceptionInfo, and raises changeEvent.
            if (doc == null)
            {
               // The session ended (or the service went away): show why and stop following it
               polling = false;
               ExceptionInfo = server.ExceptionInfo;
            }
            else if (doc.OuterXml == lastScreenXml)
               continue;
            // The parse and the buffer changes run on the UI thread through BeginInvoke; with no
            // window yet, they run directly here.
            if (IsHandleCreated)
               BeginInvoke(new ScreenDocDelegate(ApplyScreenDoc), doc);
            else
               ApplyScreenDoc(doc);
         }
      }

      private void ApplyScreenDoc(XmlDocument doc)
      {
         if (doc != null)
         {
            // Stored before parsing, so the poll loop compares against it.
            lastScreenXml = doc.OuterXml;
            XmlElement scn = (XmlElement)doc.DocumentElement.SelectSingleNode("Screen");
            int rows, cols;
            // Missing or non-numeric dimensions fall back to 24x80.
            if (!Int32.TryParse(OBVOZAObj.getAttribute(scn, "rows"), out rows)) rows = 24;
            if (!Int32.TryParse(OBVOZAObj.getAttribute(scn, "cols"), out cols)) cols = 80;
            SetScreen(OBVOZAObj.getElementValue(scn, "Text"), rows, cols, OBVOZAObj.getElementValue(scn, "Fields"));
            // With no cursor attribute, the cursor is cleared and keyboard input is ignored.
            if (!Int32.TryParse(OBVOZAObj.getAttribute(scn, "cursor"), out cursorOffset)) cursorOffset = -1;
            Int32.TryParse(OBVOZAObj.getAttribute(scn, "updateCount"), out updateCount);
            screenName = RecScreenName = OBVOZAObj.getAttribute(scn, "name");
            // When the dimensions change, the size info is rebuilt at the same width; its setter
            // resizes the control.
            if (m_tsi != null && (m_tsi.rows != rows || m_tsi.cols != cols))
               activeThumbSizeInfo = new ThumbSizeInfo(rows, cols, m_tsi.width);
         }
         Invalidate();
         // Raised with false after every apply, including a null reply.
         if (changeEvent != null)
            changeEvent(this, new ChangeEventArgs(false));
      }

      /// <summary>
      /// Writes the given field values into the live session, then sends the AID key.
      /// </summary>
      public void EnterScreen(string aidKey, List<FieldChange> fieldChanges)
      {
         // Does nothing unless a live session is being followed.
         if (server == null || sessionID == null)
            return;
         StringBuilder nv = new StringBuilder();
         foreach (FieldChange fc in fieldChanges)
            nv.Append("f=").Append(HttpUtility.UrlEncode(fc.row + "," + fc.column + "," + fc.length + "=" + fc.value)).Append('&');
         nv.Append("keys=").Append(HttpUtility.UrlEncode(aidKey));
         // Raised with true before the request is sent.
         if (changeEvent != null)
            changeEvent(this, new ChangeEventArgs(true));
         server.SessionCommand("sendkeys", sessionID, nv.ToString());
      }

      //------------ keyboard (live mode): typing goes into the input fields, AID keys send them

      protected override bool IsInputKey(Keys keyData)
      {
         // Tab, the arrows and Enter are treated as input keys, so they reach OnKeyDown rather
         // than moving focus between controls.
         switch (keyData & Keys.KeyCode)
         {
            case Keys.Tab:
            case Keys.Left:
            case Keys.Right:
            case Keys.Up:
            case Keys.Down:
            case Keys.Enter:
               return true;
         }
         return base.IsInputKey(keyData);
      }

      protected override void OnMouseDown(MouseEventArgs e)
      {
         Focus();
         if (server != null)
         {
            ThumbSizeInfo tsi = activeThumbSizeInfo;
            // The 2-pixel margin is subtracted; a click outside the rows and columns leaves the
            // cursor as it is.
            int c = (int)((e.X - 2) / tsi.charWidth), r = (int)((e.Y - 2) / tsi.charHeight);
            if (r >= 0 && r < m_rows && c >= 0 && c < m_cols)
            {
               cursorOffset = r * m_cols + c;
               Invalidate();
            }
         }
         base.OnMouseDown(e);
      }

      protected override void OnKeyDown(KeyEventArgs e)
      {
         // Keys are handled only in live mode with a cursor present.
         if (server != null && cursorOffset >= 0)
         {
            string aid = null;
            if (e.KeyCode == Keys.Enter)
               aid = "[enter]";
            else if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F12)
               aid = "[pf" + (e.KeyCode - Keys.F1 + 1 + (e.Shift ? 12 : 0)) + "]";
            else if (e.KeyCode == Keys.Escape)
               aid = "[clear]";
            if (aid != null)
            {
               List<FieldChange> changed = new List<FieldChange>();
               // Only input fields reporting IsChanged are sent, each with its TermText.
               foreach (ScreenField f in fields)
                  if (f.attr.IsInput && f.IsChanged)
                     changed.Add(new FieldChange(f.row, f.column, f.length, f.TermText));
               EnterScreen(aid, changed);
               e.Handled = true;
            }
            else if (e.KeyCode == Keys.Tab)
            {
               MoveToField(e.Shift ? -1 : 1);
               e.Handled = true;
            }
            else if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Back)
            {
               // Up and Down move one row, Left and Backspace one position back, Right one
               // forward.
               int step = (e.KeyCode == Keys.Up ? -m_cols : e.KeyCode == Keys.Down ? m_cols : e.KeyCode == Keys.Right ? 1 : -1);
               // The cursor wraps around the buffer; for example, Left at offset 0 on 1920
               // positions gives 1919.
               cursorOffset = (cursorOffset + step + buffer.Length) % buffer.Length;
               // Backspace blanks the new position only inside an input field.
               if (e.KeyCode == Keys.Back && InputFieldAt(cursorOffset) != null)
                  buffer[cursorOffset] = ' ';
               e.Handled = true;
            }
            Invalidate();
         }
         base.OnKeyDown(e);
      }

      protected override void OnKeyPress(KeyPressEventArgs e)
      {
         // Printable characters are typed only into input fields; elsewhere the key is still
         // marked handled and the screen is unchanged.
         if (server != null && cursorOffset >= 0 && !Char.IsControl(e.KeyChar))
         {
            ScreenField f = InputFieldAt(cursorOffset);
            if (f != null)
            {
               buffer[cursorOffset] = e.KeyChar;
               cursorOffset = (cursorOffset + 1) % buffer.Length;
               // When the cursor leaves the field it was typed into, it jumps to the next input
               // field.
               if (!f.ContainsLocation(cursorOffset / m_cols, cursorOffset % m_cols))
                  MoveToField(1);
               Invalidate();
            }
            e.Handled = true;
         }
         base.OnKeyPress(e);
      }

      private ScreenField InputFieldAt(int offset)
      {
         foreach (ScreenField f in fields)
            if (f.attr.IsInput && f.ContainsLocation(offset / m_cols, offset % m_cols))
               return f;
         return null;
      }

      // Cursor to the start of the next (or previous) input field
      private void MoveToField(int direction)
      {
         // Only input fields with a positive length count; when there are none, the cursor stays
         // where it is.
         List<ScreenField> inputs = fields.FindAll(f => f.attr.IsInput && f.length > 0);
         if (inputs.Count == 0)
            return;
         // Forward picks the first field starting after the cursor, otherwise the first field.
         // Backward picks the last field starting before the cursor that does not contain it,
         // otherwise the last field. For example, with fields at 100, 500 and 900 and the cursor
         // inside the field at 500: forward gives 900, backward gives 100.
         int i = (direction > 0 ? 0 : inputs.Count - 1);
         for (int n = 0; n < inputs.Count; n++)
         {
            int k = (direction > 0 ? n : inputs.Count - 1 - n);
            if (direction > 0 ? inputs[k].offset > cursorOffset : inputs[k].offset < cursorOffset && !inputs[k].ContainsLocation(cursorOffset / m_cols, cursorOffset % m_cols))
            {
               i = k;
               break;
            }
         }
         cursorOffset = inputs[i].offset;
      }
   }
}
