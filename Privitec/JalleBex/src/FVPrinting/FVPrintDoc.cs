/*
 * Builds a print document for a viewer session from a named print-page profile. The document sends
 * printer output either as PCL commands into a session work file or, through FVPrintHtmlDoc, as
 * HTML lines. The factory picks the class from the profile's pagetype. Construction first sets
 * default printer settings and opens the work file through InitPrinterEnvironment, then applies
 * the profile settings on top. For PCL output, StartPrinting must run before any text so the reset
 * and setup commands lead the file, and EndPrinting must run last to close the file and end the
 * session print.
 */
using System;
using System.Collections.Generic;

namespace FVPrinting {
  /// <summary>
  /// Provides base capabilities for printing documents for the viewer client.  This class assumes
  /// creation of a PCL printer file as the printed output, abstracting the formats or command codes
  /// for a particular printer.  The calling class may setup the printer "environment" with specific
  /// settings for pitch, line spacing, fonts, etc. and then send printed lines formatted within those settings.
  /// </summary>
  public class FVPrintDoc {
    /// <summary>
    /// Looks up the profile by exact name in FVPrintPage.printPages. It returns null with
    /// errorMessage set when the name is unknown or construction throws. A missing pagetype counts
    /// as "html". Only "pdf", in any letter case, creates FVPrintDoc itself; every other value
    /// creates FVPrintHtmlDoc. On success errorMessage is copied from the new document, so it
    /// carries any invalid-setting notes that ApplySetting appended.
    /// </summary>
    public static FVPrintDoc FVPrintDocFactory(ZendeTia.ServerMacro serverMacro, string printPageName, out string errorMessage) {
      FVPrintDoc newDoc = null;
      FVPrintPage page = null;
      string page_type = null;

      errorMessage = null;
      try {
        if (FVPrintPage.printPages.TryGetValue(printPageName, out page)) {
          if (!page.pageSettings.TryGetValue("pagetype", out page_type)) page_type = "html";
          switch (page_type.ToLower()) {
          case "pdf":
            newDoc = new FVPrintDoc(serverMacro, page);
            break;
          default:
            newDoc = new FVPrintHtmlDoc(serverMacro, page);
            break;
          }
          errorMessage = newDoc.errorMessage;
        }
        else errorMessage = "PrintPage profile name \"" + printPageName + "\" is not recognized--no printdoc created";
      }
      catch (Exception ex) {
        errorMessage = "Exception during FVPrintDocFactory: " + ex.ToString();
      }

      return newDoc;
    }

    // PCL printer support -----------------------------------------------------

    static Dictionary<int, string> pclSymbols = null;

    /// <summary>
    /// Keys are the enum's int values, and Dictionary.Add throws on a duplicate, so each
    /// PCLSymbolEnum member can be registered only once.
    /// </summary>
    static void AddSymbol(PCLSymbolEnum sym, string text) {
      pclSymbols.Add((int)sym, text);
    }

    /// <summary>
    /// Fills the table that PCL_SYMBOLSET reads. A symbolSet value with no entry here makes that
    /// property throw KeyNotFoundException when StartPrinting writes it.
    /// </summary>
    static FVPrintDoc() {
      pclSymbols = new Dictionary<int, string>();
      AddSymbol(PCLSymbolEnum.ISO8859_Latin1, "");
      AddSymbol(PCLSymbolEnum.ISO6_ASCII, "0u");
      AddSymbol(PCLSymbolEnum.DeskTop, "7j");
      AddSymbol(PCLSymbolEnum.German, "0g");
      AddSymbol(PCLSymbolEnum.ISO10_Swedish, "3s");
      AddSymbol(PCLSymbolEnum.ISO11_Swedish, "0s");
      AddSymbol(PCLSymbolEnum.ISO15_Italian, "0i");
      AddSymbol(PCLSymbolEnum.ISO17_Spanish, "2s");
      AddSymbol(PCLSymbolEnum.ISO2_International, "2u");
      AddSymbol(PCLSymbolEnum.ISO21_German, "1g");
      AddSymbol(PCLSymbolEnum.ISO25_French, "0f");
      AddSymbol(PCLSymbolEnum.ISO4_UK, "1e");
      AddSymbol(PCLSymbolEnum.ISO69_French, "1f");
      AddSymbol(PCLSymbolEnum.ISO85_Spanish, "6s");
      AddSymbol(PCLSymbolEnum.ISO8859_Latin2, "2n");
      AddSymbol(PCLSymbolEnum.PC850_Multilingual, "12u");
    }

