/*
 * Loads every saved server and cluster from the registry when constructed. After that, each add or
 * remove writes the registry and then updates the matching in-memory dictionary. Stand-alone
 * servers sit under numbered subkeys, and a new one takes the lowest free number. Cluster members
 * are numbered from 1 in list order each time a cluster is written. Keys are opened through
 * CreateSubKey, so a missing tree is created on first use with the security object from OBVOZAObj.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace OBVOZA
{
    /// <summary>
    /// The servers and server clusters the snap-in shows, kept in the registry under
    /// HKLM\SOFTWARE\Privitec\OBVOZA: Servers\n and Clusters\name\n, each n holding Address and
    /// Port, and a cluster member also the ServerName its csquery reported.
    /// </summary>
    public class OBVOZAReg
    {
        const string BaseKeyName = @"SOFTWARE\Privitec\OBVOZA";

        /// <summary>
        /// Servers by their registry key name.
        /// </summary>
        public Dictionary<string, FVServer> servers;
        /// <summary>
        /// Cluster member lists keyed by the cluster's stored Name, with members in the order of
        /// their subkey names.
        /// </summary>
        public Dictionary<string, List<FVServer>> clusters;

        public OBVOZAReg()
        {
            servers = new Dictionary<string, FVServer>();
            // Registry key names are case-insensitive, so cluster names are too.
            clusters = new Dictionary<string, List<FVServer>>(StringComparer.OrdinalIgnoreCase);

            using (RegistryKey rk = OpenKey("Servers"))
            {
                // Numeric key names sort as numbers, so key 10 comes after key 9 rather than after
                // key 1.
                foreach (string name in SortedSubKeyNames(rk))
                {
                    using (RegistryKey sk = rk.OpenSubKey(name))
                        servers.Add(name, ReadServer(sk));
                }
            }
            using (RegistryKey rk = OpenKey("Clusters"))
            {
                foreach (string clusterName in rk.GetSubKeyNames())
                {
                    List<FVServer> members = new List<FVServer>();
                    string name = clusterName;
                    using (RegistryKey ck = rk.OpenSubKey(clusterName))
                    {
                        // Mono's registry keeps key names in lower case: the name is kept as written.
                        name = ck.GetValue("Name", clusterName) as string;
                        foreach (string member in SortedSubKeyNames(ck))
                        {
                            using (RegistryKey sk = ck.OpenSubKey(member))
                            {
                                FVServer server = ReadServer(sk);
                                // GetValue gives null when no ServerName value exists, so
                                // clusterServerName may be null.
                                server.clusterServerName = sk.GetValue("ServerName") as string;
                                members.Add(server);
                            }
                        }
                    }
                    clusters.Add(name, members);
                }
            }
        }

        private static RegistryKey OpenKey(string name)
        {
            // CreateSubKey opens the key if it exists and creates it otherwise, so callers never
            // get a null key. ReadWriteSubTree lets them write and delete below it.
            return Registry.LocalMachine.CreateSubKey(BaseKeyName + @"\" + name,
                RegistryKeyPermissionCheck.ReadWriteSubTree, OBVOZAObj.GetRegSecObject());
        }

        private static List<string> SortedSubKeyNames(RegistryKey rk)
        {
            List<string> names = new List<string>(rk.GetSubKeyNames());
            names.Sort(delegate(string a, string b)
            {
                int ia, ib;
                // A mixed pair, such as "2" against "abc", falls back to a case-insensitive
                // ordinal compare.
                if (int.TryParse(a, out ia) && int.TryParse(b, out ib))
                    return ia.CompareTo(ib);
                return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
            });
            return names;
        }

        private static FVServer ReadServer(RegistryKey sk)
        {
            // A missing Port value defaults to 82. The int cast matches the DWord kind that
            // WriteServer stores.
            return new FVServer((string)sk.GetValue("Address"), (int)sk.GetValue("Port", 82));
        }

        private static void WriteServer(RegistryKey parent, string name, FVServer server)
        {
            using (RegistryKey sk = parent.CreateSubKey(name))
            {
                sk.SetValue("Address", server.IPAddress, RegistryValueKind.String);
                sk.SetValue("Port", server.Port, RegistryValueKind.DWord);
                // A null clusterServerName leaves any existing ServerName value in place, because
                // CreateSubKey opens an existing subkey rather than recreating it.
                if (server.clusterServerName != null)
                    sk.SetValue("ServerName", server.clusterServerName, RegistryValueKind.String);
            }
        }

        public void AddServer(FVServer server)
        {
            using (RegistryKey rk = OpenKey("Servers"))
            {
                // Takes the lowest unused number: with keys 1, 2 and 4 saved, the new server gets
                // 3.
                int n = 1;
                while (servers.ContainsKey(n.ToString()))
                    n++;
                WriteServer(rk, n.ToString(), server);
                servers.Add(n.ToString(), server);
            }
        }

        public void RemoveServer(FVServer server)
        {
            // Matches by reference, so only the same FVServer instance is removed. Returning at
            // once keeps the loop from going on over the dictionary after Remove changes it.
            foreach (KeyValuePair<string, FVServer> entry in servers)
            {
                if (entry.Value == server)
                {
                    using (RegistryKey rk = OpenKey("Servers"))
                        rk.DeleteSubKeyTree(entry.Key, false);
                    servers.Remove(entry.Key);
                    return;
                }
            }
        }

        public void AddCluster(string clusterName, List<FVServer> clusterServers)
        {
            using (RegistryKey rk = OpenKey("Clusters"))
            using (RegistryKey ck = rk.CreateSubKey(clusterName))
            {
                // The Name value keeps the name as written, and the loader reads it back in
                // preference to the key name.
                ck.SetValue("Name", clusterName, RegistryValueKind.String);
                for (int i = 0; i < clusterServers.Count; i++)
                    WriteServer(ck, (i + 1).ToString(), clusterServers[i]);
            }
            // Assigning through the indexer replaces an existing entry instead of throwing, as Add
            // would.
            clusters[clusterName] = clusterServers;
        }

        public void RemoveCluster(string clusterName)
        {
            using (RegistryKey rk = OpenKey("Clusters"))
                rk.DeleteSubKeyTree(clusterName, false);
            // DeleteSubKeyTree with false does not throw for an absent key, so an unknown name
            // only changes the dictionary.
            clusters.Remove(clusterName);
        }

        /// <summary>
        /// The first free name of the form Cluster1, Cluster2...
        /// </summary>
        public string GetNextClusterName()
        {
            // Starts at Count + 1 and counts up. With Cluster1 and Cluster2 saved, the result is
            // Cluster3. With only Cluster2 saved, 2 is tried first, found taken, and Cluster3 is
            // returned.
            int n = clusters.Count + 1;
            while (!NewClusterNameOK("Cluster" + n))
                n++;
            return "Cluster" + n;
        }

        public bool NewClusterNameOK(string clusterName)
        {
            // A name that is blank after trimming, or already used in any letter case, is refused,
            // because the dictionary compares ignoring case.
            return clusterName.Trim().Length > 0 && !clusters.ContainsKey(clusterName);
        }

        /// <summary>
        /// Keeps the server name a cluster member reported, for the member with that address.
        /// </summary>
        public void SaveClusterServerName(string clusterName, string ipAddress, string serverName)
        {
            using (RegistryKey rk = OpenKey("Clusters"))
            using (RegistryKey ck = rk.OpenSubKey(clusterName, true))
            {
                // An unknown cluster name changes nothing.
                if (ck == null)
                    return;
                foreach (string name in ck.GetSubKeyNames())
                {
                    using (RegistryKey sk = ck.OpenSubKey(name, true))
                    {
                        // Every member with that exact address is updated, not only the first one.
                        if ((sk.GetValue("Address") as string) == ipAddress)
                            sk.SetValue("ServerName", serverName, RegistryValueKind.String);
                    }
                }
            }
        }
    }
}
