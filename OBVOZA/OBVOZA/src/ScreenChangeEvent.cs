namespace OBVOZA
{
    /// <summary>
    /// Supply the signature for the event that SessionViewer expects to
    /// handle a ScreenChanged event sent when communications with
    /// the mainframe has updated the display.
    /// </summary>
    public delegate void ScreenChangeEvent(SessionViewer sender, ChangeEventArgs e);
}
