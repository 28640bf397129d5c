/*
 * Resolves Windows account names to SIDs and SIDs back to account names. A static constructor
 * checks once whether the computer belongs to a domain, and connectedToDomain reports the result.
 * FindAccount branches on that flag: it searches Active Directory when a domain is available and
 * binds through the local WinNT provider otherwise. Failed lookups return null when translating a
 * SID to a name, and throw ArgumentException when looking up a name.
 */
using System;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.Text;

public class ADHelper
{
    private const string ADGroupType = "groupType";
    private const string ADObjectSid = "objectsid";
    private const string ADDisplayName = "displayname";

    /// <summary>
    /// Stays null when the static constructor cannot get the computer's domain. It is public and
    /// writable, so assigning it changes which branch FindAccount takes.
    /// </summary>
    public static Domain activeDomain = null;
    public static bool connectedToDomain
    {
        get
        {
            return ADHelper.activeDomain != null;
        }
    }

    static ADHelper()
    {
        try
        {
            // Any exception from the domain lookup is swallowed, so the type still initializes and
            // activeDomain stays null.
            activeDomain = Domain.GetComputerDomain();
        }
        catch (Exception)
        {

        }
    }

    public static string GetNameFromSID(byte[] sidBytes)
    {
        if (sidBytes == null)
            throw new ArgumentException("GetNameFromSID - sid bytes parameter cannot be null");

        // The binary SID is read starting at offset 0 of the array.
        return GetNameFromSID(new SecurityIdentifier(sidBytes, 0));
    }

    public static string GetNameFromSID(SecurityIdentifier sid)
    {
        if (sid == null)
            throw new ArgumentException("GetNameFromSID - sid parameter cannot be null");

        try
        {
            NTAccount account = (NTAccount)sid.Translate(typeof(NTAccount));
            return account.ToString();
        }
        catch (Exception)
        {
            // An unmappable SID, or any other translation failure, yields null rather than an
            // exception.
            return null;
        }
    }

    /// <summary>
    /// Returns the SID of the user or group in either the local domain or a trusted one
    /// </summary>
    public static SecurityIdentifier FindAccount(string accountName, out bool isGroup, out string displayName)
    {
        if (String.IsNullOrEmpty(accountName))
            throw new ArgumentException("FindAccount: accountName cannot be null or empty");

        byte[] sidBytes = null;
        isGroup = false;
        // The account name passed in stays as the display name unless the directory returns one.
        displayName = accountName;

        if (!ADHelper.connectedToDomain)
        {
            // Use direct search with WinNT provider instead
            using (DirectoryEntry obDirEntry = new DirectoryEntry("WinNT://" + accountName.Replace('\\', '/')))
            {
                if (obDirEntry != null)
                {
                    try
                    {
                        // Reading Guid makes the entry bind. For an unknown account, the failure
                        // surfaces here and becomes the not-found ArgumentException below.
                        Guid tmp = obDirEntry.Guid;
                        sidBytes = (byte[])obDirEntry.Properties[ADObjectSid][0];
                        // Only the presence of groupType is tested; its value is not inspected.
                        isGroup = obDirEntry.Properties.Contains(ADGroupType);
                        if (obDirEntry.Properties.Contains(ADDisplayName))
                            displayName = (string)obDirEntry.Properties[ADDisplayName][0];
                    }
                    catch (Exception)
                    {
                        throw new ArgumentException(String.Format("User Account: {0} not found, please check the name.", accountName));
                    }
                }
            }
        }
        else
        {
            // Look up in Active Directory
            using (DirectorySearcher searcher = new DirectorySearcher())
            {
                // Search at the subtree level
                searcher.SearchScope = SearchScope.Subtree;
                // Matches a user or group whose sAMAccountName equals the escaped name, searching
                // from the searcher's default root.
                searcher.Filter = String.Format("(& (| (objectClass=user) (objectClass=group) ) (samaccountname={0}) )", EscapeLdapFilterValue(accountName));
                searcher.PropertiesToLoad.Add(ADHelper.ADGroupType);
                searcher.PropertiesToLoad.Add(ADHelper.ADObjectSid);
                searcher.PropertiesToLoad.Add(ADHelper.ADDisplayName);

                SearchResult result = searcher.FindOne();

                if (result == null)
                {
                    throw new ArgumentException(String.Format("User Account: {0} not found, please check the name.", accountName));
                }
                else
                {
                    sidBytes = (byte[])result.Properties[ADHelper.ADObjectSid][0];
                    isGroup = result.Properties.Contains(ADHelper.ADGroupType);
                    if (result.Properties.Contains(ADHelper.ADDisplayName))
                        displayName = (string)result.Properties[ADHelper.ADDisplayName][0];
                }
            }
        }

        return sidBytes == null ? null : new SecurityIdentifier(sidBytes, 0);
    }

    /// <summary>
    /// Escapes LDAP filter special characters as backslash plus two hex digits. For example, "a*b"
    /// becomes "a\2ab", so the asterisk matches literally instead of acting as a wildcard.
    /// </summary>
    private static string EscapeLdapFilterValue(string value)
    {
        StringBuilder escaped = new StringBuilder(value.Length);
        foreach (char c in value)
        {
            switch (c)
            {
                case '\\': escaped.Append("\\5c"); break;
                case '*': escaped.Append("\\2a"); break;
                case '(': escaped.Append("\\28"); break;
                case ')': escaped.Append("\\29"); break;
                case '\0': escaped.Append("\\00"); break;
                default: escaped.Append(c); break;
            }
        }
        return escaped.ToString();
    }
}
