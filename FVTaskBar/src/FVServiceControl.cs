/*
 * Wraps one Windows service: it keeps the last known status, sends start, stop and restart
 * requests through Win32Funcs, and reports progress as balloon-tip messages through the
 * StatusNewInfo event instead of showing them itself. Each request is sent on the caller's thread,
 * then a new thread runs ServiceMonitor, which polls until the request settles and, for a restart,
 * starts the service again. Every status read goes through UpdateServiceStatus, and the status
 * setter raises StatusChanged only on a real change, so subscribers hear about changes on
 * whichever thread polled, often the monitor thread. A full restart also recycles application
 * pools or restarts IIS, using a nested controller for the IIS service.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;

// Classes to handle Windows Services
using System.ServiceProcess;
using FVTaskBar; 
using SytaLin;

namespace FVTaskBar
{
    // class for state of active service.
    public class FVServiceControl 
    {
        // Access to IIS
        public const string W3ServiceName = "W3SVC";
        /// <summary>
        /// Read once when the class is first used; its major number picks the IIS service name
        /// below and the full-restart path in ServiceMonitor.
        /// </summary>
        public static System.Version iisVersion = IISAdmin.IISVersion;
        private static string m_IISServiceName = null;
        public static string IISServiceName
        {
            get
            {
                // Chosen on first use: major 7 or later (e.g. 7.5) selects W3SVC, and anything
                // earlier selects IISADMIN.
                if (m_IISServiceName == null)
                    m_IISServiceName = (iisVersion.Major > 6) ?  W3ServiceName : "IISADMIN";
                return m_IISServiceName;
            }
        }
        private static string m_IISServiceDescription = null;
        public static string IISServiceDescription
        { 
            get 
            {
                // Derived from IISServiceName, so the name and the description always stay paired.
                if (m_IISServiceDescription == null)
                    m_IISServiceDescription = (IISServiceName == W3ServiceName) ? "World Wide Web Publishing Service" : "IIS Administration Service";
                return m_IISServiceDescription;
            }
        }

        //
        // Event interface for service status changes.
        public event EventHandler StatusChanged;
        /// <summary>
        /// Carries a title, text and icon for a balloon tip; this class raises it but never
        /// displays anything itself.
        /// </summary>
        public event ServiceUserInfo StatusNewInfo;

        // Name and title of the controlled service.
        public string serviceName;
        public string serviceTitle;

        /// <summary>
        /// Exists only when the constructor's IISRestarter flag is set; the pre-IIS-7 branch of a
        /// full restart dereferences it.
        /// </summary>
        internal FVServiceControl IISServiceCtl = null;

        // private variables.
        private ServiceControllerStatus m_status;

        // Construct an FV service control.
        public FVServiceControl(string serviceName, string serviceTitle, bool IISRestarter)
        {
            // With IISRestarter, a nested controller for the IIS service is built and its events
            // are forwarded to this instance's subscribers, so one listener hears about both
            // services. The closing UpdateServiceStatus runs before any caller can subscribe, so
            // its StatusChanged reaches no one; SimControl therefore reads the status itself after
            // attaching handlers.
            this.serviceName = serviceName;
            this.serviceTitle = serviceTitle;
            if (IISRestarter)
            {
                IISServiceCtl = new FVServiceControl(IISServiceName, IISServiceDescription, false);
                IISServiceCtl.StatusChanged += new EventHandler(IISServiceCtl_StatusChanged);
                IISServiceCtl.StatusNewInfo += new ServiceUserInfo(IISServiceCtl_StatusNewInfo);
            }
            UpdateServiceStatus();
        }

        /// <summary>
        /// Forwarding target used both for the nested IIS controller and for the dependent-service
        /// controllers built in ServiceMonitor.
        /// </summary>
        public void IISServiceCtl_StatusNewInfo(FVServiceStatusInfo statusArgs)
        {
            if (StatusNewInfo != null)
                StatusNewInfo(statusArgs);
        }
        // Connect status change events to base status changed events.
        public void IISServiceCtl_StatusChanged(Object sender, EventArgs e)
        {
            if (StatusChanged != null)
                StatusChanged(sender, e);
        }

        // Return status of service o service
        public ServiceControllerStatus status
        {
            get { return m_status; }
            // Raises StatusChanged, with null EventArgs, only when the value actually changes, so
            // repeated polling of a steady state stays silent.
            set
            {
                if (m_status != value)
                {
                    m_status = value;
                    if (StatusChanged != null)
                        StatusChanged(this, null);
                }
            }
        }
        // Update service status.
        public ServiceControllerStatus UpdateServiceStatus()
        {
            // The one place the cached status is refreshed; every poll comes through here and may
            // fire StatusChanged on the calling thread.
            this.status = Win32Funcs.GetServiceStatus(serviceName);
            return status;
        }

        // Issue start request for service.
        public bool StartService()
        {
            // The result only means the request was accepted; completion is tracked on the monitor
            // thread started next and reported through balloon tips.
            bool success = false;
            if (StartServiceAction("Start"))
            {
                StartServiceMonitor("Start", this);
                success = true;
            }

            return success;
        }
        // Issue stop request for service.
        public bool StopService()
        {
            bool success = false;
            if (StartServiceAction("Stop"))
            {
                StartServiceMonitor("Stop", this);
                success = true;
            }

            return success;
        }

        // Issue restart request for service.
        public bool RestartService(bool restartFull)
        {
            bool success = false;
            // A restart begins as a stop; the monitor thread waits for Stopped and then does the
            // start and, for a full restart, the IIS work.
            if (StartServiceAction("Stop"))
            {
                StartServiceMonitor(restartFull ? "RestartFull" : "Restart", this);
                success = true;
            }

            return success;
        }

        // Issue Start or Stop Request for service
        private bool StartServiceAction(string action) 
        { return StartServiceAction(action, null);  }

        // Issue Start or Stop Request for service
        private bool StartServiceAction (string action, string targetTitle)
        {
            // Any action other than "Start", including "Restart", sends a stop. If the service is
            // already at the target state, it returns true without sending a request or a message.
            // targetTitle only replaces the balloon heading.
            try 
            {
                bool start = (action == "Start");
                ServiceControllerStatus pendingStatus = (start ?
                    ServiceControllerStatus.StartPending : ServiceControllerStatus.StopPending);
                ServiceControllerStatus targetStatus = (start ?
                    ServiceControllerStatus.Running : ServiceControllerStatus.Stopped);

                // Start service if not already started..
                if (targetStatus == UpdateServiceStatus())
                    return true;

                ToolTipIcon icon = ToolTipIcon.Info;
                string response;
                bool success = start ? Win32Funcs.StartService(serviceName, out response) :
                            Win32Funcs.StopService(serviceName, out response);

                UpdateServiceStatus();
                // A status that is neither pending nor at the target right after the request, e.g.
                // still Running after a stop, is shown with a warning icon.
                if (status != pendingStatus && status != targetStatus)
                    icon = ToolTipIcon.Warning;
                // On failure, the balloon shows the response text from Win32Funcs instead of the
                // status.
                string statusText = success ? action + " Command executed, current status=" + status.ToString() : response;
                UpdateBalloonTip((targetTitle==null? serviceTitle : targetTitle) + " " + action, statusText, icon);
                return success;
            }
            catch (Exception ex)
            {
                // Exceptions are shown in a message box and turned into a false result, so callers
                // never see them thrown.
                MessageBox.Show(ex.ToString(), "Exception " + action + "ing Service");
                return false;
            }
        } 

        // Start a service running, monitor status until completion, alert user.
        public static void StartServiceMonitor(string action, FVServiceControl fvService)
        {
            try
            {
                // Starts one new thread per request; the parameters travel as object[] {action,
                // service} and ServiceMonitor unpacks them in that order. Threads are foreground
                // by default, so a running monitor keeps the process alive until it finishes.
                Thread serviceMonitor = new Thread(new ParameterizedThreadStart(ServiceMonitor));
                serviceMonitor.Start(new object[] { action, fvService });
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "Exception in StartServiceMonitor");
            }
        }

        // Internal thread routine to monitor service status
        private static void ServiceMonitor(Object parms)
        {
            // Runs on the monitor thread. "Start" and "Stop" are only waited on. Both restart
            // forms first wait for the stop, and if Stopped is not reached in time they do nothing
            // more, leaving the service stopped.
            try
            {
                object[] parmArray = (object[])parms;
                string action = (string)parmArray[0];
                FVServiceControl fvService = (FVServiceControl)parmArray[1];
                bool restart = action.StartsWith("Restart");
                bool restartFull = action == "RestartFull";

                // Just monitor preform startMonitor command.  (Also for start/stop monitor...)
                bool success = WaitForServiceActionCompletion(fvService, action.StartsWith("Restart") ? "Stop" : action);
                if (restart && success)
                {
                    if (restartFull)
                    {
                        // On IIS 7 or later, each application pool whose lower-cased name starts
                        // with "fv" is recycled with one balloon per pool, and IIS itself keeps
                        // running.
                        if (iisVersion.Major > 6)
                        {
                            List<PoolInfo> pools = SytaLin.IISAdmin.AppPools;
                            foreach (PoolInfo pool in pools)
                            {
                                if (pool.name.ToLower().StartsWith("fv"))
                                {
                                    fvService.UpdateBalloonTip("Recycling Privitec (FV*) Application Pools", "Recycling Application Pool " + pool.name, ToolTipIcon.Info);
                                    SytaLin.IISAdmin.RecycleAppPool(pool.name);
                                }
                            }
                        }
                        else
                        {
                            // Build a list of any services that depend on IIS...
                            ServiceController[] iisDependentServices = Win32Funcs.GetServiceDependents(IISServiceName);
                            // Before IIS goes down, builds controllers only for dependents that
                            // are Running now, forwarding their events to fvService's listeners;
                            // only these are started again afterwards.
                            List<FVServiceControl> restartList = new List<FVServiceControl>();
                            if (iisDependentServices != null)
                            {
                                foreach (ServiceController service in iisDependentServices)
                                {
                                    // just do running services.
                                    if (ServiceControllerStatus.Running == service.Status)
                                    {
                                        FVServiceControl depFVS = new FVServiceControl(service.ServiceName, service.DisplayName, false);
                                        depFVS.StatusChanged += new EventHandler(fvService.IISServiceCtl_StatusChanged);
                                        depFVS.StatusNewInfo += new ServiceUserInfo(fvService.IISServiceCtl_StatusNewInfo);
                                        restartList.Add(depFVS);
                                    }
                                }
                            }
                            Thread.Sleep(500);      // Wait a bit before IIS restart...
                            // Passing "Restart" makes StartServiceAction stop IIS, under the IIS
                            // description as heading; dependents are started only if IIS then
                            // reaches Stopped. This needs IISServiceCtl to exist, otherwise the
                            // call throws into the catch below.
                            if (fvService.IISServiceCtl.StartServiceAction("Restart", IISServiceDescription) &&
                                WaitForServiceActionCompletion(fvService.IISServiceCtl, "Stop"))
                            {
                                // restart dependent list...
                                foreach (FVServiceControl depFVS in restartList)
                                {
                                    // Dependents start one after another in the order collected;
                                    // if one does not reach Running in time, the method returns
                                    // before the controlled service is started again.
                                    if (depFVS.StartServiceAction("Start", depFVS.serviceTitle))
                                    {
                                        success = WaitForServiceActionCompletion(depFVS, "Start");
                                        if (!success)
                                            return;
                                    }
                                }
                            }
                        }
                    }
                    // Restart Fv service and update final status.
                    fvService.StartServiceAction("Start");
                    // Final start of the controlled service; its completion balloon carries the
                    // final status.
                    WaitForServiceActionCompletion(fvService, "Start");
                }
            }
            catch (Exception e)
            {
                // Any exception on this thread ends here, shown from the monitor thread.
                MessageBox.Show(e.ToString(), "Exception Monitoring Service");
            }
        }

        // Wait for completion of Action for FVService
        public static bool WaitForServiceActionCompletion (FVServiceControl fvService, string action)
        {
            // Polls only if the first reading is the pending state for the action; if the service
            // is already at the target or in any other state, it reports at once. "Start" waits
            // from StartPending to Running, "Command" from Paused to Running, and anything else
            // from StopPending to Stopped.
            ServiceControllerStatus status = fvService.UpdateServiceStatus();
            ServiceControllerStatus pendingStatus = (action == "Start") ? ServiceControllerStatus.StartPending :
                        ((action == "Command") ? ServiceControllerStatus.Paused : ServiceControllerStatus.StopPending);
            ServiceControllerStatus targetStatus = (action == "Start" || action == "Command") ?
                        ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

            // Wait for restart to complete.
            if (status == pendingStatus)
            {
                int patience = 0;
                // Wait for pending to end, displaying progress updates.
                do
                {
                    // 250 ms per poll and at most 80 polls, so it gives up after about 20 s.
                    Thread.Sleep(250);
                    status = fvService.UpdateServiceStatus();
                } while (status != targetStatus && ++patience < 80);
            }
            ToolTipIcon icon = ToolTipIcon.Info;
            if (status != targetStatus)
                icon = ToolTipIcon.Warning;
            fvService.UpdateBalloonTip(fvService.serviceTitle + " " + action, action + " Command Completed, current status=" + status.ToString(), icon);

            // True only if the target was reached; otherwise the balloon above carries a warning
            // icon.
            return (status == targetStatus);
        }


        // Update the balloon tip text.
        public void UpdateBalloonTip(string title, string text, ToolTipIcon icon)
        {
            // Raised on the caller's thread; with no subscriber the message is dropped.
            if (StatusNewInfo != null)
                StatusNewInfo(new FVServiceStatusInfo(title, text, icon));
        }
    }
}
