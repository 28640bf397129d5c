/*
 * Shows one result row per server of the parent cluster node, with the server's hold state,
 * address and session counts, and a totals row that always sorts last. OnInitialize builds the
 * columns and then calls CompleteInitandStart, which fills the rows with Refresh and only then
 * starts a background thread. Every five seconds that thread calls Sync, which updates the cells
 * of the rows Refresh created, finding each row by its address cell. Refresh and Sync share the
 * running totals fields and the result nodes, so both run under one mutex. Selected rows are
 * mapped back to servers by name, so the hold and release actions can act on them.
 */
using System;
using System.Collections.Generic;
using Microsoft.ManagementConsole;
using System.Threading;
using System.Windows.Forms;

namespace OBVOZA
{
    public class ClusterServerListView : MmcListView, IResultNodeComparer, System.Collections.IComparer
    {
        /// <summary>
        /// Cluster node taken from the view description's tag; it supplies the server list and is
        /// passed to each server's RefreshClusterInfo.
        /// </summary>
        public FVClusterNode parent;
        /// <summary>
        /// Same list object as the parent node's servers, not a copy, so servers it adds or removes
        /// show up on the next Refresh.
        /// </summary>
        public List<FVServer> servers;
        /// <summary>
        /// Rebuilt from the selected rows on each selection change; the hold and release actions
        /// apply to these servers.
        /// </summary>
        public List<FVServer> selectedServers;
        /// <summary>
        /// Runs Ticker; OnHide sets it to null, and OnShow starts a new one only when it is null.
        /// </summary>
        protected Thread tickerThread;
        protected ThreadStart ts;
        /// <summary>
        /// Held by Refresh and Sync so the UI thread and the ticker thread never rebuild or update
        /// rows at the same time.
        /// </summary>
        protected Mutex mtxView;

        /// <summary>
        /// Total of the server most recently passed to AddServerToTotals, not a running sum; it is
        /// read right after that call to fill the row's Total cell.
        /// </summary>
        protected int serverTotal;
        protected int activeTotal;
        protected int freeTotal;
        protected int loanedTotal;
        protected int clusterReservedTotal;
        protected int clusterFreeTotal;
        protected int clusterActiveTotal;
        protected int allClusterTotal;
        /// <summary>
        /// Index into a row's SubItemDisplayNames used by Compare; -1 sorts by display name, and
        /// the default 0 is the status sub-item.
        /// </summary>
        private int ActiveSortIndex;

        public ClusterServerListView()
        {
            // Created unowned, so the first WaitOne in Refresh or Sync gets it at once.
            this.mtxView = new Mutex(false);
        }

        /// <summary>
        /// Builds the three leading columns: Name (the display name), a 40-wide status column
        /// headed "Active" (sub-item 0) and Address (sub-item 1); other views can call this and
        /// then add their own columns.
        /// </summary>
        protected void InitBaseTagsAndColumns(AsyncStatus status)
        {
            base.OnInitialize(status);
            parent = (FVClusterNode)this.ViewDescriptionTag;
            if (parent != null)
            {
                servers = parent.servers;
            }
            selectedServers = new List<FVServer>();
            // Registers this view on the cluster node so the node can reach the view that is open.
            parent.activeListView = this;
            // Draw our headings
            base.Columns[0].Title = "Name";
            base.Columns[0].SetWidth(200);
            base.Columns.Add(new MmcListViewColumn("Active", 40));
            base.Columns.Add(new MmcListViewColumn("Address", 80));
        }

        protected override void OnInitialize(AsyncStatus status)
        {
            InitBaseTagsAndColumns(status);
            // Second "Active" header: this one holds the active session count (sub-item 2), not
            // the status.
            base.Columns.Add(new MmcListViewColumn("Active", 60));
            base.Columns.Add(new MmcListViewColumn("Available", 70));
            base.Columns.Add(new MmcListViewColumn("Loaned", 70));
            base.Columns.Add(new MmcListViewColumn("Cluster Reserved", 70));
            base.Columns.Add(new MmcListViewColumn("Cluster Available", 70));
            base.Columns.Add(new MmcListViewColumn("Cluster Active", 70));
            base.Columns.Add(new MmcListViewColumn("Total", 70));
            CompleteInitandStart();
        }

