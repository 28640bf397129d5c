using System;
using System.Linq;

namespace ZendeTia
{
    #region ==================== FVInput Enum ====================
    /// <summary>
    /// Enumerator to identify the specific type of input required for this control
    /// </summary>
    public enum FVInpEnum
    {
        text,       // TextBox form control
        password,   // TextBox which hides the input, for password entry
        radioButtons, // RadioGroup form control
        checkbox,   // Checkbox form control
        display,    // display statement only, no direct input from user
        radioButton, // RadioButton form control
        picture,    // Picture control, used with radioButton
        groupbox, // Used to encapsulate a group of controls and layout them vertically.
        okButton, // Override the button's text for the default ok button.
        /// <summary>
        /// Dialog() adds MacroButtons.cancel whenever a form holds a control of this type.
        /// </summary>
        cancelButton, // Display a cancel button
    }
    #endregion FVInput Enum

    #region ==================== MacroButton Enum ====================
    /// <summary>
    /// Buttons shown on a client dialog; values may be combined
    /// </summary>
    [Flags]
    public enum MacroButtons
    {
        /// <summary>
        /// Values are distinct bits so they can be OR-ed, for example ok | cancel = 0x09.
        /// ToString() on a combined value gives "ok, cancel", which the client reads.
        /// </summary>
        ok = 0x01,       // Ok button - defaults to 'OK'
        yes = 0x02,      // Yes button - defaults to 'Yes
        no = 0x04,
        cancel = 0x08
    }
    #endregion MacroButton Enum

    #region ==================== MacroDialogRC Enum ====================
    /// <summary>
    /// MacroDialogRC names are parsed from the client's MacroDialogRC value, so renaming one breaks
    /// that parsing.
    /// </summary>
    public enum MacroDialogRC
    {
        ok,
        yes,
        no,
        cancel,
        userButton,
        controlEvent,
        timedOut,
        exception
    }
    #endregion MacroDialogRC Enum

    #region ==================== MacroMessageType Enum ====================
    /// <summary>
    /// Describes the type of the message - this determines the icon shown at the client.
    /// </summary>
    public enum MacroMessageType
    {
        info,       // information - green info icon
        warning,    // warning - yellow / orange warning icon
        question,   // question - question mark icon
        error       // error - red error icon representing an error or show stopper
    }
    #endregion MacroMessageType Enum

    #region ==================== MacroRequestType Enum ====================
    /// <summary>
    /// Numeric values are fixed explicitly and must stay in step with the client.
    /// </summary>
    internal enum MacroRequestType
    {
        none = 0,                    // no request - server is running but not at a dialog
        completionStatus = 1,       // completionStatus - sending best result describing completion/success of macro
        userMessageBox = 2,         // userMessageBox - request for server operator to see a MessageBox created at server
        userPrompt = 3,             // userPrompt - request for server operator to answer a simple prompt dialog
        userParms = 4,              // userParm - request for server operator to supply additional parms for the macro using an MacroParms object
        userDialog = 5,             // userDialog - request for server operator to supply additional data for the macro using an MacroForm object
        getFile = 6,                // getFile - Open a local windows file dialog box for file transfers from client
        putFile = 7,                // putFile - Show a message box telling the client user to download a file
        printOutput = 8,            // printOutput - Send an html page to the client to display
        statusMessage = 9           // statusMessage - send a message to the client's status area for current status information
    }
    #endregion MacroRequestType Enum

    #region ==================== MacroRunResult Enum ====================

    public enum MacroRunResult
    {
        ok,         // Macro ran to completion with no problems
        warning,    // Macro ran to completion with a warning - some minor problem 
        error,      // Macro did not run to completion due to an error
        /// <summary>
        /// ServerMacro.start skips host.EndMacro for this result.
        /// </summary>
        none        // No statistics should be recorded - this macro didn't use Serial Macro to drive the session to completion.
    }
    #endregion MacroRunResult Enum

    #region ==================== MacroRunningStatus Enum ====================

    public enum MacroRunningStatus
    {
        notStarted,     // the thread on the client side has not yet started the macro...
        running,        // the client thread is running continuously inside the macro
        waitingForClient, // the client is processing a macro request item and the server is waiting for finish indication
        finished        // the macro has run to completion in the client thread
    }
    #endregion MacroRunningStatus Enum

    #region ==================== MacroStatusEnum ====================

    public enum MacroStatusEnum
    {
        empty,
        constructed,
        ok,
        warning,
        error
    }
    #endregion MacroStatusEnum Enum
}
