/*
 * Optionally publishes ASP.NET thread-pool figures to Windows performance counters. When the
 * performanceCounters app setting is "on", Application_Start starts a thread that samples the pool
 * once a second with GetThreadInfo and writes the four values through ShowPerfCounters. The static
 * MonitorThreadPoolEnabled flag is shared between that thread and Application_End, which clears it
 * so the loop stops. Errors in sampling or writing go to debug output and do not end the loop.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using System.Web;
using System.Web.Configuration;
using System.Web.SessionState;

namespace SCTerm
{
	/// <summary>
	/// Snapshot of thread-pool limits and free threads, filled by GetThreadInfo; all four counts
	/// are zero when sampling failed.
	/// </summary>
	public struct ASPNETThreadInfo
	{
        public int MaxWorkerThreads;
		public int MaxIOThreads;
		public int AvailableWorkerThreads;
		public int AvailableIOThreads;

        /// <summary>
        /// Compares all four counts field by field; it is a typed overload and does not replace
        /// object.Equals.
        /// </summary>
        public bool Equals(ASPNETThreadInfo other)
		{
			return (this.MaxWorkerThreads == other.MaxWorkerThreads &&
				this.MaxIOThreads == other.MaxIOThreads &&
				this.AvailableWorkerThreads == other.AvailableWorkerThreads &&
				this.AvailableIOThreads == other.AvailableIOThreads);
		}
	}

    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Performance counter category that all four counters are written under; the category must
        /// exist on the machine, or each write attempt throws and is caught in ShowPerfCounters.
        /// </summary>
        private const string PerfCounterName = "FVTermCounters";
        /// <summary>
        /// Read by the monitoring thread on every loop pass and cleared in Application_End; the
        /// loop runs only while it is true.
        /// </summary>
        private static bool MonitorThreadPoolEnabled = true;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Global()
        {
            InitializeComponent();
        }	
		
        protected void Application_Start(Object sender, EventArgs e)
		{
            System.Collections.Specialized.NameValueCollection appConfig = ConfigurationManager.AppSettings;
            // Any value other than exactly "on", including a missing setting, leaves monitoring
            // off.
            string performanceCounters = (String)appConfig.Get("performanceCounters");
            if (performanceCounters == "on")
            {
                MonitorThreadPoolEnabled = true;
                // The thread is not marked as background, so it keeps running until the flag is
                // cleared.
                Thread RefreshCounterThread = new Thread(new ThreadStart(RefreshCounters));
                RefreshCounterThread.Start();
            }
		}

		public void RefreshCounters()
		{
			while(MonitorThreadPoolEnabled == true)
			{
                ASPNETThreadInfo threadInfo = GetThreadInfo();
				ShowPerfCounters(threadInfo);
				// The flag is checked only after each sleep, so stopping can take up to about a
				// second after Application_End.
				Thread.Sleep(1000);
			}
		}

        public void ShowPerfCounters(ASPNETThreadInfo t)
        {
            try
            {
                // Each counter is opened writable, given its raw value and closed before the next
                // one, so the four writes are separate instances in the same category.
                PerformanceCounter localPerformanceCounter = new PerformanceCounter();
                localPerformanceCounter.CategoryName = PerfCounterName;
                localPerformanceCounter.CounterName = "Available Worker Threads";
                localPerformanceCounter.ReadOnly = false;
                localPerformanceCounter.RawValue = (long)t.AvailableWorkerThreads;
                localPerformanceCounter.Close();

                localPerformanceCounter = new PerformanceCounter();
                localPerformanceCounter.CategoryName = PerfCounterName;
                localPerformanceCounter.CounterName = "Available IO Threads";
                localPerformanceCounter.ReadOnly = false;
                localPerformanceCounter.RawValue = (long)t.AvailableIOThreads;
                localPerformanceCounter.Close();

                localPerformanceCounter = new PerformanceCounter();
                localPerformanceCounter.CategoryName = PerfCounterName;
                localPerformanceCounter.CounterName = "Max Worker Threads";
                localPerformanceCounter.ReadOnly = false;
                localPerformanceCounter.RawValue = (long)t.MaxWorkerThreads;
                localPerformanceCounter.Close();

                localPerformanceCounter = new PerformanceCounter();
                localPerformanceCounter.CategoryName = PerfCounterName;
                localPerformanceCounter.CounterName = "Max IO Threads";
                localPerformanceCounter.ReadOnly = false;
                localPerformanceCounter.RawValue = (long)t.MaxIOThreads;
                localPerformanceCounter.Close();
            }
            catch (Exception e)
            {
                // Any failure, such as a missing category, skips the remaining writes for this
                // pass only; the next pass tries all four again.
                Debug.WriteLine("Perf counter error:" + e.ToString());
            }
        }

        public ASPNETThreadInfo GetThreadInfo()
        {
            int availableWorkerThreads;
            int availableIOThreads;
            int maxWorkerThreads;
            int maxIOThreads;
            try
            {
                // Available counts are read before the maximums; if either call throws, the catch
                // returns an all-zero snapshot instead.
                ThreadPool.GetAvailableThreads(out availableWorkerThreads, out availableIOThreads);
                ThreadPool.GetMaxThreads(out maxWorkerThreads, out maxIOThreads);
                ASPNETThreadInfo threadInfo;
                threadInfo.AvailableWorkerThreads = (short)availableWorkerThreads;
                threadInfo.AvailableIOThreads = (short)availableIOThreads;
                threadInfo.MaxWorkerThreads = (short)maxWorkerThreads;
                threadInfo.MaxIOThreads = (short)maxIOThreads;
                return threadInfo;
            }
            catch (Exception e)
            {
                Debug.WriteLine ("ThreadPool error: " + e.ToString ());
                ASPNETThreadInfo threadInfo;
                threadInfo.AvailableWorkerThreads = 0;
                threadInfo.AvailableIOThreads = 0;
                threadInfo.MaxWorkerThreads = 0;
                threadInfo.MaxIOThreads = 0;
                return threadInfo;
            }        
        }

        protected void Session_Start(Object sender, EventArgs e)
        {
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {

        }

        protected void Application_EndRequest(Object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        protected void Application_Error(Object sender, EventArgs e)
        {

        }

        protected void Session_End(Object sender, EventArgs e)
        {
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            // Stops the monitoring loop started in Application_Start.
            MonitorThreadPoolEnabled = false;
        }
			
        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {    
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
