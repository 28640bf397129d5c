/*
 * Loads the named print-page profiles once, in the static constructor, from a config file and
 * keeps them in printPages for FVPrintDoc's factory. The file path comes from the
 * printPagesCfgFile app setting or defaults to printPages.cfg beside the assembly. When that file
 * does not exist, a single "Standard" profile with empty settings is registered. A registry flag
 * decides whether profiles of pagetype pdf are kept.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace FVPrinting {
  public class FVPrintPage {
    public static bool printServerActive = false;
    internal static Dictionary<string, FVPrintPage> printPages = null;
    public static List<string> PrintPageNames {
      get {
        var ret = new List<string>();
        foreach (var pl in printPages) {
          ret.Add(pl.Key);
        }
        return ret;
      }
    }

    private static bool AddPrintPage(string name, Dictionary<string, string> settings) {
      string page_type = null;

      if (!settings.TryGetValue("pagetype", out page_type)) page_type = "html";
      // A pdf profile is dropped, returning false, unless the print server flag is set; every
      // other type is registered. A duplicate profile name makes Dictionary.Add throw, which ends
      // loading in the static constructor's catch.
      if (printServerActive || page_type.ToLower() != "pdf") {
        printPages.Add(name, new FVPrintPage(name, settings));
        return true;
      }
      else return false;
    }

    
    static FVPrintPage() {
      string printPagesCfgFileName = null;
      try {
        try {
          using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Privitec\\Viewer\\Settings")) {
            if (rkey != null) {
              // A missing or unreadable key leaves printServerActive false, and only the exact
              // value "yes" turns it on.
              var t = rkey.GetValue("PrintServerActive", "no") as string;
              printServerActive = t == "yes";
            }
          }
        }
        catch (Exception) { }
        printPages = new Dictionary<string, FVPrintPage>();
        var appSettings = System.Configuration.ConfigurationManager.AppSettings;
        printPagesCfgFileName = appSettings.Get("printPagesCfgFile");
        if (string.IsNullOrEmpty(printPagesCfgFileName))
          printPagesCfgFileName = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),
                                                           "printPages.cfg");
        if (System.IO.File.Exists(printPagesCfgFileName)) {
          string ppName = null;
          Dictionary<string, string> context = null;
          var cfgLines = Privitec.JalleBex.DebugLogs.ReadConfigFile(printPagesCfgFileName, null);
          // A "printpage" line closes the previous section and opens a new one, named by its
          // second token or "default" when there is none. Lines before the first such line are
          // ignored. Later lines add their first two tokens as key and value, and a repeated key
          // throws.
          foreach (var line in cfgLines) {
            if (line[0] == "printpage") {
              if (context != null) AddPrintPage(ppName, context);
              context = new Dictionary<string, string>();
              ppName = line.Length < 2 ? "default" : line[1];
            }
            else if (context != null) context.Add(line[0], line[1]);
          }
          if (context != null) AddPrintPage(ppName, context);
        }
        else {
          printPages.Add("Standard", new FVPrintPage("Standard", null));
        }
      }
      catch (Exception ex) {
        // Any load failure is appended to printPages.log beside the config file, and profiles
        // registered before the failure remain.
        if (printPagesCfgFileName != null) {
          try {
            var logFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(printPagesCfgFileName), "printPages.log");
            using (var debugFile = new System.IO.StreamWriter(logFile, true)) {
              debugFile.WriteLine("***************************************************");
              debugFile.WriteLine("Exception at " + System.DateTime.Now.ToShortDateString() + "-" + System.DateTime.Now.ToShortTimeString() + ":");
              debugFile.WriteLine(ex.ToString() + "\r\n");
            }
          }
          catch (Exception) { }
        }
      }
    }
    // -------------------- [ Instance ] -----------------------------------

    public FVPrintPage(string name, Dictionary<string, string> settings) {
      this.name = name;
      // Null settings become an empty dictionary, so pageSettings is never null. A dictionary that
      // is passed in is kept by reference.
      if (settings == null)
        pageSettings = new Dictionary<string, string>();
      else pageSettings = settings;
    }

    public string name;
    public Dictionary<string, string> pageSettings;
  }
}
