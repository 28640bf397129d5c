/*
 * Extends the server macro base with bracketed key-name strings, two "any position" sentinels and
 * a FVApplication wrapper exposed as FVSession. Scripts pass these constants to FVApplication's
 * key and wait methods, which forward them to the screen object. Only the constructor taking a
 * MacroHost creates FVSession; the parameterless constructor leaves it null. FVApplication reads
 * oConn and oScreen from this instance when it is built, so those members must already be usable
 * once base(host) returns.
 */
using ZendeTia;

namespace ZendeTia
{
    /// <summary> A server macro. </summary>
    ///
    /// <seealso cref="T:ZendeTia.ServerVBAMacro"/>

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification="Required due to code structure of Reflection Scripting Underlying VB Api (Application)")]
    public class ReflectionServerMacro : ServerVBAMacro 
    { 
        /// <summary>
        /// WaitForDisplayString treats -1 as "no fixed row" and scans rows 1 through screenRowSize
        /// instead, so -1 never clashes with a real row.
        /// </summary>
        public const int rcAnyRow = -1;
        /// <summary>
        /// With -1, each row is read from column 1 across screenColSize and matched with Contains
        /// rather than compared exactly at one column.
        /// </summary>
        public const int rcAnyCol = -1;
        /// <summary>
        /// TransmitTerminalKey checks the first three characters: "[attn]", "[enter]", "[pa1]" or
        /// "[pf2]" match "[at", "[en", "[pa" or "[pf" and go through putCommand, while others such
        /// as "[home]" go through putKeys.
        /// </summary>
        public const string rcIbmAttnKey = "[attn]";
        public const string rcIbmBackspaceKey = "[backspace]";
        public const string rcIbmBackTabKey = "[backtab]";
        public const string rcIbmClearKey = "[clear]";
        /// <summary>
        /// Several names share one string, here Clear and ClearPartition, so either name sends
        /// identical text.
        /// </summary>
        public const string rcIbmClearPartitionKey = "[clear]";
        public const string rcIbmCursorSelectKey = "[curselect]";
        public const string rcIbmDeleteCharKey = "[delete]";
        public const string rcIbmDeleteKey = "[delete]";
        /// <summary>
        /// The three delete names all send "[delete]".
        /// </summary>
        public const string rcIbmDeleteWordKey = "[delete]";
        public const string rcIbmDestrBackSpaceKey = "[backspace]";
        public const string rcIbmDownKey = "[down]";
        public const string rcIbmEnterKey = "[enter]";
        public const string rcIbmEraseEofKey = "[eraseeof]";
        public const string rcIbmEraseInputKey = "[eraseinput]";
        /// <summary>
        /// The F and Pf series hold the same strings, so rcIbmF2Key equals rcIbmPf2Key.
        /// </summary>
        public const string rcIbmF2Key = "[pf2]";
        public const string rcIbmF1Key = "[pf1]";
        public const string rcIbmF3Key = "[pf3]";
        public const string rcIbmF4Key = "[pf4]";
        public const string rcIbmF5Key = "[pf5]";
        public const string rcIbmF6Key = "[pf6]";
        public const string rcIbmF7Key = "[pf7]";
        public const string rcIbmF8Key = "[pf8]";
        public const string rcIbmF9Key = "[pf9]";
        public const string rcIbmF10Key = "[pf10]";
        public const string rcIbmF11Key = "[pf11]";
        public const string rcIbmF12Key = "[pf12]";
        public const string rcIbmF13Key = "[pf13]";
        public const string rcIbmF14Key = "[pf14]";
        public const string rcIbmF15Key = "[pf15]";
        public const string rcIbmF16Key = "[pf16]";
        public const string rcIbmF17Key = "[pf17]";
        public const string rcIbmF18Key = "[pf18]";
        public const string rcIbmF19Key = "[pf19]";
        public const string rcIbmF20Key = "[pf20]";
        public const string rcIbmF21Key = "[pf21]";
        public const string rcIbmF22Key = "[pf22]";
        public const string rcIbmF23Key = "[pf23]";
        public const string rcIbmF24Key = "[pf24]";
        public const string rcIbmFieldExitKey = "[fieldexit]";
        /// <summary>
        /// Starts with "-[f", which matches no command prefix, so TransmitTerminalKey sends it
        /// through putKeys; the plus variant is identical to rcIbmFieldExitKey.
        /// </summary>
        public const string rcIbmFieldMinusKey = "-[fieldexit]";
        public const string rcIbmFieldPlusKey = "[fieldexit]";
        public const string rcIbmHelpKey = "[help]";
        public const string rcIbmHomeKey = "[home]";
        public const string rcIbmInsertKey = "[insert]";
        /// <summary>
        /// Two tokens joined; the leading "[le" routes it to putKeys as one string.
        /// </summary>
        public const string rcIbmLeftDoubleKey = "[left][left]";
        public const string rcIbmLeftKey = "[left]";
        public const string rcIbmNewLineKey = "[newline]";
        public const string rcIbmPa1Key = "[pa1]";
        public const string rcIbmPa2Key = "[pa2]";
        public const string rcIbmPa3Key = "[pa3]";
        public const string rcIbmPageDownKey = "[pagedown]";
        public const string rcIbmPageUpKey = "[pageup]";
        public const string rcIbmPf1Key = "[pf1]";
        public const string rcIbmPf2Key = "[pf2]";
        public const string rcIbmPf3Key = "[pf3]";
        public const string rcIbmPf4Key = "[pf4]";
        public const string rcIbmPf5Key = "[pf5]";
        public const string rcIbmPf6Key = "[pf6]";
        public const string rcIbmPf7Key = "[pf7]";
        public const string rcIbmPf8Key = "[pf8]";
        public const string rcIbmPf9Key = "[pf9]";
        public const string rcIbmPf10Key = "[pf10]";
        public const string rcIbmPf11Key = "[pf11]";
        public const string rcIbmPf12Key = "[pf12]";
        public const string rcIbmPf13Key = "[pf13]";
        public const string rcIbmPf14Key = "[pf14]";
        public const string rcIbmPf15Key = "[pf15]";
        public const string rcIbmPf16Key = "[pf16]";
        public const string rcIbmPf17Key = "[pf17]";
        public const string rcIbmPf18Key = "[pf18]";
        public const string rcIbmPf19Key = "[pf19]";
        public const string rcIbmPf20Key = "[pf20]";
        public const string rcIbmPf21Key = "[pf21]";
        public const string rcIbmPf22Key = "[pf22]";
        public const string rcIbmPf23Key = "[pf23]";
        public const string rcIbmPf24Key = "[pf24]";
        public const string rcIbmPrintKey = "[print]";
        public const string rcIbmResetKey = "[reset]";
        public const string rcIbmRightDoubleKey = "[right][right]";
        public const string rcIbmRightKey = "[right]";
        public const string rcIbmSysReqstKey = "[sysreq]";
        public const string rcIbmTabKey = "[tab]";
        public const string rcIbmTestKey = "[test]";
        public const string rcIbmUpKey = "[up]";


        /// <summary>
        /// Stays null unless the MacroHost constructor ran.
        /// </summary>
        public FVApplication FVSession;

        /// <summary>
        /// Creates macro server occurring on run-time host.
        /// This constructor should not be customized.
        /// </summary>
        public ReflectionServerMacro()
        {
        }


        /// <summary>
        /// Creates macro server occurring on compile-type host.
        /// This constructor should not be customized.
        /// </summary>
        public ReflectionServerMacro(MacroHost host) : base(host)
        {
            // The base constructor has already run with the host, so FVApplication can take oConn
            // and oScreen from this object.
            FVSession = new FVApplication(this);
        }
    }
}
