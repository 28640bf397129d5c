// Stand-in for the host (3270 application) the emulation service "FlyToolsSvr" connected its sessions to:
// a small simulated host with a sign-on screen (user ID and password), a main menu and an inquiry screen
// that answers from what was typed. It reads the modified fields when an AID key arrives and writes its
// answer screen, as a host application does.
using System;
using System.Collections.Generic;

namespace FVTermService
{
	public class SimHost
	{
		public string userID = "";       // the user ID signed on ("" = not signed on)
		public string message = "";      // the last error message the host wrote ("" = none)
		private Dictionary<string, int> inputs = new Dictionary<string, int>();   // field name -> attribute position
		private Screen3270 scn;
		private string hostName;

		public SimHost(Screen3270 scn, string hostName)
		{
			this.scn = scn;
			this.hostName = hostName;
		}

		/// <summary>The screen a new session shows.</summary>
		public void Start()
		{
			SignOn("");
		}

		/// <summary>
		/// An AID key arrived ("enter", "pf1".."pf24", "pa1".."pa3", "clear"): read the modified fields
		/// and write the answer screen.
		/// </summary>
		public void Aid(string aid)
		{
			Dictionary<string, string> typed = new Dictionary<string, string>();
			foreach (KeyValuePair<string, int> f in inputs)
				typed[f.Key] = scn.FieldValue(f.Value).Trim();
			string current = scn.name;
			if (aid == "clear") {
				Redisplay(current, typed, "");
				return;
			}
			switch (current) {
			case "SIGNON":
				if (aid != "enter")
					SignOn("FVS004E " + aid.ToUpper() + " IS NOT ACTIVE ON THIS SCREEN");
				else if (typed["userid"] == "")
					SignOn("FVS001E USER ID MISSING - ENTER YOUR USER ID TO SIGN ON");
				else {
					userID = typed["userid"].ToUpper();
					Menu("");
				}
				break;
			case "MENU":
				if (aid == "pf3")
					SignOff();
				else if (aid != "enter")
					Menu("FVS004E " + aid.ToUpper() + " IS NOT ACTIVE ON THIS SCREEN");
				else if (typed["option"] == "1")
					Inquiry("", "");
				else if (typed["option"] == "2")
					SignOff();
				else
					Menu("FVS002E INVALID OPTION '" + typed["option"] + "' - ENTER 1 OR 2");
				break;
			case "INQUIRY":
				if (aid == "pf3")
					Menu("");
				else if (aid != "enter")
					Inquiry(typed["text"], "FVS004E " + aid.ToUpper() + " IS NOT ACTIVE ON THIS SCREEN");
				else if (typed["text"] == "")
					Inquiry("", "FVS003E NOTHING TO INQUIRE - TYPE SOME TEXT");
				else
					Inquiry(typed["text"], "");
				break;
			}
		}

		private void Redisplay(string current, Dictionary<string, string> typed, string msg)
		{
			if (current == "MENU")
				Menu(msg);
			else if (current == "INQUIRY")
				Inquiry("", msg);
			else
				SignOn(msg);
		}

		private void SignOff()
		{
			userID = "";
			SignOn("FVS005I SIGNED OFF");
		}

		private void Begin(string name, int id, string title)
		{
			scn.Clear();
			inputs.Clear();
			scn.name = name;
			scn.id = id;
			scn.SetAttr(0, Screen3270.AutoSkip, 5);
			scn.Put(Screen3270.Offset(1, 2), name);
			scn.Put(Screen3270.Offset(1, 40 - title.Length / 2), title);
			scn.Put(Screen3270.Offset(1, 70), DateTime.Now.ToString("HH:mm:ss"));
			scn.Put(Screen3270.Offset(2, 2), "HOST " + hostName.ToUpper());
		}

		private void Label(int row, int col, string text)
		{
			scn.Put(Screen3270.Offset(row, col), text);
		}

		private void Input(string name, int row, int col, int len, byte a, string value)
		{
			int off = Screen3270.Offset(row, col) - 1;
			scn.SetAttr(off, a, 4);
			scn.Put(off + 1, value);
			scn.SetAttr(off + 1 + len, Screen3270.AutoSkip, 5);
			inputs[name] = off;
		}

		private void End(string msg)
		{
			message = msg;
			if (msg != "") {
				int off = Screen3270.Offset(23, 1);
				scn.SetAttr(off, Screen3270.AutoSkip | Screen3270.Intensified, msg.Contains("E ") ? (byte)2 : (byte)7);
				scn.Put(off + 1, msg);
				if (msg.Contains("E "))
					scn.bellCount++;
			}
			scn.Put(Screen3270.Offset(24, 2), scn.name == "SIGNON" ? "ENTER=SIGN ON" : "ENTER=PROCESS  PF3=RETURN");
			scn.ResetMDT();
			scn.Home();
		}

		private void SignOn(string msg)
		{
			Begin("SIGNON", 1, "SIMULATED HOST - SIGN ON");
			Label(6, 10, "USER ID  ===>");
			Input("userid", 6, 25, 8, 0, "");
			Label(8, 10, "PASSWORD ===>");
			Input("password", 8, 25, 8, Screen3270.NonDisplay, "");
			End(msg);
		}

		private void Menu(string msg)
		{
			Begin("MENU", 2, "MAIN MENU");
			Label(4, 10, "USER: " + userID);
			Label(7, 10, "1  INQUIRY");
			Label(8, 10, "2  SIGN OFF");
			Label(11, 10, "OPTION ===>");
			Input("option", 11, 23, 1, Screen3270.Numeric, "");
			End(msg);
		}

		private void Inquiry(string typed, string msg)
		{
			Begin("INQUIRY", 3, "INQUIRY");
			Label(4, 10, "USER: " + userID);
			Label(6, 10, "TEXT ===>");
			Input("text", 6, 21, 40, 0, typed);
			if (typed != "" && msg == "") {
				char[] rev = typed.ToCharArray();
				Array.Reverse(rev);
				Label(9, 10, "YOU TYPED:  " + typed);
				Label(10, 10, "LENGTH:     " + typed.Length);
				Label(11, 10, "UPPERCASE:  " + typed.ToUpper());
				Label(12, 10, "REVERSED:   " + new string(rev));
				Label(13, 10, "ANSWERED FOR " + userID + " AT " + DateTime.Now.ToString("HH:mm:ss"));
			}
			End(msg);
		}
	}
}
