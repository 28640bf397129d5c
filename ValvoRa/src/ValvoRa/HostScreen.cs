using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FVTermLink;

namespace ValvoRa
{
	public partial class HostScreen
	{
		private int MyOriginOffset;
		private int bellBase;
		private string MyPaddingChar;
		private bool fPaddingMode;
		private bool fStripPadPWOnly;
		private int defaultTimeout;
		private string[] lastRows;
		private List<string> scrolledLines;
		private ScreenSnapshot lastSnap;

		internal unsafe HostScreen(HostConnection owner)
		{
			pOwner = owner;
			pWHContext = owner.Context;
			defaultTimeout = -1;
			MyPaddingChar = " ";
			scrolledLines = new List<string>();
		}

		/// <summary>
		/// The session's screen as the service holds it now; the connection's current screen
		/// definition follows it. After the connection detaches, the screen last read stays readable.
		/// </summary>
		private unsafe ScreenSnapshot Snap(string when)
		{
			if (!pOwner.connected) {
				if (lastSnap != null)
					return lastSnap;
				NotConnected(when);
			}
			ScreenSnapshot snap;
			try {
				snap = HostConnection.Engine.GetScreen(pOwner.sessionKey);
			} catch (Exception e) {
				throw HostConnection.EngineError("HostScreen." + when, e);
			}
			if (snap == null)
				HLLExcept(when, RC.RC_NOSESSION);
			ScreenRule rule = ScreenDefControl.Recognize(pOwner.appID, snap);
			Module1.SetCurrentScn(pWHContext, rule == null ? null : rule.pScn);
			lastSnap = snap;
			return snap;
		}

		/// <summary>
		/// Runs one engine call for this session and turns a bad return code into an SCException.
		/// </summary>
		private int Call(string when, Func<IFVTermEngine, int> call)
		{
			if (!pOwner.connected)
				NotConnected(when);
			int rc;
			try {
				rc = call(HostConnection.Engine);
			} catch (Exception e) {
				throw HostConnection.EngineError("HostScreen." + when, e);
			}
			if (rc != RC.OK)
				HLLExcept(when, (ushort)rc);
			return rc;
		}

		public int screenRowSize
		{
			get { return Snap("screenRowSize").rows; }
		}

		public int screenColSize
		{
			get { return Snap("screenColSize").cols; }
		}

		/// <summary>
		/// Zero-based offset of the cursor; setting it moves the cursor.
		/// </summary>
		public int cursorOffset
		{
			get { return Snap("cursorOffset").cursorOffset; }
			set { string key = pOwner.sessionKey; Call("cursorOffset", e => e.MoveCursor(key, value)); }
		}

		public int cursorRow
		{
			get { ScreenSnapshot s = Snap("cursorRow"); return s.cursorOffset / s.cols + 1; }
			set { moveCursor(value, cursorCol); }
		}

		public int cursorCol
		{
			get { ScreenSnapshot s = Snap("cursorCol"); return s.cursorOffset % s.cols + 1; }
			set { moveCursor(cursorRow, value); }
		}

		/// <summary>
		/// Where the window the callers see starts in the host buffer; 0 is the whole buffer.
		/// </summary>
		public int originOffset
		{
			get { return MyOriginOffset; }
			set { MyOriginOffset = value; }
		}

		public int hostWriteCount
		{
			get { return Snap("hostWriteCount").hostWriteCount; }
		}

		/// <summary>
		/// The host write count a client last read, as the session holds it.
		/// </summary>
		public int prevReadCount
		{
			get { return Snap("prevReadCount").prevReadCount; }
			set { pOwner.SetInfo("prevReadCount", value.ToString()); }
		}

		/// <summary>
		/// Alarms since the caller last set the count (usually back to 0).
		/// </summary>
		public int bellCount
		{
			get { return Snap("bellCount").bellCount - bellBase; }
			set { bellBase = Snap("bellCount").bellCount - value; }
		}

		public int msgWaiting
		{
			get { return Snap("msgWaiting").msgWaiting ? 1 : 0; }
		}

		public int altCodePage
		{
			get { return Snap("altCodePage").altCodePage; }
		}

		public int timeSinceLastKey
		{
			get { return Snap("timeSinceLastKey").msSinceLastKey; }
		}

