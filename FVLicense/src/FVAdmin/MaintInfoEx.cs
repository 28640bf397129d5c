using System;

namespace FVLicense.FVAdmin
{
    /// <summary>
    /// What the maintenance-validation service says about one access code.
    /// </summary>
    public class MaintInfoEx
    {
        public string custName;
        /// <summary>Expiry date as the service sends it; Form1 parses it as a date.</summary>
        public string maintExpires;
        public string maintKey;
        public string serverName;
        public string[] clusterServerNames;
    }
}
