namespace OBVOZA
{
    /// <summary>
    /// Supply the signature for the event that handles a MonitorMessage
    /// event sent when communications with the mainframe has received
    /// a transaction which provides a work station with an asynchronous message.
    /// </summary>
    public delegate void ScreenMonitorEvent(SessionViewer sender, MonitorEventArgs e);
}
