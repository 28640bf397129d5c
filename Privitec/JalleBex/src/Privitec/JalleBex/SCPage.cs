using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.Win32;

using ValvoRa;

namespace Privitec.JalleBex
{
	/// <summary>
	/// Custom web page class for FVTerm
	/// Most Web forms will want to inherit from this class or borrow appropropriate code
	/// Implements the following features:
	///		- Within a session, either creates a new emulator session, or connects
	///			to an existing session
	///		- Handles enter and cancel of host entries
	///		- Supports embedded JavaScript to for FVTerm
	///		- Provides passthru virtual terminal script support
	///	</summary>
	public class SCPage : Page
	{
		protected HostConnection oConn = null;
		protected HostScreen oScreen = null;

		public HostConnection hostConnection
		{
			get { return oConn; }
		}
		public HostScreen hostScreen
		{
			get { return oScreen; }
		}
		public HostScreen ptScreen(string ptMode)
		{
			if (!CheckMode(ptMode))
				return (null);
			return (oScreen);
		}

		private bool CheckMode(string ptMode)
		{
			const string ptTkn = "aw3-8weinzb=h;wi2=48jaopjwepoja13-2";
			if (ptMode.Equals(ptTkn.Substring(4, 9)))
				return (true);
			return (false);
		}

		// Pass-thru members
		/// <summary>
		/// number of rows in the screen
		/// </summary>
		public int screenRowSize
		{
			get { return oScreen != null ? oScreen.screenRowSize : 0; }
		}
		/// <summary>
		/// number of columns in the screen
		/// </summary>
		public int screenColSize
		{
			get { return oScreen != null ? oScreen.screenColSize : 0; }
		}
		/// <summary>
		/// row position of the cursor
		/// </summary>
		public int screenCursorRow
		{
			get { return oScreen != null ? oScreen.cursorRow : 0; }
			set { if (oScreen != null) oScreen.cursorRow = value; }
		}
		/// <summary>
		/// column position of the cursor
		/// </summary>
		public int screenCursorCol
		{
			get { return oScreen != null ? oScreen.cursorCol : 0; }
			set { if (oScreen != null) oScreen.cursorCol = value; }
		}
		/// <summary>
		/// offset position of the cursor
		/// </summary>
		public int screenCursorOffset
		{
			get { return oScreen != null ? oScreen.cursorOffset : 0; }
			set { if (oScreen != null) oScreen.cursorOffset = value; }
		}

		/// <summary>
		/// set the pad character and pad mode
		/// </summary>
		/// <param name="paddingChar">this character will be used as the pad character, or will be
		/// ignored when calculating maxlength</param>
		/// <param name="paddingMode">if set to true, maxlength results include pad characters</param>
		public void SetPad(string paddingChar, bool paddingMode)
		{
			if (paddingChar == null)
				paddingChar = "\\0";
			if (oScreen == null)
				return;
			oScreen.paddingChar = paddingChar;
			oScreen.paddingMode = paddingMode;
			oScreen.stripPadPWOnly = SCWebSvc.hostStripPadPWOnly["*"];
		}
		public string screenGetText(int offset, int length)
		{
			if (oScreen == null)
				return (null);
			return oScreen.getText(offset, length);
		}
		public string screenGetText(int row, int column, int length)
		{
			if (oScreen == null)
				return (null);
			return oScreen.getText(row, column, length);
		}
		public void screenSetText(int offset, string Value)
		{
			if (oScreen == null)
				return;
			oScreen.setText(offset, Value);
		}
		public void screenSetText(int row, int column, string Value)
		{
			if (oScreen == null)
				return;
			oScreen.setText(row, column, Value);
		}

		static SCPage()
		{
			SCDispatcher.LoadDefinitionFiles();
		}