    /// <summary>
    /// Each PCL_ property builds its escape sequence from the current settings at the moment it is
    /// read, so a setting changed after construction still takes effect if it changes before
    /// StartPrinting.
    /// </summary>
    private string PCL_PAGEMODE {
      get {
        return string.Format("\x1B&l{0}O", LandscapeMode ? "1" : "0");
      }
    }

    private string PCL_SYMBOLSET {
      get {
        return string.Format("\x1B({0}U", pclSymbols[(int)symbolSet]);
      }
    }

    private string PCL_DOCSETUP {
      get {
        // Packs spacing, pitch, point size, style, stroke weight and typeface into one combined
        // font command. Fixed spacing is written as 0 and proportional spacing as 1, and the three
        // enums are written as their int values.
        return string.Format("\x1B(s{0}p{1}h{2}v{3}s{4}b{5}T", primarySpacingFixed?0:1, charsPerInch, pointSize, (int)charStyle, (int)charWeight, (int)typeFace);
      }
    }

    private string PCL_LINESPACING {
      get {
        return string.Format("\x1B&l{0}D", lineSpacing);
      }
    }

    private string PCL_LEFTMARGIN {
      get {
        return string.Format("\x1B&a{0}L", leftMargin);
      }
    }

    private string PCL_TOPMARGIN {
      get {
        return string.Format("\x1B&l{0}E", topMargin);
      }
    }

    private string PCL_PAGESIZE {
      get {
        return string.Format("\x1B&l{0}A", (int)paperSize);
      }
    }

    /// <summary>
    /// Set only by CalculatePaperDimensions, so it stays zero until that method runs.
    /// </summary>
    public virtual int pageWidthChars { get; set; }
    public virtual int pageHeightLines { get; set; }

    // PCL Printing Support---------------------------

    public virtual string errorMessage { get; set; }
    public PCLPaperSizeEnum paperSize { get; set; }  // 80 Letter,A4,A2,A3,Legal,Executive
    /// <summary>
    /// Unprintable border in inches on each side. CalculatePaperDimensions subtracts it twice from
    /// both height and width.
    /// </summary>
    public double printerMargin { get; set; }

    /// <summary>
    /// Runs the serverMacro constructor first, so the defaults and the work file from
    /// InitPrinterEnvironment exist before the profile settings override them. errorMessage is
    /// reset to empty, then collects one note per setting that fails to parse. Any exception thrown
    /// here is swallowed.
    /// </summary>
    public FVPrintDoc(ZendeTia.ServerMacro serverMacro, FVPrintPage page)
      : this(serverMacro) {
      try {
        printPageName = page.name;
        printPage = page;
        errorMessage = "";
        foreach (var kvp in page.pageSettings) {
          ApplySetting(kvp);
        }
      }
      catch (Exception) { }
    }

    // Instance Methods for PCL printers
    System.IO.StreamWriter sw = null;

    /// <summary>
    /// Written at both the start and the end of the PCL output, so the printer begins and finishes
    /// in its default state.
    /// </summary>
    string PCL_RESET = "\u001BE";
    /// <summary>
    /// Guards EndPrinting so EndSessionPrint reaches the host connection at most once, even if
    /// EndPrinting runs again from the finalizer.
    /// </summary>
    bool sessionPrintEnded = false;