		/// <summary>
		/// Only VT sessions change whole screens on their own; 3270 sessions never do.
		/// </summary>
		public bool vtMajorChange
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return false; }
		}

		public bool isFormatted
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Snap("isFormatted").formatted; }
		}

		public bool oiainhibit
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Snap("oiainhibit").keyboardLocked; }
		}

		public string paddingChar
		{
			get { return MyPaddingChar; }
			set { MyPaddingChar = string.IsNullOrEmpty(value) ? " " : value; }
		}

		/// <summary>
		/// With padding mode on, the empty (null) positions of input fields read as paddingChar.
		/// </summary>
		public bool paddingMode
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fPaddingMode; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { fPaddingMode = value; }
		}

		public bool stripPadPWOnly
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return fStripPadPWOnly; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { fStripPadPWOnly = value; }
		}

		/// <summary>
		/// The screen as a user sees it: nondisplay fields read as blanks, nulls as blanks or as
		/// paddingChar in padding mode.
		/// </summary>
		private string Visible(ScreenSnapshot s)
		{
			char[] chars = s.text.ToCharArray();
			char pad = fPaddingMode ? MyPaddingChar[0] : ' ';
			for (int i = 0; i < chars.Length; i++) {
				if (s.attrs != null && (s.attrs[i] & 0x0C) == 0x0C)
					chars[i] = ' ';
				else if (chars[i] == '\0')
					chars[i] = pad;
			}
			return new string(chars);
		}

		private string Part(string screenText, int offset, int length)
		{
			offset += MyOriginOffset;
			if (offset < 0 || offset > screenText.Length)
				HLLExcept("getText", RC.RC_BADOFFSET);
			return screenText.Substring(offset, Math.Max(0, Math.Min(length, screenText.Length - offset)));
		}

		public string getText(int row, int column, int length)
		{
			ScreenSnapshot s = Snap("getText");
			return Part(Visible(s), (row - 1) * s.cols + column - 1, length);
		}

		public string getText(int offset, int length)
		{
			ScreenSnapshot s = Snap("getText");
			return Part(Visible(s), offset, length);
		}

		/// <summary>
		/// The text as the host wrote it, nondisplay fields included.
		/// </summary>
		public string getTextFull(int row, int column, int length)
		{
			ScreenSnapshot s = Snap("getTextFull");
			return Part(s.text.Replace('\0', ' '), (row - 1) * s.cols + column - 1, length);
		}

		public string text
		{
			get { ScreenSnapshot s = Snap("text"); return Part(Visible(s), 0, s.text.Length); }
		}

		public string dbgtext
		{
			get { ScreenSnapshot s = Snap("dbgtext"); return Part(s.text.Replace('\0', ' '), 0, s.text.Length); }
		}

		public unsafe string getScreenName()
		{
			ScreenSnapshot s = Snap("getScreenName");
			ScreenDef sd = getScreenDef();
			return sd.treatAsDefault ? s.screenName : sd.fullName;
		}

		public int getScreenID()
		{
			return Snap("getScreenID").screenID;
		}

		public HostAttribute getAttribute(int row, int column)
		{
			ScreenSnapshot s = Snap("getAttribute");
			int off = (row - 1) * s.cols + column - 1 + MyOriginOffset;
			if (off < 0 || off >= s.attrs.Length)
				HLLExcept("getAttribute", RC.RC_BADOFFSET);
			return HostAttribute.Make(s.attrs[off], off + 1);
		}

		/// <summary>
		/// The screen area for the browser: a line "r1,c1,r2,c2,cursorOffset,hostWriteCount", one
		/// line "row|text" for each row of the area (with row1 = -1 only the rows that changed since
		/// the last call), and a line "F|start:length:attr;..." with the fields that start in the
		/// area (attr as two hex digits).
		/// </summary>
		public string encodePassThru(int row1, int col1, int row2, int col2)
		{
			ScreenSnapshot s = Snap("encodePassThru");
			string screenText = Visible(s);
			bool delta = row1 < 0;
			int first = delta ? 1 : Math.Max(row1, 1);
			int last = Math.Min(row2, s.rows);
			int left = Math.Max(col1, 1);
			int right = Math.Min(col2, s.cols);
			StringBuilder sb = new StringBuilder();
			sb.Append(first).Append(',').Append(left).Append(',').Append(last).Append(',').Append(right)
			  .Append(',').Append(s.cursorOffset).Append(',').Append(s.hostWriteCount).Append('\n');
			string[] rows = new string[s.rows];
			for (int r = first; r <= last; r++) {
				rows[r - 1] = screenText.Substring((r - 1) * s.cols + left - 1, right - left + 1);
				if (!delta || lastRows == null || lastRows[r - 1] != rows[r - 1])
					sb.Append(r).Append('|').Append(rows[r - 1]).Append('\n');
			}
			lastRows = rows;
			sb.Append("F|");
			foreach (FieldInfo f in s.fields) {
				int r = (f.start - 1 + s.cols) / s.cols;
				if (f.start > 0 && r >= first && r <= last)
					sb.Append(f.start).Append(':').Append(f.length).Append(':').Append(f.attr.ToString("X2")).Append(';');
			}
			return sb.ToString();
		}

		public void putKeys(string keys)
		{
			string key = pOwner.sessionKey;
			Call("putKeys", e => e.PutKeys(key, keys));
		}

		/// <summary>
		/// Sends keys; when they hold an AID key, waits up to maxTime milliseconds (-1: the default
		/// timeout) for the host's answer and returns whether it came.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool putCommand(string command, int maxTime, int flags)
		{
			putKeys(command);
			string c = command.ToLower();
			if (!(c.Contains("[enter]") || c.Contains("[pf") || c.Contains("[pa") || c.Contains("[clear]")
					|| c.Contains("[sysreq]") || c.Contains("[attn]")))
				return true;
			return waitForUpdate(maxTime < 0 ? defaultTimeout : maxTime, -1);
		}

		public void setText(int row, int column, string value)
		{
			ScreenSnapshot s = Snap("setText");
			setText((row - 1) * s.cols + column - 1, value, value.Length, true);
		}

		/// <summary>
		/// Writes value (blank filled up to length) into the field at offset; with setMDT the field
		/// is also marked modified, as typing would.
		/// </summary>
		public void setText(int offset, string value, int length, [MarshalAs(UnmanagedType.U1)]bool setMDT)
		{
			string key = pOwner.sessionKey;
			Call("setText", e => e.SetText(key, offset + MyOriginOffset, value, length));
			if (setMDT)
				this.setMDT(offset);
		}

		public void setMDT(int offset)
		{
			string key = pOwner.sessionKey;
			Call("setMDT", e => e.SetMDT(key, offset + MyOriginOffset));
		}

		public void moveCursor(int row, int column)
		{
			ScreenSnapshot s = Snap("moveCursor");
			cursorOffset = (row - 1) * s.cols + column - 1 + MyOriginOffset;
		}

		public void setTimeout(int milliseconds, [MarshalAs(UnmanagedType.U1)]bool keepForSession)
		{
			defaultTimeout = milliseconds;
		}

		/// <summary>
		/// Waits until the host wrote past hostWriteCount (-1: a write the session has not read, that
		/// is past prevReadCount and past the last AID key) or maxTime milliseconds passed;
		/// waitForUpdateFlag tells which.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool waitForUpdate(int maxTime, int hostWriteCount)
		{
			if (!pOwner.connected)
				NotConnected("waitForUpdate");
			try {
				lastUpdate = HostConnection.Engine.WaitForUpdate(pOwner.sessionKey, hostWriteCount, maxTime);
			} catch (Exception e) {
				throw HostConnection.EngineError("HostScreen.waitForUpdate", e);
			}
			return lastUpdate == RC.WFU_CHANGED;
		}

		/// <summary>
		/// Waits until one of the named screens (separated by '|' or ','; "*" is any defined screen)
		/// is shown and returns its name.
		/// </summary>
		public string waitForScreen(string screenNames, int timeOut)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeOut < 0 ? 60000 : timeOut);
			List<string> names = new List<string>(screenNames.Split(new char[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries));
			while (true) {
				ScreenSnapshot s = Snap("waitForScreen");
				ScreenDef sd = getScreenDef();
				string name = sd.treatAsDefault ? s.screenName : sd.fullName;
				foreach (string want in names)
					if (want == "*" && !sd.treatAsDefault || string.Equals(want, name, StringComparison.OrdinalIgnoreCase)
							|| !sd.treatAsDefault && string.Equals(want, name.Substring(name.IndexOf('.') + 1), StringComparison.OrdinalIgnoreCase))
						return name;
				int left = (int)(end - DateTime.Now).TotalMilliseconds;
				if (left <= 0)
					throw new SCRecogException("HostScreen.waitForScreen: none of the screens " + screenNames + " was shown", screenNames, name);
				waitForUpdate(Math.Min(left, 1000), s.hostWriteCount);
			}
		}

		/// <summary>
		/// Waits until the host shows a screen whose ID is in screenIDs and returns that ID; a screen
		/// of errorIDs ends the wait with an SCRecogException.
		/// </summary>
		public int waitForScreen(int[] screenIDs, int timeOut, int[] errorIDs)
		{
			DateTime end = DateTime.Now.AddMilliseconds(timeOut < 0 ? 60000 : timeOut);
			while (true) {
				ScreenSnapshot s = Snap("waitForScreen");
				if (Array.IndexOf(screenIDs, s.screenID) >= 0)
					return s.screenID;
				if (errorIDs != null && Array.IndexOf(errorIDs, s.screenID) >= 0)
					throw new SCRecogException("HostScreen.waitForScreen: error screen " + s.screenID + " was shown", string.Join(",", screenIDs), s.screenName);
				int left = (int)(end - DateTime.Now).TotalMilliseconds;
				if (left <= 0)
					throw new SCRecogException("HostScreen.waitForScreen: none of the screens was shown", string.Join(",", screenIDs), s.screenName);
				waitForUpdate(Math.Min(left, 1000), s.hostWriteCount);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool waitForCursor(int row, int column, int maxTime)
		{
			DateTime end = DateTime.Now.AddMilliseconds(maxTime < 0 ? 60000 : maxTime);
			while (true) {
				ScreenSnapshot s = Snap("waitForCursor");
				if (s.cursorOffset == (row - 1) * s.cols + column - 1)
					return true;
				int left = (int)(end - DateTime.Now).TotalMilliseconds;
				if (left <= 0)
					return false;
				waitForUpdate(Math.Min(left, 1000), s.hostWriteCount);
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool putWithWait(string keys, int targetRow, int targetColumn, int maxTime)
		{
			putKeys(keys);
			return waitForCursor(targetRow, targetColumn, maxTime);
		}

		/// <summary>
		/// Pauses up to milliSeconds, ending early when the host writes; returns the wait result code.
		/// </summary>
		private int ScreenPause(int milliSeconds, bool untilUpdate, bool keepFlag)
		{
			int saved = lastUpdate;
			waitForUpdate(milliSeconds, untilUpdate ? -1 : Snap("ScreenPause").hostWriteCount);
			int result = lastUpdate;
			if (keepFlag)
				lastUpdate = saved;
			return result;
		}

		/// <summary>
		/// A 3270 screen does not scroll, so no line ever leaves it.
		/// </summary>
		public void ClearScrolledLines()
		{
			scrolledLines.Clear();
		}

		// Mapped fields of the current screen definition
		private MapField Mapped(string when, ScreenMap map, int fieldIndex)
		{
			try {
				return map.getMapField(fieldIndex);
			} catch (SCException e) {
				throw new SCException("HostScreen." + when + ": " + e.Message);
			}
		}

		public void mappedRowSet(int fieldIndex, int row, string value)
		{
			MapField mf = Mapped("mappedRowSet", getScreenDef().getScreenMap("default"), fieldIndex);
			setText(mf.row + row, mf.column, value.Length > mf.length ? value.Substring(0, mf.length) : value);
		}

		public void mappedRowSet(string fieldName, int row, string value)
		{
			MapField mf = getScreenDef().getScreenMap("default").getMapField(fieldName);
			setText(mf.row + row, mf.column, value.Length > mf.length ? value.Substring(0, mf.length) : value);
		}

		public string mappedRowGet(int fieldIndex, int row)
		{
			MapField mf = Mapped("mappedRowGet", getScreenDef().getScreenMap("default"), fieldIndex);
			return getText(mf.row + row, mf.column, mf.length);
		}

		public string mappedRowGet(string fieldName, int row)
		{
			MapField mf = getScreenDef().getScreenMap("default").getMapField(fieldName);
			return getText(mf.row + row, mf.column, mf.length);
		}

		private string MapTo(ScreenMap map, int rowOffset, bool json)
		{
			StringBuilder sb = new StringBuilder(json ? "{" : "<" + map.name + ">");
			for (int i = 0; i < map.fieldCount; i++) {
				MapField mf = map.getMapField(i);
				string value = getText(mf.row + rowOffset, mf.column, mf.length).TrimEnd();
				if (json)
					sb.Append(i > 0 ? "," : "").Append('"').Append(mf.name).Append("\":\"")
					  .Append(value.Replace("\\", "\\\\").Replace("\"", "\\\"")).Append('"');
				else
					sb.Append('<').Append(mf.name).Append('>').Append(System.Security.SecurityElement.Escape(value))
					  .Append("</").Append(mf.name).Append('>');
			}
			return sb.Append(json ? "}" : "</" + map.name + ">").ToString();
		}

		public string mapToXML(int mapIndex, int rowOffset)
		{
			return MapTo(getScreenDef().getScreenMap(mapIndex), rowOffset, false);
		}

		public string mapToXML(string mapName, int rowOffset)
		{
			return MapTo(getScreenDef().getScreenMap(mapName), rowOffset, false);
		}

		public string mapToJSON(int mapIndex, int rowOffset)
		{
			return MapTo(getScreenDef().getScreenMap(mapIndex), rowOffset, true);
		}

		public string mapToJSON(string mapName, int rowOffset)
		{
			return MapTo(getScreenDef().getScreenMap(mapName), rowOffset, true);
		}
	}
}
