/*
 * Names the keys a session can press. These include ENTER, the PF1 to PF24 and PA1 to PA3 keys,
 * editing and cursor keys, and CTRL combinations. No member has an explicit value, so each takes
 * its position counted from zero.
 */
namespace OBVOZA
{
    /// <summary>
    /// Keys that send an AID to the mainframe.
    /// </summary>
    public enum EnterKeysEnum
    {
        /// <summary>
        /// ENTER is 0, so PF1 through PF24 take the values 1 to 24 and match their own numbers;
        /// adding a member before PF24 would shift those values and every later one.
        /// </summary>
        ENTER,
        PF1,
        PF2,
        PF3,
        PF4,
        PF5,
        PF6,
        PF7,
        PF8,
        PF9,
        PF10,
        PF11,
        PF12,
        PF13,
        PF14,
        PF15,
        PF16,
        PF17,
        PF18,
        PF19,
        PF20,
        PF21,
        PF22,
        PF23,
        PF24,
        CLEAR,
        HOME,
        ERASEEOF,
        TAB,
        LEFTTAB,
        BACKTAB,
        ESC,
        DELETE,
        BACKSPACE,
        HELP,
        INSERT,
        LEFT,
        RIGHT,
        UP,
        DOWN,
        NEWLINE,
        SPACE,
        PRINT,
        RESET,
        PLUS,
        END,
        PAGEUP,
        PAGEDOWN,
        RECORDBACK,
        RECBKSP,
        PA1,
        PA2,
        PA3,
        WORDDELETE,
        FIELDEXIT,
        ERASEINPUT,
        SYSREQ,
        CURSELECT,
        ATTN,
        PRINTPS,
        ERASEEOL,
        TEST,
        /// <summary>
        /// The CTRL_ letters run in alphabet order, from CTRL_A at 62 to CTRL_Z at 87.
        /// </summary>
        CTRL_A,
        CTRL_B,
        CTRL_C,
        CTRL_D,
        CTRL_E,
        CTRL_F,
        CTRL_G,
        CTRL_H,
        CTRL_I,
        CTRL_J,
        CTRL_K,
        CTRL_L,
        CTRL_M,
        CTRL_N,
        CTRL_O,
        CTRL_P,
        CTRL_Q,
        CTRL_R,
        CTRL_S,
        CTRL_T,
        CTRL_U,
        CTRL_V,
        CTRL_W,
        CTRL_X,
        CTRL_Y,
        CTRL_Z,
        CTRL_OPENSQUAREBRACKET,
        CTRL_CLOSESQUAREBRACKET,
        CTRL_BACKSLASH,
        CTRL_TILDE,
        CTRL_QUESTIONMARK
    }
}
