// Stand-in for the session recorder of the emulation service "FlyToolsSvr": while recording is on, each
// session writes a recording file (<name>.rec, XML) into the recordings folder, in the form 006's viewer
// (ViewRecording, AutoStarter) reads with "viewrec/<name>.rec/text":
//   <Recording name="..." host="..." session="3" started="..."><Lines>
//     <Line Type="TS">start time</Line>
//     <Line Type="SCN:IN" TS="ts" Name="SIGNON" Rows="24" Cols="80" Cursor="offset">screen text, rows*cols
//        characters (CDATA; nondisplay fields blanked)</Line>
//     <Line Type="RecFlds" TS="ts">the screen's fields, Screen3270.EncodeFields: "offset,length,attr,colour;..."</Line>
//     <Line Type="RecInfo" TS="ts">name\nshortDesc\nidScn\ncomment (setrecinfo)</Line>
//     <Line Type="RecChanges" TS="ts">"N changes=[aid]" then one line per modified field "row,col,len=value"
//        (row, col 0-based, of the field's first data position; nondisplay fields as '*')</Line>
//     <Line Type="AID:OUT" TS="ts">[enter]  ("[exiting]" when the session ends)</Line>
//   </Lines></Recording>
// TS is yyyyMMddHHmmssfff, unique and rising within a recording; the lines after an SCN:IN belong to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace FVTermService
{
	public class Recorder
	{
		private static Dictionary<string, Recorder> open = new Dictionary<string, Recorder>(StringComparer.OrdinalIgnoreCase);

		public string path;
		private XmlDocument doc;
		private XmlElement lines;
		private long lastTS;

		public Recorder(string folder, string name, string host, int session)
		{
			path = Path.Combine(folder, name);
			doc = new XmlDocument();
			XmlElement root = doc.CreateElement("Recording");
			root.SetAttribute("name", name);
			root.SetAttribute("host", host);
			root.SetAttribute("session", session.ToString());
			root.SetAttribute("started", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
			doc.AppendChild(root);
			lines = doc.CreateElement("Lines");
			root.AppendChild(lines);
			Add("TS", null).InnerText = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
			lock (open)
				open[path] = this;
		}

		private XmlElement Add(string type, string ts)
		{
			XmlElement e = doc.CreateElement("Line");
			e.SetAttribute("Type", type);
			if (ts != null)
				e.SetAttribute("TS", ts);
			lines.AppendChild(e);
			return e;
		}

		private string NextTS()
		{
			long ts = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
			lastTS = ts > lastTS ? ts : lastTS + 1;
			return lastTS.ToString();
		}

		/// <summary>A screen the host wrote.</summary>
		public void Screen(Screen3270 s)
		{
			lock (this) {
				string ts = NextTS();
				XmlElement e = Add("SCN:IN", ts);
				e.SetAttribute("Name", s.name);
				e.SetAttribute("Rows", Screen3270.Rows.ToString());
				e.SetAttribute("Cols", Screen3270.Cols.ToString());
				e.SetAttribute("Cursor", s.cursor.ToString());
				e.AppendChild(doc.CreateCDataSection(s.DisplayText()));
				Add("RecFlds", ts).InnerText = s.EncodeFields();
				Save();
			}
		}

		/// <summary>The modified fields and the AID key the user sent from the current screen.</summary>
		public void Changes(Screen3270 s, string aid)
		{
			lock (this) {
				string ts = lastTS.ToString();
				StringBuilder sb = new StringBuilder();
				int n = 0;
				foreach (int p in s.AttrPositions()) {
					if ((s.attr[p] & Screen3270.MDT) == 0 || (s.attr[p] & Screen3270.Protected) != 0)
						continue;
					int start = (p + 1) % Screen3270.Size;
					string v = s.FieldValue(p).TrimEnd();
					if ((s.attr[p] & Screen3270.NonDisplay) == Screen3270.NonDisplay)
						v = new string('*', v.Length);
					sb.Append('\n').Append(start / Screen3270.Cols).Append(',').Append(start % Screen3270.Cols).Append(',')
						.Append(s.FieldLength(p)).Append('=').Append(v);
					n++;
				}
				Add("RecChanges", ts).InnerText = n + " changes=" + aid + sb;
				Add("AID:OUT", ts).InnerText = aid;
				Save();
			}
		}

		public void End()
		{
			lock (this) {
				Add("AID:OUT", lastTS.ToString()).InnerText = "[exiting]";
				Save();
			}
			lock (open)
				open.Remove(path);
		}

		private void Save()
		{
			try {
				doc.Save(path);
			} catch (Exception e) {
				Log.Write("recorder", path + ": " + e.Message);
			}
		}

		/// <summary>setrecinfo: stores the screen details of the screen with this TS (replacing earlier ones).</summary>
		public static bool SetInfo(string file, string ts, string[] info)
		{
			Recorder live;
			lock (open)
				open.TryGetValue(file, out live);
			XmlDocument d;
			if (live != null)
				d = live.doc;
			else {
				if (!File.Exists(file))
					return false;
				d = new XmlDocument();
				d.Load(file);
			}
			lock (live == null ? (object)d : live) {
				XmlElement scn = (XmlElement)d.SelectSingleNode("/Recording/Lines/Line[@Type='SCN:IN' and @TS='" + ts.Replace("'", "") + "']");
				if (scn == null)
					return false;
				XmlNode after = scn;
				for (XmlNode n = scn.NextSibling; n != null && ((XmlElement)n).GetAttribute("Type") != "SCN:IN"; n = n.NextSibling) {
					string t = ((XmlElement)n).GetAttribute("Type");
					if (t == "RecInfo") {
						after = n.PreviousSibling;
						n.ParentNode.RemoveChild(n);
						break;
					}
					if (t == "RecFlds")
						after = n;
				}
				XmlElement e = d.CreateElement("Line");
				e.SetAttribute("Type", "RecInfo");
				e.SetAttribute("TS", ts);
				e.InnerText = string.Join("\n", info);
				after.ParentNode.InsertAfter(e, after);
				d.Save(file);
			}
			return true;
		}
	}
}
