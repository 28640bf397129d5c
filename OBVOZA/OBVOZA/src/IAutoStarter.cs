/*
 * Contract for starting a session automatically from an XML element.
 */
using System.Xml;

namespace OBVOZA
{
    public interface IAutoStarter
    {
            bool DoAutoStart(SessionViewer viewer, XmlElement sessionElem);
    }
}