    //----------------[ Base External Methods ]---------------------------------------------------
    public FVPrintDoc(ZendeTia.ServerMacro serverMacro) {
      try {
        this.serverMacro = serverMacro;
        InitPrinterEnvironment();
      }
      catch (Exception ex) {
        errorMessage = "StartSessionPrint Exception: " + ex.ToString();
      }
    }

    ~FVPrintDoc() {
      try { EndPrinting(); }
      catch (Exception) { }
    }

    /// <summary>
    /// Sets the defaults that ApplySetting may later override: 10 characters per inch, 14 point,
    /// lineSpacing 8, margins 2 and 3, letter paper and a 0.3 inch printer margin. It then asks the
    /// host connection for a session print name and opens that name plus ".tmp" as the work file,
    /// replacing any existing file. A subclass that overrides this method gets neither these
    /// defaults nor a work file.
    /// </summary>
    protected virtual void InitPrinterEnvironment() {
      symbolSet = PCLSymbolEnum.ISO8859_Latin1;
      LandscapeMode = false;
      twoColumns = false;
      primarySpacingFixed = true;
      charsPerInch = 10;
      pointSize = 14;
      charStyle = PCLCharStyleEnum.upright;
      charWeight = PCLWeight.standard;
      typeFace = PCLBasicTypeFace.linePrinter;
      lineSpacing = 8;
      leftMargin = 2;
      topMargin = 3;
      paperSize = PCLPaperSizeEnum.letter;
      printerMargin = 0.3;
      linesPerPage = 0;

      printWorkFile = serverMacro.host.oConn.StartSessionPrint() + ".tmp";
      // The ".tmp" suffix is added before this check, which still works because only the prefix is
      // tested; a reply starting with "No " means the host gave no print session.
      if (printWorkFile.StartsWith("No ")) {
        errorMessage = "StartSessionPrint failed with '" + printWorkFile + "'";
      }
      else {
        sw = new System.IO.StreamWriter(printWorkFile);
        if (sw == null) {
          errorMessage = "StartSessionPrint failed to open '" + printWorkFile + "'";
        }
      }
    }

    private string printWorkFile = null;
    protected string printPageName = null;
    private FVPrintPage printPage = null;
    protected ZendeTia.ServerMacro serverMacro;

    public virtual bool LandscapeMode { get; set; }
    public virtual PCLSymbolEnum symbolSet { get; set; }
    public virtual bool primarySpacingFixed { get; set; }
    public virtual bool twoColumns { get; set; }
    public virtual int charsPerInch { get; set; }
    public virtual float pointSize { get; set; }
    public virtual PCLCharStyleEnum charStyle { get; set; }
    public virtual PCLWeight charWeight { get; set; }
    public virtual PCLBasicTypeFace typeFace { get; set; }
    public virtual int lineSpacing { get; set; }
    public virtual int leftMargin { get; set; }
    public virtual int topMargin { get; set; }
    public virtual int linesPerPage { get; set; }