		/// <summary>
		/// Emulator client-side support and initialization
		/// Primarily for use by FVTerm forms and master page HTML code
		/// Provides the following functions
		///		- Emits an Emulator instance for the current session
		///		- Emits Style Sheet for terminal data display
		///		- Emits JavaScript to trap key strokes
		/// </summary>
		public string SCHeaderJS()
		{
			string scrnJS;
			string applName;
			int sCol, sLoc;

			int sRow, sWC;
			string scrnStr;
			string scrDfn;
			string sProto;
			int sMsg;

			if (oScreen != null && oConn.connected) {
				sLoc = Math.Max(oScreen.cursorOffset, 0);
				sRow = oScreen.screenRowSize;
				sCol = oScreen.screenColSize;
				scrDfn = oConn.sessionCookieName;
				sWC = oScreen.hostWriteCount;
				scrnStr = "true";
				sMsg = oScreen.msgWaiting;
				sProto = SCProtocol + "(" + oScreen.altCodePage + ")";
			}
			else {
				sLoc = 0;
				sRow = 0;
				sCol = 0;
				scrnStr = "false";
				scrDfn = "closed";
				sWC = 0;
				sMsg = 0;
				sProto = SCProtocol;		// don't want alt code page on closed screen
			}
			scrnJS = "var em=new Object();\n";
			scrnJS += "try{em=new parent.Emul(document,'" + scrDfn + "');}" +
				"catch(e){}\n" +
				"function scf(ifx,ev){if (typeof(parent.SCFocus)!='undefined') return parent.SCFocus(em,ev,parent.SCKEV(em,ifx,ev));}\n" +
				"function scb(ifx,ev){if (typeof(parent.SCBlur)!='undefined') return parent.SCBlur(em,parent.SCKEV(em,ifx,ev).field);}\n" +
				"function sckd(ifx,ev){parent.KDCount++;return parent.SCKeyDown(em,ev,parent.SCKEV(em,ifx,ev));}\n" +
				"function scku(ifx,ev){parent.KUCount++;return parent.SCKeyUp(em,ev,parent.SCKEV(em,ifx,ev));}\n" +
				"function sckp(ifx,ev){parent.KPCount++;return parent.SCKeyPress(em,ev,parent.SCKEV(em,ifx,ev),false);}\n";
			scrnJS += "em.csrO=" + sLoc + ";\n" +
			"if (typeof(parent.SCTStatus)!='undefined') parent.SCTStatus(em,false,'" + sProto + "'," + scrnStr + ",'" + scrDfn + "'," + sRow + "," + sCol + "," + sWC + "," + sMsg + ");\n" +
			"if (typeof(parent.SCStyEmit)!='undefined') parent.SCStyEmit(document);\n" +
			"if (typeof(parent.ptEmbedText)!='undefined') document.write(parent.ptEmbedText);\n";

			return (scrnJS);

		}

		/// <summary>
		/// Key binding option
		/// </summary>
		public string htKeyTrapOpt = "no";

		/// <summary>
		/// Emulator key trap object markup
		/// </summary>
		public string htKeyTrapper = "<OBJECT ID=\"SCKeyTrap\" CLASSID=\"CLSID:756E992D-E80E-4DCE-87BB-DC99F3C45D0C\"\n" +
			 "CODEBASE=\"SCKeyTrap.cab#version=1,0,0,5\"></OBJECT>";

		/// <summary>
		/// Default emulator protocol
		/// </summary>
		public string SCProtocol = "none";
		/// <summary>
		/// The SessionCookieName as emitted by HeaderJS (qv)
		/// </summary>
		public string SCKey = "";

		/// <summary>
		/// Screen list, set to "*" by SCInit
		/// </summary>
		public string screenList = null;
		public string activeScreen = null;

		protected override void OnInit(EventArgs e)
		{
			InitializeSCPage();
			SCInit();
			base.OnInit(e);
		}

		/// <summary>
		/// Overriable function for applications requiring things to be done on OnInit
		/// Primarily, when extending SCPage to create an application-global head/master page class and pass the connection (SCKey) to a secondary page
		/// </summary>
		public virtual void SCInit()
		{
			screenList = "*";
		}

