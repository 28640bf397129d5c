using System;
using System.Net;
using System.Net.NetworkInformation;

namespace OBVOZA
{
    public partial class ServiceControl
    {
        /// <summary>
        /// True for a name or address of this machine: its host names, loopback and the addresses
        /// of its network interfaces.
        /// </summary>
        static bool IsThisMachine(string machineName)
        {
            if (string.Equals(machineName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(machineName, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                foreach (IPAddress address in Dns.GetHostAddresses(machineName))
                {
                    if (IPAddress.IsLoopback(address))
                        return true;
                    foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                        foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                            if (ua.Address.Equals(address))
                                return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
