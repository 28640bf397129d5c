using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace FVTaskBar
{
    public class Registry
    {
        private const string autoTrayIconName = "AutoTrayIcon";
        private const string defaultProgDir = @"c:\program files\privitec\viewer\";
        private const string defaultDataDir = @"c:\program files\privitec\viewer\data\";
        private const string defaultActiveScript = @"c:\program files\privitec\viewer\SimHostScripts\Insure Script.xml";
        private const string defaultLogName = @"c:\program files\privitec\viewer\data\SimCompile.log";
        private const string ControlRunKeyName = "SCControl";

        /// <summary>
        /// Zero means no startup entry; SetAutoRun deletes the Run value when this is 0 and writes
        /// it for any other value.
        /// </summary>
        public static int autoStartFlags = 0;

        static Registry()
        {
            // The stored flags are read once, when the type is first used; if the settings key is
            // absent they stay 0, and if the key exists but the value is absent they become 3.
            using (RegistryKey key = PrivitecRootKey?.OpenSubKey(@"Viewer\Settings"))
            {
                if (key != null)
                    autoStartFlags = (int)key.GetValue(autoTrayIconName, 3);
            }
        }

        /// <summary>
        /// The Root of the Privitec side of the Windows registry ...
        /// Test the bit-OS and build the correct reference ...
        /// </summary>
        private static RegistryKey s_privitecRootKey = null;
        private static RegistryKey PrivitecRootKey
        {
            get
            {
                if (s_privitecRootKey == null)
                {
                    RegistryKey localMachine = null;
                    if (System.Environment.Is64BitOperatingSystem)
                    {
                        string path    = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
                        // When a 64-bit OS runs this from a folder path containing "(x86", the
                        // 32-bit registry view is read, otherwise the 64-bit view, so the settings
                        // are looked up in the same view the install wrote to.
                        RegistryView hw= path.ToLower().Contains("(x86")? RegistryView.Registry32 : RegistryView.Registry64;

                        localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, hw).OpenSubKey("SOFTWARE");
                    }
                    else
                    {
                        localMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE");
                    }

                    // The opened root key is cached for the life of the process and never closed;
                    // every property below reads through it, so a missing Privitec key makes them
                    // fall back to defaults.
                    s_privitecRootKey = localMachine.OpenSubKey("Privitec");
                }
                return s_privitecRootKey;
            }
        }

        /// <summary>
        /// The root folder for Privitec software, might be anywhere, but 
        /// it is standard to install into Program Files\privitec folder.
        /// </summary>
        public static string PrivitecRootFolder
        {
            get
            {
                using (RegistryKey key = PrivitecRootKey?.OpenSubKey(@"Viewer\Settings"))
                {
                    if (key == null)
                        return defaultProgDir;
                    return (string)key.GetValue("progDir", defaultProgDir);
                }
            }
        }
        /// <summary>
        /// The target data folder beneath the root folder.
        /// </summary>
        public static string PrivitecDataFolder
        {
            get
            {
                using (RegistryKey key = PrivitecRootKey?.OpenSubKey(@"Viewer\Settings"))
                {
                    if (key == null)
                        return defaultDataDir;
                    return (string)key.GetValue("LoggingFolder", defaultDataDir);
                }
            }
        }

        /// <summary>
        /// The Access Code for the Studio
        /// </summary>
        public static string StudioAccessCode
        {
            get
            {
                using (RegistryKey key = PrivitecRootKey.OpenSubKey(@"Studio"))
                {
                    if (key == null)
                        return null;
                    // Null means no code is stored, whether the Studio key or the value is absent.
                    return (string)key.GetValue("Access Code", null);
                }
            }
        }

        /// <summary>
        /// The active script location controller
        /// </summary>
        public static string SimHostActiveScript
        {
            get
            {
                using (RegistryKey key = PrivitecRootKey?.OpenSubKey(@"Screen Simulator"))
                {
                    if (key == null)
                        return defaultActiveScript;
                    return (string)key.GetValue("ActiveScript", defaultActiveScript);
                }
            }
            set
            {
                // Opened writable; when the Screen Simulator key does not exist, the assignment is
                // silently dropped.
                using (RegistryKey key = PrivitecRootKey?.OpenSubKey(@"Screen Simulator", true))
                {
                    if (key != null)
                        key.SetValue("ActiveScript", value, RegistryValueKind.String);
                }
            }
        }

        public static string SimCompileLog
        {
            get
            {
                using (RegistryKey key = PrivitecRootKey?.OpenSubKey(@"Screen Simulator"))
                {
                    if (key == null)
                        return defaultLogName;
                    return (string)key.GetValue("SimCompileLog", defaultLogName);
                }
            }
        }

        /// <summary>
        /// Set or remove the Run entry according to autoStartFlags
        /// (0 removes it) and store the flags in the settings.
        /// </summary>
        public static bool SetAutoRun()
        {
            RegistryKey winKey = null;
            try
            {
                // Writing to the machine-wide Run key needs administrative rights; a failed or
                // refused open leaves winKey null and is reported below.
                winKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            }
            catch (Exception)
            {
                if (winKey != null)
                    winKey.Close();
                winKey = null;
            }
            if (winKey == null)
            {
                MessageBox.Show("Access Denied: you need Administrative Privileges to modify the AutoStart setting for this icon...", 
                                "Run Entry Configuration Error");
                return false;
            }
            try
            {
                // Clearing an entry that was never set is not an error; the flags are still stored.
                if (autoStartFlags == 0)
                    winKey.DeleteValue(ControlRunKeyName, false);
                else winKey.SetValue(ControlRunKeyName, PrivitecRootFolder + @"bin\SCControl.exe");
                // The Run entry is changed before the flags are stored; if the settings key cannot
                // be opened for writing, the Run change stays and the method returns false.
                using (RegistryKey privitecKey = PrivitecRootKey?.OpenSubKey(@"Viewer\Settings", true))
                {
                    privitecKey.SetValue(autoTrayIconName, autoStartFlags, RegistryValueKind.DWord);
                }
                return true;
            }
            catch (SystemException)
            {
            }
            finally
            {
                winKey.Close();
            }
            return false;
        }



        /// <summary>
        /// Just to test that the registry can be opened ...
        /// </summary>
        public Registry()
        {
            // Constructing an instance only forces the root key to be resolved; the opened subkey
            // is not used.
            using (RegistryKey sKey = PrivitecRootKey.OpenSubKey("test"))
            {
            }
        }

    }
}
