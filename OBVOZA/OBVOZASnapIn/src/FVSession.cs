/*
 * Holds one session's snapshot read from an XML node. The constructor stores the owning server and
 * fills the rest through SetSessionFromXml, which copies attributes and child element text and
 * parses counts with int.Parse. Idle times go through GetIdleSeconds, which either keeps the
 * parsed value or, given a nonzero server tick count, turns it into rounded thousands. The
 * constructor passes zero, so it keeps the raw values. IdentifierRoot and GetIDRootInteger both
 * use the identifier part before the first underscore, as four-character text or as an integer.
 */
namespace OBVOZA
{
using System;
using System.Xml;

public class FVSession : OBVOZAObj
{
	private FVServer	 m_Parent;

	/// <summary>
	/// May carry an underscore suffix; the root is the text before the first underscore.
	/// </summary>
	private string       m_Identifier;
	private string       m_PoolName;
	private bool         m_AlertActive;
	private string       m_HostAddr;
	private string       m_HostName;
	private string       m_Protocol;
	private string       m_LUName;
	private string       m_LUStatus;
	private string       m_LUOwnerShip;
	private int          m_LUConnectCount;
	private int          m_LUTransitionCount;
	private int          m_UpdateCount;
	private int          m_ConnectIdleSeconds;
	private int          m_HostIdleSeconds;
	private int          m_HostHardErrorCount;
	private int          m_HostSoftErrorCount;
	private string       m_AlertText;

	/// <summary>
	/// Returns the integer before the first underscore of the Identifier attribute, or the whole
	/// attribute if it has none; "12_3" gives 12. int.Parse throws if that part is not numeric.
	/// </summary>
	public static int GetIDRootInteger(
	    XmlNode	xmlNode)
	{
	    String	id;
	    int		underScore;

	    id = getAttribute(xmlNode, "Identifier");
	    underScore = id.IndexOf('_');
	    if (underScore == -1)
		return int.Parse(id);
	    else
		return int.Parse(id.Substring(0, underScore));
	}

	/// <summary>
	/// Overwrites every field except the parent. A non-numeric count element makes int.Parse throw
	/// partway through, leaving earlier fields already updated.
	/// </summary>
	public static void SetSessionFromXml(
	    FVSession	session,
	    XmlNode	xmlNode,
	    int		serverTicks)
	{
	    session.m_Identifier = getAttribute(
		xmlNode, "Identifier");

	    session.m_PoolName = getAttribute(
		xmlNode, "pool");

	    // Any value other than exactly "N" counts as an active alert.
	    session.m_AlertActive = getAttribute(
		xmlNode, "alert") != "N";

	    session.m_HostName   = getElementValue(
		xmlNode, "Host");

	    session.m_HostAddr   = getElementValue(
		xmlNode, "HostAddr");

	    session.m_Protocol   = getElementValue(
		xmlNode, "Protocol");

	    session.m_LUName     = getElementValue(
		xmlNode, "LU");

	    session.m_LUStatus   = getElementValue(
		xmlNode, "LUStatus");

	    session.m_LUOwnerShip   = getElementValue(
		xmlNode, "LUOwnerShip");

	    session.m_AlertText  = getElementValue(
		xmlNode, "Alert");

	    session.m_LUConnectCount = int.Parse(getElementValue(
		xmlNode, "LUConnectCount"));

	    session.m_LUTransitionCount = int.Parse(getElementValue(
		xmlNode, "LUTransitionCount"));

	    session.m_UpdateCount = int.Parse(getElementValue(
		xmlNode, "UpdateCount"));

	    session.m_ConnectIdleSeconds = GetIdleSeconds(
		getElementValue(xmlNode, "ConnectIdleSeconds"),
		serverTicks);

	    session.m_HostIdleSeconds = GetIdleSeconds(
		getElementValue(xmlNode, "HostIdleSeconds"),
		serverTicks);

	    session.m_HostHardErrorCount = int.Parse(getElementValue(
		xmlNode, "HostHardErrorCount"));

	    session.m_HostSoftErrorCount = int.Parse(getElementValue(
		xmlNode, "HostSoftErrorCount"));
	}

	/// <summary>
	/// With zero ticks the parsed value is returned unchanged. Otherwise it gives the difference
	/// from the server ticks in thousands, rounded by adding 500 before integer division. For
	/// example, server 10000 and value 2400 give (10000 - 2400 + 500) / 1000 = 8.
	/// </summary>
	private static int GetIdleSeconds(
	    string	seconds,
	    int         ticksFromServer)
	{
	    int		ticks;
	    ticks = int.Parse(seconds);

	    if (ticksFromServer == 0)
		return  ticks;

	    return (ticksFromServer - ticks + 500) / 1000;
	}


	private FVServer Parent
	{
		get { return m_Parent; }
		set { m_Parent = value; }
	}

	public string IdentifierRoot
	{
	    get
	    {
		string id;
		int underScore;
		id	= m_Identifier;
		underScore	= id.IndexOf('_');

		if (underScore != -1)
		    id = id.Substring(0, underScore);

		// last 4 chars, padded with leading zeroes
		return ("000" + id).Substring(3 + id.Length - 4, 4);
	    }
	}

	public string Identifier
	{
	    get { return m_Identifier; }
	    set { m_Identifier = value; }
	}

	public string PoolName
	{
	    get { return m_PoolName; }
	    set { m_PoolName = value; }
	}

	public bool AlertActive
	{
	    get { return m_AlertActive; }
	    set { m_AlertActive = value; }
	}

	public string HostAddr
	{
	    get { return m_HostAddr; }
	    set { m_HostAddr = value; }
	}

	public string HostName
	{
	    get { return m_HostName; }
	    set { m_HostName = value; }
	}

	public string Protocol
	{
	    get { return m_Protocol; }
	    set { m_Protocol = value; }
	}

	public string LUName
	{
	    get { return m_LUName; }
	    set { m_LUName = value; }
	}

	public string LUStatus
	{
	    get { return m_LUStatus; }
	    set { m_LUStatus = value; }
	}

	public string LUOwnerShip
	{
	    get { return m_LUOwnerShip; }
	    set { m_LUOwnerShip = value; }
	}

	public int LUConnectCount
	{
	    get { return m_LUConnectCount; }
	    set { m_LUConnectCount = value; }
	}

	public int LUTransitionCount
	{
	    get { return m_LUTransitionCount; }
	    set { m_LUTransitionCount = value; }
	}

	public int UpdateCount
	{
	    get { return m_UpdateCount; }
	    set { m_UpdateCount = value; }
	}

	public int ConnectIdleSeconds
	{
	    get { return m_ConnectIdleSeconds; }
	    set { m_ConnectIdleSeconds = value; }
	}

	public int HostIdleSeconds
	{
	    get { return m_HostIdleSeconds; }
	    set { m_HostIdleSeconds = value; }
	}

	public int HostHardErrorCount
	{
	    get { return m_HostHardErrorCount; }
	    set { m_HostHardErrorCount = value; }
	}

	public int HostSoftErrorCount
	{
	    get { return m_HostSoftErrorCount; }
	    set { m_HostSoftErrorCount = value; }
	}

	public string AlertText
	{
	    get { return m_AlertText; }
	    set { m_AlertText = value; }
	}

	public FVSession(
	    FVServer		parent,
	    XmlNode		xmlNode)
	{
	    m_Parent	= parent;

	    // Zero server ticks keeps the idle elements as parsed.
	    SetSessionFromXml(this,
		xmlNode,
		0);
	}
}
}
