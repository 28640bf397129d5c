using System;
using System.Threading;
using ZendeTia;
using ValvoRa;

namespace ZendeTia
{
    /// <summary> An extra layer of abstraction designed to protect Script Authors from Erroneous usage.
    ///           Additionally to rename confusing and/or conflicting commands
    ///           e.g. pressing a keyboard command like "Home" (FVApplication.Key(rcIbmHome);) or "F2" (FVApplication.Key(rcIbmF2));
    ///           </summary>

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Style", "IDE1006:Naming Styles", Justification="Required to maintain existing standards so Server View Methods can be called as normal")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification="Required due to code structure of Reflection Scripting Underlying VB Api (Application)")]
    public class FVApplication
    {        

        #region Fields

        /// <summary>
        /// Copied once from the server macro in the constructor. Later changes to the macro's
        /// fields are not seen here.
        /// </summary>
        private HostConnection oConn;
        private HostScreen oScreen;
        private ReflectionServerMacro serverMacro;
        /// <summary>
        /// Separator for "h:m:s" wait strings.
        /// </summary>
        private static char[] timeSplits = { ':' };

        /// <summary>
        /// Only updated through the StatusBarText setter, so it holds the last value sent, not what
        /// the client shows.
        /// </summary>
        private string m_lastStatusBarText;

        #endregion
        #region Properties

        /// <summary> Gets the row location of the cursor on the session screen. </summary>
        ///
        /// <value> The row location of the cursor on the session screen. </value>
        public int rcMouseRow
        {
            get { return oScreen.cursorRow; }
        }

        /// <summary> Gets the column location of the cursor on the session screen. </summary>
        ///
        /// <value> The column location of the cursor on the session screen. </value>

        public int rcMouseCol
        {
            get { return oScreen.cursorCol; }
        }

        /// <summary> Gets or sets the status text last sent to the client. </summary>
        ///
        /// <value> The status text last sent to the client. </value>

