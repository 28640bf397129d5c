using System;
using FVPrinting;
using ZendeTia;

namespace SampleMacros
{
    /// <summary>
    /// Example server macro: from the main menu it opens the inquiry screen, types a text, sends it, reads
    /// the host's answer back into the status line and prints it (a print file of the session).
    /// </summary>
    public class InquiryMacro : ReflectionServerMacro
    {
        public InquiryMacro() { }

        public InquiryMacro(MacroHost host) : base(host) { }

        public override string name { get { return "Inquiry"; } }

        public override string description { get { return "Asks the host's inquiry screen about a text"; } }

        public override MacroRunResult run()
        {
            FVSession.WaitForDisplayString("MAIN MENU", "10");
            FVSession.MoveCursor(11, 23);
            FVSession.TransmitANSI("1");
            FVSession.TransmitTerminalKey(rcIbmEnterKey);
            FVSession.WaitForDisplayString("TEXT ===>", "10");
            FVSession.MoveCursor(6, 21);
            FVSession.TransmitANSI("Server macro");
            FVSession.TransmitTerminalKey(rcIbmEnterKey);
            FVSession.WaitForDisplayString("REVERSED:", "10", 12, 10);
            string answer = oScreen.getTextFull(12, 10, 40).Trim();
            FVSession.StatusBarText = answer;
            FVPrintDoc doc = new FVPrintDoc(this);
            doc.StartPrinting();
            doc.WriteLine(answer);
            doc.EndPrinting();
            return MacroRunResult.ok;
        }
    }
}
