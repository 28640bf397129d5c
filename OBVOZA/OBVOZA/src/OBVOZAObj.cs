using System;
using System.Xml;
using System.Security.AccessControl;
using System.Security.Principal;

namespace OBVOZA
{
   /// <summary>
   /// Base of the objects read from the service's XML replies; the XML helpers are 007's.
   /// </summary>
   public class OBVOZAObj
   {
      public static string getAttribute(XmlNode node, string Attribute)
      {
         return VelriRen.SchemaOptions.getAttribute(node, Attribute);
      }
      public static string getElementValue(XmlNode doc, string Element)
      {
         return VelriRen.SchemaOptions.getElementValue(doc, Element);
      }
      // Keys created by the tools can be written by every user of the machine.
      public static RegistrySecurity GetRegSecObject()
      {
         RegistrySecurity rs = new RegistrySecurity();
         rs.AddAccessRule(new RegistryAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
            RegistryRights.FullControl, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
         return rs;
      }
   }
}
