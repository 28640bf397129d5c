// Stand-in for the 3270 presentation space the emulation service "FlyToolsSvr" kept per session: a 24x80
// buffer with field attributes (protected, numeric, nondisplay, intensified, MDT), extended colours, the
// cursor and the keyboard lock, and the editing keys a terminal applies locally before an AID key.
using System;
using System.Collections.Generic;
using System.Text;
using FVTermLink;

namespace FVTermService
{
	public class Screen3270
	{
		public const int Rows = 24, Cols = 80, Size = Rows * Cols;
		public const byte Protected = 0x20, Numeric = 0x10, NonDisplay = 0x0C, Intensified = 0x08, MDT = 0x01;
		public const byte AutoSkip = Protected | Numeric;

		public char[] text = new char[Size];
		public bool[] isAttr = new bool[Size];
		public byte[] attr = new byte[Size];
		public byte[] color = new byte[Size];    // extended colour at attribute positions (0 default, 1 blue, 2 red, 3 pink, 4 green, 5 turquoise, 6 yellow, 7 white)
		public int cursor;
		public bool locked;
		public string name = "";
		public int id;
		public int bellCount;

		public Screen3270()
		{
			Clear();
		}

		public void Clear()
		{
			for (int i = 0; i < Size; i++) {
				text[i] = ' ';
				isAttr[i] = false;
				attr[i] = 0;
				color[i] = 0;
			}
			cursor = 0;
		}

		public static int Offset(int row, int col)
		{
			return (row - 1) * Cols + (col - 1);
		}

		/// <summary>Host write: an attribute byte at off, the text after it.</summary>
		public void SetAttr(int off, byte a, byte clr)
		{
			isAttr[off] = true;
			attr[off] = a;
			color[off] = clr;
			text[off] = ' ';
		}

		public void Put(int off, string s)
		{
			for (int i = 0; i < s.Length && off + i < Size; i++)
				if (!isAttr[off + i])
					text[off + i] = s[i];
		}

		/// <summary>The attribute position governing off (off itself when it is one), -1 on an unformatted screen.</summary>
		public int AttrPosOf(int off)
		{
			for (int i = 0; i < Size; i++) {
				int p = ((off - i) % Size + Size) % Size;
				if (isAttr[p])
					return p;
			}
			return -1;
		}

		public bool Formatted
		{
			get { return AttrPosOf(0) >= 0; }
		}

		public bool IsProtected(int off)
		{
			int a = AttrPosOf(off);
			return a >= 0 && (a == off || (attr[a] & Protected) != 0);
		}

		/// <summary>Length of the field whose attribute is at a (data positions only).</summary>
		public int FieldLength(int a)
		{
			for (int i = 1; i < Size; i++)
				if (isAttr[(a + i) % Size])
					return i - 1;
			return Size - 1;
		}

		/// <summary>Attribute positions in screen order.</summary>
		public List<int> AttrPositions()
		{
			List<int> l = new List<int>();
			for (int i = 0; i < Size; i++)
				if (isAttr[i])
					l.Add(i);
			return l;
		}

		public string FieldValue(int a)
		{
			StringBuilder sb = new StringBuilder();
			int len = FieldLength(a);
			for (int i = 1; i <= len; i++)
				sb.Append(text[(a + i) % Size]);
			return sb.ToString();
		}

