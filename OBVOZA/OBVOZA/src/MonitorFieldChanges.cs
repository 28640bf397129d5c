using System.Xml;

namespace OBVOZA
{
    /// <summary>
    /// Declare the signature for an event handler that is called
    /// when changes have been made in a field.
    /// </summary>
    public delegate void MonitorFieldChanges(MonitorControls sender, XmlElement changes);
}
