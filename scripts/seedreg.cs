// Writes a .reg file (REGEDIT4 form) into Mono's registry. %NAME% in values is taken from the environment,
// so the checked-in seed names no machine; "int:N" is a decimal DWORD. Usage: mono seedreg.exe file.reg...
using System;
using System.IO;
using Microsoft.Win32;

class SeedReg {
	static void Main(string[] args) {
		foreach (string file in args) {
			RegistryKey key = null;
			foreach (string raw in File.ReadAllLines(file)) {
				string line = Environment.ExpandEnvironmentVariables(raw.Trim());
				if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("REGEDIT") || line.StartsWith("Windows Registry")) continue;
				if (line.StartsWith("[")) {
					string path = line.Trim('[', ']');
					int cut = path.IndexOf('\\');
					string hive = cut < 0 ? path : path.Substring(0, cut);
					RegistryKey root = hive == "HKEY_CURRENT_USER" ? Registry.CurrentUser : Registry.LocalMachine;
					key = cut < 0 ? root : root.CreateSubKey(path.Substring(cut + 1));
					continue;
				}
				int eq = line.IndexOf("=");
				string name = line.Substring(0, eq).Trim('"');
				if (name == "@") name = "";
				string val = line.Substring(eq + 1);
				if (val.StartsWith("int:"))
					key.SetValue(name, int.Parse(val.Substring(4)), RegistryValueKind.DWord);
				else if (val.StartsWith("dword:"))
					key.SetValue(name, Convert.ToInt32(val.Substring(6), 16), RegistryValueKind.DWord);
				else
					key.SetValue(name, val.Trim('"').Replace("\\\\", "\\"));
			}
		}
	}
}
