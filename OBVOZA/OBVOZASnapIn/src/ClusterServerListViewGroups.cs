using System;
using System.Xml;
using Microsoft.ManagementConsole;
using System.Windows.Forms;

namespace OBVOZA
{
    /// <summary>
    /// Cluster view of what each member's csquery reply lists below its status (the Users and
    /// Pooled Sessions views): one row per listed user or pool and server, plus a totals row of the
    /// numeric columns. Rows are rebuilt by Refresh and by the 5 s ticker.
    /// </summary>
    public abstract class ClusterServerListViewGroups : ClusterServerListView
    {
        protected abstract string groupHeading { get; }

        /// <summary>
        /// The csquery child elements shown, each named by its "name" attribute.
        /// </summary>
        protected abstract string groupElement { get; }

        /// <summary>
        /// Their attributes shown after the server's status and address: attribute, column title,
        /// and "+" for a count the totals row adds up.
        /// </summary>
        protected abstract string[,] groupColumns { get; }

        private int[] columnTotals;

        protected override void OnInitialize(AsyncStatus status)
        {
            InitBaseTagsAndColumns(status);
            base.Columns[0].Title = groupHeading;
            for (int i = 0; i < groupColumns.GetLength(0); i++)
                base.Columns.Add(new MmcListViewColumn(groupColumns[i, 1], 70));
            CompleteInitandStart();
        }

        public override void Refresh()
        {
            try { mtxView.WaitOne(); }
            catch (System.Threading.AbandonedMutexException) { }
            try
            {
                Rebuild();
            }
            catch (System.Exception se)
            {
                MessageBox.Show("Exception drawing cluster server status...this may be due to a timeout in collecting information:\r\n" + se.ToString(),
                    "Cluster Status Exception");
            }
            finally
            {
                mtxView.ReleaseMutex();
            }
        }

        public override void Sync()
        {
            try { mtxView.WaitOne(); }
            catch (System.Threading.AbandonedMutexException) { }
            try
            {
                Rebuild();
            }
            catch (SystemException)
            {
            }
            finally
            {
                mtxView.ReleaseMutex();
            }
        }

        private void Rebuild()
        {
            int columns = groupColumns.GetLength(0);
            columnTotals = new int[columns];
            SelectionData.BeginUpdates();
            try
            {
                ResultNodes.Clear();
                foreach (FVServer server in servers)
                {
                    server.RefreshClusterInfo(parent);
                    // An offline server lists nothing.
                    XmlDocument doc = server.clusterStatus.Alive ?
                        server.GetHttpXmlDoc("http://" + server.IPAddress + ":" + server.Port + "/csquery", 2000) : null;
                    if (doc == null || doc.DocumentElement == null)
                        continue;
                    foreach (XmlNode group in doc.DocumentElement.SelectNodes(groupElement))
                    {
                        ResultNode rnode = new ResultNode();
                        rnode.ImageIndex = ClusterImageIndex(server);
                        rnode.DisplayName = OBVOZAObj.getAttribute(group, "name");
                        rnode.SubItemDisplayNames.Add(ClusterStatus(server));
                        rnode.SubItemDisplayNames.Add(server.IPAddress);
                        for (int i = 0; i < columns; i++)
                        {
                            string value = OBVOZAObj.getAttribute(group, groupColumns[i, 0]);
                            int n;
                            if (int.TryParse(value, out n))
                                columnTotals[i] += n;
                            rnode.SubItemDisplayNames.Add(value);
                        }
                        ResultNodes.Add(rnode);
                    }
                }
                ResultNode totals = new ResultNode();
                totals.ImageIndex = 5;
                totals.DisplayName = totalsName;
                totals.SubItemDisplayNames.Add("");
                totals.SubItemDisplayNames.Add("");
                for (int i = 0; i < columns; i++)
                    totals.SubItemDisplayNames.Add(groupColumns[i, 2] == "+" ? columnTotals[i].ToString() : "");
                ResultNodes.Add(totals);
            }
            finally
            {
                SelectionData.EndUpdates();
            }
        }
    }
}
