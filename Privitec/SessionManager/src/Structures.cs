/*
 * Defines string constants: the disconnect modes that the session manager passes to
 * HostConnection.disconnect, and keyboard command tokens written as bracketed names. Both structs
 * hold only static readonly fields, so they serve as named groups and their instances carry no
 * data.
 */
using ValvoRa;

namespace Privitec {
	// constants
	public struct DISCONNECT {
		/// <summary>
		/// Passed by SessionManager.Reserve, which then records the key in PoolInfo's held table so
		/// it can be reconnected by key.
		/// </summary>
		public static readonly string RESERVE  = "reserve";
		/// <summary>
		/// Used where a session is ended outright: by shrink, shutdown, failed-connect cleanup and
		/// poke errors.
		/// </summary>
		public static readonly string STOP     = "stop";
		/// <summary>
		/// Returns the session to the pool; used by the poke pass, the release thread and the
		/// SessionManager finalizer.
		/// </summary>
		public static readonly string RELEASE  = "release";
	}

	// keyboard commands
	public struct CMD {
		/// <summary>
		/// Each token is the key name in lower case inside square brackets, and multi-word names
		/// keep their space, as in "[erase eof]". Static readonly rather than const, so other
		/// assemblies read the values at run time instead of copying them when compiled.
		/// </summary>
		public static readonly string ENTER			= "[enter]"; 
		/// <summary>
		/// PF1 to PF24 follow one pattern: key n is "[pfn]", so PF13 is "[pf13]".
		/// </summary>
		public static readonly string PF1			= "[pf1]"; 
		public static readonly string PF2			= "[pf2]"; 
		public static readonly string PF3			= "[pf3]"; 
		public static readonly string PF4			= "[pf4]"; 
		public static readonly string PF5			= "[pf5]"; 
		public static readonly string PF6			= "[pf6]"; 
		public static readonly string PF7			= "[pf7]"; 
		public static readonly string PF8			= "[pf8]"; 
		public static readonly string PF9			= "[pf9]"; 
		public static readonly string PF10		= "[pf10]"; 
		public static readonly string PF11		= "[pf11]"; 
		public static readonly string PF12		= "[pf12]"; 
		public static readonly string PF13		= "[pf13]"; 
		public static readonly string PF14		= "[pf14]"; 
		public static readonly string PF15		= "[pf15]"; 
		public static readonly string PF16		= "[pf16]"; 
		public static readonly string PF17		= "[pf17]"; 
		public static readonly string PF18		= "[pf18]"; 
		public static readonly string PF19		= "[pf19]"; 
		public static readonly string PF20		= "[pf20]"; 
		public static readonly string PF21		= "[pf21]"; 
		public static readonly string PF22		= "[pf22]"; 
		public static readonly string PF23		= "[pf23]"; 
		public static readonly string PF24		= "[pf24]"; 
		public static readonly string CLEAR		= "[clear]"; 
		public static readonly string HOME		= "[home]"; 
		public static readonly string ERASEEOF	= "[erase eof]"; 
		public static readonly string TAB			= "[tab]"; 
		public static readonly string LEFTAB	= "[left tab]"; 
		/// <summary>
		/// Distinct from LEFTAB, with its own string.
		/// </summary>
		public static readonly string BACKTAB	= "[back tab]"; 	
		public static readonly string ESC			= "[esc]"; 
		public static readonly string DELETE	= "[delete]";
		public static readonly string BACKSPACE	= "[backspace]";
		public static readonly string HELP		= "[help]"; 
		public static readonly string INSERT	= "[insert]"; 
		public static readonly string LEFT		= "[left]"; 
		public static readonly string RIGHT		= "[right]"; 
		public static readonly string UP			= "[up]"; 
		public static readonly string DOWN		= "[down]"; 
		public static readonly string NEWLINE	= "[new line]"; 
		public static readonly string SPACE		= "[space]"; 
		public static readonly string PRINT		= "[print]"; 
		public static readonly string RESET		= "[reset]"; 
		public static readonly string PLUS		= "[plus]"; 
		public static readonly string END			= "[end]"; 
		public static readonly string PAGEUP	= "[page up]"; 
		public static readonly string PAGEDOWN	= "[page down]"; 
		public static readonly string RECORDBACK	= "[recordback]"; 
		public static readonly string RECBKSP			= "[recbksp]"; 
		/// <summary>
		/// PA1 to PA3 use the same pattern as the PF keys.
		/// </summary>
		public static readonly string PA1					= "[pa1]"; 
		public static readonly string PA2					= "[pa2]"; 
		public static readonly string PA3					= "[pa3]"; 
		public static readonly string WORDDELETE	= "[word delete]"; 
		public static readonly string FIELDEXIT		= "[field exit]"; 
		public static readonly string ERASEINPUT	= "[erase input]"; 
		public static readonly string SYSREQ			= "[sysreq]"; 
		public static readonly string CURSELECT		= "[cur select]"; 
		public static readonly string ATTN				= "[attn]"; 
		public static readonly string PRINTPS			= "[printps]"; 
		public static readonly string ERASEEOL		= "[erase eol]";  
		public static readonly string TEST				= "[test]"; 
		/// <summary>
		/// The letter stays upper case, unlike the other tokens: CTRL_Q is "[ctrl-Q]".
		/// </summary>
		public static readonly string CTRL_A			= "[ctrl-A]"; 
		public static readonly string CTRL_B			= "[ctrl-B]";
		public static readonly string CTRL_C			= "[ctrl-C]";
		public static readonly string CTRL_D			= "[ctrl-D]";
		public static readonly string CTRL_E			= "[ctrl-E]";
		public static readonly string CTRL_F			= "[ctrl-F]";
		public static readonly string CTRL_G			= "[ctrl-G]";
		public static readonly string CTRL_H			= "[ctrl-H]";
		public static readonly string CTRL_I			= "[ctrl-I]";
		public static readonly string CTRL_J			= "[ctrl-J]";
		public static readonly string CTRL_K			= "[ctrl-K]";
		public static readonly string CTRL_L			= "[ctrl-L]";
		public static readonly string CTRL_M			= "[ctrl-M]";
		public static readonly string CTRL_N			= "[ctrl-N]";
		public static readonly string CTRL_O			= "[ctrl-O]";
		public static readonly string CTRL_P			= "[ctrl-P]";
		public static readonly string CTRL_Q			= "[ctrl-Q]";
		public static readonly string CTRL_R			= "[ctrl-R]";
		public static readonly string CTRL_S			= "[ctrl-S]";
		public static readonly string CTRL_T			= "[ctrl-T]";
		public static readonly string CTRL_U			= "[ctrl-U]";
		public static readonly string CTRL_V			= "[ctrl-V]";
		public static readonly string CTRL_W			= "[ctrl-W]";
		public static readonly string CTRL_X			= "[ctrl-X]";
		public static readonly string CTRL_Y			= "[ctrl-Y]";
		public static readonly string CTRL_Z			= "[ctrl-Z]";
		/// <summary>
		/// Punctuation control tokens put the character itself after "ctrl-", so this string and
		/// the next each hold an extra square bracket.
		/// </summary>
		public static readonly string CTRL_OPENSQUAREBRACKET	= "[ctrl-[]";
		public static readonly string CTRL_CLOSESQUAREBRACKET = "[ctrl-]]";
		/// <summary>
		/// The doubled backslash is a C# escape; the stored string holds a single backslash,
		/// "[ctrl-\]".
		/// </summary>
		public static readonly string CTRL_BACKSLASH					= "[ctrl-\\]";
		public static readonly string CTRL_TILDE							= "[ctrl-~]";
		public static readonly string CTRL_QUESTIONMARK				= "[ctrl-?]";
	}
}
