/*
 * Accepts WebSocket upgrades and runs one of two kinds of socket per handler instance. A terminal
 * socket relays keyboard entries to a host session and pushes screen updates back. A health socket
 * reports whether the terminal socket for the same session key is still alive. FVHandleSocket is a
 * state loop: the first received message decides the socket's kind, then completed tasks are taken
 * one at a time with Task.WhenAny and re-added so each kind stays pending. Entries pass through
 * termQueue to TermEntry and outgoing text through sendQueue to SendFromQueue. Static arrays
 * indexed by the session key's numeric prefix link terminal and health handlers and count terminal
 * sockets per slot.
 */
using System;
using System.Web;
using System.Text;
using System.Net.WebSockets;
using System.Threading.Tasks;
using System.Threading;
using Privitec.JalleBex;
using ValvoRa;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace RennoRia
{
    /// <summary>
    /// One instance serves one WebSocket, because IsReusable is false, so every instance field
    /// below belongs to a single connection.
    /// </summary>
    public class FVWSHandler : HttpTaskAsyncHandler
    {
        /// <summary>
        /// CloseSocket cuts any close description longer than this many characters before calling
        /// CloseOutputAsync, so long exception messages can be passed in unchanged.
        /// </summary>
        private const int maxCloseMessageSize = 80;
        /// <summary>
        /// Size of the single receive buffer. Receive assembles all fragments of one message into
        /// it, so one message can use at most this many bytes.
        /// </summary>
        private const int rcvBufferMax = 4096;
        public static string WSHandlerFlag = "Active";
        /// <summary>
        /// One status object per session slot, at index prefix minus one. A terminal handler
        /// creates or restarts the slot, and a health handler for the same key looks it up to learn
        /// when the terminal socket closes. FVWSStatusFactory may replace this array with a larger
        /// copy.
        /// </summary>
        public static FVWSStatus[] WSStatusArray = null;
        /// <summary>
        /// Per-slot count of terminal sockets that started with a valid key. It is incremented at
        /// connect and decremented when FVHandleSocket ends; as a byte it holds 0 to 255.
        /// </summary>
        public static byte[] sessionWSFlags;
        private static int s_nextHandlerID = 0;
        /// <summary>
        /// Interlocked.Increment gives each new handler a distinct ID, starting at 1 for the first.
        /// The ID is used in log text only.
        /// </summary>
        private static int nextHandlerID
        {
            get
            {
                return Interlocked.Increment(ref s_nextHandlerID);
            }
        }
        /// <summary>
        /// Runs once before first use. It sizes both slot arrays to the host's allocated session
        /// count and hooks the scheduler event so exceptions from tasks that nobody observes are
        /// written to the log.
        /// </summary>
        static FVWSHandler()
        {
            WSStatusArray = new FVWSStatus[ValvoRa.HostConnection.allocatedSessions];
            sessionWSFlags = new byte[ValvoRa.HostConnection.allocatedSessions];
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }
        /// <summary>
        /// The key must start with a decimal number followed by '_'. For "3_abc" the prefix "3"
        /// parses to 3 and the slot index becomes 2. Returns null when the prefix doesn't parse,
        /// when the index is past the array, or when the slot is empty. The index goes back through
        /// the ref parameter so the factory can grow the array.
        /// </summary>
        private static FVWSStatus GetFVWSStatus(string sessionKey, ref int sessionIndex)
        {
            int i;
            i = sessionKey.IndexOf('_');
            if (!int.TryParse(sessionKey.Substring(0, i), out sessionIndex))
            {
                return null;
            }
            // Key prefixes count from 1 while array slots count from 0.
            sessionIndex -= 1;
            if (sessionIndex >= WSStatusArray.Length)
                return null;
            return WSStatusArray[sessionIndex];
        }
        /// <summary>
        /// Returns the slot only when it still holds this exact key. A health socket whose key
        /// shares the slot number but differs in the rest gets null, and that handler then closes
        /// its socket.
        /// </summary>
        public static FVWSStatus GetValidWSStatus(string sessionKey)
        {
            int sessionIndex = -1;
            FVWSStatus ret = GetFVWSStatus(sessionKey, ref sessionIndex);
            // A slot is reused across keys, so matching the slot number alone is not enough.
            if (ret != null && sessionKey != ret.sessionKey)
                ret = null;
            return ret;
        }
        /// <summary>
        /// Called by a terminal handler at connect. An existing slot object is restarted with the
        /// new key, so any health handler already holding it keeps the same object; otherwise a new
        /// object is stored.
        /// </summary>
        private static FVWSStatus FVWSStatusFactory(string sessionKey)
        {
            int sessionIndex = -1;
            FVWSStatus ret = GetFVWSStatus(sessionKey, ref sessionIndex);
            if (ret != null)
                ret.Restart(sessionKey);
            else
            {
                // Grows the slot array when the key's number exceeds the allocated sessions.
                if (sessionIndex >= WSStatusArray.Length)
                {
                    lock (WSStatusArray)
                    {
                        // The new length leaves ten spare slots past the requested index. For
                        // example, length 100 and index 104 give a new array of 114 with the old
                        // 100 entries copied.
                        FVWSStatus[] temp = new FVWSStatus[sessionIndex + 10];
                        for (int i = 0; i < WSStatusArray.Length; i++)
                            temp[i] = WSStatusArray[i];
                        WSStatusArray = temp;
                    }
                }

                ret = WSStatusArray[sessionIndex] = new FVWSStatus(sessionKey);
            }
            return ret;
        }
        /// <summary>
        /// Writes the sender's type name and the full exception text to the handler log.
        /// </summary>
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            
            SCWebSvc.WriteToLog("WSHandler", string.Format("UnobservedTaskException from {0}:{1}", sender.GetType().Name, e.Exception.ToString()), '\t');

        }
        /// <summary>
        /// Returns false only for a COMException (directly or as the first inner exception) whose
        /// code is one of the three listed. Anything else returns true. errorCode receives the COM
        /// code, or 0 for other exception types.
        /// </summary>
        private static bool IsFatalException(Exception ex, out int errorCode)
        {
            //return false on non-fatal exceptions.  The criterion is messy, it will likely result
            //in too many "true" fatals over time as different COM-level exceptions creep in, but it will at least 
            //explains a bunch of websocket endings that would otherwise generate false alarms.
            if (ex.InnerException != null)
                ex = ex.InnerException;
            // Only one level of InnerException is unwrapped above, so a COMException nested deeper
            // counts as fatal.
            if (ex is COMException comEx)
            {
                errorCode = comEx.ErrorCode;
                // The literals are larger than int.MaxValue, so the code is compared as an
                // unsigned value.
                switch ((uint)comEx.ErrorCode)
                {
                    case 0x80070026:
                    case 0x800703E3:
                    case 0x800704CD:
                        return false;
                }
            }
            else
                errorCode = 0;
            return true;

        }
        /// <summary>
        /// Every field set here is per socket. stopping's token is handed to both queues, and
        /// sendLocker with a count of 1 keeps the control-close block and CloseSocket from running
        /// at the same time.
        /// </summary>
        public FVWSHandler()
        {
            // Cancelled by SocketException on an error and by the final cleanup; the pending
            // health tasks and WaitOnSession's Task.Run also receive its token.
            stopping = new CancellationTokenSource();
            sendLocker = new SemaphoreSlim(1);
            termQueue = new SlimQueue<RcvData>(stopping.Token);
            sendQueue = new SlimQueue<string>(stopping.Token);
            handlerID = nextHandlerID;
        }

        /// <summary>
        /// Must stay false: the instance fields hold the state of one socket and must not be shared
        /// with another request.
        /// </summary>
        public override bool IsReusable
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Refreshed on each completed client receive.
        /// </summary>
        private DateTime lastClientReceive = DateTime.Now;
        /// <summary>
        /// Start of the 60-second keepalive interval that the screen-wait branch checks when
        /// keepSessionsActive is set.
        /// </summary>
        private DateTime lastKeepAlive = DateTime.Now;

        /// <summary>
        /// A plain HTTP request gets status 400. A WebSocket request registers FVHandleSocket,
        /// which runs once the upgrade completes.
        /// </summary>
        public override async Task ProcessRequestAsync(HttpContext context)
        {
            await Task.Run(() =>
            {
                if (context.IsWebSocketRequest)
                    context.AcceptWebSocketRequest(FVHandleSocket);
                else
                    context.Response.StatusCode = 400;
            });
        }

        /// <summary>
        /// Writes to the monitoring connection's log. Before connect, or after oConn has been
        /// released, the trace is dropped.
        /// </summary>
        private void TraceIt(string category, string log)
        {
            if (oConn != null)
                oConn.logText(category, log);
        }
        private int handlerID;
        /// <summary>
        /// Runs for the socket's lifetime in three phases: the state loop, the close handshake, and
        /// the final stopping of tasks and connections. Every task in taskList returns its
        /// exceptions and cancellations as values, so WhenAny yields them as ordinary results and
        /// the checks after each pass decide whether to close.
        /// </summary>
        private async Task FVHandleSocket(System.Web.WebSockets.AspNetWebSocketContext context)
        {
            string closeMessage = "Normal Close";
            bool IsHealthSocket = false;
            int sessionIndex = -1;
            // The starting value cannot equal any real int sequence, so the first entry is never
            // reported as a duplicate.
            int lastSequence = int.MinValue;
            WebSocketCloseStatus closeType = WebSocketCloseStatus.NormalClosure;
            // Holds the pending work of this socket. Each branch below that consumes a finished
            // task re-adds a new one of the same kind when the socket should keep going.
            List<Task<TaskReturn>> taskList = new List<Task<TaskReturn>>();
            Exception activeException = null;
            socket = context.WebSocket;
            // Shared by Receive and ReceiveHealth. Only one receive is pending at a time because a
            // new one is added only after the previous finishes, and receivedData is read before
            // the next receive is added.
            rcvBuffer = new byte[rcvBufferMax];
            // Each pass runs one state step and, in the active state, handles one finished task.
            // The loop ends when the socket is no longer Open or a task reported an exception.
            while (true)
            {

                try
                {
                    RcvTaskReturn rt;
                    bool keepSessionAlive = false;
                    string keepSessionMessage = "";
                    int ConcurrentHealth = 0;
                    #region Startup
                    // A terminal socket moves starting → syncReceived → active. A health socket
                    // moves starting → inHealthSocket.
                    switch (state)
                    {
                        case SockStateEnum.starting:
                            //try to read with the bytes available to see what's coming...
                            rt = (RcvTaskReturn)await Receive();
                            // A failed first read falls through to the end-of-pass check, which
                            // closes. A read of zero bytes on a still-open socket leaves state at
                            // starting, so the next pass reads again.
                            activeException = rt.ex;
                            if (activeException != null || rt.cancelled || !rt.socketOpen || rt.receiveCount <= 0)
                                break;

                            // The first message must be connect or healthConnect; anything else
                            // throws and the outer catch closes the socket.
                            if (receivedData.msgType == RcvMsgEnum.connect)
                            {
                                keepSessionAlive = false;
                                keepSessionMessage = "";
                                ConcurrentHealth = 0;

                                // The client's key is mapped through GetSessionKey before it is
                                // checked, and the mapped key is used from here on.
                                sessionKey = SCWebSvc.GetSessionKey(receivedData.sessionKey);
                                keepSessionAlive = HostConnection.CheckKey(sessionKey, ref keepSessionMessage);
                                if (keepSessionAlive)
                                {
                                    // Counts this socket in its slot. ConcurrentHealth keeps the
                                    // count from before the increment, so 0 means no other
                                    // terminal socket is active for the slot. Any failure here
                                    // only sets ConcurrentHealth to -1 for the log.
                                    try
                                    {
                                        sessionIndex = sessionKey.IndexOf('_');
                                        if (int.TryParse(sessionKey.Substring(0, sessionIndex), out sessionIndex))
                                        {
                                            sessionIndex--;
                                            // sessionIndex first held the position of '_' and now
                                            // holds the zero-based slot from the parsed prefix.
                                            // For "5_x" the slot is 4.
                                            ConcurrentHealth = sessionWSFlags[sessionIndex];
                                            sessionWSFlags[sessionIndex]++;
                                        }
                                        
                                    }
                                    catch (Exception)
                                    {
                                        ConcurrentHealth = -1;

                                    }
                                }

                                if (SCWebSvc.WSTracing)
                                    SCWebSvc.WriteToLog("WSHandler",
                                        string.Format("Session startup for sessionKey {0} ({1} Flags={2}, active={3}), Handler ID {4}, keepSessionsActive={5}",
                                                       sessionKey, keepSessionAlive ? "OK" : "INVALID!", keepSessionMessage, ConcurrentHealth,
                                                       handlerID, SCWebSvc.keepSessionsActive));

                                // With a bad key, the socket still goes to syncReceived so Receive
                                // and SendFromQueue start and deliver the "badkey" error. Setting
                                // suspended keeps WaitOnSession from being started for a host
                                // session that was not connected.
                                if (!keepSessionAlive)
                                {
                                    await sendQueue.EnQueue(GetScreenError("noconn", "badkey"));
                                    suspended = true;
                                    state = SockStateEnum.syncReceived;
                                    break;
                                }
                                // oSendConn is the send-only connection TermEntry uses for
                                // keystrokes. It is connected before oConn, and the "@x-a"
                                // disconnect runs first on each connection.
                                oSendConn = new HostConnection();
                                oSendConn.sessionKey = sessionKey;
                                oSendConn.disconnect("@x-a");   //in case it's left over from an abended call...
                                oSendConn.connect("sendonly");
                                // oConn is the monitoring connection whose screen WaitOnSession
                                // waits on.
                                oConn = new HostConnection();

                                // keys carries tab-separated fields: application path, suspended
                                // flag, keepAliveOnClose flag. "APP\ttrue\tfalse" sets application
                                // APP, starts suspended, and reserves only on explicit keep-open.
                                // A non-empty value with fewer than three fields throws here and
                                // ends the socket through the outer catch.
                                if (!string.IsNullOrEmpty(receivedData.keys))
                                {

                                    //Terminal sends full application path in post for terminal sessions, so we can set up the host connection here.
                                    string[] tokens = receivedData.keys.Split('\t');
                                    if (!string.IsNullOrEmpty(tokens[0]))
                                    {
                                        oSendConn.logText("WSInit", "Setting Application=" + tokens[0]);
                                        oSendConn.application = tokens[0];
                                        oConn.application = tokens[0];
                                    }
                                    // Only the exact text "true" turns these flags on.
                                    suspended = tokens[1] == "true";
                                    keepAliveOnClose = tokens[2] == "true";
                                }

                                oConn.sessionKey = sessionKey;
                                oConn.disconnect("@x-a");   //in case something is left over from an abended call...
                                oConn.connect("monitor");


                                //log the appid for use with TNVT or other client...
                                oConn.logText("WSConnect", "AppID=" + oConn.application);
                                oSendConn.logText("WSConnect2", "AppID=" + oSendConn.application);
                                oScreen = oConn.getScreen();
                                oSendScreen = oSendConn.getScreen();
                                // TNVT sessions pass "_V_" instead of the real key as the first
                                // argument of SCWebSvc.TermEntry.
                                IsVT = oConn.sessionType.Equals("TNVT");
                                if (IsVT)
                                    flagSessionKey = "_V_";
                                else
                                    flagSessionKey = sessionKey;
                                // The slot is created or restarted only after both host
                                // connections are up. A health socket that connects before this
                                // point finds no matching slot and is closed.
                                healthStatus = FVWSHandler.FVWSStatusFactory(sessionKey);
                                // The "connect"/"ok" message is queued now and goes out once
                                // SendFromQueue starts in the syncReceived step.
                                await sendQueue.EnQueue(GetScreenError("connect", "ok"));
                                state = SockStateEnum.syncReceived;
                            }
                            else if (receivedData.msgType == RcvMsgEnum.healthConnect)
                            {
                                //It's a health socket...
                                IsHealthSocket = true;
                                // Health sockets run no host connections; they only follow the
                                // terminal socket through the shared slot.
                                sessionKey = SCWebSvc.GetSessionKey(receivedData.sessionKey);
                                if (SCWebSvc.WSTracing)
                                    SCWebSvc.WriteToLog("WSHandler", string.Format("Health Monitor startup for sessionKey {0}", sessionKey), '\t');
                                healthStatus = FVWSHandler.GetValidWSStatus(sessionKey);
                                // No slot with this exact key: only a close task is queued, and
                                // the state still moves on so the close is handled by the health
                                // branch and the end-of-pass check.
                                if (healthStatus == null)
                                {
                                    taskList.Add(CloseHealthSocket(WebSocketCloseStatus.InternalServerError));
                                }
                                else
                                {
                                    // Sends "connected", starts the 60-second wait for a close
                                    // signal, and starts the receive that watches for the client's
                                    // own close.
                                    taskList.Add(SendHealth("connected"));
                                    taskList.Add(HealthWait());
                                    taskList.Add(ReceiveHealth());
                                }
                                state = SockStateEnum.inHealthSocket;

                            }
                            else
                                throw new Exception("Initial WebSocket Receive not a Connect Message Type - " + receivedData.msgType + " (" + receivedData.errorMsg + ")");

                            break;
                        // Handles one finished health task per pass. A task that returned an
                        // exception or was cancelled leaves the switch, and the end-of-pass check
                        // decides about closing.
                        case SockStateEnum.inHealthSocket:
                            //IsHealthSocket is true 

                            Task<TaskReturn> retTask = await Task.WhenAny(taskList);
                            // Removed before its result is used so WhenAny is not handed the same
                            // finished task again.
                            taskList.Remove(retTask);
                            TaskReturn ret = retTask.Result;
                            activeException = ret.ex;
                            if (activeException != null || ret.cancelled)
                                break;
                            switch (ret.taskType)
                            {
                                // HealthWait returns after a signal from the terminal handler or
                                // after its 60-second timeout, which reports stillOpen.
                                case TaskTypeEnum.healthWait:
                                    HealthWaitTaskReturn hwLoop = ret as HealthWaitTaskReturn;
                                    switch (hwLoop.closeType)
                                    {
                                        // On stillOpen a ping goes out and a new wait starts, so
                                        // the monitor hears from the socket about once a minute
                                        // while the terminal lives.
                                        case SockCloseTypeEnum.stillOpen:
                                            //no close signalled within timeout period, let Health Monitor know the session is alive
                                            taskList.Add(SendHealth("ping"));
                                            taskList.Add(HealthWait());
                                            break;
                                        case SockCloseTypeEnum.networkException:
                                            //let the operating terminal close...
                                            taskList.Add(SendHealth("aborted"));
                                            // No new wait is added after an abort or a close; the
                                            // health socket then stays until the client closes it,
                                            // which the receive case answers.
                                            clientClosing = hostClosing = true;
                                            break;
                                        default:
                                            //it's a signal from terminal close to close the socket gracefully...
                                            taskList.Add(SendHealth("closed"));
                                            clientClosing = hostClosing = true;
                                            break;
                                    }
                                    break;
                                // ReceiveHealth completes only when the socket leaves the Open
                                // state or a Close frame arrives.
                                case TaskTypeEnum.receive:
                                    // The client started the close, so a close frame is sent back
                                    // to finish the handshake.
                                    if (socket.State == WebSocketState.CloseReceived)
                                        taskList.Add(CloseHealthSocket(WebSocketCloseStatus.NormalClosure));

                                    // A receive stays pending until the socket is fully Closed so
                                    // the peer's close frame can still be read.
                                    if (socket.State != WebSocketState.Closed)
                                        taskList.Add(ReceiveHealth());

                                    break;
                            }
                            break;
                        // Starts the terminal socket's tasks once connect is done. WaitOnSession
                        // is left out while suspended and is added later by a "resume" control.
                        case SockStateEnum.syncReceived:
                            lastClientReceive = DateTime.Now;
                            taskList.Add(Receive());
                            taskList.Add(TermEntry());
                            taskList.Add(SendFromQueue());
                            if (!suspended)
                            {
                                taskList.Add(WaitOnSession());
                            }
                            state = SockStateEnum.active;
                            break;
                        // Nothing to start; the monitoring block below does the work.
                        case SockStateEnum.active:
                            break;
                    }
                    #endregion
                    #region Monitoring
                    // Takes the next finished task of an active terminal socket and re-adds work
                    // of the same kind according to its result.
                    if (state == SockStateEnum.active)
                    {

                        Task<TaskReturn> retTask = await Task.WhenAny(taskList);
                        taskList.Remove(retTask);
                        TaskReturn ret = retTask.Result;
                        activeException = ret.ex;
                        // Only logged here. A task with an exception ends the loop at the
                        // end-of-pass check; a task cancelled without an exception is not re-added
                        // and the loop goes on with the rest.
                        if (activeException != null || ret.cancelled)
                        {
                            SCWebSvc.WriteToLog("WSHandler",
                                string.Format("Handler {0} Closing sessionkey {1}, activeException={2}, ret.cancelled={3} ",
                                    handlerID, sessionKey, activeException == null ? "NULL" : activeException.Message, ret.cancelled), '\t');
                        }
                        else
                        {
                            switch (ret.taskType)
                            {
                                // A completed send, including a close frame from CloseSocket,
                                // re-arms SendFromQueue unless the handler is stopping.
                                case TaskTypeEnum.send:
                                    if (clientClosing && SCWebSvc.WSTracing)
                                        SCWebSvc.WriteToLog("WSHandler", string.Format("Handler {0} Closing sessionkey at type send, clientClosing", handlerID, sessionKey), '\t');
                                    // After stopping is cancelled, no new queue reader is added.
                                    if (stopping.IsCancellationRequested)
                                        break;
                                    taskList.Add(SendFromQueue());    //always look for new send request to terminal device
                                    break;
                                // TermEntry finished one queued entry against the host.
                                case TaskTypeEnum.termEntry:
                                    TermEntryTaskReturn te = ret as TermEntryTaskReturn;
                                    if (te.cancelled)   //normally due to handler ending
                                        break;
                                    // Only a non-"ok" response is sent back; a successful entry's
                                    // screen reaches the client through WaitOnSession.
                                    if (te.resp.status != "ok")
                                        await sendQueue.EnQueue(GetScreenUpdate(te.resp)); //send an error response back if something went wrong

                                    if (stopping.IsCancellationRequested)
                                        break;
                                    taskList.Add(TermEntry());    //Always go back for another termEntry
                                    break;
                                // Receive has filled receivedData with the next client message, or
                                // with a synthetic close control on an empty message.
                                case TaskTypeEnum.receive:
                                    if (SCWebSvc.WSTracing)
                                        TraceIt("FVHandleSocket", string.Format("Task.WhenAny Receive: Handler {0} receivedData.msgType: {1}", handlerID, receivedData.msgType));
                                    lastClientReceive = DateTime.Now;

                                    //health socket keeps track of last sequence...
                                    if (healthStatus != null)
                                        healthStatus.lastSequence = receivedData.sequence;
                                    // The client has sent its close frame, so a close frame is
                                    // sent in reply. The message received with it is not
                                    // processed.
                                    if (socket.State == WebSocketState.CloseReceived)
                                    {
                                        if (SCWebSvc.WSTracing)
                                            SCWebSvc.WriteToLog("WSHandler",
                                                string.Format("Task.WhenAny Receive for Handler {0}, sessionKey {1} state=CloseReceived msg={2}",
                                                    handlerID, sessionKey, socket.CloseStatusDescription), '\t');
                                        taskList.Add(CloseSocket(WebSocketCloseStatus.NormalClosure, "Close Received"));
                                    }
                                    else
                                    {
                                        switch (receivedData.msgType)
                                        {
                                            case RcvMsgEnum.control:
                                                if (SCWebSvc.WSTracing)
                                                    SCWebSvc.WriteToLog("WSHandler",
                                                        string.Format("Task.WhenAny Handler ID {0} RcvControl: action: {1} for sessionKey {2}",
                                                            handlerID, receivedData.action, sessionKey), '\t');

                                                // Three close actions from the client. None of them
                                                // closes the WebSocket here; they release host
                                                // connections and queue a final status message.
                                                if (receivedData.action == "close" || receivedData.action == "closeKeepOpen" || receivedData.action == "closed")
                                                {
                                                    // "closeKeepOpen" reserves in every case. "closed"
                                                    // reserves only when WSKeepOpen or the
                                                    // keepAliveOnClose flag from connect is set. "close"
                                                    // always stops. For example, "closed" with
                                                    // keepAliveOnClose true gives "reserve".
                                                    bool keepReserved = receivedData.action == "closeKeepOpen" || (receivedData.action == "closed" && (SCWebSvc.WSKeepOpen || keepAliveOnClose));
                                                    // A reserve disconnect keeps the host session; a
                                                    // stop disconnect ends it.
                                                    string closeAction = keepReserved ? "reserve" : "stop";
                                                    //let the keyboard monitor know the terminal is closing, keep the connection
                                                    clientClosing = true;
                                                    if (oConn != null)
                                                        oConn.logText("WSClose", "Client requested action '" + receivedData.action + "' on WebSocket");
                                                    // Held during the disconnects so CloseSocket, which
                                                    // takes the same lock, cannot send a close frame in
                                                    // the middle. The finally releases it even when a
                                                    // disconnect throws.
                                                    await sendLocker.WaitAsync();
                                                    try
                                                    {
                                                        if (oConn != null && oConn.connected && HostConnection.CheckKey(sessionKey))
                                                        {
                                                            if (SCWebSvc.WSTracing)
                                                                SCWebSvc.WriteToLog("WSHandler", string.Format("WSClose with {1} for sessionKey {0}", sessionKey, keepReserved ? closeAction.ToUpper() : "STOP"), '\t');
                                                            // Reserve: both connections are disconnected with
                                                            // "reserve" and cleared, send connection first.
                                                            // Clearing oConn here makes the final cleanup skip
                                                            // it.
                                                            if (keepReserved)
                                                            {
                                                                //close sendconn first...
                                                                if (oSendConn != null && oSendConn.connected)
                                                                {
                                                                    oSendConn.disconnect(closeAction);
                                                                    oSendConn = null;
                                                                }
                                                                if (closeAction == "stop")
                                                                    DebugLogs.Disconnecting(HttpContext.Current, oConn);
                                                                if (oConn != null)
                                                                {
                                                                    oConn.disconnect(closeAction);
                                                                    oConn = null;
                                                                }


                                                            }
                                                            else
                                                            {
                                                                // Stop: a fresh connection to the same session logs
                                                                // statistics with the client's keys and then
                                                                // disconnects with "stop". oConn is kept and is
                                                                // released in the final cleanup.
                                                                oSendConn = new HostConnection();
                                                                oSendConn.sessionKey = sessionKey;
                                                                oSendConn.connect();
                                                                SCWebSvc.LogStatistics(oSendConn, receivedData.keys);
                                                                DebugLogs.Disconnecting(HttpContext.Current, oSendConn);
                                                                oSendConn.disconnect("stop");
                                                                oSendConn = null;
                                                            }
                                                        }
                                                    }
                                                    catch (Exception ec)
                                                    {

                                                        if (SCWebSvc.WSTracing)
                                                        {
                                                            TraceIt("WSClose", "Exception while closing session for " + sessionKey + " (" + ec.Message + ")");
                                                            SCWebSvc.WriteToLog("WSClose", "Exception while closing session for " + sessionKey + "\r\n\r\n" + ec.ToString(), '\t');
                                                        }

                                                    }
                                                    finally
                                                    {
                                                        sendLocker.Release();
                                                    }
                                                    // The client hears "suspended" for a reserve and
                                                    // "closed" for a stop, queued only while the socket
                                                    // is Open.
                                                    if (socket.State == WebSocketState.Open)
                                                        await sendQueue.EnQueue(GetScreenError(keepReserved ? "suspended" : "closed", "Normal Close"));
                                                    //do not take action to close the WebSocket--let the client receiving process get
                                                    //the completion, which will close the websocket with the task exiting...

                                                }
                                                else if (receivedData.action == "suspend")
                                                {
                                                    //keyboard active on terminal device but user also wants the browser to 
                                                    //be able to use the session...
                                                    suspended = true;
                                                }
                                                else if (receivedData.action == "resume")
                                                {
                                                    // Only one screen wait may run at a time, so a new
                                                    // one starts only if none is active. Passing true
                                                    // makes it skip the host wait and send the current
                                                    // screen at once.
                                                    suspended = false;

                                                    if (oConn.connected && !screenWaitActive)
                                                        taskList.Add(WaitOnSession(true));
                                                }
                                                break;
                                            // Keyboard entries are queued for TermEntry, so the
                                            // receive loop does not wait for the host to process
                                            // them.
                                            case RcvMsgEnum.termEntry:

                                                //check for receive and send sequence mismatches...


                                                if (receivedData.sequence == lastSequence)
                                                    SCWebSvc.WriteToLog("WSHandler", string.Format("Task.WhenAny RcvTermEntry: sessionKey {0}, sequence: {1} is duplicate receive...", sessionKey, lastSequence), '\t');
                                                // A duplicate sequence is only logged; the entry is
                                                // still queued and processed.
                                                lastSequence = receivedData.sequence;
                                                // Queued entries are processed one at a time, in
                                                // arrival order, by TermEntry.
                                                await termQueue.EnQueue(receivedData);
                                                break;
                                            default:
                                                if (SCWebSvc.WSTracing)
                                                    TraceIt("FVHandleSocket", "Task.WhenAny default-ERROR (" + ret.taskType + ")");
                                                break;
                                        }
                                    }
                                    // Receive stays pending until the socket is fully Closed, so a
                                    // close frame can still be read after a close was started.
                                    if (socket.State != WebSocketState.Closed)
                                        taskList.Add(Receive());    //immediately look for more input from the terminal              
                                    break;
                                // WaitOnSession finished, with a screen update, a timeout, or a
                                // status word.
                                case TaskTypeEnum.screenWait:
                                    // Cleared first so a later "resume" may start a new wait.
                                    screenWaitActive = false;
                                    ScreenWaitTaskReturn sw = ret as ScreenWaitTaskReturn;
                                    if (SCWebSvc.WSTracing)
                                        TraceIt("WSWait", string.Format("Task.WhenAny screenWait: sw.status: {0}; sessionReplaced: {1}; HostClosing: {2}; ClientClosing: {3}; Suspended: {4}; PrintFile: {5}, XferRecv: {6}, ServerMacro: {7}",
                                                sw.status, sessionReplaced, hostClosing, clientClosing, suspended, oConn.connected && oConn.printFilesReady, oConn.connected && oConn.xferReceiveReady, oConn.connected && oConn.macroRequestReady));
                                    // Another client took over the session while this one was not
                                    // suspended. The takeover message is sent, the health slot is
                                    // told "reserved", oConn is disconnected with "switch", and no
                                    // new wait is added.
                                    if (!suspended && sessionReplaced)
                                    {
                                        //Browser switched to another device--device user refreshed, etc without closing socket...
                                        if (SCWebSvc.WSTracing)
                                            SCWebSvc.WriteToLog("WSHandler", "Session Grabbed away for sessionkey " + sessionKey, '\t');
                                        // Carries the "replaced" error text built in
                                        // WaitOnSession.
                                        await sendQueue.EnQueue(sw.clientUpdate);
                                        if (oConn != null && oConn.connected)
                                        {
                                            try
                                            {
                                                // Tells a health socket for this session that the
                                                // terminal ended because of a switch.
                                                if (healthStatus != null)
                                                    healthStatus.WebSocketClosed(SockCloseTypeEnum.reserved);
                                                oConn.disconnect("switch");
                                                oConn = null;
                                            }
                                            catch (Exception)
                                            {

                                                //socket is already gone...
                                            }
                                        }
                                        break;
                                    }

                                    // Checked before clientClosing, so when both are set the
                                    // host-exit update goes to the client and the health slot gets
                                    // hostExit. In these cases no new WaitOnSession is added.
                                    if (hostClosing)
                                    {
                                        if (SCWebSvc.WSTracing)
                                            SCWebSvc.WriteToLog("WSHandler", string.Format("Handler {0} Host/operator/timeout Closed sessionkey {1}", handlerID, sessionKey), '\t');
                                        await sendQueue.EnQueue(sw.clientUpdate);
                                        // A health socket waiting on this slot reacts in its
                                        // healthWait branch.
                                        if (healthStatus != null)
                                            healthStatus.WebSocketClosed(SockCloseTypeEnum.hostExit);
                                        break;
                                    }
                                    else if (clientClosing)
                                    {
                                        // A client close sends no screen update; only the health
                                        // slot is told.
                                        if (healthStatus != null)
                                            healthStatus.WebSocketClosed(SockCloseTypeEnum.clientRequest);
                                        break;
                                    }
                                    if (SCWebSvc.keepSessionsActive)
                                    {
                                        //Keep stateless host processes active by checking every 60 seconds if they are due for a keepalive ping
                                        if ((int)(DateTime.Now - lastKeepAlive).TotalSeconds >= 60)
                                        {
                                            // The interval restarts when keepAlive is called.
                                            // Seconds are truncated, so 59.9 seconds counts as 59
                                            // and waits for the next screen wait.
                                            lastKeepAlive = DateTime.Now;
                                            if (SCWebSvc.WSTracing)
                                                oConn.logText("WSHandler", "Calling keepAlive for keepSessionsActive=true");
                                            oConn.keepAlive();
                                        }
                                    }

                                    // A suspended client or a timeout gets a "ping" message
                                    // instead of screen data, which keeps the socket active during
                                    // quiet periods.
                                    if (!suspended && sw.status != "timeout")
                                    {
                                        //prepare the data we got from the trigger, or the update to the device:
                                        await sendQueue.EnQueue(sw.clientUpdate);
                                    }
                                    else
                                    {
                                        // While suspended, the status object holds only the word
                                        // "normal" instead of a screen update, so it is not sent.
                                        await sendQueue.EnQueue(GetScreenError("ping", "keepAlive"));
                                    }

                                    // Unless one of the cases above stopped it, a new screen wait
                                    // starts after each one.
                                    taskList.Add(WaitOnSession());
                                    break;
                            }
                        }
                    }



                    #endregion
                    // End of one pass. An exception is turned into close information; an Aborted
                    // socket without one throws so the catch below does the same.
                    if (socket.State != WebSocketState.Open || activeException != null)
                    {
                        if (activeException != null)
                            closeType = SocketException(activeException, IsHealthSocket, out closeMessage);
                        else if (socket.State == WebSocketState.Aborted)
                            throw new Exception("Unknown network failure--websocket state=aborted");
                        break;
                    }
                } 
                catch (Exception ex)
                {
                    // Any exception in a pass, including ones from host calls, ends the loop with
                    // InternalServerError and a message describing the failure.
                    closeType = SocketException(ex, IsHealthSocket, out closeMessage);
                    break;
                }

            }  //while true...
            #region Close Handling
            try
            {
                // Records each step of the close handshake for one log entry.
                List<string> CloseActions = new List<string>();
                //Need to go back until the socket is really closed or we timeout on open, weird code but this handles
                //send issues, abort at inopportune moments, etc...
                while (socket.State != WebSocketState.Closed && socket.State != WebSocketState.Aborted)
                {
                    bool actedOnClose = false;
                    // Each pass adds one or two entries. When both a close and a receive run in
                    // every pass, the count reaches 2, 4, then 6, and the fourth pass stops with a
                    // runaway log instead of looping.
                    if (CloseActions.Count > 5)
                    {
                        LogCloseActions(IsHealthSocket, CloseActions, "Apparent runaway condition during close");
                        break;
                    }
                    if (SCWebSvc.WSTracing)
                        SCWebSvc.WriteToLog("WSHandler", string.Format("Health: {0}; Socket State: {1}", IsHealthSocket, socket.State), '\t');
                    // Sends a close frame unless one was already sent. Health sockets close with
                    // InternalServerError; terminal sockets use the status and message from the
                    // loop.
                    if (socket.State != WebSocketState.CloseSent)
                    {
                        CloseActions.Add(string.Format("At {0:h:mm:ss.FFF}--Closing for state {1}", DateTime.Now, socket.State));
                        actedOnClose = true;
                        closeMessage = "Cleanup Loop";
                        if (IsHealthSocket)
                            await CloseHealthSocket(WebSocketCloseStatus.InternalServerError);
                        else
                            await CloseSocket(closeType, closeMessage);
                    }



                    // Reads until the peer's close frame arrives; Receive and ReceiveHealth both
                    // read in the CloseSent state.
                    if (socket.State != WebSocketState.Closed)
                    {
                        CloseActions.Add(string.Format("At {0:h:mm:ss.FFF} Receiving for state {1}", DateTime.Now, socket.State));
                        actedOnClose = true;
                        if (IsHealthSocket)
                            await ReceiveHealth();
                        else
                            await Receive();
                    }


                    if (!actedOnClose)
                    {
                        await Task.Delay(200);
                        CloseActions.Add(string.Format("At {0:h:mm:ss.FFF} No Action for state {1}", DateTime.Now, socket.State));
                    }
                }
                // Logged whenever the close loop ends without exception, including when the socket
                // was already Closed or Aborted and no step ran.
                LogCloseActions(IsHealthSocket, CloseActions, "Normal Close...");
            }
            catch (Exception ex)
            {

                SCWebSvc.WriteToLog("WSHandler", "Exception during CLOSE for sessionkey " + sessionKey + ":\r\n" + ex.ToString(), '\t');

            }
            #endregion;
            #region Final Task Stopping
            //Final cleanup of other tasks...                      
            try
            {
                // Tasks from async methods report WaitingForActivation until they finish, so any
                // still pending here are dropped rather than awaited. What stays is finished tasks
                // and WaitOnSession's Task.Run work, which is awaited one task at a time.
                while (taskList.Count > 0)
                {
                    List<Task<TaskReturn>> dangling = new List<Task<TaskReturn>>();
                    foreach (Task<TaskReturn> t in taskList)
                    {
                        // Dropped tasks are not awaited later; cancelling stopping afterwards may
                        // end the ones waiting on its token.
                        if (t.Status == TaskStatus.WaitingForActivation)
                        {
                            dangling.Add(t);
                            continue;
                        }
                    }
                    for (int i = 0; i < dangling.Count; i++)
                    {
                        taskList.Remove(dangling[i]);
                    }
                    if (taskList.Count == 0)
                        break;
                    // A WaitOnSession still inside the host wait holds up cleanup until that wait
                    // returns.
                    Task<TaskReturn> retTask = await Task.WhenAny(taskList);
                    taskList.Remove(retTask);
                    // Reads the result so the task's outcome is observed; the value itself is not
                    // needed.
                    _ = retTask.Result;
                }
                // Cancelled only after the remaining tasks were awaited, so the host connections
                // are not released while a screen wait still runs on them.
                stopping.Cancel();
                // Connections still open at the end are released with "reserve", the same action
                // as a keep-open close, not "stop".
                if (oSendConn != null && oSendConn.connected)
                {
                    
                    if (SCWebSvc.WSTracing)
                        SCWebSvc.WriteToLog("WSHandler", string.Format("Handler {0} releasing sendconnection for sessionkey {1}", handlerID, sessionKey), '\t');
                    oSendConn.disconnect("reserve");
                    oSendConn = null;
                }
                if (oConn != null && oConn.connected)
                {
                    if (SCWebSvc.WSTracing)
                        SCWebSvc.WriteToLog("WSHandler", string.Format("Handler {0} releasing waitconnection for sessionkey {1}", handlerID, sessionKey), '\t');
                    oConn.disconnect("reserve");
                    oConn = null;
                }
            }
            catch (Exception ex)
            {

                SCWebSvc.WriteToLog("WSHandler", "Exception during Final Task Stopping loop for sessionkey " + sessionKey + ":\r\n" + ex.ToString(), '\t');
            }
            // Logged in every exit path. The lines after it decrement the slot counter from
            // connect; without that, slots would stay counted after their sockets end. Health
            // sockets never set sessionIndex, so they skip it.
            SCWebSvc.WriteToLog("WSHandler", string.Format("{0} Socket ending ({1}-{2}/{3}) for Handler {4} / {5}, Dangling Tasks={6}", IsHealthSocket ? "Health" : "Terminal", socket.State, socket.CloseStatus, socket.CloseStatusDescription, sessionKey, handlerID, taskList.Count), '\t');
            //(have to be sure the sessionFlags get cleared, else we'll run out of slots...)
            if (sessionIndex >= 0 && sessionWSFlags[sessionIndex] > 0)
                sessionWSFlags[sessionIndex]--;
            #endregion
        }
        /// <summary>
        /// Converts an exception into a close status and message for the close loop. It signals a
        /// waiting health socket, cancels stopping, logs socket state, and returns
        /// InternalServerError whether or not the exception is fatal; only the log text and message
        /// differ.
        /// </summary>
        private WebSocketCloseStatus SocketException(Exception ex, bool IsHealthSocket, out string closeMessage)
        {

            int code;
            bool bFatal = IsFatalException(ex, out code);

            //If the exception is fatal to the terminal, signal the health socket if open to avoid having the monitor
            //waiting till it gets a keep alive problem...  Avoid loops since disconnect causes sockets to die unsynchronized...
            string codeInfo = "n.a. (null)";
            // Only a terminal handler signals, and only while its slot still holds this key, so a
            // terminal that has since restarted the slot with another key is not disturbed.
            if (!IsHealthSocket && healthStatus != null && sessionKey == healthStatus.sessionKey)
            {
                SCWebSvc.WriteToLog("WSHandler", "Signalling Health Socket Exception for sessionkey " + sessionKey, '\t');
                healthStatus.WebSocketClosed(SockCloseTypeEnum.networkException);
            }
            // Cancelled before the close loop, so tasks waiting on stopping end. CloseSocket and
            // Receive use CancellationToken.None and still work after this.
            stopping.Cancel();
            if (socket != null)
            {
                codeInfo = "SocketState=" + socket.State.ToString() + ";";
                codeInfo += " CloseStatus=" + (socket.CloseStatus.HasValue ? socket.CloseStatus.ToString() : "none") + ";";
                if (socket.CloseStatusDescription != null)
                    codeInfo += " CloseStatusDesc=" + socket.CloseStatusDescription + ";";
            }
            // A fatal exception is logged with its message, and the close message becomes
            // "Exception: " plus that message, which CloseSocket trims to 80 characters.
            if (bFatal)
            {
                SCWebSvc.WriteToLog("WSHandler", "Exception for sessionkey " + sessionKey + "; " + codeInfo + ":\r\n\t\t\t" + ex.Message, '\t');
                TraceIt("WSExcpt", string.Format("Exception 0x{0:x8} at {1:HH:mm:ss-ffffff} for sessionkey {2}: {3}", code == 0 ? ex.HResult : code, DateTime.Now, sessionKey, ex.Message));

                closeMessage = "Exception: " + ex.Message;
            }
            else
            {
                SCWebSvc.WriteToLog("WSHandler", "Abnormal end for sessionkey " + sessionKey, '\t');
                TraceIt("WSClosed", string.Format("Abnormal WebSocket end for sessionKey " + sessionKey));
                closeMessage = "Abnormal WebSocket End";
            }
            // The close status does not depend on bFatal.
            return WebSocketCloseStatus.InternalServerError;

        }
        /// <summary>
        /// Moved only by FVHandleSocket; see the state switch for the order.
        /// </summary>
        private SockStateEnum state = SockStateEnum.starting;
        /// <summary>
        /// Count of 1: only one holder at a time, taken by the control-close block and by
        /// CloseSocket.
        /// </summary>
        private SemaphoreSlim sendLocker;
        /// <summary>
        /// Client keyboard entries waiting for TermEntry.
        /// </summary>
        private SlimQueue<RcvData> termQueue;

        /// <summary>
        /// Text messages waiting for SendFromQueue.
        /// </summary>
        private SlimQueue<string> sendQueue;

        /// <summary>
        /// Cancelled by SocketException or by the final cleanup.
        /// </summary>
        private CancellationTokenSource stopping;
        private WebSocket socket;
        /// <summary>
        /// Allocated per socket in FVHandleSocket, sized rcvBufferMax.
        /// </summary>
        private byte[] rcvBuffer;
        private string sessionKey;
        /// <summary>
        /// Key passed to SCWebSvc.TermEntry: "_V_" for TNVT sessions, else the session key.
        /// </summary>
        private string flagSessionKey;
        /// <summary>
        /// Sequence of the last entry TermEntry processed; every outgoing update carries it in the
        /// thirteenth header field.
        /// </summary>
        private int lastSequenceEntered = 0;
        /// <summary>
        /// Last message read by Receive or ReceiveHealth. The main loop reads it after the receive
        /// task completes and before it adds the next one.
        /// </summary>
        private RcvData receivedData;
        private bool keepAliveOnClose = false;
        /// <summary>
        /// Set by WaitOnSession when the host wait reports "cancelled"; the screen-wait branch then
        /// gives the session up with "switch".
        /// </summary>
        private bool sessionReplaced = false;
        /// <summary>
        /// Set when the host connection is lost or ends; stops further screen waits and makes
        /// receive failures report no exception.
        /// </summary>
        private bool hostClosing = false;
        /// <summary>
        /// Set when the client sends a close control or the health wait ends; receive failures
        /// after that report no exception.
        /// </summary>
        private bool clientClosing = false;
        /// <summary>
        /// While set, WaitOnSession returns "suspended" and the client gets pings instead of
        /// screens. A bad key at connect also sets it.
        /// </summary>
        private bool suspended = false;
        private bool IsVT = false;
        /// <summary>
        /// True while a WaitOnSession run is in progress, so "resume" does not start a second one.
        /// </summary>
        private bool screenWaitActive = false;

        private int rcvCount = 0;
        /// <summary>
        /// Shared slot object for this session key: set by the factory for a terminal socket, by
        /// lookup for a health socket, null if lookup failed.
        /// </summary>
        private FVWSStatus healthStatus;
        /// <summary>
        /// Monitoring connection and its screen, used by WaitOnSession.
        /// </summary>
        private HostConnection oConn;
        private HostScreen oScreen;
        /// <summary>
        /// Send-only connection and its screen, used by TermEntry.
        /// </summary>
        private HostConnection oSendConn;
        private HostScreen oSendScreen;

        /// <summary>
        /// Writes every close step on its own line, indented two tabs, or " none" when the list is
        /// empty.
        /// </summary>
        private void LogCloseActions(bool IsHealthSocket, List<string> closeActions, string description)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in closeActions)
            {
                sb.Append("\t\t" + s + "\r\n");
            }
            SCWebSvc.WriteToLog("WSHandler",
                string.Format("{0} for {1}{2}...actions:{3}", description, sessionKey, IsHealthSocket ? " (Health)" : "", sb.Length == 0 ? " none" : "\r\n" + sb.ToString()), '\t');
        }
        /// <summary>
        /// Waits up to 60000 ms for the terminal handler to signal the slot, then reports the
        /// slot's close type. The close type is read whether the wait ended by signal or by
        /// timeout, and the health loop treats stillOpen as the timeout case.
        /// </summary>
        private async Task<TaskReturn> HealthWait()
        {
            try
            {
                // The stopping token makes a handler that is shutting down end this wait as a
                // cancellation.
                await healthStatus.closed.WaitAsync(60000, stopping.Token);


                return new HealthWaitTaskReturn(healthStatus.closeType);


            }
            catch (OperationCanceledException)
            {
                // Cancellation is returned as a value with no exception.
                return new HealthWaitTaskReturn(null as Exception);
            }
            catch (Exception ex)
            {
                SCWebSvc.WriteToLog("WSHandler", "Health - Exception during HealthWait for " + sessionKey, '\t');
                return new HealthWaitTaskReturn(ex);

            }
        }
        /// <summary>
        /// Sends the close frame without waiting for the peer's reply; the close loop and
        /// ReceiveHealth read that reply. Errors are logged and a send result is returned anyway,
        /// so the health loop does not end on them.
        /// </summary>
        private async Task<TaskReturn> CloseHealthSocket(WebSocketCloseStatus closeType)
        {
            try
            {
                // The description is "normal" whatever status is passed.
                await socket.CloseOutputAsync(closeType, "normal", CancellationToken.None);
                return new TaskReturn(TaskTypeEnum.send);
            }
            catch (Exception ex)
            {
                SCWebSvc.WriteToLog("WSHandler", "Health - Exception during Close Socket for " + sessionKey + ":" + ex.ToString(), '\t');
                return new TaskReturn(TaskTypeEnum.send);
            }
        }

        /// <summary>
        /// Sends "message\tlastSequence", for example "ping\t42", where the number is the last
        /// sequence the terminal socket received. Send errors and cancellation are swallowed, and a
        /// plain send result is returned.
        /// </summary>
        private async Task<TaskReturn> SendHealth(string message)
        {
            try
            {
                // Uses stopping's token, so a send pending when the handler stops is cancelled.
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message + "\t" + healthStatus.lastSequence.ToString())), WebSocketMessageType.Text, true, stopping.Token);
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                SCWebSvc.WriteToLog("WSHandler", "Health - Exception during Send Socket for " + sessionKey + ":" + ex.ToString(), '\t');
            }
            return new TaskReturn(TaskTypeEnum.send);
        }

        /// <summary>
        /// Reads health messages until a Close frame arrives or the socket leaves Open and
        /// CloseSent, so it completes only when the socket closes, fails or is cancelled. Each
        /// message read replaces receivedData.
        /// </summary>
        private async Task<TaskReturn> ReceiveHealth()
        {
            WebSocketReceiveResult result = null;
            try
            {

                // CloseSent is included so the peer's close frame is still read after this side
                // started the close.
                while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
                {
                    //basically a keepalive in the health socket...
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(rcvBuffer, 0, rcvBufferMax), stopping.Token);


                    if (result.MessageType == WebSocketMessageType.Close)
                        break;

                    // An empty message is replaced by the literal close control text.
                    if (result.Count > 0)
                        receivedData = new RcvData(Encoding.UTF8.GetString(rcvBuffer, 0, result.Count));
                    else
                        receivedData = new RcvData("0\ncontrol\nclosed");
                }
                // Reports socketOpen false whenever the socket is no longer Open, so the caller
                // does not treat it as live input.
                if (socket.State != WebSocketState.Open)
                    return new RcvTaskReturn(false, 0);
            }
            catch (OperationCanceledException)
            {
                return new RcvTaskReturn(null as Exception);
            }
            catch (Exception ex)
            {
                SCWebSvc.WriteToLog("WSHandler", "Health - Exception during Receive Socket for " + sessionKey, '\t');
                return new RcvTaskReturn(ex);

            }
            //return false to cancel the health receive, bit of a kludge but works...
            if (result.MessageType == WebSocketMessageType.Close)
                return new RcvTaskReturn(false, 0);
            else
                return new RcvTaskReturn(true, result.Count);
        }



        /// <summary>
        /// Sends this side's close frame with the given status and message, holding sendLocker so
        /// the control-close block cannot run at the same time. Errors come back in the result, and
        /// the main loop then closes through SocketException.
        /// </summary>
        private async Task<TaskReturn> CloseSocket(WebSocketCloseStatus closeType, string closeMessage)
        {
            if (SCWebSvc.WSTracing)
                SCWebSvc.WriteToLog("WSHandler", string.Format("CloseType:{0}; CloseMessage:{1}; SessionKey:{2}", closeType, closeMessage, sessionKey), '\t');
            // A client close may already hold the lock while it disconnects the host, so this
            // waits until it finishes.
            await sendLocker.WaitAsync();
            try
            {
                try
                {
                    // A 100-character message is cut to its first 80 characters.
                    if (closeMessage.Length > maxCloseMessageSize)
                        closeMessage = closeMessage.Substring(0, maxCloseMessageSize);
                    // CancellationToken.None keeps the close working after stopping was cancelled
                    // by an exception.
                    await socket.CloseOutputAsync(closeType, closeMessage, CancellationToken.None);
                    return new TaskReturn(TaskTypeEnum.send);

                }
                catch (OperationCanceledException)
                {
                    if (SCWebSvc.WSTracing)
                        SCWebSvc.WriteToLog("WSHandler", string.Format("Close for SessionKey:{0} Stopped with Cancellation Token!", sessionKey), '\t');
                    return new TaskReturn(TaskTypeEnum.send, true, null);
                }
                catch (Exception ex)
                {
                    SCWebSvc.WriteToLog("WSHandler", "Exception during Close Socket for " + sessionKey + " Exception: " + ex.Message, '\t');
                    return new TaskReturn(TaskTypeEnum.send, false, ex);
                }
            }
            finally
            {
                sendLocker.Release();
            }
        }

        #region Processing Tasks
        /// <summary>
        /// Processes one queued keyboard entry against the host on the send connection and returns
        /// the host's response. Dequeue cancellation and errors become return values, so the main
        /// loop sees them as finished tasks.
        /// </summary>
        private async Task<TaskReturn> TermEntry()
        {
            RcvData rcv = null;
            try
            {
                // Waits until Receive queues an entry; stopping's token is in the queue.
                rcv = await termQueue.DeQueue();
            }
            catch (OperationCanceledException)
            {
                return new TermEntryTaskReturn(null as Exception);
            }
            catch (Exception ex)
            {
                SCWebSvc.WriteToLog("WSHandler", "Exception during TermEntry DeQueue for " + sessionKey, '\t');
                return new TermEntryTaskReturn(ex);

            }

            try
            {
                // Runs synchronously on oSendConn after the dequeue; a null field list is passed
                // as null, not as an empty array.
                TermResp resp = SCWebSvc.TermEntry(flagSessionKey, rcv.hostWriteCount, rcv.cursorOffset, rcv.keys, rcv.aidOnly, rcv.fields == null ? null : rcv.fields.ToArray(), rcv.keyCount, oSendConn, oSendScreen);
                // Set only after the host call succeeds, so a failed entry does not advance the
                // sequence reported to the client.
                lastSequenceEntered = rcv.sequence;
                return new TermEntryTaskReturn(resp, rcv.sequence);
            }
            catch (Exception ex)
            {
                SCWebSvc.WriteToLog("WSHandler", "Exception during TermEntry Execution for " + sessionKey, '\t');
                return new TermEntryTaskReturn(ex);
            }
        }

        /// <summary>
        /// Sends one queued message. The main loop re-adds this method after each send, so queued
        /// messages go out one after another in queue order.
        /// </summary>
        private async Task<TaskReturn> SendFromQueue()
        {
            //Process queue of send strings
            string send = null;
            try
            {
                // Cancellation of the wait is reported as cancelled rather than as an error.
                send = await sendQueue.DeQueue();
            }
            catch (OperationCanceledException)
            {
                return new TaskReturn(TaskTypeEnum.send, true, null);
            }
            try
            {
                if (SCWebSvc.WSTracing)
                    TraceIt("WSSend", send.Substring(0, Math.Min(100, send.Length)) + (send.Length > 100 ? "..." : ""));
                // Not tied to stopping, so a send already started is not cut off when stopping is
                // cancelled.
                await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(send)), WebSocketMessageType.Text, true, CancellationToken.None);

            }
            catch (OperationCanceledException)
            {
                return new TaskReturn(TaskTypeEnum.send, true, null);
            }
            catch (Exception ex)
            {
                // Returned with the exception, so the main loop ends on a failed send.
                return new TaskReturn(TaskTypeEnum.send, false, ex);

            }
            return new TaskReturn(TaskTypeEnum.send);
        }
        /// <summary>
        /// Reads one complete client message into rcvBuffer and parses it into receivedData.
        /// Fragments are appended at totalCount: frames of 1000 and 500 bytes are read at offsets 0
        /// and 1000 and decoded as 1500 bytes.
        /// </summary>
        private async Task<TaskReturn> Receive()
        {

            WebSocketReceiveResult result = null;
            int totalCount = 0;
            int segments = 0;
            try
            {
                rcvCount++;
                // Reads in the CloseSent state too, so this also collects the peer's close frame
                // during the close loop.
                while (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseSent)
                {
                    // The next fragment goes after the bytes already read, in the space left in
                    // the buffer.
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(rcvBuffer, totalCount, rcvBufferMax - totalCount), CancellationToken.None);


                    // A close frame ends the receive with socketOpen false and count 0.
                    if (result.MessageType == WebSocketMessageType.Close)
                        return new RcvTaskReturn(false, 0);
                    totalCount += result.Count;
                    segments++;
                    // Bytes are decoded only at the end of the message, so a multi-byte UTF-8
                    // character split across fragments decodes whole.
                    if (result.EndOfMessage)
                    {
                        // A zero-length message is taken as the client going away; the synthetic
                        // close control text replaces it.
                        if (totalCount > 0)
                            receivedData = new RcvData(Encoding.UTF8.GetString(rcvBuffer, 0, totalCount));
                        else
                        {
                            if (SCWebSvc.WSTracing)
                                SCWebSvc.WriteToLog("WSHandler", string.Format("Zero-length buffer, Websocket closing; websocket close status={0}, close message={1}, socket state={2}, sessionKey={3}",
                                    socket.CloseStatus.HasValue ? socket.CloseStatus.ToString() : "null",
                                    socket.CloseStatusDescription != null ? socket.CloseStatusDescription : "null",
                                    socket.State.ToString(), sessionKey), '\t');
                            receivedData = new RcvData("0\ncontrol\nclosed");
                        }
                        break;
                    }
                    //we may be waiting for more segments to come in...
                }
                // Any state other than Open tells the main loop not to process or re-add this
                // receive.
                if (socket.State != WebSocketState.Open)
                    return new RcvTaskReturn(false, 0);  //tell the message loop to drop Receive
                return new RcvTaskReturn(true, totalCount);
            }
            catch (OperationCanceledException)
            {
                return new RcvTaskReturn(null as Exception);
            }
            catch (Exception ex)
            {
                SCWebSvc.WriteToLog("WSHandler", "Terminal - Exception during Receive Socket for " + sessionKey, '\t');
                // Once a close is under way, a receive failure reports no exception so it does not
                // count as a fatal end.
                if (hostClosing || clientClosing)
                    return new RcvTaskReturn((Exception)null);
                return new RcvTaskReturn(ex);

            }

        }
        /// <summary>
        /// On .NET Framework this attribute lets the catch blocks of this method receive
        /// corrupted-state exceptions that are otherwise not catchable.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private Task<TaskReturn> WaitOnSession(bool resuming = false)
        {
            try
            {
                // Runs on the thread pool because the host wait blocks the thread. Returns a
                // status and, when there is one, the update text for the client.
                return Task.Run<TaskReturn>(() =>
                {
                    string status = null;
                    string activeState = "active";
                    bool bUpdateTriggered = false;
                    // Read once, so this wait keeps its connection if the field is cleared meanwhile.
                    HostConnection oConn = this.oConn;

                    try
                    {
                        // Set at the start of each run; the main loop clears it when the run's
                        // result is handled.
                        screenWaitActive = true;
                        bool SessionWaiting;
                        string activeScreen = null;

                        // A lost connection is reported before any wait, with an error update for
                        // the client.
                        if (!oConn.connected)
                        {
                            hostClosing = true;
                            DebugLogs.Disconnecting(HttpContext.Current, oConn);
                            SCWebSvc.WriteToLog("WSHandler", "Connection lost at WAIT Start, oConn.connected=false for " + sessionKey, '\t');
                            return new ScreenWaitTaskReturn("noconn", GetScreenError("noconn", "Host has terminated connection..."));
                        }
                        else if (!oConn.macroRequestReady && !resuming && !oScreen.waitForUpdate(50000) && !suspended && !clientClosing)
                        {
                            // Reached when no macro is pending, not resuming, waitForUpdate(50000)
                            // returned false, and the client is neither suspended nor closing. The
                            // wait is skipped when a macro is pending or resuming, and an update
                            // or suspended/closing state goes to the else branch.
                            SessionWaiting = oConn.printFilesReady || oConn.xferReceiveReady || oConn.macroRequestReady || oConn.xferInfoAvailable;
                            oConn.logText("WSWait", "(Update-" + oScreen.waitForUpdateFlag + "/" + oScreen.timeSinceLastKey + "/" + oScreen.hostWriteCount + "/" + SessionWaiting + ")");

                            // A "cancelled" wait means another client took the session; the main
                            // loop then releases it.
                            if (oScreen.waitForUpdateFlag == "cancelled")
                            {

                                sessionReplaced = true;
                                SCWebSvc.WriteToLog("WSHandler", "Terminal - Client switch to another PC for " + sessionKey, '\t');
                                return new ScreenWaitTaskReturn("replaced", GetScreenError("replaced", "Another browser window has connected to this session..."));
                            }
                            // Pending print, transfer, macro or transfer-info work still produces
                            // an update; otherwise the result is a timeout with no update text.
                            if (SessionWaiting)
                                bUpdateTriggered = true;
                            else
                                return new ScreenWaitTaskReturn("timeout", null as string);
                        }
                        else
                        {
                            // The wait returned an update, or was skipped; pending background work
                            // is still noted for the transfer-only case.
                            SessionWaiting = oConn.printFilesReady || oConn.xferReceiveReady || oConn.macroRequestReady || oConn.xferInfoAvailable;
                        }

                        // hostClosing may have been set by another run or by this one above.
                        if (hostClosing)
                            return new ScreenWaitTaskReturn("closed", "normal");
                        if (!oConn.connected)
                        {
                            hostClosing = true;
                            oConn.macroRequestReady = false;
                            DebugLogs.Disconnecting(HttpContext.Current, oConn);
                            SCWebSvc.WriteToLog("WSHandler", "Connection lost at WAIT triggered, oConn.connected=false for " + sessionKey, '\t');
                            return new ScreenWaitTaskReturn("noconn", GetScreenError("noconn", "Host has terminated connection..."));
                        }
                        // Nothing is built while suspended; the main loop sends a ping instead.
                        if (suspended)
                            return new ScreenWaitTaskReturn("suspended", "normal");//kludge so we get an update
                        bool updatePhase = false;
                        // Read here because building the update may clear the flag; an "echo"
                        // update is sent with an empty screen stream.
                        updatePhase = (oScreen.waitForUpdateFlag == "echo");   //kludge, calling old value before it's cleared in UpdateProcessing below...

                        string reasonCode = "default";
                        DebugLogs debug;
                        // Reads as bUpdateTriggered || (IsVT && !vtMajorChange). Background
                        // triggers and minor VT changes use the default screen without asking the
                        // dispatcher.
                        if (bUpdateTriggered || IsVT && !oScreen.vtMajorChange)
                        {
                            activeScreen = "default";
                        }
                        else
                        {
                            // The dispatcher picks the screen name and sets reasonCode, which is
                            // sent in the screen-name field of the header.
                            activeScreen = SCDispatcher.GetActiveScreenName(oConn, oScreen, out reasonCode);
                            //testing for multi-user form use...
                            HostInfo.CheckUserID(oConn, oScreen, false);
                            // The screen dump runs only when a log folder is set, and its errors
                            // are logged without failing the update.
                            if (SCDispatcher.logFolder != null)
                            {
                                try
                                {
                                    debug = new DebugLogs(SCDispatcher.logFolder, oConn);
                                    debug.DbgScreen("TermSync", oScreen);
                                }
                                catch (Exception ex)
                                {
                                    oConn.logText("DebugLogs", "Exception during WaitOnSession: " + ex.Message);
                                }
                            }
                        }

                        // Read once so the update and prevReadCount below use the same count.
                        int HostWriteCount = oScreen.hostWriteCount;

                        // Background trigger: a transfer-only update with status "xferOnly",
                        // message "ready" and no screen stream.
                        if (bUpdateTriggered && (oConn.xferReceiveReady || oConn.printServerActive || oConn.macroRequestReady || oConn.xferInfoAvailable))
                        {
                            //triggered by a background message rather than a keyboard response, send the transfer data only...
                            status = GetScreenUpdate(HostWriteCount, oScreen.prevReadCount, oScreen.cursorOffset, oScreen.screenRowSize, oScreen.screenColSize, 1, oScreen.screenRowSize, oScreen.bellCount, oScreen.msgWaiting, "xferOnly", reasonCode, "ready", oConn.sessionCookieName, null, oConn.sessionType + "(" + oScreen.altCodePage + ")", SCWebSvc.GetXferJson(oConn, true, false));
                        }
                        else if (activeScreen == "default")
                        {
                            // Default screen: the status is the host wait flag, and the stream is
                            // empty in the echo phase, "\tU" while a transfer is active, or else
                            // the full pass-through screen.
                            activeState = oScreen.waitForUpdateFlag;
                            status = GetScreenUpdate(HostWriteCount, oScreen.prevReadCount, oScreen.cursorOffset, oScreen.screenRowSize, oScreen.screenColSize, 1, oScreen.screenRowSize, oScreen.bellCount, oScreen.msgWaiting, oScreen.waitForUpdateFlag, reasonCode, "ok", oConn.sessionCookieName, updatePhase ? "" : oConn.XferStatus == ValvoRa.XferStatus.xferInactive ? oScreen.encodePassThru(-1, 1, oScreen.screenRowSize, oScreen.screenColSize) : "\tU", oConn.sessionType + "(" + oScreen.altCodePage + ")", SCWebSvc.GetXferJson(oConn, true, false));
                        }
                        else
                        {
                            // Another screen is active: its name goes in the stream field with
                            // status "switch".
                            activeState = "switch";
                            status = GetScreenUpdate(HostWriteCount, oScreen.prevReadCount, oScreen.cursorOffset, oScreen.screenRowSize, oScreen.screenColSize, 1, oScreen.screenRowSize, oScreen.bellCount, oScreen.msgWaiting, "switch", reasonCode, "ok", oConn.sessionCookieName, activeScreen, oConn.sessionType + "(" + oScreen.altCodePage + ")", SCWebSvc.GetXferJson(oConn, true, false));

                        }

                        // The next update reports this count as the previous one, so the client
                        // can tell which host writes it has seen.
                        oScreen.prevReadCount = HostWriteCount;

                    }
                    catch (Exception ex)
                    {
                        // A "Not Connected" message or a lost connection closes the session with a
                        // closed result; any other error sends a "scnerror" update and the main
                        // loop starts a new wait.
                        if (ex.Message.Contains("Not Connected") || !oConn.connected)
                            hostClosing = true;
                        if (hostClosing)
                        {
                            DebugLogs.Disconnecting(HttpContext.Current, oConn);
                            return new ScreenWaitTaskReturn("closed", GetScreenError("noconn", "Host has closed the connection, or the connection to the Host has been lost."));
                        }
                        else
                        {
                            oConn.logText("DebugLogs", "Exception during WaitOnSession: " + ex.ToString());
                            SCWebSvc.WriteToLog("WSHandler", "Exception during WaitOnSession for sessionKey " + sessionKey + " Ex: " + ex.ToString(), '\t');
                            status = GetScreenError("scnerror", "Problem with Host Session--possible timeout or loss of connection (" + ex.Message + ")");
                            activeState = "scnerror";
                        }
                    }
                    // Reset after each run that reaches the end, so each bell is reported in one
                    // update only.
                    oScreen.bellCount = 0;
                    return new ScreenWaitTaskReturn(activeState, status);
                }, stopping.Token);
            }
            catch (Exception ex)
            {
                // An exception from starting the task comes back as a finished task; a
                // cancellation carries no exception.
                return Task.Run<TaskReturn>(() => new ScreenWaitTaskReturn(ex.GetType() == typeof(OperationCanceledException) ? null : ex));

            }
        }

        #endregion
        /// <summary>
        /// Builds the update text: fourteen tab-separated header fields ending in a newline, then
        /// the message line, the transfer JSON line and the screen stream. Header order is status,
        /// key, screen name, protocol, host write count, previous count, cursor offset, rows,
        /// columns, top row, bottom row, bell, last entered sequence, message waiting. A null
        /// string adds nothing, leaving an empty field or line.
        /// </summary>
        private string GetScreenUpdate(int hostWriteCount, int pwc, int csrOffset, int screenRows, int screenCols, int topRow, int bottomRow, int bell, int msgWaiting, string status, string screenName, string msg, string sessionKey, string updStream, string protocol, string xferJson)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(status + "\t");
            sb.Append(sessionKey + "\t");
            sb.Append(screenName + "\t");
            sb.Append(protocol + "\t");
            sb.Append(hostWriteCount.ToString() + "\t");
            sb.Append(pwc.ToString() + "\t");
            sb.Append(csrOffset.ToString() + "\t");
            sb.Append(screenRows.ToString() + "\t");
            sb.Append(screenCols.ToString() + "\t");
            sb.Append(topRow.ToString() + "\t");
            sb.Append(bottomRow.ToString() + "\t");
            sb.Append(bell.ToString() + "\t");
            sb.Append(lastSequenceEntered.ToString() + "\t");
            sb.Append(msgWaiting.ToString() + "\n");
            sb.Append(msg + "\n");
            sb.Append(xferJson + "\n");
            sb.Append(updStream);
            return sb.ToString();
        }
        /// <summary>
        /// Same layout as the other overload, filled from a TermEntry response. The sequence field
        /// still comes from lastSequenceEntered, not from the response.
        /// </summary>
        private string GetScreenUpdate(TermResp resp)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(resp.status + "\t");
            sb.Append(sessionKey + "\t");
            sb.Append(resp.screenName + "\t");
            sb.Append(resp.protocol + "\t");
            sb.Append(resp.hostWriteCount.ToString() + "\t");
            sb.Append(resp.pwc.ToString() + "\t");
            sb.Append(resp.csrOffset.ToString() + "\t");
            sb.Append(resp.screenRows.ToString() + "\t");
            sb.Append(resp.screenCols.ToString() + "\t");
            sb.Append(resp.topRow.ToString() + "\t");
            sb.Append(resp.bottomRow.ToString() + "\t");
            sb.Append(resp.bell.ToString() + "\t");
            sb.Append(lastSequenceEntered.ToString() + "\t");
            sb.Append(resp.msgWaiting.ToString() + "\n");
            sb.Append(resp.msg + "\n");
            sb.Append(resp.xferJson + "\n");
            sb.Append(resp.updStream);
            return sb.ToString();
        }
        /// <summary>
        /// An update with every number 0, screen "default" and the text in the message line. With
        /// lastSequenceEntered 7, GetScreenError("ping", "keepAlive") yields "ping\t\tdefault\t\t"
        /// followed by eight "0\t", then "7\t0\nkeepAlive\n\n".
        /// </summary>
        private string GetScreenError(string status, string message)
        {
            return GetScreenUpdate(0, 0, 0, 0, 0, 0, 0, 0, 0, status, "default", message, "", "", "", null);
        }
    }
}