        public string StatusBarText
        {
            get
            {
                return m_lastStatusBarText;
            }

            set
            {
                // Stored before sending, so the getter returns the new text even if the send to
                // the client fails.
                m_lastStatusBarText = value;
                serverMacro.ClientStatus(value, MacroMessageType.info);
            }
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Constructor with handle to ReflectionServerMacro
        /// </summary>
        /// <param name="serverMacro">ServerMacro macro wrapper named for Reflection (Preloaded Variable)</param>
        public FVApplication(ReflectionServerMacro serverMacro) {
            this.serverMacro = serverMacro;
            // Captured at construction, so the macro's connection and screen must exist before
            // this object is built.
            oConn = serverMacro.oConn;
            oScreen = serverMacro.oScreen;
        }
        #endregion

        /// <summary> The Default (timeout (Seconds)) </summary>
        public int defaultTimeout = 120;

        #region timeString Helper Method
        /// <summary> Time string -> TimeSpan. </summary>
        ///
        /// <param name="waitTime"> Time to wait. </param>
        ///
        /// <returns> The wait from string. </returns>

        private TimeSpan GetWaitFromString(string waitTime)
        {
            int h = 0, m = 0, sec;
            // A null, empty or all-separator string gives no parts. Empty parts are dropped, so
            // "1::5" reads as two parts, 1 minute and 5 seconds.
            string[] h_m_s = waitTime?.Split(timeSplits, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
            if (h_m_s.Length == 0)
            {
                // No usable time falls back to defaultTimeout seconds, 120 by default.
                return TimeSpan.FromSeconds(defaultTimeout);
            }
            // The last part is always seconds. A part that does not parse becomes 0, so "abc"
            // gives a zero wait.
            int.TryParse(h_m_s[h_m_s.Length - 1], out sec);
            // Parts are read from the right, so "90" is 90 seconds, "1:30" is 1 minute 30 seconds,
            // and "2:0:5" is 2 hours 5 seconds. In "1:2:3:4" the leading part is ignored, giving 2
            // hours, 3 minutes and 4 seconds.
            if (h_m_s.Length > 1)
            {
                if (!string.IsNullOrWhiteSpace(h_m_s[h_m_s.Length - 2]))
                {
                    int.TryParse(h_m_s[h_m_s.Length - 2], out m);
                }
                if (h_m_s.Length > 2 && !string.IsNullOrWhiteSpace(h_m_s[h_m_s.Length - 3]))
                {
                    int.TryParse(h_m_s[h_m_s.Length - 3], out h);
                }
            }
            // Values are not range-checked. "0:90" yields 1 minute 30 seconds through TimeSpan
            // normalisation.
            return new TimeSpan(h, m, sec);
        }
        #endregion
        #region Public Wait functions (Possibly Original Macro Provided)
        /// <summary> Wait with no screen condition
        /// </summary>
        /// <param name="waitTime">Time to wait</param>
        public void Wait(string waitTime)
        {
            var timeDelay = GetWaitFromString(waitTime);
            // Blocks the calling thread for the whole period.
            Thread.Sleep(timeDelay);
        }
        #endregion
        #region Public Session Methods (Potentially Used by Session Based Scripts)
        /// <summary> Move the cursor to a specified co-ordinate on the Server Screen (precursor to Key strikes)</summary>
        ///
        /// <param name="row">    The row. </param>
        /// <param name="column"> The column. </param>
        public void MoveCursor(int row, int column) {
            oScreen.moveCursor(row, column);
        }

        /// <summary> Transmits an ANSI encoded command and its subsequent parameters to the host. e.g. (FVApplication.TransmitANSI("[pf2]");)</summary>
        ///
        /// <param name="keys"> Control keys in ANSI encoding. </param>
        public void TransmitANSI(string keys) {
            oScreen.putKeys(keys);
        }
        
        /// <summary> Transmits a Terminal key or control ANSI character typically generated by the keyboard. e.g. (FVApplication.Key("[pf2]");</summary>
        ///
        /// <param name="key"> The ANSI Formatted string. </param>
        public void TransmitTerminalKey(string key) {
            // Keys starting "[pa", "[pf", "[en" or "[at" go through putCommand, for example
            // "[pf2]", "[enter]" and "[attn]". All other keys go through putKeys. The key must be
            // at least three characters, or Substring throws.
            if ("[pa [pf [en [at".Contains(key.Substring(0,3))){
                oScreen.putCommand(key);
            } else {
                oScreen.putKeys(key);
            }
        }
        #endregion
        #region Public Wait functions (Custom Server API for Screen Based Scripts)
        /// <summary> Wait for display string on the host screen
        ///           Returns when found or timer elapsed
        /// </summary>
        /// <param name="text">Text to Find</param>
        /// <param name="atRow">Row Number</param>
        /// <param name="atColumn"> Column Number </param>
        /// <param name="timeOut"> Timeout </param>
        public void WaitForDisplayString(string text, string timeOut = null, int atRow = ReflectionServerMacro.rcAnyRow, int atColumn = ReflectionServerMacro.rcAnyCol)
        {
            // A null text returns at once without waiting.
            if (text == null) return;
            var waitTime = GetWaitFromString(timeOut);
            // Deadline based on wall-clock time. The remaining milliseconds are recomputed on each
            // pass.
            var exitTime = DateTime.Now+ waitTime;
            int length = text.Length;                        
            TimeSpan ts = exitTime - DateTime.Now;
            int Milliseconds = (int)ts.TotalMilliseconds;
            // A zero wait never enters the loop, so the screen is not checked at all. The method
            // returns the same way on a match or on timeout.
            while (Milliseconds > 0)
            {
                // With both row and column given, only that exact position is compared.
                if (atRow != ReflectionServerMacro.rcAnyRow && atColumn != ReflectionServerMacro.rcAnyCol)
                {
                    if (oScreen.getTextFull(atRow, atColumn, length) == text) return;
                }
                else
                {
                    if (atRow == ReflectionServerMacro.rcAnyRow)
                    {
                        // Row scanning starts at 1 and ends at screenRowSize.
                        for (int i = 1; i <= oScreen.screenRowSize; i++)
                        {
                            if (atColumn != ReflectionServerMacro.rcAnyCol)
                            {
                                if (oScreen.getTextFull(i, atColumn, length) == text) return;
                            }
                            else
                            {
                                // Without a column, the whole row is read and the text may appear
                                // anywhere in it.
                                if (oScreen.getTextFull(i, 1, oScreen.screenColSize).Contains(text)) return;
                            }
                        }
                    }
                    else
                    {
                        if (oScreen.getTextFull(atRow, 1, oScreen.screenColSize).Contains(text)) return;
                    }
                }
                // Waits for a screen change or until the remaining time runs out, then checks
                // again.
                oScreen.waitForUpdate(Milliseconds);
                Milliseconds = (int)(exitTime - DateTime.Now).TotalMilliseconds;
            }
        }
        #endregion
    }
}
