/*
 * Turns a csquery reply's root attributes into typed fields; a second constructor marks a server
 * that did not answer. Alive tells which constructor built it.
 */
using System;
using System.Xml;

namespace OBVOZA
{
   /// <summary>
   /// A server's capacity in its cluster: the attributes of a csquery reply's root element
   /// (serverName, serverStatus, activeSessions, freeSessions, loanedSessions,
   /// clusterReservedSessions, clusterFreeSessions, clusterActiveSessions).
   /// </summary>
   public class ServerClusterStatus : OBVOZAObj
   {
      public bool Alive;
      public string Name;
      public string serverStatus;
      public int ActiveSessions;
      public int FreeSessions;
      public int LoanedSessions;
      public int ClusterReservedSessions;
      public int ClusterFreeSessions;
      public int ClusterActiveSessions;

      // A server that did not answer
      public ServerClusterStatus(string name)
      {
         Alive = false;
         // A null name is replaced by a fixed offline label, so Name is never null for an
         // unreachable server.
         Name = (name == null ? "Not Available (offline)" : name);
         // For an offline server the status is empty and all session counts stay 0.
         serverStatus = "";
      }
      public ServerClusterStatus(XmlNode xmlNode)
      {
         // Alive is true only when a reply element was read.
         Alive = true;
         Name = getAttribute(xmlNode, "serverName");
         serverStatus = getAttribute(xmlNode, "serverStatus");
         ActiveSessions = getInt(xmlNode, "activeSessions");
         FreeSessions = getInt(xmlNode, "freeSessions");
         LoanedSessions = getInt(xmlNode, "loanedSessions");
         ClusterReservedSessions = getInt(xmlNode, "clusterReservedSessions");
         ClusterFreeSessions = getInt(xmlNode, "clusterFreeSessions");
         ClusterActiveSessions = getInt(xmlNode, "clusterActiveSessions");
      }
      /// <summary>
      /// A missing or non-numeric attribute yields 0, because TryParse sets its out value to 0 on
      /// failure; for example "abc" gives 0.
      /// </summary>
      private static int getInt(XmlNode xmlNode, string name)
      {
         int i;
         Int32.TryParse(getAttribute(xmlNode, name), out i);
         return i;
      }
   }
}
