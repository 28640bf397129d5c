// Stand-in for the settings of the emulation service "FlyToolsSvr" (its registry values and its admin
// configuration). Read from the registry (HKLM\SOFTWARE\Privitec\Viewer\Settings and
// HKLM\SOFTWARE\Privitec\FVTermService, seeded by settings/registry/900-fvtermservice.reg) and from the
// environment scripts/env.sh sets; setconfig writes the changed values back to the registry.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace FVTermService
{
	public class Settings
	{
		public const string CommonKey = @"SOFTWARE\Privitec\Viewer\Settings";
		public const string ServiceKey = @"SOFTWARE\Privitec\FVTermService";

		public int AdminPort;
		public int EnginePort;
		public int AllocatedSessions;
		public bool Recording;
		public string Hosts;
		public string DataFolder;
		public string RecordingsFolder;
		public string PrintFolder;
		public string XferRootFolder;
		public string HostDataFolder;
		public string AdminUser;
		public string AdminPassword;
		public Dictionary<string, int> PoolMax = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		public static Settings Load()
		{
			Settings s = new Settings();
			// Ports: the environment (scripts/env.sh, which also seeds the registry with it), else the registry.
			s.AdminPort = EnvInt("FV_ADMIN_PORT", ReadInt(CommonKey, "AdminPort", 82));
			s.EnginePort = EnvInt("FV_ENGINE_PORT", ReadInt(CommonKey, "EnginePort", 18083));
			s.AllocatedSessions = ReadInt(ServiceKey, "allocatedSessions", 10);
			s.Recording = ReadString(ServiceKey, "Recording", "false").ToLower() == "true";
			s.Hosts = ReadString(ServiceKey, "Hosts", "default");
			string all = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
			if (string.IsNullOrEmpty(all))
				all = Path.GetTempPath();
			s.DataFolder = ReadString(ServiceKey, "DataFolder", Path.Combine(Path.Combine(Path.Combine(all, "Privitec"), "Viewer"), "FVTermService"));
			s.RecordingsFolder = ReadString(ServiceKey, "RecordingsFolder", Path.Combine(s.DataFolder, "Recordings"));
			s.PrintFolder = ReadString(ServiceKey, "PrintFolder", Path.Combine(s.DataFolder, "Print"));
			s.XferRootFolder = ReadString(ServiceKey, "XferRootFolder", Path.Combine(s.DataFolder, "Xfers"));
			s.HostDataFolder = Path.Combine(s.DataFolder, "HostData");
			s.AdminUser = ReadString(ServiceKey, "AdminUser", "");
			s.AdminPassword = ReadString(ServiceKey, "AdminPassword", "");
			try {
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(ServiceKey + @"\Pools")) {
					if (k != null)
						foreach (string n in k.GetValueNames())
							s.PoolMax[n] = Convert.ToInt32(k.GetValue(n));
				}
			} catch (Exception) {
			}
			foreach (string d in new[] { s.DataFolder, s.RecordingsFolder, s.PrintFolder, s.HostDataFolder,
				Path.Combine(s.XferRootFolder, "xfersTo"), Path.Combine(s.XferRootFolder, "xfersFrom") })
				Directory.CreateDirectory(d);
			return s;
		}

		/// <summary>
		/// Stores one changed value of the service's own key (setconfig, SetPoolMax).
		/// </summary>
		public static void Save(string subKey, string name, object value)
		{
			try {
				using (RegistryKey k = Registry.LocalMachine.CreateSubKey(subKey == null ? ServiceKey : ServiceKey + @"\" + subKey))
					k.SetValue(name, value);
			} catch (Exception e) {
				Log.Write("settings", "cannot save " + name + ": " + e.Message);
			}
		}

		static int EnvInt(string name, int def)
		{
			int v;
			return int.TryParse(Environment.GetEnvironmentVariable(name), out v) ? v : def;
		}

		static int ReadInt(string key, string name, int def)
		{
			try {
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key)) {
					object v = k == null ? null : k.GetValue(name);
					if (v != null)
						return Convert.ToInt32(v);
				}
			} catch (Exception) {
			}
			return def;
		}

		static string ReadString(string key, string name, string def)
		{
			try {
				using (RegistryKey k = Registry.LocalMachine.OpenSubKey(key)) {
					object v = k == null ? null : k.GetValue(name);
					if (v != null)
						return v.ToString();
				}
			} catch (Exception) {
			}
			return def;
		}
	}

	/// <summary>
	/// The service's log (LogText and errors): DataFolder/FVTermService.log.
	/// </summary>
	public static class Log
	{
		public static string FileName;

		public static void Write(string key, string category, string text)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + key + "\t" + category + "\t" + text;
			lock (typeof(Log)) {
				try {
					if (FileName != null)
						File.AppendAllText(FileName, line + Environment.NewLine);
				} catch (Exception) {
				}
			}
		}

		public static void Write(string category, string text)
		{
			Write("", category, text);
		}
	}
}
