/*
 * Parses a status element from the server into typed fields: counts, ticks, version, features, a
 * list key and a refresh flag. All values are read once in the constructor through getAttribute,
 * and the property setters let callers change them afterwards.
 */
using System;
using System.Xml;

namespace OBVOZA
{
   /// <summary>
   /// getAttribute comes from OBVOZAObj; this class only converts its results.
   /// </summary>
   public class ServerStatus : OBVOZAObj
   {
      int m_activeSessions;
      int m_maxSessions;
      int m_maxStandardSessions;
      string m_Version;
      string m_Features;
      int m_ServerTicks;
      string m_listKey;
      bool m_refreshAll;

      public int ActiveSessions
      {
         get { return m_activeSessions; }
         set { m_activeSessions = value; }
      }
      public int MaxSessions
      {
         get { return m_maxSessions; }
         set { m_maxSessions = value; }
      }
      public int MaxStandardSessions
      {
         get { return m_maxStandardSessions; }
         set { m_maxStandardSessions = value; }
      }
      public string Version
      {
         get { return m_Version; }
         set { m_Version = value; }
      }
      public string Features
      {
         get { return m_Features; }
         set { m_Features = value; }
      }
      public int ServerTicks
      {
         get { return m_ServerTicks; }
         set { m_ServerTicks = value; }
      }
      public string ListKey
      {
         get { return m_listKey; }
         set { m_listKey = value; }
      }
      public bool RefreshAll
      {
         get { return m_refreshAll; }
         set { m_refreshAll = value; }
      }
      public ServerStatus(XmlNode xmlNode)
      {
         string Status = xmlNode.OuterXml;
         // Int32.Parse throws on an empty, non-numeric or too-large value, so a malformed status
         // element stops construction.
         m_activeSessions = Int32.Parse(getAttribute(xmlNode, "active"));
         m_maxSessions = Int32.Parse(getAttribute(xmlNode, "maxAll"));
         m_maxStandardSessions = Int32.Parse(getAttribute(xmlNode, "maxStandard"));
         m_ServerTicks = Int32.Parse(getAttribute(xmlNode, "serverTicks"));
         m_Version = getAttribute(xmlNode, "version");
         m_Features = getAttribute(xmlNode, "features");
         m_listKey = getAttribute(xmlNode, "listKey");
         // Any value except the exact string "false" gives true, so "False" or an absent value
         // read as true.
         m_refreshAll = (getAttribute(xmlNode, "refreshAll") != "false");
      }
   }
}
