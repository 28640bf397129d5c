using System;

namespace OBVOZA
{
    /// <summary>
    /// Signature for the event raised by a SessionViewer about focus of its information.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void InfoFocusEvent(SessionViewer sender, EventArgs e);
}
