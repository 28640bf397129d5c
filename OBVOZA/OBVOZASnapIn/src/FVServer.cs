/*
 * Acts as the client side of one server's HTTP interface. It builds URLs from the inherited
 * address and port, fetches XML with GetHttpXmlDoc, and turns the replies into FVSession objects,
 * server status, cluster status, a queue string and a configuration document. Refresh fills
 * sessions (or searchSessions) from scratch, while Sync reuses the FVSession objects Refresh
 * created and updates them in place, so Refresh must have run for the IDs Sync receives. Failures
 * are recorded in m_ExceptionInfo and reported by a false or null result instead of being thrown.
 * StartChange and EndChange bracket edits of the display settings, restoring them on cancel or
 * raising OnChanged and refreshing when any setting changed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.ComponentModel;
using System.ComponentModel.Design;

using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;

using VelriRen;

namespace OBVOZA
{
    public class FVServer : FVTermServer
    {
		/// <summary>
		/// Copies taken by StartChange; EndChange restores them on cancel, or compares against them
		/// to decide whether to notify and refresh.
		/// </summary>
		private string bakIPAddress;
		private int bakPort;
		private int bakSeconds;
		private int bakFirstSessionDisplayed;
		private int bakLastSessionDisplayed;
        private bool bakActiveSessionsOnly;

        private bool bakDisplaySessionID;
        /// <summary>
        /// Set by StartChange and not cleared anywhere in this class; while it is false,
        /// EndChange(true) does nothing and EndChange(false) always notifies and refreshes.
        /// </summary>
        private bool settingsBackedUp = false;

        private int bakSessionIconWidth;
        private int bakSessionIconHeight;
        private float bakSessionIDFontSize;

		int m_RefreshSeconds;
        private int m_sessionIconWidth = 19;
        private int m_sessionIconHeight = 11;

        int m_MinSessionDisplayed;
		int m_MaxSessionDisplayed;
        bool m_ActiveSessionsOnly;        
        private bool m_displaySessionID;
        private float m_sessionIDFontSize;

		public ServiceControl sc;
		/// <summary>
		/// Both dictionaries are keyed by the integer form of each session's IdentifierRoot;
		/// Refresh() rebuilds sessions, while SessionSearch and Refresh(true) rebuild
		/// searchSessions.
		/// </summary>
		public Dictionary <int, FVSession> sessions;
		public Dictionary <int, FVSession> searchSessions;

		public XmlDocument configDoc;

		public string clusterServerName;

		/// <summary>
		/// Backing delegate for OnChanged, combined and removed lock-free by its accessors and
		/// invoked by EndChange.
		/// </summary>
		private FVServerChanged c = null;
		private bool m_configHasChanged=false;

		public bool ServerConfigAvailable;

		/// <summary>
		/// Shared by both constructors: sets the range 1..10, a five-second refresh and the tile
		/// settings, matching the DefaultValue attributes on the properties (those attributes do
		/// not set values themselves), and creates empty session dictionaries.
		/// </summary>
		private void init(ServiceControl sc)
		{
			m_RefreshSeconds=5;
			m_MinSessionDisplayed=1;
			m_MaxSessionDisplayed=10;
            m_sessionIconHeight = 11;
            m_sessionIconWidth = 19;
            m_sessionIDFontSize = 6;
            m_displaySessionID = false;
            m_ActiveSessionsOnly = false;
			this.sc=sc;

			sessions=new Dictionary <int, FVSession>();
			searchSessions=new Dictionary <int, FVSession>();
		}

        public FVServer(string IPAddress, int Port):base (IPAddress, Port)
        {
			init(new ServiceControl(true));
        }

		public FVServer(string IPAddress, int Port,ServiceControl sc):base (IPAddress, Port)
		{
			init(sc);
		}

		public void DisplaySession(Microsoft.ManagementConsole.Advanced.Console console, string sessionID)
		{
			// Asks the server for the details of one session; a null reply shows nothing.
			XmlDocument config = SessionCommand("details", sessionID);

            if(config == null)
                return ;
		
			SessionDetails details = new SessionDetails(this, config);
			console.Show(details);
			details.Focus();
		}

        // gets the URL to send a REST request to the server for the list of sessions
		private string getUrl (bool useSync)
		{
			// Example: range 1..10, ActiveSessionsOnly false and no sync give the path
			// /list/1..10/all/F; with useSync and a status from an earlier reply, the last segment
			// is that reply's ListKey instead.
			string listKey = "F";
			if (useSync && status != null)
				listKey = status.ListKey;

			return "http://"+m_ipAddress+":"+m_Port+"/list/"+
					m_MinSessionDisplayed.ToString() + ".." + m_MaxSessionDisplayed.ToString() + "/" +
                    (ActiveSessionsOnly ? "activeOnly" : "all") + "/" +
                     listKey;
		}

        private string getSearchUrl(string searchArg, string searchType)
        {
            // Both arguments are escaped, so slashes or spaces in the search text stay inside one
            // path segment.
            return getSimpleUrl("search") + "/" + Uri.EscapeDataString(searchArg) + "/" + Uri.EscapeDataString(searchType);
        }

        private string getSessionUrl(int sessionID)
        {
            return getSimpleUrl("sessInfo") + "/" + sessionID.ToString();
        }

        private string getQListUrl()
        {
            return getSimpleUrl("qlist");
        }

        private string getCSInfoUrl()
        {
            return getSimpleUrl("csquery");
        }

        private string getHoldUrl()
        {
            return getSimpleUrl("serverHold/ON");
        }

        private string getReleaseUrl()
        {
            return getSimpleUrl("serverHold/OFF");
        }

        private string getSimpleUrl(string command)
        {
            return "http://" + m_ipAddress + ":" + m_Port + "/" + command;
        }

		/// <summary>
		/// Hidden from the property grid; RefreshConfigDoc sets it after a successful fetch and
		/// ApplyConfigChanges clears it after a save.
		/// </summary>
		[Browsable(false)]
		public bool ConfigHasChanged
		{
			get {return m_configHasChanged;}
			set { m_configHasChanged=value ; }
		}

		public XmlDocument RefreshConfigDoc()
		{
			try
			{
	            string url = "http://"+m_ipAddress+":"+m_Port+"/getconfig";
	            configDoc=GetHttpXmlDoc (url);
	            // A null reply leaves an empty document, so callers get a non-null result;
	            // ConfigHasChanged is raised only for a real document, which is what lets
	            // ApplyConfigChanges post it back.
	            if (configDoc == null)
				{
					configDoc = new XmlDocument();
					ServerConfigAvailable = false;
				}
				else
				{
					ServerConfigAvailable = true;
					ConfigHasChanged = true;
				}
			}
			catch (SystemException e)
			{
				// On an exception, ServerConfigAvailable keeps its previous value.
				m_ExceptionInfo = e.ToString();
				configDoc = new XmlDocument();
			}
			return configDoc;
		}

		public void ApplyConfigChanges()
		{
			try
			{
				// Skips the POST unless ConfigHasChanged is set.
				if (ConfigHasChanged == false) return;

				// SaveConfigDoc returns null on failure; Close then throws, the empty catch
				// absorbs it and ConfigHasChanged stays true, so a later call tries the save
				// again.
				WebResponse response = SaveConfigDoc();
				response.Close();
				ConfigHasChanged = false;
			}
			catch (Exception)
			{
			};
		}

		public WebResponse SaveConfigDoc()
		{
			WebResponse response = null;
			try
			{
	            HttpWebRequest req = (HttpWebRequest) WebRequest.Create("http://"+m_ipAddress+":"+m_Port+"/setconfig");
				// Credentials are attached only when the inherited netCreds is set.
				if (netCreds != null)
                req.Credentials = netCreds;
				req.ContentType = "text/xml";
				req.Method = "POST";
				req.KeepAlive = false;

				//Removing all the PrintingFolder elements for the new server
				XmlNodeList printFolders = configDoc.GetElementsByTagName("PrintingFolder");
				// The list from GetElementsByTagName is live, so it is walked from the end;
				// removing from the front would shift later nodes down and skip some. The removal
				// changes configDoc itself, not just the bytes that are posted.
				for( int i= printFolders.Count - 1; i >= 0; i-- )
				{
					XmlNode curEle = printFolders[i];
					curEle.ParentNode.RemoveChild(curEle);
				}
				
				// Every percent sign is sent as %25 before UTF-8 encoding; for example, a value
				// 50% goes out as 50%25.
				byte[] configBytes = Encoding.UTF8.GetBytes(configDoc.OuterXml.Replace("%", "%25"));

				// ContentLength is the byte count rather than the character count, so multi-byte
				// UTF-8 characters are counted correctly.
				req.ContentLength = configBytes.Length;
				using (Stream configStream = req.GetRequestStream())
				{
					configStream.Write(configBytes, 0, configBytes.Length);
				}
				response = req.GetResponse();
			}
			catch (SystemException e)
			{
				m_ExceptionInfo = e.ToString();
			}
			// Null when any step threw; the exception text is then in m_ExceptionInfo.
			return response;
		}

		public bool Refresh ()
		{
			return Refresh(false);
		}
		public bool Refresh (bool forSearch)
		{
			bool result = true;

			// Either mode refills the chosen dictionary in place, so any other holder of the same
			// dictionary sees the new contents.
			Dictionary<int, FVSession> refreshSessions = forSearch ? searchSessions : sessions;

			XmlDocument doc=null;

			try
			{
				// A search refresh lists the comma-separated IDs saved by SessionSearch, for
				// example /list/3,7,12, instead of the configured range.
				string url = forSearch ? ("http://" + m_ipAddress + ":" + m_Port + "/list/" + searchSessionList) : getUrl(false);
				doc = GetHttpXmlDoc(url);
				if (doc == null)
				{
					m_ExceptionInfo = "Server did not respond/return session information";
					return false;
				}


				status=new ServerStatus (doc.DocumentElement);

				// Cleared only after a reply arrives and its status is parsed, so a failed request
				// keeps the previous sessions; an error later in the loop leaves the dictionary
				// partly filled.
				refreshSessions.Clear();

				foreach (XmlNode xmlSession in doc.DocumentElement.ChildNodes)
				{
					FVSession session=new FVSession(this,xmlSession);
					// A duplicate IdentifierRoot makes Add throw, and a non-numeric one makes
					// int.Parse throw; both are caught below and Refresh returns false.
					refreshSessions.Add (int.Parse(session.IdentifierRoot),session);
				}
			}
			catch (SystemException e)
			{
				m_ExceptionInfo = e.ToString();
				result = false;
			}

			return result;
		}

        /// <summary>
        /// Null until the first successful search; afterwards it holds the comma-joined IDs of the
        /// last search. A search with no hits stores an empty string, which still counts as ready.
        /// </summary>
        private string searchSessionList= null;

        public bool SearchIsReady { get { return searchSessionList != null; } }

        private bool firstSearchRefreshDone = false;
        public bool RefreshSearch()
        {
            // this is because the first time after the search result display becomes visible
            // SearchIsReady is not yet updated, so, we want this method to return true no matter what
            if (firstSearchRefreshDone == false)
            {
                firstSearchRefreshDone = true;
                return true;
            }
            // After that first call, returns true without any request while no search has been
            // made; otherwise returns the result of refreshing searchSessions.
            return SearchIsReady == false || Refresh(true);
        }

        public bool SessionSearch(string searchArg, string searchType)
        {
            bool result = true;

            XmlDocument doc = null;

            StringBuilder sb = new StringBuilder();

            try
            {
                doc = GetHttpXmlDoc(getSearchUrl(searchArg, searchType));
                if (doc == null)
                {
                    m_ExceptionInfo = "Server did not respond/return session information";
                    return false;
                }


                status = new ServerStatus(doc.DocumentElement);

                searchSessions.Clear();

                foreach (XmlNode xmlSession in doc.DocumentElement.ChildNodes)
                {
                    FVSession session = new FVSession(this, xmlSession);
                    if (sb.Length > 0)
                        sb.Append(",");
                    sb.Append(session.IdentifierRoot);
                    searchSessions.Add(int.Parse(session.IdentifierRoot), session);
                }

                // Stored only after every returned session was added, so a failed search keeps the
                // previous list.
                searchSessionList = sb.ToString();
                // Re-arms RefreshSearch so that its next call returns true without refetching the
                // results just loaded.
                firstSearchRefreshDone = false;
            }
            catch (SystemException e)
            {
                m_ExceptionInfo = e.ToString();
                result = false;
            }

            return result;
        }

        public FVSession GetSessionInfo(int sessionID)
        {
            FVSession session = null;

            XmlDocument doc = null;

            try
            {
                doc = GetHttpXmlDoc(getSessionUrl(sessionID));
                // Returns null both when the server gives no reply and when building the session
                // throws.
                if (doc != null)
                    session = new FVSession(this, doc.DocumentElement);
            }
            catch (SystemException e)
            {
                m_ExceptionInfo = e.ToString();
            }

            return session;
        }


        /// <summary>
        /// Replaced by each Sync with the sessions named in that reply; the entries are the same
        /// objects already held in sessions, updated in place.
        /// </summary>
        public Dictionary<int, FVSession> synchedSessions;
		public bool Sync()
		{
			bool result=true;

			XmlDocument doc = null;

			try
			{
                doc=GetHttpXmlDoc(getUrl(true));			
				if (doc == null)
				{
					m_ExceptionInfo = "Failed to retrieve Session status from server at " + IPAddress + ", server not responding";
					return false;
				}


				status=new ServerStatus (doc.DocumentElement);
				synchedSessions=new Dictionary <int, FVSession>();
				foreach (XmlNode xmlSession in doc.DocumentElement.ChildNodes)
				{
					int ID=FVSession.GetIDRootInteger(xmlSession);
					// The indexer throws KeyNotFoundException for an ID the last Refresh did not
					// load; it is caught below and Sync returns false, with the sessions earlier
					// in the loop already updated.
					FVSession session=sessions[ID];
					synchedSessions.Add(ID,session);
					FVSession.SetSessionFromXml(session, xmlSession, status.ServerTicks);
				}
			}
			catch (SystemException e)
			{
				// Unlike the other methods, keeps only the message, not the full exception text.
				m_ExceptionInfo = e.Message;
				result = false;
			}

			return result;
		}

		public bool SetServerHoldStatus(bool hold)
		{
			bool result = false;
			XmlDocument doc = null;

			try
			{
				doc = GetHttpXmlDoc(hold ? getHoldUrl() : getReleaseUrl());
				if (doc == null) return false;
				// Success means the root element's text is exactly OK; any other text is reported
				// as false.
				return doc.DocumentElement.InnerText == "OK";
			}
			catch (SystemException e)
			{
				m_ExceptionInfo = e.ToString();
				result = false;
			}

			return result;
		}

		public string QList;
		private void SetQList(string rle, string maxSessionsText)
		{
			// Expands a run-length string into QList, one character per slot, using the parsed
			// maxSessionsText as the array size.
			int maxQuantity = 100;
			int.TryParse(maxSessionsText, out maxQuantity);

			char [] flatList = new char [maxQuantity];

			int i = 0;
			int repeatCount = 0; 
			// Digits are copied as they are. A letter gives a count of letter minus 'a' plus 3 for
			// the next character. A z, a decimal count and a second z give that count for the
			// character after the second z. Example: 1b2z12zX expands to 1, then four 2s, then
			// twelve Xs. Slots past the last one written stay '\0'.
			for (int pos = 0; pos < rle.Length; pos++)
			{
				char ch = rle[pos];
				if (Char.IsDigit(ch)) // place-holders
				{
					flatList[i] = ch;
					i++;
					continue;
				}
				if (ch == 'z')
				{
					pos++;
					int nextZ = pos;
					while (rle[nextZ] != 'z') nextZ++;
					int.TryParse(rle.Substring(pos, nextZ - pos), out repeatCount);
					// Moves to the repeated character; the loop's own pos++ then steps past it.
					pos = nextZ + 1;
					ch = rle[pos];
				}
				else
				{
					repeatCount = ch - 'a' + 3;
					pos++;
					ch = rle[pos];
				}
				for (; repeatCount > 0 ; repeatCount--)
				{
					flatList[i] = ch;
					i++;
				}
			}
			QList = new string(flatList);
		}

		public bool RefreshQList()
		{
			bool result = true;
			XmlDocument doc = null;

			try
			{
				doc = GetHttpXmlDoc(getQListUrl());

				// A missing document, root or max attribute returns false without touching QList.
				XmlAttribute maxSessionsAtt = doc == null ? null : doc.DocumentElement == null ? null : doc.DocumentElement.Attributes["max"];

				if (maxSessionsAtt == null)
					return false;

				SetQList(doc.DocumentElement.InnerText, maxSessionsAtt.Value);
			}
			catch (SystemException e)
			{
				m_ExceptionInfo = e.ToString();
				result = false;
			}
			return result;
		}

		public bool RefreshClusterInfo(FVClusterNode clusterNode)
		{
			bool result = true;

			XmlDocument doc = null;

			try
			{
				doc = GetHttpXmlDoc(getCSInfoUrl(), 2000);
				// An Exception root, or a root without serverName, is treated like no reply:
				// clusterStatus is rebuilt from the stored clusterServerName and false is
				// returned.
				if (doc == null || doc.DocumentElement.Name == "Exception" || doc.DocumentElement.Attributes["serverName"] == null)
				{
					clusterStatus = new ServerClusterStatus(clusterServerName);
					return false;
				}

				clusterStatus = new ServerClusterStatus(doc.DocumentElement);
				// The server's name replaces only a missing name or one of the two placeholder
				// values. It is then saved through FVReg under the cluster name and this server's
				// address.
				if (this.clusterServerName == null || clusterServerName == "Not Available (offline)" || clusterServerName == "NONE")
				{
					clusterServerName = clusterStatus.Name;
					// We need to save it to the registry as well
					clusterNode.parent.FVSnapIn.FVReg.SaveClusterServerName(clusterNode.clusterName, IPAddress, clusterServerName);
				}
			}
			catch (SystemException ex)
			{
				m_ExceptionInfo = ex.ToString();
				result = false;
			}
			return result;
		}

		public void StartChange()
		{
			// Reads the address through the IPAddress property, while EndChange writes m_ipAddress
			// directly.
			bakIPAddress  = IPAddress;
			bakPort       =       m_Port;
			bakSeconds    = m_RefreshSeconds;
			bakFirstSessionDisplayed = m_MinSessionDisplayed;
			bakLastSessionDisplayed = m_MaxSessionDisplayed;
			bakActiveSessionsOnly   = m_ActiveSessionsOnly;

            bakSessionIconHeight = m_sessionIconHeight;
            bakSessionIconWidth  = m_sessionIconWidth;
            bakDisplaySessionID  = m_displaySessionID;
            bakSessionIDFontSize = m_sessionIDFontSize;
            
            settingsBackedUp=true;
		}

		public void EndChange(bool Cancel)
		{
			//OK....Restore for safety
			if (Cancel)
			{
				// Without an earlier StartChange there is nothing to restore.
				if (settingsBackedUp == false) return;
				m_ipAddress   = bakIPAddress;
				m_MaxSessionDisplayed = bakLastSessionDisplayed;
				m_MinSessionDisplayed  = bakFirstSessionDisplayed;
				m_Port         = bakPort;
				m_RefreshSeconds= bakSeconds;
				m_ActiveSessionsOnly = bakActiveSessionsOnly;

                m_sessionIconWidth = bakSessionIconWidth;
                m_sessionIconHeight = bakSessionIconHeight;
                m_displaySessionID = bakDisplaySessionID;
                m_sessionIDFontSize = bakSessionIDFontSize;
                
                return;
			}

			//Only refresh if something has changed.
			if  ( settingsBackedUp == false ||
                m_ipAddress != bakIPAddress ||
				m_MaxSessionDisplayed != bakLastSessionDisplayed ||
				m_MinSessionDisplayed != bakFirstSessionDisplayed ||
				m_Port != bakPort ||
				m_RefreshSeconds!=bakSeconds ||
                m_ActiveSessionsOnly != bakActiveSessionsOnly ||
                m_sessionIconHeight != bakSessionIconHeight ||
                m_sessionIconWidth != bakSessionIconWidth ||
                m_displaySessionID != bakDisplaySessionID ||
                m_sessionIDFontSize != bakSessionIDFontSize

                )
            {
				// Listeners are notified before the refresh, and Refresh runs even when no handler
				// is attached; a Refresh failure is not reported to the caller.
				if (c != null)
								c(this,new EventArgs());

				Refresh();
			}
		}

		[DefaultValue(5)]
		[Browsable(true)]
		[Description("Sets the number of seconds in-between each check of the target server's status")]
		[Category("User Interface")]
		public int RefreshSeconds
		{
			get { return m_RefreshSeconds; } 
			set { m_RefreshSeconds = value; }
		}

		
		[Browsable(true)]
		[Description("The first (minimum) session displayed in the list of sessions")]
		[Category("User Interface")]
		[DefaultValue(1)]
		public int FirstSessionDisplayed
		{
			get { return m_MinSessionDisplayed; }
			set
			{
				// Changing the range resets the stored ListKey to F, the same key getUrl uses
				// without sync, so the next Sync does not send a key that belongs to the old
				// range.
				if (m_MinSessionDisplayed != value && status != null)
					status.ListKey = "F";
				m_MinSessionDisplayed = value;
			}
		}

		[Browsable(true)]
		[Description("The last (maximum) session displayed in the list of sessions")]
		[Category("User Interface")]
		[DefaultValue(10)]
		public int LastSessionDisplayed
		{
			get { return m_MaxSessionDisplayed; }
			set
			{
				if (m_MaxSessionDisplayed != value && status != null)
					status.ListKey = "F";
				m_MaxSessionDisplayed = value;
			}
		}

        [Browsable(true)]
        [Description("When true, only active sessions are displayed in the list of sessions for this server")]    
        [Category("User Interface")]
        [DefaultValue(false)]
        public bool ActiveSessionsOnly
        {
            get { return m_ActiveSessionsOnly; }
            set
            {
                // Switching between active-only and all sessions resets ListKey in the same way as
                // the range setters.
                if (m_ActiveSessionsOnly != value && status != null)
                    status.ListKey = "F";
                m_ActiveSessionsOnly = value;
            }
        }

        [Description("Should the Session ID be displayed in each session tile/icon")]
        [Category("Tiles View Settings")]
        [DefaultValue(false)]
        [Browsable(true)]
        public bool DisplaySessionID
        {
            get { return m_displaySessionID; }
            set
            {
                // These tile setters only store the value; EndChange picks up the change when it
                // compares against the backup.
                if (m_displaySessionID != value)
                {
                    m_displaySessionID = value;
                }
            }
        }

        [Category("Tiles View Settings")]
        [Browsable(true)]
        [Description("The Width of each Session Tile")]
        [DefaultValue(19)]
        public int SessionIconWidth
        {
            get { return m_sessionIconWidth; }
            set
            {
                if (m_sessionIconWidth != value)
                {
                    m_sessionIconWidth = value;
                }
            }
        }

        [Category("Tiles View Settings")]
        [Description("The Height of each Session Tile")]
        [Browsable(true)]
        [DefaultValue(11)]
        public int SessionIconHeight
        {
            get { return m_sessionIconHeight; }
            set
            {
                if (m_sessionIconHeight != value)
                {
                    m_sessionIconHeight = value;
                }
            }
        }

        [Category("Tiles View Settings")]
        [Browsable(true)]
        [Description("The Font Size of the optional SessionID inside the icons/tiles")]
        [DefaultValue(6)]
        public float SessionIDFontSize
        {
            get { return m_sessionIDFontSize; }
            set
            {
                if (m_sessionIDFontSize != value)
                {
                    m_sessionIDFontSize = value;
                }
            }
        }

		public event FVServerChanged OnChanged
		{
			add
			{
				// Lock-free add: read c, combine, and swap only if c still holds the value that
				// was read. If another thread changed c meanwhile, CompareExchange returns that
				// newer value and the loop retries with it.
				FVServerChanged hd = c;
				FVServerChanged ohd;
				do
				{
					ohd = hd;
					FVServerChanged nhd = (FVServerChanged)System.Delegate.Combine(ohd, value);
					hd = System.Threading.Interlocked.CompareExchange <FVServerChanged> (ref c, nhd, ohd);
				} 
				
				while (hd != ohd);

			}
			remove
			{
				// Same retry loop as add, but with Delegate.Remove; removing the last handler
				// leaves c null.
				FVServerChanged hd = c;
				FVServerChanged ohd;
				do
				{
					ohd = hd;
					FVServerChanged nhd = (FVServerChanged)System.Delegate.Remove(ohd, value);
					hd = System.Threading.Interlocked.CompareExchange <FVServerChanged> (ref c, nhd, ohd);
				} 
				
				while (hd != ohd);

			}
		}
	}
}
