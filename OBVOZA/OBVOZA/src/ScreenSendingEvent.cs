/*
 * Delegate shape for handlers given a SessionViewer sender and SendingEventArgs.
 */
namespace OBVOZA
{
    public delegate void ScreenSendingEvent(SessionViewer sender, SendingEventArgs e);
}
