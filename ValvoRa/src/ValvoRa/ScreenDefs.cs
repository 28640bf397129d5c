/*
 * Parses screen definition files into ScreenRule objects and keeps them in a static,
 * case-insensitive dictionary keyed by full name, while AddRule also registers each screen in the
 * native screen table. Recognize matches a screen snapshot against the rules' recognition texts.
 * ScreenDef holds a native screen pointer, finds its rule by the full name the native side
 * reports, and hands out ScreenMap objects whose MapField entries give field positions. Every
 * shown access to the rules dictionary locks it. HostAttribute wraps one 3270 attribute byte, and
 * XferInfo exposes a file transfer state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FVTermLink;

namespace ValvoRa
{
	/// <summary>
	/// One screen of a loaded definition file: how it is recognised and its field maps. The native
	/// screen table (FindScreen, getCurrentScn) holds its name; the rest is kept here by full name.
	/// </summary>
	internal class ScreenRule
	{
		public unsafe _SCN* pScn;
		public string fullName;
		public int appID;
		public List<MapField> recog = new List<MapField>();
		public List<string> recogText = new List<string>();
		public List<ScreenMap> maps = new List<ScreenMap>();
	}

	public partial class ScreenDefControl
	{
		internal static Dictionary<string, ScreenRule> rules = new Dictionary<string, ScreenRule>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Loads a screen definition file. Its lines (blank lines and lines starting with # are skipped):
		///   application &lt;name&gt;                 the application the screens below belong to
		///   screen &lt;name&gt;                      starts a screen (full name application.name)
		///   recog &lt;row&gt; &lt;col&gt; &lt;text&gt;           the screen is shown when text stands at row,col
		///   map &lt;name&gt; [&lt;rows&gt; &lt;height&gt;]         starts a field map (several rows of height rows each)
		///   field &lt;name&gt; &lt;row&gt; &lt;col&gt; &lt;length&gt;   a field of the current map ("default" until a map line)
		/// A file already loaded is loaded again only with reload set.
		/// </summary>
		public unsafe void load(string fileName, [MarshalAs(UnmanagedType.U1)]bool monitorChanges, [MarshalAs(UnmanagedType.U1)]bool reload)
		{
			if (!File.Exists(fileName)) {
				lastParseError = "definition file " + fileName + " not found";
				throw new SCException("ScreenDefControl.load: " + lastParseError);
			}
			// Until an application line appears, the application is the file name without its
			// extension; for example, "defs/payroll.txt" gives "payroll".
			string app = Path.GetFileNameWithoutExtension(fileName);
			ScreenRule rule = null;
			ScreenMap map = null;
			int lineNo = 0;
			foreach (string raw in File.ReadAllLines(fileName)) {
				lineNo++;
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				// With at most five tokens, any words after the fourth stay joined in t[4]; for
				// field lines, that token must parse as a number.
				string[] t = line.Split(new char[] { ' ', '\t' }, 5, StringSplitOptions.RemoveEmptyEntries);
				// Any failure is reported as an SCException naming the file and line, and
				// lastParseError is set: a missing token, a number that does not parse, or a
				// recog, map or field line before any screen line (rule or map is still null).
				// Screens registered by earlier lines stay in rules, because loading stops at the
				// first bad line.
				try {
					switch (t[0].ToLower()) {
					case "application":
						app = t[1];
						break;
					case "screen":
						rule = AddRule(app, t[1]);
						// After a screen line, field lines go to the rule's "default" map, which
						// AddRule always puts at index 0.
						map = rule.maps[0];
						break;
					case "recog":
						rule.recog.Add(MapField.Make(null, int.Parse(t[1]), int.Parse(t[2]), 0));
						// The line is split again into four parts so the recognition text keeps
						// its inner spaces; for example, "recog 1 2 SIGN ON" gives "SIGN ON".
						rule.recogText.Add(line.Split(new char[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries)[3]);
						break;
					case "map":
						// A map line without counts gives one row of height one.
						map = ScreenMap.Make(t[1], t.Length > 2 ? int.Parse(t[2]) : 1, t.Length > 3 ? int.Parse(t[3]) : 1);
						rule.maps.Add(map);
						break;
					case "field":
						map.fields.Add(MapField.Make(t[1], int.Parse(t[2]), int.Parse(t[3]), int.Parse(t[4])));
						break;
					default:
						throw new FormatException("unknown keyword " + t[0]);
					}
				} catch (Exception e) {
					lastParseError = fileName + " line " + lineNo + ": " + e.Message;
					throw new SCException("ScreenDefControl.load: " + lastParseError);
				}
			}
		}

		private static unsafe ScreenRule AddRule(string app, string name)
		{
			ScreenRule rule = new ScreenRule();
			// The native calls take ANSI strings, so both names are copied to unmanaged memory,
			// which is freed once the screen is added.
			IntPtr a = Marshal.StringToHGlobalAnsi(app);
			IntPtr n = Marshal.StringToHGlobalAnsi(name);
			rule.appID = Module1.GetAppID((sbyte*)a.ToPointer());
			rule.pScn = Module1.AddScreenDef((sbyte*)a.ToPointer(), (sbyte*)n.ToPointer(), rule.appID);
			Marshal.FreeHGlobal(a);
			Marshal.FreeHGlobal(n);
			// The key is the full name as the native table reports it, so a second screen with the
			// same full name replaces the earlier rule.
			rule.fullName = Marshal.PtrToStringAnsi(new IntPtr(Module1.ScnFullName(rule.pScn)));
			// Every rule starts with a map named "default". HostScreen's mappedRow methods look
			// this map up by that name.
			rule.maps.Add(ScreenMap.Make("default", 1, 1));
			lock (rules)
				rules[rule.fullName] = rule;
			return rule;
		}

		/// <summary>
		/// The loaded screen of that name ("name" or "application.name"), or null.
		/// </summary>
		public unsafe ScreenDef getScreenDef(string name)
		{
			IntPtr n = Marshal.StringToHGlobalAnsi(name);
			// The lookup passes no application, so name may be plain or qualified.
			_SCN* pScn = Module1.FindScreen(null, (sbyte*)n.ToPointer(), 0);
			Marshal.FreeHGlobal(n);
			if (pScn == null)
				return null;
			// The ScreenDef wraps only the native pointer; its maps are found later through Rule
			// by full name.
			ScreenDef sd = new ScreenDef();
			sd.SetContext(pScn);
			return sd;
		}

		/// <summary>
		/// The loaded screen of the application whose recognition texts all stand on the screen.
		/// </summary>
		internal static ScreenRule Recognize(int appID, ScreenSnapshot snap)
		{
			lock (rules) {
				// Rules are tried in dictionary enumeration order, and the first one whose texts
				// all match is returned.
				foreach (ScreenRule rule in rules.Values) {
					// An appID of 0 lets rules of any application match. A rule with no recog
					// lines never matches, so such a screen is never recognised here.
					if (appID != 0 && rule.appID != appID || rule.recog.Count == 0)
						continue;
					bool all = true;
					for (int i = 0; i < rule.recog.Count && all; i++) {
						// With 80 columns, row 2, column 5 gives offset 80 + 4 = 84.
						int off = (rule.recog[i].row - 1) * snap.cols + rule.recog[i].column - 1;
						string want = rule.recogText[i];
						// A text that would run past the screen end counts as no match rather than
						// throwing. The comparison is ordinal and case-sensitive, and it runs on
						// the raw text, where nulls are not turned into blanks.
						all = off >= 0 && off + want.Length <= snap.text.Length && string.CompareOrdinal(snap.text, off, want, 0, want.Length) == 0;
					}
					if (all)
						return rule;
				}
			}
			return null;
		}
	}

	public partial class ScreenDef
	{
		internal unsafe void SetContext(_SCN* pScnIn)
		{
			pScn = pScnIn;
		}

		private ScreenRule Rule
		{
			get
			{
				ScreenRule rule;
				lock (ScreenDefControl.rules)
					ScreenDefControl.rules.TryGetValue(fullName, out rule);
				return rule;
			}
		}

		public unsafe string fullName
		{
			get { return Marshal.PtrToStringAnsi(new IntPtr(Module1.ScnFullName(pScn))); }
		}

		public unsafe bool treatAsDefault
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return Module1.ScnTreatAsDefault(pScn) != 0; }
		}

		public int mapCount
		{
			get { ScreenRule rule = Rule; return rule == null ? 0 : rule.maps.Count; }
		}

		public unsafe ScreenMap getScreenMap(int mapIndex)
		{
			ScreenRule rule = Rule;
			// Map indexes are zero-based; index 0 is always the "default" map of a loaded screen.
			if (rule == null || mapIndex < 0 || mapIndex >= rule.maps.Count)
				throw new SCException("ScreenDef.getScreenMap: map " + mapIndex + " NOT found in screen " + fullName);
			return rule.maps[mapIndex];
		}

		public unsafe ScreenMap getScreenMap(string mapName)
		{
			ScreenRule rule = Rule;
			if (rule != null)
				foreach (ScreenMap sm in rule.maps)
					if (string.Equals(sm.name, mapName, StringComparison.OrdinalIgnoreCase))
						return sm;
			throw new SCException("ScreenDef.getScreenMap: map " + mapName + " NOT found in screen " + fullName);
		}

		private unsafe void Finalize()
		{
			pScn = null;
		}
	}

	public partial class ScreenMap
	{
		private string mapName;
		private int rows;
		private int height;
		internal List<MapField> fields = new List<MapField>();

		internal static unsafe ScreenMap Make(string name, int rows, int height)
		{
			ScreenMap sm = new ScreenMap();
			// Maps built from a definition file have no native map or top definition behind them.
			sm.SetContext(null, null);
			sm.mapName = name;
			sm.rows = rows;
			sm.height = height;
			return sm;
		}

		internal unsafe void SetContext(_SMAP* psMapIn, _TOPDEF* topDefIn)
		{
			psMap = psMapIn;
			topDef = topDefIn;
		}

		public string name
		{
			get { return mapName; }
		}

		public int fieldCount
		{
			get { return fields.Count; }
		}

		/// <summary>
		/// A map line with a row count of 2 or more makes the map multi-row; the default map is one
		/// row.
		/// </summary>
		public bool multiRow
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return rows > 1; }
		}

		public int numRows
		{
			get { return rows; }
		}

		public int rowHeight
		{
			get { return height; }
		}

		public MapField getMapField(int fieldIndex)
		{
			// Field indexes are zero-based, in the order of the field lines.
			if (fieldIndex < 0 || fieldIndex >= fields.Count)
				throw new SCException("ScreenMap.getMapField: field " + fieldIndex + " NOT found in map " + mapName);
			return fields[fieldIndex];
		}

		public MapField getMapField(string fieldName)
		{
			// Field names are compared without case, and the first match wins if a name repeats.
			foreach (MapField mf in fields)
				if (string.Equals(mf.name, fieldName, StringComparison.OrdinalIgnoreCase))
					return mf;
			throw new SCException("ScreenMap.getMapField: field " + fieldName + " NOT found in map " + mapName);
		}

		private void Finalize()
		{
			fields = new List<MapField>();
		}
	}

	public partial class MapField
	{
		private string fieldName;
		private int fieldRow;
		private int fieldColumn;
		private int fieldLength;

		internal static unsafe MapField Make(string name, int row, int column, int length)
		{
			MapField mf = new MapField();
			mf.SetContext(null, null);
			mf.fieldName = name;
			mf.fieldRow = row;
			mf.fieldColumn = column;
			mf.fieldLength = length;
			return mf;
		}

		internal unsafe void SetContext(_SMFIELD* psmFieldIn, _TOPDEF* topDefIn)
		{
			psmField = psmFieldIn;
			topDef = topDefIn;
		}

		public string name
		{
			get { return fieldName; }
		}

		public int row
		{
			get { return fieldRow; }
		}

		public int column
		{
			get { return fieldColumn; }
		}

		public int length
		{
			get { return fieldLength; }
		}

		private unsafe void Finalize()
		{
			psmField = null;
		}
	}

	public partial class HostScreenField
	{
		private string value;
	}

	public partial class HostAttribute
	{
		private byte attrByte;

		/// <summary>
		/// position is stored as given; HostScreen.getAttribute passes the one-based buffer offset.
		/// </summary>
		internal static HostAttribute Make(byte attr, int position)
		{
			HostAttribute ha = new HostAttribute();
			ha.attrByte = attr;
			ha.pos = position;
			return ha;
		}

		/// <summary>
		/// False for nondisplay fields (both intensity bits of the 3270 attribute set).
		/// </summary>
		public bool visible
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get { return (attrByte & 0x0C) != 0x0C; }
		}
	}

	public partial class XferInfo
	{
		private XferState state;

		internal void SetState(XferState stateIn)
		{
			// A null state is replaced by an empty XferState, so the getters below never read
			// through null.
			state = stateIn != null ? stateIn : new XferState();
		}

		public XferStatus Status
		{
			get { return GetXferStatus(state.status, state.type); }
		}

		public string fileName
		{
			get { return state.fileName; }
		}

		public long fileSize
		{
			get { return state.fileSize; }
		}

		public long transferred
		{
			get { return state.transferred; }
		}

		public string message
		{
			get { return state.message; }
		}
	}
}