		/// <summary>
		/// Sends a command key to the current emulator
		/// </summary>
		/// <param name="aidKey">the command key to send</param>
		/// <returns>True if the command is sent, false if we could not get a session for some reason</returns>
		public virtual bool Enter(string aidKey)
		{
			if (oScreen != null) {
				HostInfo.CheckUserID(oConn, oScreen, true);
				if (SCDispatcher.logFolder != null) {
					DebugLogs data = new DebugLogs(SCDispatcher.logFolder, oConn);
					data.DbgScreen("TermKey", oScreen, aidKey, null);
				}
				oScreen.putCommand(aidKey);
				HostInfo.CheckUserID(oConn, oScreen, false);
				if (SCDispatcher.logFolder != null) {
					DebugLogs data = new DebugLogs(SCDispatcher.logFolder, oConn);
					data.DbgScreen("TermUpdate", oScreen);
				}
			}
			else
				if (!ClientScript.IsClientScriptBlockRegistered("nosess"))
					ClientScript.RegisterClientScriptBlock(typeof(string), "nosess", noSessWarning);
			return (oScreen != null);
		}

		/// <summary>
		/// Disconnect from the host session
		/// </summary>
		/// <returns>False if this page hasn't established a connection, true when the shared session is
		/// dropped (if this page has established that last connection to the shared session)</returns>
		public bool CloseHostSession()
		{
			if (oConn != null) {
				if (oConn.connected) {
					if (SCDispatcher.logFolder != null) {
						DebugLogs data = new DebugLogs(SCDispatcher.logFolder, oConn);
						data.Log("TermClose", "FVTerm stopping shared session");
					}
					oConn.disconnect("stop");
				}
				oConn = null;
				oScreen = null;
				SCKey = "closed";
				return (true);
			}
			return (false);
		}
		/// <summary>
		/// Hook Init to our local InnerLoad function 
		/// </summary>
		protected void InitializeSCPage()
		{
			Init += new EventHandler(Page_InnerLoad);
		}

		/// <summary>
		/// Arrange to connect to a shared or a dedicated Host Session
		/// </summary>
		public virtual bool DoConnect(bool IsRefresh)
		{
			try {
				// This should be a clean disconnect (shut down winsock connection from this end)
				oConn.disconnect("@x-a");
				// This should be a clean connect (add a fresh winsock connection to the session queue)
				oConn.connect(IsRefresh ? "refresh" : "termEntry");
			}
			catch (Exception ex) {
				if (ex.Message.IndexOf("Resource is unavailable") != -1) {
					return (false);
				}
				else
					throw (ex);
			}
			if (!oConn.connected) {
				oConn = null;
				SCKey = "closed";
				throw (new SystemException("Connection failed"));
			}
			oConn.ignoreEmptyBuffers = false;
			SCKey = oConn.sessionCookieName;
			oScreen = oConn.getScreen();
			if (SCKey != null && SCDispatcher.logFolder != null) {
				DebugLogs data = new DebugLogs(SCDispatcher.logFolder, oConn);
				data.Log("SCStart", "FVTerm connected to shared session");
			}
			return (true);
		}