    /// <summary>
    /// Keys must match the lower-case case labels exactly, and unknown keys such as pagetype are
    /// ignored. Enums are parsed with Enum.TryParse without ignoring case, and numbers are parsed
    /// in the current culture. On a parse failure the property keeps its prior value, and a note
    /// naming the setting and the profile is appended to errorMessage.
    /// </summary>
    protected virtual void ApplySetting(KeyValuePair<string, string> kvp) {
      bool boolValue;
      int intValue;
      float floatValue;

      switch (kvp.Key) {
      case "landscapemode":
        if (bool.TryParse(kvp.Value, out boolValue))
          LandscapeMode = boolValue;
        else errorMessage = errorMessage + " ..Invalid landScapeMode setting in FVPrintPage profile " + printPageName;
        break;
      case "twocolumns":
        if (bool.TryParse(kvp.Value, out boolValue))
          twoColumns = boolValue;
        else errorMessage = errorMessage + " ..Invalid twoColumns setting in FVPrintPage profile " + printPageName;
        break;
      case "symbolset":
        PCLSymbolEnum symbolValue;
        if (Enum.TryParse(kvp.Value, out symbolValue))
          symbolSet = symbolValue;
        else errorMessage = errorMessage + " ..Invalid symbolSet setting in FVPrintPage profile " + printPageName;
        break;
      case "primaryspacingfixed":
        if (bool.TryParse(kvp.Value, out boolValue))
          primarySpacingFixed = boolValue;
        else errorMessage = errorMessage + " ..Invalid primarySpacingFixed setting in FVPrintPage profile " + printPageName;
        break;
      case "charsperinch":
        if (int.TryParse(kvp.Value, out intValue))
          charsPerInch = intValue;
        else errorMessage = errorMessage + " ..Invalid charsPerInch setting in FVPrintPage profile " + printPageName;
        break;
      case "linesperpage":
        if (int.TryParse(kvp.Value, out intValue))
          linesPerPage = intValue;
        else errorMessage = errorMessage + " ..Invalid linesPerPage setting in FVPrintPage profile " + printPageName;
        break;
      case "pointsize":
        if (float.TryParse(kvp.Value, out floatValue))
          pointSize = floatValue;
        else errorMessage = errorMessage + " ..Invalid pointSize setting in FVPrintPage profile " + printPageName;
        break;
      case "printermargin":
        if (float.TryParse(kvp.Value, out floatValue))
          printerMargin = floatValue;
        else errorMessage = errorMessage + " ..Invalid printerMargin setting in FVPrintPage profile " + printPageName;
        break;
      case "charstyle":
        PCLCharStyleEnum charStyleValue;
        if (Enum.TryParse(kvp.Value, out charStyleValue))
          charStyle = charStyleValue;
        else errorMessage = errorMessage + " ..Invalid charStyle setting in FVPrintPage profile " + printPageName;
        break;
      case "charweight":
        PCLWeight charWeightValue;
        if (Enum.TryParse(kvp.Value, out charWeightValue))
          charWeight = charWeightValue;
        else errorMessage = errorMessage + " ..Invalid charWeight setting in FVPrintPage profile " + printPageName;
        break;
      case "typeface":
        PCLBasicTypeFace typeFaceValue;
        if (Enum.TryParse(kvp.Value, out typeFaceValue))
          typeFace = typeFaceValue;
        else errorMessage = errorMessage + " ..Invalid typeFace setting in FVPrintPage profile " + printPageName;
        break;
      case "linespacing":
        if (int.TryParse(kvp.Value, out intValue))
          lineSpacing = intValue;
        else errorMessage = errorMessage + " ..Invalid lineSpacing setting in FVPrintPage profile " + printPageName;
        break;
      case "leftmargin":
        if (int.TryParse(kvp.Value, out intValue))
          leftMargin = intValue;
        else errorMessage = errorMessage + " ..Invalid leftmargin setting in FVPrintPage profile " + printPageName;
        break;
      case "topmargin":
        if (int.TryParse(kvp.Value, out intValue))
          topMargin = intValue;
        else errorMessage = errorMessage + " ..Invalid topmargin setting in FVPrintPage profile " + printPageName;
        break;
      case "papersize":
        PCLPaperSizeEnum paperSizeValue;
        if (Enum.TryParse(kvp.Value, out paperSizeValue))
          paperSize = paperSizeValue;
        else errorMessage = errorMessage + " ..Invalid paperSize setting in FVPrintPage profile " + printPageName;
        break;
      }
    }

