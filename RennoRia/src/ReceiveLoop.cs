using System;
using System.Web;
using Privitec.JalleBex;

namespace RennoRia {
    // enumerate socket states
    public enum SockStateEnum { // check for prior state on callback return
        /// <summary>
        /// Values run in order from setup to shutdown, so a callback can compare against the prior
        /// state.
        /// </summary>
        starting,     // socket is being established, and is awaiting sync response
        syncReceived, // sync request received, sync response not yet sent
        active,       // ready to process report and action requests
        inHealthSocket, // with newer servers, session health is processed in a separate socket from main SC instance communication
        closing       // cancel, no more actions are permitted
    }
    public enum SockCloseTypeEnum { // entity that closed the socket
        stillOpen,
        clientRequest,
        reserved,
        hostExit,
        networkException
    }

    public enum TaskTypeEnum {
        receive,
        send,
        screenWait,
        healthWait,
        termEntry
    }

    /// <summary>
    /// Common result of every socket task, so one wait over mixed tasks can dispatch on taskType.
    /// </summary>
    public class TaskReturn
    {
        public TaskTypeEnum taskType;
        public bool cancelled;
        public Exception ex;

        public TaskReturn( TaskTypeEnum taskType )
        {
            this.taskType = taskType;
            this.cancelled = false;
        }

        public TaskReturn( TaskTypeEnum taskType, bool cancelled, Exception ex )
        {
            this.taskType = taskType;
            this.cancelled = cancelled;
            this.ex = ex;
        }
    }

    public class TermEntryTaskReturn : TaskReturn
    {
        public TermResp resp;
        public int sequenceSent;
        /// <summary>
        /// Exception constructors in each subclass always set cancelled to true and leave the other
        /// fields at their defaults.
        /// </summary>
        public TermEntryTaskReturn( Exception ex ) : base( TaskTypeEnum.termEntry, true, ex)
        {
        }

        public TermEntryTaskReturn( TermResp resp, int sequenceSent ) : base( TaskTypeEnum.termEntry)
        {
            this.resp = resp;
            // Lets the caller match this response to the input sequence it came from.
            this.sequenceSent = sequenceSent;       // sequence of input on this entry
        }
    }

    public class RcvTaskReturn : TaskReturn
    {
        public bool socketOpen;
        public int receiveCount;
        public RcvTaskReturn( Exception ex ) : base( TaskTypeEnum.receive, true, ex )
        {
        }

        public RcvTaskReturn( bool open, int receiveCount ) : base( TaskTypeEnum.receive )
        {
            this.socketOpen = open;
            this.receiveCount = receiveCount;
        }
    }

    public class ScreenWaitTaskReturn : TaskReturn
    {
        public string clientUpdate;
        public string status;
        public ScreenWaitTaskReturn( Exception ex ) : base( TaskTypeEnum.screenWait, true, ex )
        {
        }

        public ScreenWaitTaskReturn( string status, string clientUpdate) : base( TaskTypeEnum.screenWait )
        {
            this.status = status;
            this.clientUpdate = clientUpdate;
        }
    }

    public class HealthWaitTaskReturn : TaskReturn
    {
        public SockCloseTypeEnum closeType;
        public HealthWaitTaskReturn( Exception ex ) : base( TaskTypeEnum.healthWait, true, ex )
        {
        }

