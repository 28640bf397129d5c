/*
 * Talks to a remote service over HTTP, building command URLs from the stored address, port and
 * user ID and returning parsed XML or raw responses. Construction stores the address, then sends a
 * "secquery" request; a 401 failure opens a credentials dialog. SetUserCredentials stores the
 * network credentials that later requests attach. SessionCommand and GetHttpXmlDoc turn GETs into
 * XmlDocuments, SessionPostDoc posts XML, and failures are recorded in ExceptionInfo and
 * lastException rather than thrown.
 */
using System;
using System.Xml;
using System.Text;
//
using System.Web;
using System.Net;
using System.Windows.Forms;

namespace OBVOZA
{
	/// <summary>
	/// Each instance targets one address and port; the host list it loads is cached on the
	/// instance.
	/// </summary>
	public class FVTermServer
	{
	  public static string userID;
	  /// <summary>
	  /// Set to the exception text or to a server error message; it is never cleared by a later
	  /// successful call.
	  /// </summary>
	  protected string m_ExceptionInfo;
	  protected System.SystemException m_lastException;
	  protected string m_ipAddress;
	  protected int m_Port;
	  //
	  private System.Collections.Generic.List<FVHost> m_hosts;
	  /// <summary>
	  /// Set to null by init; nothing here assigns it afterwards.
	  /// </summary>
	  public ServerStatus status;
	  public ServerClusterStatus clusterStatus;
	  /// <summary>
	  /// The security fields are public and are not read or written anywhere in this class.
	  /// </summary>
	  public bool SecurityActive;
	  public string secUserID;
	  public string secACL;
	  //
	  private string httpUserID;
	  private string httpPW;
	  /// <summary>
	  /// Set by SetupCredentials; HttpGet and SessionPostDoc attach it only when non-null, so
	  /// requests made before credentials are supplied send none.
	  /// </summary>
	  public NetworkCredential netCreds;
	  public CredentialCache credCache;
     /// <summary>
     /// Carries credCache for XML loads that resolve URLs; GetHttpXmlDoc clears its own resolver
     /// and does not use this one.
     /// </summary>
     public System.Xml.XmlUrlResolver xmlResolver;
	  //
     static FVTermServer()
	  {
        // If UserDomainName throws, the machine name takes the domain's place, so userID always
        // has the form "prefix\name".
        string s = null;
        try
        {
           s = System.Environment.UserDomainName;
        }
        catch (Exception)
        {
           s = System.Environment.MachineName;
        }
        userID = s + "\\" + System.Environment.UserName;
	  }
     //------------
	  [System.ComponentModel.Browsable(false)]
	  public virtual string ExceptionInfo
	  {
		  get 
		  {
			  return m_ExceptionInfo;
		  }
		  set 
		  {
			  m_ExceptionInfo = value;
		  }
	  }
     /// <summary>
     /// The getter never returns null: with nothing recorded it builds a fresh placeholder
     /// exception on each read.
     /// </summary>
     public SystemException  lastException
     {
        get 
        {
           if(m_lastException == null)
              return new SystemException("No Exception Information Available");
           else
              return m_lastException;
        }
        set 
        {
              m_lastException = value;
        }
     }