        /// <summary>
        /// Refresh has to run before StartTicker, because Sync only updates rows that already exist
        /// and never adds them.
        /// </summary>
        protected void CompleteInitandStart()
        {
            Mode = MmcListViewMode.Report;
            SelectionData.EnabledStandardVerbs = StandardVerbs.Refresh;
            // Makes MMC sort rows through this class's Compare methods.
            Sorter = this;
            this.Refresh();
            StartTicker();
        }

        protected void StartTicker()
        {
            ts = new ThreadStart(Ticker);
            tickerThread = new Thread(ts);
            tickerThread.Start();
        }

        #region Object and Menu Actions

        /// <summary>
        /// With rows selected, the actions pane is rebuilt with the hold and release actions, and
        /// the multi-select flag is set when more than one row is selected.
        /// </summary>
        protected override void OnSelectionChanged(SyncStatus status)
        {
            if (SelectedNodes.Count == 0)
            {
                SelectionData.Clear();
                selectedServers.Clear();
            }
            else
            {
                GetSelectedServers();
                SelectionData.Update("n.a", (SelectedNodes.Count > 1), null, null);
                SelectionData.ActionsPaneItems.Clear();
                SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Hold Selected", "Will set the selected servers in new-session HOLD mode"));
                SelectionData.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Release Selected", "Will release the selected servers from HOLD mode."));
            }
        }

