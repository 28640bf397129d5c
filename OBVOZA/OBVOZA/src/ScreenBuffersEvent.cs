/*
 * Delegate shape for handlers given a SessionViewer sender and BuffersEventArgs.
 */
namespace OBVOZA
{
    public delegate void ScreenBuffersEvent(SessionViewer sender, BuffersEventArgs e);
}