	  [System.ComponentModel.Browsable(false)]
	  virtual public string IPAddress
	  {
		  get 
		  {
			  return m_ipAddress;
		  }
		  set 
		  {
			  m_ipAddress = value;
		  }
	  }
	  /// <summary>
	  /// DefaultValue only affects designers and property grids; the constructor argument sets the
	  /// actual port.
	  /// </summary>
	  [System.ComponentModel.Description("Sets port used for Administration of the target Privitec Viewer Emulation Service")]
     [System.ComponentModel.Browsable(true)]
     [System.ComponentModel.Category("Connection")]
     [System.ComponentModel.DefaultValue(82)]
	  virtual public int Port
	  {
		  get 
		  {
			  return m_Port;
		  }
		  set 
		  {
			  m_Port = value;
		  }
	  }
     //
	  // Generate a hosts list on an as-needed basis
	  [System.ComponentModel.Browsable(false)]
	  public System.Collections.Generic.List<FVHost> Hosts
	  {
		  // Loads the list lazily on first access and caches it; if the server returns no Host
		  // elements, m_hosts stays null and the next access queries the server again.
		  get 
		  {
			  if(m_hosts == null)
			  {
				 // Need a list of connected hosts - go get it
              XmlDocument d = this.SessionCommand("listhosts", null);
              // A failed request gives null, and GetHttpXmlDoc can also return a document whose
              // load failed and that has no root, so both cases return null.
              if(d == null || d.DocumentElement == null)
                 return null;
              System.Xml.XmlNodeList nl = d.DocumentElement.SelectNodes("Host");
				 //
				  if(nl.Count > 0)
				  {
					  m_hosts = new System.Collections.Generic.List<FVHost>(nl.Count);
					 //
					  foreach(XmlElement e in nl)
					  {
                    // Each Host element needs Name and Protocol attributes; if either is missing,
                    // .Value on the null attribute throws out of the getter.
                    FVHost aHost = new FVHost(e.Attributes["Name"].Value,
						              e.Attributes["Protocol"].Value,
										  e.InnerText);
						  m_hosts.Add(aHost);
					  }
				  }
			  }
			  return m_hosts;
		  }
	  }
     //
	  private void init(string IPAddress, int Port)
	  {
      // Set up defaults for server connection
      //
      m_ipAddress = IPAddress;
      // The address and port must be set before CheckSecurity, because it builds its URL from
      // them.
      m_Port = Port;
      status = null;
      // Runs inside the constructor, so creating an instance makes a network request and may open
      // a modal dialog.
      CheckSecurity();
	  }
     private void CheckSecurity()
     {
        try
        {
           // The response is closed unread; only whether the request throws matters.
           HttpWebResponse resp = this.HttpGet(this.cmdUrl("secquery", null));
           resp.Close();
        }
        catch(Exception e)
        {
           // HttpWebRequest reports an HTTP 401 as a WebException whose message contains the
           // status code; other failures, such as a server that is down, are ignored silently.
           if(e.Message.Contains("401"))
              GetUserCredentials();
        }
     }
     private bool GetUserCredentials()
     {
        // The dialog receives this server object; its DialogResult is returned to the caller, but
        // CheckSecurity ignores that value.
        UserCredForm credForm = new UserCredForm(this);
        DialogResult result = credForm.ShowDialog();

        if(result == DialogResult.OK)
           return true;
        else
           return false;
     }
     //------------
	  public FVTermServer(string IPAddress, int Port)
	  {
		  init(IPAddress, Port);
	  }
     // Setup device to use for server communication
     //
     public void SetUserCredentials(string userID, string pw)
     {
        // Any exception is shown in a message box, not thrown, so callers cannot tell whether the
        // credentials were stored.
        try
        {
        httpUserID = userID;
        httpPW = pw;
        credCache = SetupCredentials();
        xmlResolver = new XmlUrlResolver();
        xmlResolver.Credentials = credCache;
        }
        catch(Exception e)
        {
           MessageBox.Show(e.ToString(), "Exception Setting-up User Credentials");
        }
     }
     // legacy routine no longer used
     private static string CreateAuthorization(string realm, string userName, string password)
     {
        string s = (realm != null && realm.Length > 0 ? realm + "\\" : "") + userName + ":" + password;
        s = Convert.ToBase64String(Encoding.Default.GetBytes(s));
        return s;
     }