        public HealthWaitTaskReturn( SockCloseTypeEnum type ) : base( TaskTypeEnum.healthWait)
        {
            this.closeType = type;
        }
    }
    /// <summary>
    /// Parse received messages into RcvData
    /// All received messages come from the web page (or client)
    /// A received message can be one of six types
    /// </summary>
    public class RcvData {
        public RcvMsgEnum msgType;
        public string action;
        public string errorMsg;
        public string sessionKey;
        public int sequence;
        public int hostWriteCount;
        public int keyCount;
        public int cursorOffset;
        public string keys;
        public int fieldsCount;
        public bool aidOnly;
        public System.Collections.Generic.List<Field> fields;
        /// <summary>
        /// Words are separated by newline characters, and word 0 holds the sequence number. A
        /// missing word throws IndexOutOfRangeException, which the catch below turns into an error
        /// message.
        /// </summary>
        public RcvData( string msg ) {
            try {
                string[] words = msg.Split( '\n' );
                // A non-numeric sequence leaves sequence at zero, because TryParse writes zero on
                // failure.
                int.TryParse( words[0], out this.sequence );
                switch ( words[1] ) {
                    case "connect":
                        //  seq connect sessionKey  hostWriteCount  keyCount keys
                        this.msgType = RcvMsgEnum.connect;
                        this.sessionKey = SCWebSvc.GetSessionKey( words[2] );
                        // TryParse overwrites this with zero on failure, so -1 survives only when
                        // no exception occurs before the parse, which never happens here; a bad
                        // count reads as zero.
                        this.hostWriteCount = -1;
                        int.TryParse( words[3], out this.hostWriteCount );
                        int.TryParse( words[4], out this.keyCount );
                        this.keys = words[5];
                        break;
                    case "termEntry":
                        // seq termEntry hostWriteCount keyCount cursorOffset keys aidOnly fieldsCount fields
                        this.msgType = RcvMsgEnum.termEntry;
                        int.TryParse( words[2], out this.hostWriteCount );
                        int.TryParse( words[3], out this.keyCount );
                        int.TryParse( words[4], out this.cursorOffset );
                        this.keys = words[5];
                        // Only the exact lowercase text "true" counts; any other value reads as
                        // false and field data is then expected.
                        this.aidOnly = words[6] == "true";    // no field data is provided
                        if ( this.aidOnly ) {
                            break;
                        }
                        // ..... field data
                        int.TryParse( words[7], out this.fieldsCount );
                        // A missing or non-numeric count parses as zero, so no fields list is made
                        // and fields stays null.
                        if ( this.fieldsCount <= 0 ) {
                            break;
                        }
                        // fields also provided, one per word
                        int wordOffset = 8;
                        int count = this.fieldsCount;
                        this.fields = new System.Collections.Generic.List<Field>();
                        while ( 0 < count-- ) {
                            this.fields.Add( new Field( words[wordOffset++] ) );
                        }
                        break;

                    case "control":
                        // seq control action [keys]
                        //                    [keys] only with close
                        this.msgType = RcvMsgEnum.control;
                        this.action = words[2];
                        // Keys are optional on close, so a three-word close message is still
                        // valid.
                        if ( this.action == "close" && words.Length > 3 ) {
                            this.keys = words[3];
                        }
                        break;
                    case "healthy":
                        //  seq healthy sessionKey
                        //                 command, in new health socket
                        this.msgType = RcvMsgEnum.healthConnect;
                        this.sessionKey = SCWebSvc.GetSessionKey( words[2] );
                        break;
                    case "ping-ack":
                    // Both acknowledgements are treated alike because each only confirms the
                    // client is still alive.
                    case "connect-ack":
                        this.msgType = RcvMsgEnum.healthAck;
                        break;              // health confirmation received
                    case "abort":          // server needs to cancel
                        this.msgType = RcvMsgEnum.healthAbort;
                        break;

                    default:
                        // invalid message type word
                        this.msgType = RcvMsgEnum.error;
                        this.errorMsg = msg;
                        break;
                }
            }
            catch ( Exception e ) {
                // The exception text is added to the raw message, so the error keeps both the
                // input and the cause.
                this.errorMsg = msg + "\r\n" + e.ToString();
                this.msgType = RcvMsgEnum.error;
            }
        }
    }
    /// <summary>
    /// Types of received messages
    /// </summary>
    public enum  RcvMsgEnum {connect, termEntry, control, healthConnect, healthAck, healthAbort, error }
    public enum HealthMsgEnum { connect, connectAck, pingAck, abort }
}