        /// <summary>
        /// Each selected row is matched to the first server whose clusterServerName equals its
        /// display name; the totals row matches no server and so is left out.
        /// </summary>
        protected void GetSelectedServers()
        {
            selectedServers.Clear();
            foreach (ResultNode rnode in SelectedNodes)
            {
                // convert to a server
                foreach (FVServer server in servers)
                {
                    if (server.clusterServerName == rnode.DisplayName)
                    {
                        selectedServers.Add(server);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Hold and release are applied to each selected server, then the whole view is rebuilt;
        /// menuok makes an unknown action show its message once rather than once per server.
        /// </summary>
        protected override void OnSelectionAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            bool menuok = false;
            try
            {
                foreach (FVServer server in selectedServers)
                {
                    switch (action.DisplayName)
                    {
                        case "Hold Selected":
                            server.SetServerHoldStatus(true);
                            break;
                        case "Release Selected":
                            server.SetServerHoldStatus(false);
                            break;
                        default:
                            if (!menuok)
                            {
                                MessageBox.Show("No action defined yet for " + action.DisplayName);
                                menuok = true;
                            }
                            break;
                    }
                }
                Refresh();
            }
            catch (System.SystemException se)
            {
                MessageBox.Show("Exception during execution of " + action.DisplayName + ": " + se.ToString());
            }
        }
        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            base.OnAction(action, status);
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            base.OnRefresh(status);
            Refresh();
        }
        #endregion

        #region Result drawing and updates

        /// <summary>
        /// Held means the server is alive but reports a status other than "Active"; an offline
        /// server or one with no status is not counted as held.
        /// </summary>
        protected bool serverIsHeld(FVServer server)
        {
            return (server.clusterStatus != null && server.clusterStatus.Alive == true && server.clusterStatus.serverStatus != "Active");
        }
        /// <summary>
        /// Status text for sub-item 0: an offline server is "Offline" whatever its status string
        /// says.
        /// </summary>
        protected string ClusterStatus(FVServer server)
        {
            if (server.clusterStatus.Alive == false)
                return "Offline";
            else
                if (server.clusterStatus.serverStatus == "Active")
                    return "Active";
                else
                    return "On Hold";
        }
        /// <summary>
        /// Indexes into the snap-in's SmallImages list: 4 the red ball for offline, 3 the green
        /// ball for active, 6 the yellow ball for on hold.
        /// </summary>
        protected int ClusterImageIndex(FVServer server)
        {
            if (server.clusterStatus.Alive == false)
                return 4;
            else
                if (server.clusterStatus.serverStatus == "Active")
                    return 3;
                else
                    return 6;
        }
        /// <summary>
        /// Writes the cell only when its text differs, so unchanged cells are not reassigned.
        /// </summary>
        protected void UpdateCell(ResultNode node, int index, string value)
        {
            if (node.SubItemDisplayNames[index] != value)
                node.SubItemDisplayNames[index] = value;
        }
        /// <summary>
        /// Virtual so another view can use a different label; Compare and SyncTotalsNode find the
        /// totals row by this text.
        /// </summary>
        protected virtual string totalsName {get{return "Totals for Cluster Sessions";}}
        protected void StartTotals()
        {
            activeTotal = freeTotal = loanedTotal = clusterReservedTotal = clusterFreeTotal = clusterActiveTotal =
    allClusterTotal = 0;
        }
        /// <summary>
        /// Adds one server to the running totals and sets serverTotal; a held server adds 0 to the
        /// free, cluster reserved and cluster free totals. Example: 3 active, 5 free, 2 cluster
        /// free and 1 cluster active give serverTotal 11, or 4 when held; loaned and cluster
        /// reserved sessions never count toward it.
        /// </summary>
        protected virtual bool AddServerToTotals(FVServer server)
        {
            bool svrHeld = serverIsHeld(server);
            activeTotal += server.clusterStatus.ActiveSessions;
            freeTotal += (svrHeld) ? 0 : server.clusterStatus.FreeSessions;
            loanedTotal += server.clusterStatus.LoanedSessions;
            clusterReservedTotal += (svrHeld) ? 0: server.clusterStatus.ClusterReservedSessions;
            clusterFreeTotal += (svrHeld) ? 0 : server.clusterStatus.ClusterFreeSessions;
            clusterActiveTotal += server.clusterStatus.ClusterActiveSessions;
            serverTotal = server.clusterStatus.ActiveSessions +
                ((svrHeld) ? 0 : server.clusterStatus.FreeSessions) +
                ((svrHeld) ? 0 : server.clusterStatus.ClusterFreeSessions) +
                server.clusterStatus.ClusterActiveSessions;
            allClusterTotal += serverTotal;
            return svrHeld;
        }

        /// <summary>
        /// Clears and rebuilds every row from the servers' cluster info, with the totals row last.
        /// An AbandonedMutexException from WaitOne still leaves the mutex owned, so the code goes
        /// on and releases it in finally.
        /// </summary>
        public virtual void Refresh()
        {
            try { mtxView.WaitOne(); }
            catch (AbandonedMutexException) { }
            try
            {
                StartTotals();
                SelectionData.BeginUpdates();
                ResultNodes.Clear();
                foreach (FVServer server in servers)
                {
                    ResultNode rnode = new ResultNode();
                    // The server's cluster info is refreshed before the image, the totals and the
                    // cells read it.
                    server.RefreshClusterInfo(parent);
                    rnode.ImageIndex = ClusterImageIndex(server); 
                    bool svrHeld = AddServerToTotals(server);
                    // The name is set only once, from the reported cluster name or "NONE"; later
                    // refreshes keep it.
                    if (server.clusterServerName == null)
                        server.clusterServerName = (server.clusterStatus == null ||
                            server.clusterStatus.Name == null) ? "NONE" : server.clusterStatus.Name;

                    rnode.DisplayName = server.clusterServerName;
                    rnode.SubItemDisplayNames.Add(ClusterStatus(server));
                    rnode.SubItemDisplayNames.Add(server.IPAddress);
                    rnode.SubItemDisplayNames.Add(server.clusterStatus.ActiveSessions.ToString());
                    // A held server's free count is shown in brackets, for example "[5]", marking
                    // that it was left out of the totals.
                    rnode.SubItemDisplayNames.Add(string.Format("{0}{1}{2}",
                        (svrHeld) ? "[" : "",
                        server.clusterStatus.FreeSessions.ToString(),
                        (svrHeld) ? "]" : ""));
                    rnode.SubItemDisplayNames.Add(server.clusterStatus.LoanedSessions.ToString());
                    rnode.SubItemDisplayNames.Add(server.clusterStatus.ClusterReservedSessions.ToString());
                    rnode.SubItemDisplayNames.Add(server.clusterStatus.ClusterFreeSessions.ToString());
                    rnode.SubItemDisplayNames.Add(server.clusterStatus.ClusterActiveSessions.ToString());
                    rnode.SubItemDisplayNames.Add(serverTotal.ToString());
                    ResultNodes.Add(rnode);
                }
                this.AddTotalsNode();
            }
            catch (System.Exception se)
            {
                MessageBox.Show("Exception drawing cluster server status...this may be due to a timeout in collecting information:\r\n" + se.ToString(),
                    "Cluster Status Exception");
            }
            finally
            {
                SelectionData.EndUpdates();
                mtxView.ReleaseMutex();
            }
        }
        /// <summary>
        /// The totals row leaves the status, address and cluster reserved cells blank, so the nine
        /// sub-items still line up with the columns.
        /// </summary>
        protected void AddTotalsNode()
        {
            ResultNode rnode = new ResultNode();
            rnode.ImageIndex = 5;
            rnode.DisplayName = totalsName;
            rnode.SubItemDisplayNames.Add("");
            rnode.SubItemDisplayNames.Add("");
            rnode.SubItemDisplayNames.Add(activeTotal.ToString());
            rnode.SubItemDisplayNames.Add(freeTotal.ToString());
            rnode.SubItemDisplayNames.Add(loanedTotal.ToString());
            rnode.SubItemDisplayNames.Add("");
            rnode.SubItemDisplayNames.Add(clusterFreeTotal.ToString());
            rnode.SubItemDisplayNames.Add(clusterActiveTotal.ToString());
            rnode.SubItemDisplayNames.Add(allClusterTotal.ToString());
            ResultNodes.Add(rnode);
        }
        /// <summary>
        /// Sync updates the cluster server status data of the rows already shown, matching
        /// each server by its address, and then updates the totals row.
        /// </summary>
        public virtual void Sync()
        {
            // Runs every five seconds on the ticker thread. It updates rows in place rather than
            // rebuilding them, so the list and its selection stay as they are. A server whose
            // address matches no row is skipped and left out of the totals, and exceptions are
            // dropped so the thread keeps running.
            int num = 0;

            try { mtxView.WaitOne(); }
            catch (AbandonedMutexException) { }
            SelectionData.BeginUpdates();

            try
            {
                StartTotals();
                foreach (FVServer server in servers)
                {
                    server.RefreshClusterInfo(parent);
                    num = 0;
                    for (; num < ResultNodes.Count; num++)
                        if (ResultNodes[num].SubItemDisplayNames[1] == server.IPAddress)
                            break;
                    if (num < ResultNodes.Count)
                    {
                        bool svrHeld = AddServerToTotals(server);
                        ResultNode rn = ResultNodes[num];
                        rn.ImageIndex = ClusterImageIndex(server); 
                        if (rn.DisplayName != server.clusterServerName)
                        {
                            rn.DisplayName = server.clusterServerName;
                        }
                        UpdateCell(rn, 0, ClusterStatus(server));
                        UpdateCell(rn, 2, server.clusterStatus.ActiveSessions.ToString());
                        
                        UpdateCell(rn, 3,
                            string.Format("{0}{1}{2}",
                            (svrHeld) ? "[" : "",
                            server.clusterStatus.FreeSessions.ToString(),
                            (svrHeld) ? "]" : ""));

                        UpdateCell(rn, 4, server.clusterStatus.LoanedSessions.ToString());
                        // While held, the cluster reserved and cluster available cells show "[]"
                        // rather than a number.
                        UpdateCell(rn, 5, (svrHeld) ? "[]" :
                            server.clusterStatus.ClusterReservedSessions.ToString());
                        UpdateCell(rn, 6, (svrHeld) ? "[]" :
                            server.clusterStatus.ClusterFreeSessions.ToString());
                        UpdateCell(rn, 7, server.clusterStatus.ClusterActiveSessions.ToString());
                        UpdateCell(rn, 8, serverTotal.ToString());
                    }
                }
                this.SyncTotalsNode();
            }
            catch (SystemException)
            {
            }
            finally
            {
                SelectionData.EndUpdates();
                mtxView.ReleaseMutex();
            }
        }
        /// <summary>
        /// Finds the totals row by its display name, then rewrites its count cells from the totals
        /// gathered by Sync.
        /// </summary>
        protected void SyncTotalsNode()
        {
            int num = 0;

            for (; num < ResultNodes.Count; num++)
                if (ResultNodes[num].DisplayName == totalsName)
                    break;

            ResultNode rn = ResultNodes[num];
            UpdateCell(rn, 2, activeTotal.ToString());
            UpdateCell(rn, 3, freeTotal.ToString());
            UpdateCell(rn, 4, loanedTotal.ToString());
            UpdateCell(rn, 5, "");
            UpdateCell(rn, 6, clusterFreeTotal.ToString());
            UpdateCell(rn, 7, clusterActiveTotal.ToString());
            UpdateCell(rn, 8, allClusterTotal.ToString());
        }

        #endregion

        /// <summary>
        /// Ends the ticker thread while the view is hidden, so it stops calling Sync in the
        /// background.
        /// </summary>
        protected override void OnHide()
        {
            if (tickerThread != null)
            {
                tickerThread.Abort();
                tickerThread = null;
            }
            base.OnHide();
        }
        /// <summary>
        /// Rebuilds the rows before restarting the ticker, in the same order as
        /// CompleteInitandStart.
        /// </summary>
        protected override void OnShow()
        {
            Refresh();
            if (tickerThread == null)
                StartTicker();
            base.OnShow();
        }

        /// <summary>
        /// Waits five seconds before each Sync, so the first update comes five seconds after the
        /// thread starts.
        /// </summary>
        private void Ticker()
        {
            while (true)
            {
                Thread.Sleep(5000);
                Sync();
            }
        }
        /// <summary>
        /// Maps a column number to a sub-item index: column 0 (Name) gives -1, and column 2
        /// (Address) gives sub-item 1.
        /// </summary>
        public void SetColumnIndex(int index)
        {
            ActiveSortIndex = index - 1;
        }

        #region IResultNodeComparer Members

        /// <summary>
        /// Non-generic form for System.Collections.IComparer: if either item is not a ResultNode
        /// the pair counts as equal, otherwise the ResultNode overload decides.
        /// </summary>
        public int Compare(object x, object y)
        {
            ResultNode node1 = x as ResultNode;
            ResultNode node2 = y as ResultNode;

            if (node1 == null || node2 == null)
            {
                return 0;
            }

            return Compare(node1, node2);
        }

        #endregion

        /// <summary>
        /// Rows with the same name count as equal, and the totals row sorts after every other row.
        /// The rest compare the chosen cell as text, so "10" sorts before "9".
        /// </summary>
        public int Compare(ResultNode nodeX, ResultNode nodeY)
        {
            if (nodeX.DisplayName == nodeY.DisplayName)
                return 0;
            if(nodeX.DisplayName == totalsName)
                return 1;
            if(nodeY.DisplayName == totalsName)
                return -1;

            if (ActiveSortIndex == -1)
                return nodeX.DisplayName.CompareTo(nodeY.DisplayName);
            return nodeX.SubItemDisplayNames[ActiveSortIndex].CompareTo(nodeY.SubItemDisplayNames[ActiveSortIndex]);
        }
    }
}