    /// <summary>
    /// Derives the printable size in lines and characters, treating lineSpacing as lines per inch
    /// and charsPerInch as characters per inch; both must be nonzero. Example with the defaults on
    /// letter portrait: the height is 11 − 0.6 − 3 × 0.125 = 10.025 inches, and 10.025 / 0.125 =
    /// 80.2, truncated to 80 lines. The width is 8.5 − 0.6 − 2 × 0.1 = 7.7 inches, which gives
    /// about 77 characters.
    /// </summary>
    public virtual void CalculatePaperDimensions() {
      double paperHeight, paperWidth;
      double lineHeight;
      double charWidth;

      lineHeight = 1.0 / (double)lineSpacing;
      charWidth = 1.0 / (double)charsPerInch;
      switch (paperSize) {
      case PCLPaperSizeEnum.A4:
        paperHeight = 11.69;
        paperWidth = 8.27;
        break;
      case PCLPaperSizeEnum.legal:
        paperHeight = 14;
        paperWidth = 8.25;
        break;
      case PCLPaperSizeEnum.executive:
        paperWidth = 7;
        paperHeight = 10;
        break;
      case PCLPaperSizeEnum.A3:
        paperHeight = 16.53;
        paperWidth = 11.69;
        break;
      // Letter and any paper size not listed above use 8.5 by 11 inches.
      default:
        paperHeight = 11.0;
        paperWidth = 8.5;
        break;
      }
      // Landscape swaps the sides before the margins are subtracted, so the top margin is taken
      // from the short side.
      if (LandscapeMode) {
        double dTemp = paperHeight;
        paperHeight = paperWidth;
        paperWidth = dTemp;
      }
      paperHeight = paperHeight - printerMargin * 2;
      paperWidth = paperWidth - printerMargin * 2;
      paperHeight = paperHeight - topMargin * lineHeight;
      paperWidth = paperWidth - leftMargin * charWidth;

      // A nonzero linesPerPage from the profile overrides the computed height, while the width is
      // always computed.
      if (linesPerPage != 0)
        pageHeightLines = linesPerPage;
      else pageHeightLines = (int)(paperHeight / lineHeight);
      pageWidthChars = (int)(paperWidth / charWidth);
    }

    /// <summary>
    /// Does nothing when the work file is not open. The reset comes first, so the page mode, symbol
    /// set, font and margin commands after it apply to a cleared printer state.
    /// </summary>
    public virtual void StartPrinting() {
      if (sw == null) return;

      sw.Write(PCL_RESET);
      sw.Write(PCL_PAGEMODE);
      sw.Write(PCL_SYMBOLSET);
      sw.Write(PCL_DOCSETUP);
      sw.Write(PCL_LEFTMARGIN);
      sw.Write(PCL_TOPMARGIN);
    }

    /// <summary>
    /// Can run more than once: the writer is set to null after closing, and the flag blocks a
    /// second EndSessionPrint.
    /// </summary>
    public virtual void EndPrinting() {
      if (sw != null) {
        sw.Write(PCL_RESET);
        sw.Close();
        sw = null;
      }
      if (!sessionPrintEnded) {
        serverMacro.host.oConn.EndSessionPrint("PCL");
        sessionPrintEnded = true;
      }
    }

    /// <summary>
    /// Emits the stroke-weight command with value 3. SetWeightStandard emits the same command with
    /// 0.
    /// </summary>
    public virtual void SetWeightBold() {
      sw.Write(string.Format("\x1B(s{0}B", 3));
    }

    public virtual void SetWeightStandard() {
      sw.Write(string.Format("\x1B(s{0}B", 0));
    }

    /// <summary>
    /// Text goes out unchanged, so any embedded escape codes reach the printer. This and the other
    /// output methods need the writer opened by InitPrinterEnvironment, which is null after
    /// EndPrinting.
    /// </summary>
    public virtual void Write(string text) {
      sw.Write(text);
    }

    /// <summary>
    /// Ends the line with the StreamWriter's NewLine string, whereas EndLine always writes "\r\n".
    /// </summary>
    public virtual void WriteLine(string text) {
      sw.WriteLine(text);
    }

    public virtual void EndLine() {
      sw.Write("\r\n");
    }

    /// <summary>
    /// The form feed ejects the page, and the carriage return puts the next page's first line at
    /// column one.
    /// </summary>
    public virtual void EndPage() {
      sw.Write("\f\r");
    }

  }
}
