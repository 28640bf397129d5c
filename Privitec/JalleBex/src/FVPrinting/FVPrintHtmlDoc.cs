/*
 * Collects print output as HTML-encoded lines in memory instead of a PCL file, marking page breaks
 * with "!!FF" entries, and hands the lines to the client through serverMacro.ClientHtmlPrint in
 * EndPrinting. Its InitPrinterEnvironment override runs inside the base constructor and opens no
 * work file, so settings the profile leaves out stay at zero or false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FVPrinting {
  public class FVPrintHtmlDoc : FVPrintDoc {
    private const string flagFormFeed = "!!FF";

    StringBuilder sb;
    List<string> printLines = null;
    bool inBold = false;
    int atPrintLine = 0;

    public FVPrintHtmlDoc(ZendeTia.ServerMacro serverMacro, FVPrintPage page)
      : base(serverMacro, page) { }

    protected override void InitPrinterEnvironment() {
      printLines = new List<string>();
      sb = new StringBuilder();
    }

    public override void StartPrinting() { }

    public override void Write(string text) {
      sb.Append(System.Net.WebUtility.HtmlEncode(text));
    }

    public override void WriteLine(string text) {
      sb.Append(System.Net.WebUtility.HtmlEncode(text));
      EndLine();
    }

    public override void EndLine() {
      // Empty lines are dropped, so WriteLine("") adds no entry.
      if (sb.Length > 0) printLines.Add(sb.ToString());
      sb.Clear();
    }

    public override void EndPage() {
      EndLine();
      printLines.Add(flagFormFeed);
    }

    public override void SetWeightBold() {
      sb.Append("<b>");
      inBold = true;
    }

    public override void SetWeightStandard() {
      if (inBold) {
        sb.Append("</b>");
        inBold = false;
      }
    }

    public override void EndPrinting() {
      if (printLines != null) serverMacro.ClientHtmlPrint(LandscapeMode, pointSize.ToString()+"pt", printLines);
      printLines = null;
    }
  }
}
