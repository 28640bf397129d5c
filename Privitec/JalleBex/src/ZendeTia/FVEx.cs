/*
 * Wraps a ServerMacro connection in a small object model. FVExSystem holds the macro and an active
 * session built from its connection and screen. FVExSessions keys sessions by integers starting at
 * 1. FVExSession pairs a HostConnection with its HostScreen, and connects a new one when none is
 * given. FVExSystem must create its active session before its FVExSessions, because the
 * collection's constructor reads ActiveSession.
 */
using System;
using ValvoRa;

// Managed Server Side 

namespace ZendeTia
{
    //========================================================
    public class FVExSessions
    {
        /// <summary>
        /// Open adds each new session under key Count+1.
        /// </summary>
        public System.Collections.Generic.Dictionary<System.Int32, ZendeTia.FVExSession> sessions;
        protected FVExSystem system;
        /// <summary>
        /// Set by the indexer and advanced by JumpNext.
        /// </summary>
        private int activeSession = -1;

        /// <summary>
        /// Reading an existing key, or setting any key, makes that key the active one.
        /// </summary>
        public ZendeTia.FVExSession this[System.Int32 index] 
        {
            get
            {
                // Keys are 1-based (1 is the active session, then Count+1 for each open). A key
                // that is not present returns null.
                if (sessions != null && sessions.ContainsKey(index))
                {
                    this.activeSession = index;
                    return sessions[index];
                }
                return null;
            }
            set
            {
                sessions[index] = value;
                this.activeSession = index;
            }
        }   

        public ZendeTia.FVExSystem Application 
        { 
            get 
            {
                return this.system;
            }
        }
        
        public System.Int32 Count 
        { 
            get 
            { 
                return sessions.Count; 
            }
        }
        /// <summary>
        /// Key 1 is filled only when the system already has an active session.
        /// </summary>
        public FVExSessions(FVExSystem system)
        {
            this.system = system;
            sessions = new System.Collections.Generic.Dictionary<Int32, FVExSession>();
            if (system.ActiveSession != null)
                sessions[1] = system.ActiveSession;
        }
        
        public System.Int32 CloseAll()
        {
            int ret = 0;
            foreach (var sess in sessions)
            {
                ret++;
            }
            return ret;
        }

        /// <summary>
        /// The new session connects immediately in its constructor. Add throws if key Count+1 is
        /// already taken, e.g. after the setter stored a non-consecutive key.
        /// </summary>
        public FVExSession Open(string hostName)
        {
            FVExSession newSession = new FVExSession(system, null, null, hostName);
            sessions.Add(sessions.Count+1, newSession);
            return newSession;
        }

        /// <summary>
        /// With three sessions and active key 2 the result is key 3, and from key 3 it wraps to 1.
        /// With one session, key 1 is returned and the active key is unchanged.
        /// </summary>
        public FVExSession JumpNext()
        {
            // Keys start at 1.
            if (sessions.Count == 1)
                return sessions[1];
            if (this.activeSession == sessions.Count)
                this.activeSession = 1;
            else
                this.activeSession++;
            return sessions[activeSession];
        }
    }

        //========================================================
    public class FVExSession
    {
        private FVExSystem system;
        private FVXScreen m_screen;

        public FVExSystem Application { get { return system; } }
        public FVExSystem Parent { get { return system; } }
        public bool AutoConnect { get; set; }
        public bool HoldScreen { get; set; }
        public bool Capture { get; set; }
        public string Path { get { return "c:\\"; } }
        public string HostName { get { return ""; } }
        public FVXScreen screen { get { return m_screen; } }

        internal ValvoRa.HostConnection oConn;
        internal ValvoRa.HostScreen oScreen;

        /// <summary>
        /// When oConn is null, a connection is created for hostName and connected, and its screen
        /// replaces any oScreen passed in. The FVXScreen is built last, after both fields are
        /// assigned.
        /// </summary>
        public FVExSession(FVExSystem system, ValvoRa.HostConnection oConn, ValvoRa.HostScreen oScreen, string hostName = null)
        {
            this.system = system;
            this.AutoConnect = this.HoldScreen = this.Capture = false;
            if (oConn == null)
            {
                oConn = new ValvoRa.HostConnection();
                oConn.hostName = hostName;
                oConn.connect();
                oScreen = oConn.getScreen();
            }
            this.oConn = oConn;
            this.oScreen = oScreen;
            this.m_screen = new FVXScreen(this);
        }
    }

    //========================================================
    public class FVExSystem
    {
        public ServerMacro macro;
        protected FVExSessions m_sessions;
        private FVExSession m_activeSession;            // Active session

        /// <summary>
        /// Maps to the macro connection's readySilence; reads 0 and ignores writes when there is no
        /// macro.
        /// </summary>
        public int TimeoutValue
        {
            get { return (macro == null) ? 0 : macro.oConn.readySilence; }
            set { if (macro != null) macro.oConn.readySilence = value; }
        }

        public FVExSessions sessions { get { return m_sessions; } }
        public FVExSession ActiveSession { get { return m_activeSession; } }

        public FVExSystem(ServerMacro macro)
        {
            this.macro = macro;
            this.m_activeSession = new FVExSession(this, macro.oConn, macro.oScreen);
            this.m_sessions = new FVExSessions(this);
        }
 
   }

}