		private void Page_InnerLoad(object sender, EventArgs e)
		{
			// First check out which context this is happening in
			string aidKey = null;
			string method;
			NameValueCollection gValues;
			string hwCount;
			int hostWriteCount;
			bool abandoned = false;

			try {
				HttpRequest Request = HttpContext.Current.Request;
				if (this == this.Context.Handler) {
					// Processing the global page using the standard request
					if (Request.HttpMethod.Equals("POST")) {
						method = "request";
						gValues = Request.Form;
					}
					else {
						method = "get";
						gValues = Request.QueryString;
					}
					SCKey = gValues["SC_K"];
					aidKey = gValues["SC_A"];
					hwCount = gValues["SC_HW"];
					string hostParm = gValues["host"];
					if (hwCount != null)
						hostWriteCount = Int32.Parse(hwCount);
					else
						hostWriteCount = 0;
					if (SCKey == null || aidKey.Equals("[connect]") || !SCKey.Equals("closed")) {
						oConn = new HostConnection();
						oConn.logText("FormTermEntry", "aidKey:" + aidKey + "; SCKey:" + SCKey + "; hostWriteCount:" + hostWriteCount.ToString());
						// get a handle on the host session
						if (SCKey != null && !SCKey.Equals(String.Empty) && !aidKey.Equals("[connect]")) {
							oConn.sessionKey = SCWebSvc.GetSessionKey(SCKey);
							abandoned = aidKey.Equals("[refresh]");
						}
						else if (hostParm != null && !hostParm.Equals("default")) {
							int ix = hostParm.IndexOf(":");
							if (ix == -1)
								oConn.hostName = hostParm;
							else {
								oConn.sessionOptions = "luname:" + hostParm.Substring(ix + 1);
								if (hostParm.Substring(0, ix) != "default")
									oConn.hostName = hostParm.Substring(0, ix);
							}
						}
						if (!DoConnect(abandoned)) {
							if (!ClientScript.IsClientScriptBlockRegistered("scexcept"))
								ClientScript.RegisterClientScriptBlock(typeof(string), "scexcept",
    							"<script language=\"javascript\">alert('Sorry, no host sessions are currently available...please try again...')</script>");
						}
					}
					else
						oConn = null;
					if (oConn != null) {
						SCProtocol = oConn.sessionType;
						if (aidKey == "[close]")
							CloseHostSession();
						// If the incoming message was an Enter, put the values of the form fields and then the command
						else if (aidKey != "" && aidKey != "[connect]" && method == "request") {
							LoadSCValues(gValues, hostWriteCount);
							if (aidKey != "[refresh]") {
								if (hostWriteCount != oScreen.hostWriteCount) {
									if (!ClientScript.IsClientScriptBlockRegistered("scsync"))
										ClientScript.RegisterClientScriptBlock(typeof(string), "scsync",
											"<script language=\"javascript\">parent.SnapHist('OUTOFSYNC-"
											+ hostWriteCount + "," + oScreen.hostWriteCount + "');alert('Warning: Web Page entry out-of-sync with active screen...\\n"
											+ "Entries and any entry key are ignored...\\n\\nCurrent screen displayed...');</script>");
								}
								// Submit the Enter to the Emulator
								else
									Enter(aidKey);
							}
						}
					}
					else
						SCProtocol = "none";
				}
				else {
					// We are in a secondary page context - pick up the class info
					SCPage SCBase = (SCPage)this.Context.Handler;
					SCKey = SCBase.SCKey;
					oConn = SCBase.oConn;
					oScreen = SCBase.oScreen;
				}
			}
			catch (Exception ex) {
				if (aidKey == null || !aidKey.Equals("[close]"))
					if (!ClientScript.IsClientScriptBlockRegistered("scexcept"))
						ClientScript.RegisterClientScriptBlock(typeof(string), "scexcept",
							"<script language=\"javascript\">alert('Host Session Error! (Page_Load)\\nSource: " + Escape(ex.Source) + "\\n\\nError: " + Escape(ex.Message) + "')</script>");
			}
		}

		private string noSessWarning = "<script language=\"javascript\">alert('No Host Session is Available!')</script>";
		private string Escape(string text)
		{
			System.Text.StringBuilder escaped = new System.Text.StringBuilder();
			Char c;
			for (int j = 0; j < text.Length; j++) {
				c = text[j];
				if (c.CompareTo(' ') < 0)
					escaped.Append(" ");
				else
					escaped.Append(c);
			}
			return escaped.ToString();
		}

		/// <summary>
		/// Communicate emulator session information to web form after processing is complete.
		/// These are standard hidden fields that must appear on any Web Form that supports FVTerm pass-thru  controls
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			try {
				int CursorLoc, hostWriteCount;

				if (oScreen != null && oConn.connected) {
					CursorLoc = Math.Max(oScreen.cursorOffset, 0);
					hostWriteCount = oScreen.hostWriteCount;
				}
				else {
					SCKey = "closed";
					CursorLoc = 0;
					hostWriteCount = 0;
				}
				ClientScript.RegisterHiddenField("SC_K", SCKey);
				ClientScript.RegisterHiddenField("SC_C", CursorLoc.ToString());
				ClientScript.RegisterHiddenField("SC_A", "");
				ClientScript.RegisterHiddenField("SC_HW", hostWriteCount.ToString());
			}
			catch (Exception ex) {
				if (!ClientScript.IsClientScriptBlockRegistered("scexcept"))
					ClientScript.RegisterClientScriptBlock(typeof(string), "scexcept",
					"<script language=\"javascript\">alert('Host Session Error! (Page::Render)\\nSource: " + ex.Source + "\\n\\nError: "
					+ Escape(ex.Message) + "')</script>");
			}
			RenderChildren(writer);
			if (oConn != null && oConn.connected) oConn.disconnect("reserve");
		}

