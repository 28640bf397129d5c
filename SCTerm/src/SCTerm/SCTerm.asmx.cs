/*
 * Exposes the terminal emulation operations as ASMX web methods, each a thin wrapper that forwards
 * its arguments to SCWebSvc and returns its result. A client opens a session with TermStart and
 * then passes a session key to the other methods. It uses TermEntry for a synchronous exchange, or
 * TermSend followed by TermSync or TermMonitor to wait for host updates. It ends the session with
 * TermClose.
 */
using System.ComponentModel;
using System.Web;
using System.Web.Services;
using Privitec.JalleBex;
using ValvoRa;

namespace SCTerm
{
    [WebService(Description = "Privitec Terminal Emulation Service", Namespace = "http://www.termservice.example/")]
    public class SCTerm : System.Web.Services.WebService
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SCTerm()
        {
            InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on the managed path and only if a container
            // was created; the base class dispose always runs.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [WebMethod(Description = "Close the active host session using the sessionKey")]
        public CallResp TermClose(string sessionKey)
        {
            // A false result from SCWebSvc.TermClose becomes a "noconn" response that names the
            // key, and true becomes "ok"; both pass zeros and null for the remaining fields.
            if (!SCWebSvc.TermClose(sessionKey))
            {
                return new CallResp("noconn", "Session already stopped (" + sessionKey + ") / no longer valid...", 0, 0, null);
            }
            return new CallResp("ok", "Session was stopped successfully...", 0, 0, null);
        }

        [WebMethod(Description = "Check if the active environment is up-to-date")]
        public TermResp TermVerify(string timeStamps)
        {
            return SCWebSvc.TermVerify(timeStamps);
        }

        [WebMethod(Description = "Start a new emulation session--hostName is optional and names the defined host to connect to")]
        public TermResp TermStart(string hostName)
        {
            // Session cookies are cleaned up against the current HTTP request before the new
            // session is created.
            SCWebSvc.CleanupSessionCookies(HttpContext.Current.Request);
            return SCWebSvc.TermStart(hostName);
        }

        [WebMethod(Description = "Perform a synchronous entry of passed fields and sendKeys--returns updated screen contents")]
        public TermResp TermEntry(string sessionKey, int hostWriteCount, int csrOffset, string sendKeys, bool aidOnly, Field[] fields, int keyCount)
        {
            // The web entry point has no existing connection or screen to hand over, so both are
            // passed as null to the shared TermEntry call.
            HostConnection noConnection = null;
            HostScreen noScreen = null;
            return SCWebSvc.TermEntry(sessionKey, hostWriteCount, csrOffset, sendKeys, aidOnly, fields, keyCount, noConnection, noScreen);
        }

        [WebMethod(Description = "Perform a simple send of passed fields and sendKeys--returns status information")]
        public CallResp TermSend(string sessionKey, int hostWriteCount, int csrOffset, string sendKeys, Field[] fields, int keyCount)
        {
            return SCWebSvc.TermSend(sessionKey, hostWriteCount, csrOffset, sendKeys, fields, keyCount);
        }

        [WebMethod(Description = "Waits and returns full screen refresh or status for a host update caused by a TermSend or ocurring AFTER a TermEntry")]
        public TermResp TermSync(string sessionKey, int hostWriteCount, int timeOut, int keyCount)
        {
            // The timeout, hostWriteCount and keyCount pass through unchanged; the waiting itself
            // happens inside SCWebSvc.
            return SCWebSvc.TermSync(sessionKey, hostWriteCount, timeOut, keyCount);
        }

        [WebMethod(Description = "Waits and returns status only for a host update caused by a TermSend or ocurring AFTER a TermEntry")]
        public CallResp TermMonitor(string sessionKey, int hostWriteCount, int timeOut, int keyCount)
        {
            return SCWebSvc.TermMonitor(sessionKey, hostWriteCount, timeOut, keyCount);
        }

        private TermResp TermRespError(string status, string msg)
        {
            return new TermResp(0, 0, 0, 0, 0, 0, 0, 0, 0, status, "default", msg, "", "", "", null);
        }
    }
}
