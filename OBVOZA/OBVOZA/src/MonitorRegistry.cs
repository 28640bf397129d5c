/*
 * Reads and writes monitor settings as values under a key in HKEY_LOCAL_MACHINE. The base class
 * opens that key writable on first use and keeps it. If the key is absent, it creates it with a
 * security object from OBVOZAObj. The derived constructor replaces the key name before any access
 * can happen. Each monitor's accept list is one '|'-separated string stored under the monitor name
 * plus "Accepts". The get, add and delete methods read that string and return it parsed into a
 * dictionary whose values are all true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace OBVOZA
{
    /// <summary>
    /// Gives derived settings classes a cached registry key plus typed get and set helpers over its
    /// values.
    /// </summary>
    public class FVRegistryBase
    {
        /// <summary>
        /// The key is opened once per settings object and cached; each derived class names its own
        /// BaseKeyName.
        /// </summary>
        private RegistryKey s_rk;
        protected string BaseKeyName;

        protected RegistryKey rk
        {
            get
            {
                // BaseKeyName is read only here, on first access, so it must be final before rk is
                // first used; changes made after that have no effect.
                if (s_rk == null)
                {
                    RegistryKey lm = Registry.LocalMachine;
                    s_rk = lm.OpenSubKey(BaseKeyName, true);
                    if (s_rk == null)
                    {
                        RegistrySecurity rs = OBVOZAObj.GetRegSecObject();
                        s_rk = lm.CreateSubKey(BaseKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree, rs);
                    }
                }
                return s_rk;
            }
        }

        public FVRegistryBase()
        {
            // A derived constructor sets its own name after this one runs.
            BaseKeyName = @"SOFTWARE\Privitec";
        }

        /// <summary>
        /// Appends a trailing backslash when one is missing, so "C:\data" becomes "C:\data\" while
        /// "C:\data\" is returned unchanged.
        /// </summary>
        protected string EnsureFolderEnding(string folder)
        {
            if (folder.EndsWith(@"\"))
                return folder;
            else
                return folder + @"\";
        }

        protected RegistryKey OpenSubKey(string name)
        {
            return OpenSubKey(rk, name);
        }

        /// <summary>
        /// Opens the child writable, or creates it with the same security object used for the main
        /// key when it does not exist yet.
        /// </summary>
        protected RegistryKey OpenSubKey(RegistryKey parent, string name)
        {
            RegistryKey sk = parent.OpenSubKey(name, true);
            if (sk == null)
            {
                RegistrySecurity rs = OBVOZAObj.GetRegSecObject();
                sk = parent.CreateSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree, rs);
            }
            return sk;
        }

        public int AdminPort
        {
            get { return getIntRegistryValue("AdminPort", 82); }
            set { setIntRegistryValue("AdminPort", value); }
        }
        public string FVServer
        {
            get { return getStringRegistryValue("FVServer", "localhost"); }
            set { setStringRegistryValue("FVServer", value); }
        }

    #region funciones auxiliares

        protected void setStringRegistryValue(string Key, string Value)
        {
            rk.SetValue(Key, Value, RegistryValueKind.String);
        }

        protected void setIntRegistryValue(string Key, int Value)
        {
            rk.SetValue(Key, Value, RegistryValueKind.DWord);
        }

        protected string getStringRegistryValue(string Key, string defaultValue)
        {
            try
            {
                // GetValue returns the default when the value is missing; a value of another kind
                // fails the cast, and the catch rethrows it as a plain Exception carrying only the
                // message.
                return (string)rk.GetValue(Key, defaultValue);
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        protected int getIntRegistryValue(string Key, int defaultValue)
        {
            try 
            {
                // Unboxing to int works for DWord values as written by setIntRegistryValue; any
                // other kind throws and is rethrown as a plain Exception.
                return (int)rk.GetValue(Key, defaultValue);
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }

    #endregion
    }
    public class MonitorRegistry : FVRegistryBase, IMonitorSettings
    {
        
        public string MonitorStartName
        {
            // Returns null when the value has never been set.
            get { return getStringRegistryValue("MonitorStartName", null); }
            set { setStringRegistryValue("MonitorStartName", value); }
        }

        //
        // MonitorRegistry
        //

        public MonitorRegistry()
        {
            // This runs after the base constructor, so for this class the base name ends in
            // FVMonitor.
            BaseKeyName = @"SOFTWARE\Privitec\FVMonitor";
        }

        //
        // GetAcceptAllList
        //

        public Dictionary<string, bool> GetAcceptAllList(string monitorName)
        {
            string ateneas = getStringRegistryValue(monitorName + "Accepts", "");
            return ParseAcceptAllString(ateneas);
        }

        private Dictionary<string, bool> ParseAcceptAllString(string accepts)
        {
            Dictionary<string, bool> atenea = new Dictionary<string, bool>();
            if (accepts == null || accepts == "")
                return atenea;

            // Each entry becomes a key, so a stored string with a repeated entry such as "a|a"
            // makes Add throw ArgumentException.
            foreach (string ate in accepts.Split('|'))
                atenea.Add(ate, true);

            return atenea;
        }

        //
        // AddAcceptAll
        //

        public Dictionary<string, bool> AddAcceptAll(string monitorName, string accept)
        {
            // Wrapping both sides in '|' matches whole entries only: with "ab|cd" stored, adding
            // "b" finds no match and yields "ab|cd|b". The registry is written only when an entry
            // is appended.
            string accepts = getStringRegistryValue(monitorName + "Accepts", "");

            // Patch para evitar que se repita la atenea
            if ( ! ("|"+accepts+"|").Contains("|"+accept+"|"))
            {
                if (accepts == "")
                    accepts = accept;
                else
                    accepts += "|" + accept;

                setStringRegistryValue(monitorName + "Accepts", accepts);
            }

            return ParseAcceptAllString(accepts);
        }

        //
        // DeleteAcceptAll
        //

        public Dictionary<string, bool> DeleteAcceptAll(string monitorName, string delAccept)
        {
            StringBuilder sb = new StringBuilder();
            string accepts = getStringRegistryValue(monitorName + "Accepts", "");

            // firstToAdd puts separators only between kept entries, so deleting "b" from "a|b|c"
            // gives "a|c", and deleting the only entry gives an empty string.
            bool firstToAdd = false;
            foreach (string accept in accepts.Split('|'))
            {
                // Every entry equal to delAccept is dropped, not only the first one.
                if (accept != delAccept)
                {
                    if (firstToAdd)
                        sb.Append("|");
                    else
                        firstToAdd = true;

                    sb.Append(accept);
                }
            }

            // The rebuilt string is written back even when delAccept was not in the list.
            string accptStr = sb.ToString();

            if (accptStr == null)
                setStringRegistryValue(monitorName + "Accepts", "");
            else
                setStringRegistryValue(monitorName + "Accepts", accptStr);

            return ParseAcceptAllString(accptStr);
        }
    }
}
