/*
 * Caches per-user records in one static dictionary shared by the whole process, keyed by host name
 * and user name. AddUserInfo stores or replaces a record under the key built from its own names,
 * GetUserInfo returns that record or null, and CleanUser drops it. All three take the same lock,
 * so two threads never touch the dictionary at once. A record's fields are set only in its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections.ObjectModel;

public class WinUserInfo
{
    private static Dictionary<string, WinUserInfo> userInfo = new Dictionary<string, WinUserInfo>();
    private static Object locker = new Object();

    /// <summary>
    /// Example: host "a_b" with user "c" gives "3:a_b_c", while host "a" with user "b_c" gives
    /// "1:a_b_c"; a null host gives "0:_" followed by the user name.
    /// </summary>
    internal static string GetKey(string hostName, string userName)
    {
        // Keys prefix the host name with its length before joining the two names with "_", so an
        // underscore inside a name cannot make two different pairs share a key.
        return (hostName ?? "").Length + ":" + hostName + "_" + userName;
    }

    public static void CleanUser(string hostName, string userName)
    {
        string key = GetKey(hostName, userName);
        lock (locker)
        {
            if (userInfo.ContainsKey(key))
                userInfo.Remove(key);
        }
    }

    public static void AddUserInfo(WinUserInfo info)
    {
        lock (locker)
        {
            // Assigning through the indexer replaces an existing entry with the same key instead
            // of throwing as Add would.
            userInfo[info.key] = info;
        }
    }

    public static WinUserInfo GetUserInfo(string hostName, string userName)
    {
        WinUserInfo info = null;
        lock (locker)
        {
            userInfo.TryGetValue(GetKey(hostName, userName), out info);
        }
        return info;
    }

    private string m_hostName;
    private string m_userName;
    private List<string> m_folders;
    private bool m_isAdmin;
    private bool m_isAuthor;
    private string m_secToken;
    private string m_sessionKey;

    internal string key
    {
        get
        {
            return GetKey(hostName, userName);
        }
    }

    public string hostName
    {
        get
        {
            return m_hostName;
        }
    }

    public string userName
    {
        get
        {
            return m_userName;
        }
    }

    public ReadOnlyCollection<string> folders
    {
        get
        {
            // The constructor keeps the caller's list itself, so later changes to that list show
            // through this read-only view; folders must not be null for this getter to work.
            return m_folders.AsReadOnly();
        }
    }

    public bool IsAdmin
    {
        get
        {
            return m_isAdmin;
        }
    }

    public bool IsAuthor
    {
        get
        {
            return m_isAuthor;
        }
    }

    public string secToken
    {
        get
        {
            return m_secToken;
        }
    }
    public string sessionKey
    {
        get
        {
            return m_sessionKey;
        }
    }

    public WinUserInfo(string hostName, string userName, bool IsAdmin, string secToken, bool IsAuthor, string sessionKey, List<string> folders)
    {
        m_hostName = hostName;
        m_userName = userName;
        m_isAdmin = IsAdmin;
        m_secToken = secToken;
        m_isAuthor = IsAuthor;
        m_sessionKey = sessionKey;
        m_folders = folders;
    }
}
