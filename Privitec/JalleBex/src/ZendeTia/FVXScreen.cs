using System;

namespace ZendeTia {
  // This class provides a minimum set of extension macros to carry out use of a PriviTec Host screen object.
  // The screen object wraps the FasTransact screen array object, and provides a number of set and get methods,
  // simplified for scriplets writen in HSBScript.  Because it aims for the lowest common denominator
  // of .net support, it uses methods rather than properties.

  public class FVXScreen {
    public FVExSession session;
    ValvoRa.HostConnection oConn;
    ValvoRa.HostScreen oScreen;

    public FVXScreen(FVExSession session) {
      this.session = session;
      oConn = session.oConn;
      oScreen = session.oScreen;
    }

    public void SendKeys(string keys) {
      // Angle-bracket key names are turned into the square-bracket form putKeys takes, so a
      // literal "<" or ">" cannot be sent.
      oScreen.putKeys(keys.Replace("<", "[").Replace(">", "]"));
    }

    /// <summary>
    /// Returns after the host is live again or the timeout for the session (the Application Timeout
    /// value in the session object), exceeds an active period.  The time is checked at the end of each
    /// quiet time period, and the client does not track time spent with the host, which might be a
    /// 3270 timeout.
    /// </summary>
    public bool WaitHostQuiet(int settleTime = 5000) {
      DateTime TimerStart = DateTime.Now;
      int msTime = session.Application.TimeoutValue;

      // Waits for a screen update first, then loops until the host has been idle for settleTime
      // ms. Returns false once the session's TimeoutValue is passed, which is only checked between
      // sleeps.
      oScreen.waitForUpdate();
      while (oConn.hostIdleTime < settleTime) {
        TimeSpan ts = DateTime.Now.Subtract(TimerStart);
        if (ts.TotalMilliseconds > msTime)
          return false;
        System.Threading.Thread.Sleep(settleTime - oConn.hostIdleTime);
      }
      return true;
    }

    /// <summary>
    /// The page argument is accepted but not used.
    /// </summary>
    public string GetString(int row, int column, int length, int page = 0) {
      return oScreen.getTextFull(row, column, length);
    }


    /// <summary>
    /// With neither row nor column given the text goes in as keystrokes. Otherwise the text is
    /// placed directly, and the cursor moves past it only when the column came from the cursor.
    /// </summary>
    public void PutString(string text, int row = -1, int column = -1, int page = 0) {
      bool advanceCursor = false;
      if (row == -1 && column == -1) {
        oScreen.putKeys(text);
      }
      else {
        if (row == -1)
          row = oScreen.cursorRow;
        if (column == -1) {
          column = oScreen.cursorCol;
          advanceCursor = true;
        }
        oScreen.setText(row, column, text);
        if (advanceCursor)
          oScreen.cursorOffset += text.Length;
      }
    }

  }
}
