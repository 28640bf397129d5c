using System.Collections.Generic;

namespace OBVOZA
{
    /// <summary>
    /// Settings contract for message monitors, keyed by monitor name.
    /// </summary>
    public interface IMonitorSettings
    {
        /// <summary>
        /// Name of the monitor used at startup.
        /// </summary>
        string MonitorStartName { get; set; }
        
        /// <summary>
        /// Retrieve the list of AcceptAll key/value pairs for the named control.
        /// </summary>
        /// <param name="monitorName">The name of the monitor object for accept alls to be applied.</param>
        /// <returns>The list of key/value pairs for the named monitor object.</returns>
        Dictionary<string, bool> GetAcceptAllList(string monitorName);

        /// <summary>
        /// Add the key specified in the accept parameter to the list of accept alls.
        /// </summary>
        /// <param name="monitorName">The name of the monitor control it is to be added to.</param>
        /// <param name="accept">The key to be added/set to true.</param>
        Dictionary<string, bool> AddAcceptAll(string monitorName,  string accept);

        /// <summary>
        /// Remove the key specified from the list of accept alls.
        /// </summary>
        /// <param name="monitorName">The name of the monitor control it is to be removed from.</param>
        /// <param name="delAccept">The key to be removed from the list.</param>
        Dictionary<string, bool> DeleteAcceptAll(string monitorName, string delAccept);
    }
}