     private CredentialCache SetupCredentials()
     {
        netCreds = new System.Net.NetworkCredential(httpUserID, httpPW);
        CredentialCache cc = new CredentialCache();

        // The URI uses the lower-cased address and the current port, so the cache answers only
        // that host, port and Basic scheme; changing IPAddress or Port later does not update it.
        cc.Add(new Uri("http://" + m_ipAddress.ToLower() + ":" + m_Port + "/"), "Basic", netCreds);
            
        return cc;
     }
    //------------
    //
     protected string cmdUrl(string cmd, string targets) 
     {
        return cmdUrl(cmd, targets, null);
     }
     protected string cmdUrl(string cmd, string targets, string nvParms) 
     {
        return "http://" +
              m_ipAddress + ":" +
              m_Port + "/" +
              cmd + (targets == null ? "?" : "/" + targets + (targets.Contains("?") ? "&" : "?")) +
              (nvParms == null ? "" : nvParms + "&") +
              "urlT=" + System.DateTime.Now.GetHashCode() +
              "&userID=" + userID.Replace(' ', '+');
     }
    //------------
     public WebResponse SessionPostDoc(XmlDocument doc, string cmd)
     {
        // Returns null after a SystemException; otherwise the caller owns the response and must
        // close it.
        WebResponse resp = null;
        try
        {
           // The URL has a fixed query holding only urlT and userID; cmd must already carry any
           // path parts.
           HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" +
              m_ipAddress + ":" +
              m_Port + "/" +
              cmd + "?urlT=" + System.DateTime.Now.GetHashCode() +
              "&userID=" + userID);
           if(netCreds != null)
              request.Credentials = netCreds;
           request.ContentType = "text/xml";
           request.Method = "POST";
           request.KeepAlive = false;
           //
           // Post the XML document
           //
           byte[] postBytes = System.Text.Encoding.UTF8.GetBytes(doc.OuterXml);
           // ContentLength must be set before GetRequestStream, and it counts UTF-8 bytes, not
           // characters.
           request.ContentLength = postBytes.Length;
           using(System.IO.Stream postStream = request.GetRequestStream())
              postStream.Write(postBytes, 0, postBytes.Length);
           //
           // Receive the response
           //
           resp = request.GetResponse();
        }
        catch(SystemException e)
        {
           m_ExceptionInfo = e.ToString();
           lastException = e;
        }
        return resp;
     }
     /// <summary>
     /// Posts four Info fields for one recorded step; failures are recorded in ExceptionInfo by
     /// SessionPostDoc and nothing is returned.
     /// </summary>
     public void UpdateRecScreenDetails(string recFileName, string stepTimeStamp,
        string name, string shortDesc, string idScn, string comment)
     {
        // The check ignores case, so "Login.REC" is kept as it is while "Login" becomes
        // "Login.rec".
        if(!recFileName.ToLower().EndsWith(".rec"))
           recFileName += ".rec";
        System.Xml.XmlDocument recDoc = new System.Xml.XmlDocument();
        XmlElement infoElem = recDoc.CreateElement("Info");
        recDoc.AppendChild(infoElem);
        //
        StringBuilder sb = new StringBuilder();
        // name and shortDesc are entity-escaped, while idScn and comment go inside CDATA sections
        // unescaped.
        sb.Append(String.Format("<Field id=\"name\">{0}</Field>", System.Security.SecurityElement.Escape(name)));
        sb.Append(String.Format("<Field id=\"shortDesc\">{0}</Field>", System.Security.SecurityElement.Escape(shortDesc)));
        sb.Append(String.Format("<Field id=\"idScn\"><![CDATA[{0}]]></Field>", idScn));
        sb.Append(String.Format("<Field id=\"longDesc\"><![CDATA[{0}]]></Field>", comment));
        infoElem.InnerXml = sb.ToString();
        // The file name and time stamp become path segments of the command.
        WebResponse resp = this.SessionPostDoc(recDoc, "setrecinfo/" + recFileName + "/" + stepTimeStamp);
        if(resp != null)
           resp.Close();
     //
     }
     //------------
     public void ServiceNotFoundWarning()
     {
        // Uses the IPAddress property, so the message shows the address the instance currently
        // targets.
        MessageBox.Show("Unable to connect with Privitec Viewer service running at " +
           IPAddress + 
           "--please check if the name of the Privitec Server is correct and that the service is running",
           "Privitec Viewer Service Not Found");
     }
     //------------
     public XmlDocument SessionCommand(string cmd, string targets)
     {
        return SessionCommand(cmd, targets, null);
     }
     /// <summary>
     /// Returns null when the request fails or the server replies with an Error root element; the
     /// reason is then in ExceptionInfo.
     /// </summary>
     public XmlDocument SessionCommand(string cmd, string targets, string nvParms)
     {
        XmlDocument doc = null;
        try
        {
           // GetHttpXmlDoc handles its own failures, so this catch mainly sees exceptions from
           // building the URL.
           doc = GetHttpXmlDoc(cmdUrl(cmd, targets, nvParms));
           return doc;
        }
        catch (System.SystemException e)
        {
           m_ExceptionInfo = e.ToString();
           lastException = e;
        }
        return doc;
     }
     //------------
     public XmlDocument GetHttpXmlDoc(string url)
     {
        return GetHttpXmlDoc(url, -1);
     }
     /// <summary>
     /// timeOut is in milliseconds, and -1 keeps the request's default timeout.
     /// </summary>
     public XmlDocument GetHttpXmlDoc(string url, int timeOut)
     {
        System.Xml.XmlDocument doc = new XmlDocument();
        // With no resolver, LoadXml does not fetch external DTDs or entities.
        doc.XmlResolver = null;
        //
        HttpWebResponse resp = null;
        string docString = null;
        bool rcvdDoc = false;
        //
        try
        {
           // A non-success HTTP status throws from GetResponse and lands in the catch below with
           // rcvdDoc still false, so null is returned.
           resp = HttpGet(url, timeOut);

           using(System.IO.StreamReader r = new System.IO.StreamReader(resp.GetResponseStream()))
              docString = r.ReadToEnd();
           rcvdDoc = true;
           // 8/15/2008 trap for some anomalous XML - not sure whether issue is always in
           // <StateHistory/> tag within monitor info
           if(docString.Contains("<Parameters>") && !docString.Contains("</MonitorInfo>"))
           {
              // Everything from the first "</Monitor>" onward is kept and re-appended after the
              // repaired section.
              int trailingMonsInfoPos = docString.IndexOf("</Monitor>");
              int monInfoBadEnd = docString.LastIndexOf("</State>");
              string trailingMons = "";
              if(trailingMonsInfoPos != -1)
                 trailingMons = docString.Substring(trailingMonsInfoPos);
              if(monInfoBadEnd != -1)
              {
                 // The +8 keeps the whole "</State>" tag (8 characters) before the added closing
                 // tags; likewise +5 below keeps "</Pm>".
                 docString = docString.Substring(0, monInfoBadEnd + 8) +
                    "</StateHistory></MonitorInfo>" + trailingMons;
              }
              else
              {
                 // With no "</State>" to cut after, the text is cut after the last "</Pm>" and an
                 // empty StateHistory is inserted instead; if neither tag is found, the text is
                 // parsed unchanged.
                 monInfoBadEnd = docString.LastIndexOf("</Pm>");
                 if(monInfoBadEnd != -1)
                    docString = docString.Substring(0, monInfoBadEnd + 5) +
                       "</Parameters><StateHistory/></MonitorInfo>" + trailingMons;
              }
           }
           // On malformed text this throws; the response is then left for the catch path.
           doc.LoadXml(docString);
           resp.Close();
           // The server reports errors as an XML document whose root is named Error; its text
           // becomes ExceptionInfo and the caller gets null.
           if(doc.DocumentElement.Name == "Error")
           {
              this.ExceptionInfo = "Console Request Error: " + doc.DocumentElement.InnerText;
              return null;
           }
           return doc;
        }
        catch (Exception e)
        {
           this.ExceptionInfo = "Console Request Error: " + e.Message;
           // A response that arrived but failed to parse returns the XmlDocument anyway, which may
           // have no DocumentElement; callers such as Hosts check for that.
           if(rcvdDoc)
              return doc;
        }
        return null;
     }
     //
     public HttpWebResponse HttpGet(string url)
     {
        return HttpGet(url, -1);
     }
     /// <summary>
     /// Throws on network errors and on non-success status codes; the caller must close the
     /// returned response.
     /// </summary>
     public HttpWebResponse HttpGet(string url, int timeOut)
     {
        HttpWebRequest r = (HttpWebRequest)WebRequest.Create(url);
        // The lease timeout is 5000 ms by default, or one second longer than the request timeout,
        // so timeOut 3000 gives a lease of 4000.
        int connectionLeaseTimeout = (timeOut == -1 ? 5000 : timeOut + 1000);
        if(netCreds != null)
           r.Credentials = netCreds;
        r.ContentType = "text/xml";
        r.Method = "GET";
        r.KeepAlive = false;
        if(timeOut != -1)
           r.Timeout = timeOut;
        // Setting this on the shared ServicePoint affects every request to the same host and port.
        r.ServicePoint.ConnectionLeaseTimeout = connectionLeaseTimeout;
        return (HttpWebResponse)r.GetResponse();
     }
	}
}
