using System;
using System.Linq;
using System.Drawing;

namespace OBVOZA
{
    /// <summary>
    /// QVSession is a light-weight QuickView session abstraction.  It is displayed
    /// on the QVListView.  It refers to a FVSession that it monitors and is the
    /// actual structure in memory.  We don't use a strict MVC model since we need
    /// this to be UI-neutral for multi-forms when we add our own Serialization
    /// persistence.
    /// </summary>
    public class QVSession
    {               
        public int sessionID;               // 1 to 4096.  Use as index in ls list view selection
        public int status;                  // 0:connecting, 1:login, 2:idle, 3:active, 4:disconnecting
        public FVSession info;              // detailed information from FVRPCListener                
        public Point upperLeft;

        public QVSession(int sessionIndex, int status)
        {
            // The zero-based index becomes a one-based ID, so index 0 gives ID 1.
            this.sessionID = sessionIndex + 1;
            // Status is clamped to 0..4, so 7 becomes 4 and -2 becomes 0.
            this.status = System.Math.Max(0, System.Math.Min(4, status));
        }
    }
}
