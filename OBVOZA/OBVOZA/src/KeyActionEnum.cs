namespace OBVOZA
{
    /// <summary>
    /// Enumeration of the standard mainframe services to be performed during the execution of
    /// key enter/key press events.
    /// </summary>
    public enum KeyActionEnum
    {
        /// <summary>
        /// Backspace the cursor and erase a character of data.
        /// </summary>
        BackSpace,
        /// <summary>
        /// Clear the field.
        /// </summary>
        Clear,
        /// <summary>
        /// Send an Attention Identifier to the MainFrame.
        /// </summary>
        SendAID,
        /// <summary>
        /// Jump from one input or protected field to the next.
        /// </summary>
        TabForward,
        /// <summary>
        /// Jump from one input or protected field to the previous or back.
        /// </summary>
        TabBackward,
        /// <summary>
        /// Clear the remainder of the current field of data from the current cursor position.
        /// </summary>
        EraseEOF,
        /// <summary>
        /// Terminate an entry in a field and advance the cursor to the next input field on the
        /// screen.
        /// </summary>
        FieldExit,
        /// <summary>
        /// Move the cursor to the end of the text in the current field.
        /// </summary>
        CursorEnd,
        /// <summary>
        /// Move the cursor to the home of the text in the current field.
        /// </summary>
        CursorHome,
        /// <summary>
        /// Move the cursor left within the current input field.
        /// </summary>
        CursorLeft,
        /// <summary>
        /// Move the cursor right within the current input field.
        /// </summary>
        CursorRight,
        /// <summary>
        /// Move the cursor up within the current input field.
        /// </summary>
        CursorUp,
        /// <summary>
        /// Move the cursor down within the current input field.
        /// </summary>
        CursorDown,
        /// <summary>
        /// Emulated delete for the display.
        /// </summary>
        CursorDelete,
        /// <summary>
        /// Enter a specific character.
        /// </summary>
        SetCharacter,
    }
}