		public string GetText(int off, int len)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < len; i++)
				sb.Append(text[(off + i) % Size]);
			return sb.ToString();
		}

		/// <summary>First data position of the next unprotected field after from (wrapping), or -1.</summary>
		public int NextInput(int from)
		{
			for (int i = 1; i <= Size; i++) {
				int p = (from + i) % Size;
				if (isAttr[p] && (attr[p] & Protected) == 0 && FieldLength(p) > 0)
					return (p + 1) % Size;
			}
			return -1;
		}

		public int PrevInput(int from)
		{
			for (int i = 1; i <= Size; i++) {
				int p = ((from - i) % Size + Size) % Size;
				if (isAttr[p] && (attr[p] & Protected) == 0 && FieldLength(p) > 0 && (p + 1) % Size != from)
					return (p + 1) % Size;
			}
			return -1;
		}

		public void Home()
		{
			int f = NextInput(Size - 1);
			cursor = f < 0 ? 0 : f;
		}

		public void ResetMDT()
		{
			for (int i = 0; i < Size; i++)
				if (isAttr[i])
					attr[i] = (byte)(attr[i] & ~MDT);
		}

		public int SetMDTAt(int off)
		{
			int a = AttrPosOf(off);
			if (a < 0)
				return RC.RC_BADOFFSET;
			attr[a] |= MDT;
			return RC.OK;
		}

		/// <summary>Types one character at the cursor (the terminal's local edit).</summary>
		public int Type(char c)
		{
			if (locked)
				return RC.RC_LOCKED;
			if (IsProtected(cursor))
				return RC.RC_PROTECTED;
			int a = AttrPosOf(cursor);
			if (a >= 0 && (attr[a] & Numeric) != 0 && !char.IsDigit(c) && c != '.' && c != '-' && c != ' ')
				return RC.RC_PROTECTED;
			text[cursor] = c;
			if (a >= 0)
				attr[a] |= MDT;
			cursor = (cursor + 1) % Size;
			if (isAttr[cursor]) {
				int n = NextInput(cursor);
				if (n >= 0)
					cursor = n;
			}
			return RC.OK;
		}

		/// <summary>Writes text into the unprotected field at off (SetText): no MDT or cursor change.</summary>
		public int SetText(int off, string s, int length)
		{
			if (off < 0 || off >= Size)
				return RC.RC_BADOFFSET;
			if (IsProtected(off))
				return RC.RC_PROTECTED;
			int a = AttrPosOf(off);
			int end = a < 0 ? Size : (a + 1) + FieldLength(a);   // exclusive, may pass Size when wrapping
			if (end <= off)
				end += Size;
			int n = length < 0 ? s.Length : length;
			for (int i = 0; i < n && off + i < end; i++)
				text[(off + i) % Size] = i < s.Length ? s[i] : ' ';
			return RC.OK;
		}

		/// <summary>Applies one editing key; returns RC_BADKEY for keys it does not know.</summary>
		public int Edit(string key)
		{
			if (key == "reset") {
				locked = false;
				return RC.OK;
			}
			if (locked)
				return RC.RC_LOCKED;
			int a;
			switch (key) {
			case "tab":
				a = NextInput(cursor);
				if (a >= 0) cursor = a;
				break;
			case "backtab":
				a = PrevInput(cursor);
				if (a >= 0) cursor = a;
				break;
			case "home":
				Home();
				break;
			case "newline":
				a = NextInput((cursor / Cols) * Cols + Cols - 1);
				if (a >= 0) cursor = a;
				break;
			case "left":
			case "backspace":
				cursor = (cursor + Size - 1) % Size;
				break;
			case "right":
				cursor = (cursor + 1) % Size;
				break;
			case "up":
				cursor = (cursor + Size - Cols) % Size;
				break;
			case "down":
				cursor = (cursor + Cols) % Size;
				break;
			case "eraseeof":
			case "delete":
				if (IsProtected(cursor))
					return RC.RC_PROTECTED;
				a = AttrPosOf(cursor);
				int end = a < 0 ? Size : a + 1 + FieldLength(a);
				if (end <= cursor)
					end += Size;
				if (key == "delete")
					for (int i = cursor; i < end - 1; i++)
						text[i % Size] = text[(i + 1) % Size];
				for (int i = key == "delete" ? end - 1 : cursor; i < end; i++)
					text[i % Size] = ' ';
				if (a >= 0)
					attr[a] |= MDT;
				break;
			case "eraseinput":
				foreach (int p in AttrPositions())
					if ((attr[p] & Protected) == 0) {
						int len = FieldLength(p);
						for (int i = 1; i <= len; i++)
							text[(p + i) % Size] = ' ';
					}
				ResetMDT();
				Home();
				break;
			default:
				return RC.RC_BADKEY;
			}
			return RC.OK;
		}

		public FieldInfo[] Fields()
		{
			List<FieldInfo> l = new List<FieldInfo>();
			foreach (int p in AttrPositions()) {
				byte a = attr[p];
				FieldInfo f = new FieldInfo();
				f.start = (p + 1) % Size;
				f.length = FieldLength(p);
				f.attr = a;
				f.isProtected = (a & Protected) != 0;
				f.numeric = (a & Numeric) != 0;
				f.hidden = (a & NonDisplay) == NonDisplay;
				f.intensified = (a & NonDisplay) == Intensified;
				f.mdt = (a & MDT) != 0;
				f.value = FieldValue(p);
				l.Add(f);
			}
			return l.ToArray();
		}

		/// <summary>The attribute byte in effect at each position.</summary>
		public byte[] AttrMap()
		{
			byte[] m = new byte[Size];
			int a = AttrPosOf(Size - 1);
			for (int i = 0; i < Size; i++) {
				if (isAttr[i])
					a = i;
				m[i] = a < 0 ? (byte)0 : attr[a];
			}
			return m;
		}

		/// <summary>
		/// The screen's fields in the admin API's encoding (monitor, details, recordings' RecFlds):
		/// "offset,length,attr,colour" per attribute, ';'-separated, in screen order. offset is the
		/// 0-based position of the attribute byte, length counts the attribute byte and the field's data,
		/// attr is the 3270 attribute byte in two hex digits, colour the extended colour 0..7.
		/// </summary>
		public string EncodeFields()
		{
			StringBuilder sb = new StringBuilder();
			foreach (int p in AttrPositions()) {
				if (sb.Length > 0)
					sb.Append(';');
				sb.Append(p).Append(',').Append(FieldLength(p) + 1).Append(',').Append(attr[p].ToString("X2")).Append(',').Append(color[p]);
			}
			return sb.ToString();
		}

		/// <summary>The text a viewer shows: nondisplay fields blanked.</summary>
		public string DisplayText()
		{
			char[] t = (char[])text.Clone();
			foreach (int p in AttrPositions())
				if ((attr[p] & NonDisplay) == NonDisplay) {
					int len = FieldLength(p);
					for (int i = 1; i <= len; i++)
						t[(p + i) % Size] = ' ';
				}
			return new string(t);
		}
	}
}
