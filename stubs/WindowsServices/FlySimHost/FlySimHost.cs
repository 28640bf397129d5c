// Stand-in for the simulated host service "FlySimHost" (a Windows service of the product that is not in the
// tree), as far as the tray control (011 SimControl) uses it: it runs until stopped, and it compiles the
// active script (HKLM\SOFTWARE\Privitec\Screen Simulator\ActiveScript) when it starts and when it gets the
// custom control code 128 (written to FlySimHost.control beside it by the service-control stand-in
// Win32Funcs). A script that cannot be read as XML fails: the reason goes to SimCompileLog; a good compile
// deletes that log, which SimControl reads as success.
using System;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;

static class FlySimHost
{
	const int CompileCommand = 128;

	static void Main()
	{
		string control = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FlySimHost.control");
		File.Delete(control);
		Compile();
		while (true) {
			Thread.Sleep(200);
			if (!File.Exists(control))
				continue;
			string code = File.ReadAllText(control).Trim();
			File.Delete(control);
			if (code == CompileCommand.ToString())
				Compile();
		}
	}

	static void Compile()
	{
		using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Privitec\Screen Simulator")) {
			string script = (string)key.GetValue("ActiveScript");
			string log = (string)key.GetValue("SimCompileLog");
			try {
				XDocument.Load(script);
				File.Delete(log);
			} catch (Exception ex) {
				Directory.CreateDirectory(Path.GetDirectoryName(log));
				File.WriteAllText(log, script + ": " + ex.Message + "\r\n");
			}
		}
	}
}
