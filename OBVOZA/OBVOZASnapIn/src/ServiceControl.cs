/*
 * Service controller bound to one fixed Windows service name, pointed at the local machine or
 * another named machine.
 */
using System;
using System.ServiceProcess;

namespace OBVOZA
{
    public class ServiceControl:ServiceController
    {
        const string FVServiceName = "Privitec Viewer Emulation Service";
        /// <summary>
        /// Holds "ok" until CheckMachine fails, then that exception's message.
        /// </summary>
        public string lastMessage;

        public ServiceControl(bool local):base(FVServiceName)
        {
            lastMessage = "ok";
        }
        /// <summary>
        /// Service name stays unset until Connect or CheckMachine is called.
        /// </summary>
        public ServiceControl()
        {
            lastMessage = "ok";
        }
        public bool Connect()
        {
            ServiceName = FVServiceName;
            return true;
        }
        /// <summary>
        /// "localhost" is changed to ".", the local machine in ServiceController. An invalid name
        /// throws while MachineName is set; that exception gives false and its message goes to
        /// lastMessage.
        /// </summary>
        public bool CheckMachine(string machineName)
        {
            bool tryc = true;
            
            if(machineName == "localhost")
                machineName = ".";
            
            try
            {
                this.MachineName = machineName;
                this.ServiceName = FVServiceName;
            }
            catch (SystemException se)
            {
                tryc = false;
                lastMessage = se.Message;
            }
            return tryc;
        }
    }
}
