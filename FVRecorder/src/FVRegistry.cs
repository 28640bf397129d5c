/*
 * Reads and writes recorder settings in the registry through the helpers of OBVOZA.FVRegistryBase;
 * each class aims those helpers at its own key by setting BaseKeyName in its constructor.
 * FVRegSettings reads only the recordings folder from the viewer's Settings subkey. FVRegistry
 * keeps named auto-start definitions as subkeys of AutoStartDefs, each holding four string values.
 * It also stores boolean flags as the strings "true" and "false", and string preferences that have
 * defaults.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace FVRecorder
{
	public class FVRegSettings : OBVOZA.FVRegistryBase
	{
		public FVRegSettings()
		{
			BaseKeyName = @"SOFTWARE\Privitec\Viewer";
		}

		/// <summary>
		/// Falls back to the built-in default path when the value is absent, and disposes the
		/// subkey once the value is read.
		/// </summary>
		public String recordingsFolder
		{
			get
			{
				using (RegistryKey key = OpenSubKey("Settings"))
				{
					return (String)key.GetValue("recordingsFolder", @"c:\program files\privitec\viewer\recordings");
				}
			}
		}
	}


    public class FVRegistry : OBVOZA.FVRegistryBase
    {
        public FVRegistry()
        {
            BaseKeyName = @"SOFTWARE\Privitec\FVRecorder";
        }

        /// <summary>
        /// Each subkey name under AutoStartDefs is one auto-start definition, as written by
        /// AddAutoStart.
        /// </summary>
        public String[] AutoStartNames
        {
            get
            {
                RegistryKey key = OpenSubKey("AutoStartDefs");
                return key.GetSubKeyNames();
            }
        }

        public void AddAutoStart(string name, string recordingName, string hostName, string options,string screenTS)
        {
            RegistryKey key = OpenSubKey("AutoStartDefs");
            // Spaces become underscores, so "Morning run" is stored as Morning_run; GetAutoStart
            // and DeleteAutoStart look the name up as given, without this replacement.
            name = name.Replace(' ', '_');
            RegistryKey subkey = OpenSubKey(key, name);
            subkey.SetValue("recordingName", recordingName, RegistryValueKind.String);
            subkey.SetValue("hostName", hostName, RegistryValueKind.String);
            subkey.SetValue("options", options, RegistryValueKind.String);
            subkey.SetValue("screenTS", screenTS, RegistryValueKind.String);
        }

        /// <summary>
        /// Returns false and changes nothing when no subkey has that name; otherwise removes the
        /// subkey and returns true.
        /// </summary>
        public bool DeleteAutoStart(string name)
        {
            RegistryKey key = OpenSubKey("AutoStartDefs");
            RegistryKey subkey = key.OpenSubKey(name);
            if (subkey == null)
                return false;
            key.DeleteSubKey(name);
            return true;
        }

        public bool GetAutoStart(string name, out string recordingName, out string hostName, out string options,out string screenTS)
        {
            RegistryKey key = OpenSubKey("AutoStartDefs");
            RegistryKey subkey = key.OpenSubKey(name);
            // On a miss all four outputs are null and false is returned; on a hit, any value
            // missing from the subkey also comes back as null.
            if (subkey == null)
            {
                recordingName = null;
                hostName = null;
                screenTS = null;
                options = null;
                return false;
            }
            recordingName = (string)subkey.GetValue("recordingName");
            hostName = (string)subkey.GetValue("hostName");
            options = (string)subkey.GetValue("options");
            screenTS = (string)subkey.GetValue("screenTS");
            return true;
        }

        public bool InfoEntryActive
        {
            get
            {
                // Only the exact text "true" reads as true, so a stored "True" reads as false.
                return getStringRegistryValue("InfoEntryActive", "false") == "true";
            }
            set
            {
                setStringRegistryValue("InfoEntryActive", value ? "true" : "false");
            }
        }

        public bool BufferHistoryActive
        {
            get
            {
                // Unlike the other two flags, this one reads as true when nothing is stored.
                return getStringRegistryValue("BufferHistoryActive", "true") == "true";
            }
            set
            {
                setStringRegistryValue("BufferHistoryActive", value ? "true" : "false");
            }
        }

        public bool InfoAutoFocus
        {
            get
            {
                return getStringRegistryValue("InfoAutoFocus", "false") == "true";
            }
            set
            {
                setStringRegistryValue("InfoAutoFocus", value ? "true" : "false");
            }
        }

        public string ActiveHost
        {
            get
            {
                return getStringRegistryValue("ActiveHost", "Host1");
            }
            set
            {
                setStringRegistryValue("ActiveHost", value);
            }
        }

        public string ActiveHostOptions
        {
            get
            {
                // Stored under the value name ActiveOptions rather than the property name.
                return getStringRegistryValue("ActiveOptions", "");
            }
            set
            {
                setStringRegistryValue("ActiveOptions", value);
            }
        }

        public string RecordingNameFilter
        {
            get
            {
                // Reads as "*" when no filter has been stored.
                return getStringRegistryValue("RecNameFilter", "*");
            }
            set
            {
                setStringRegistryValue("RecNameFilter", value);
            }
        }
    }
}
