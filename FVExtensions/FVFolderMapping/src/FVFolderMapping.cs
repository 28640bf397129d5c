/*
 * Keeps one shared mapping object per host and user pair, built on first request and reused
 * afterwards. Each gives that user's folder path, a display title and a reserved-folder table, the
 * path and table filled lazily on first read unless set earlier.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace FVExtensions
{
    public class FVFolderMapping
    {
        /// <summary>
        /// Cache of every mapping handed out, keyed by GetMapKey; entries are never removed.
        /// </summary>
        static Dictionary<string, FVFolderMapping> maps = new Dictionary<string, FVFolderMapping>();

        // Share that holds the default user folders: the WebFoldersRoot setting, else the file server.
        static string foldersRoot = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Privitec\Viewer\Settings", "WebFoldersRoot", null) as string ?? @"\\10.1.10.13\webfolders\";

        private string m_folder;
        private Dictionary<string, string> m_reservedFolders;

        #region Static Methods
        /// <summary>
        /// The length prefix keeps keys distinct when names contain underscores: host "a_b" with
        /// user "c" gives "3:a_b_c", while host "a" with user "b_c" gives "1:a_b_c". A null host
        /// counts as length 0.
        /// </summary>
        static string GetMapKey(string hostName, string userID)
        {
            // For example, host "web01" and user "bob" give the key "5:web01_bob".
            return (hostName ?? "").Length + ":" + hostName + "_" + userID;
        }

        public static FVFolderMapping MapUserToFolder(string hostName, string userID)
        {
            FVFolderMapping map = null;
            string key = GetMapKey(hostName, userID);

            // Dictionary is not thread-safe, and the lookup and Add must happen together, or two
            // threads could both miss and the second Add would throw on the duplicate key.
            lock (maps)
            {
                if(!maps.TryGetValue(key, out map))
                {
                    map = new FVFolderMapping(hostName, userID);
                    maps.Add(key, map);
                }
            }
            return map;
        }
        #endregion

        #region Public Properies
        public string folder
        {
            get
            {
                // No separator is added between root and user ID; assigning null makes the next
                // read rebuild the path.
                if (m_folder == null) m_folder = foldersRoot + userID;
                return m_folder;
            }
            set
            {
                m_folder = value;
            }
        }

        public string folderTitle
        {
            get
            {
                return "Web Folder for " + userID;
            }
        }

        public Dictionary<string, string> reservedFolders
        {
            get
            {
                // Assigning null restores this one-entry default on the next read.
                if (m_reservedFolders == null)
                {
                    m_reservedFolders = new Dictionary<string, string>()
                    {
                        { "system","R" }
                    };
                }
                return m_reservedFolders;
            }
            set
            {
                m_reservedFolders = value;
            }
        }

        public string userID { get; set; }
        public string hostName { get; set; }
        #endregion

        public FVFolderMapping(string hostName, string userID)
        {
            this.hostName = hostName;
            this.userID = userID;
        }
    }
}