		/// <summary>
		/// Load screen fields (S__???) from postCollection
		/// Called internally by the InnerLoad function
		/// </summary>
		/// <param name="postCollection"></param>
		/// <param name="hostWriteCount"></param>
		private void LoadSCValues(NameValueCollection postCollection, int hostWriteCount)
		{
			string cursorLoc = postCollection["SC_C"];
			int fieldCount = postCollection.Count;

			if (oScreen != null && oScreen.hostWriteCount == hostWriteCount) {
				bool formatted = oScreen.isFormatted;
				for (int j = 0; j < fieldCount; j++) {
					string fieldKey = postCollection.GetKey(j);
					if (fieldKey.StartsWith("S__")) {
						if (formatted)
							oScreen.setText(Int32.Parse(fieldKey.Substring(3)), postCollection.Get(j));
						else {
							string keys = postCollection.Get(j);
							if (keys != "")
								oScreen.putKeys(keys);
						}
					}
				}
			}
			oScreen.cursorOffset = Int32.Parse(cursorLoc);
		}
	}

	/// <summary>
	/// FVTerm pass-thru control
	/// </summary>
	[DefaultProperty("UpperLeftRow"),
		ToolboxData("<{0}:SCPassThru runat=server></{0}:SCPassThru>")]
	public class SCPassThru : Panel
	{
		private int upperLeftRow = 1;
		private int upperLeftColumn = 1;
		private int lowerRightRow = 24;
		private int lowerRightColumn = 80;
		private string hsName = "default";

		/// <summary>
		/// Starting emulator row for pass-thru logic
		/// </summary>
		[Bindable(true),
			Category("Screen"),
			DefaultValue(1)]
		public int LeftRow
		{
			get { return upperLeftRow; }
			set { upperLeftRow = Math.Max(1, value); }
		}

		/// <summary>
		/// Starting emulator column for pass-thru logic
		/// </summary>
		[Bindable(true),
			Category("Screen"),
			DefaultValue(1)]
		public int LeftColumn
		{
			get { return upperLeftColumn; }
			set { upperLeftColumn = Math.Max(1, value); }
		}

		/// <summary>
		/// Ending emulator row for pass-thru
		/// </summary>
		[Bindable(true),
			Category("Screen"),
			DefaultValue(24)]
		public int RightRow
		{
			get { return lowerRightRow; }
			set { lowerRightRow = Math.Max(1, value); }
		}

		/// <summary>
		/// Ending emulator column for pass-thru
		/// </summary>
		[Bindable(true),
			Category("Screen"),
			DefaultValue(80)]
		public int RightColumn
		{
			get { return lowerRightColumn; }
			set { lowerRightColumn = Math.Max(1, value); }
		}

		/// <summary>
		/// hotspots name
		/// </summary>
		[Bindable(true), Category("Screen"), DefaultValue("default")]
		public string HotSpotsName
		{
			get { return hsName; }
			set { hsName = value; }
		}

		protected override string TagName
		{
			get { return "div"; }
		}

		/// <summary>
		/// Render emulator output on client
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			HostScreen oScreen = ((SCPage)(Page)).hostScreen;

			RenderBeginTag(writer);
			if (oScreen != null) {
				int startPos = (LeftRow - 1) * oScreen.screenColSize + LeftColumn - 1;
				int eColCount = Math.Min(oScreen.screenColSize, RightColumn) - LeftColumn + 1;
				writer.Write("<script language=\"javascript\">parent.SCdecode(document,em,false,'SCForm', "
					+ startPos + "," + eColCount + ",'"
					+ oScreen.encodePassThru(LeftRow, LeftColumn, Math.Min(oScreen.screenRowSize, RightRow), Math.Min(oScreen.screenColSize, RightColumn))
					+ "','" + hsName + "',parent.chrH,parent.chrW,parent.lineH,parent.chrAdj);</script>");
			}
			else {
				writer.Write("");
			}
			RenderEndTag(writer);
		}
	}
}
