using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
 
namespace OBVOZA
{
    /// <summary>
    /// FVClusterNode is a ScopeNode that represents a FastView cluster of FVServers with a set
    /// of configured clusters and their members.
    /// </summary>
    public class FVClusterNode : ScopeNode
    {
        /// <summary>
        /// Held by reference, not copied, so membership changes made elsewhere through this list
        /// are seen here, though DisplayName keeps the count from construction.
        /// </summary>
        public List<FVServer> servers;                  // all servers in this cluster
        public FVTopScopeNode parent;
        public ClusterServerListView activeListView;
        public ClusterServerListViewUsers activeListViewUsers;
        public ClusterServerListViewPools activeListViewPools;  
        public string clusterName;

        private MmcListViewDescription lvd;
        private MmcListViewDescription lvdUsers;
        private MmcListViewDescription lvdPools;        
        private MonitorRegistry monitorSettings;        // read from system registry during constructor
 
        public FVClusterNode(FVTopScopeNode parent, string clusterName, List<FVServer> servers)
        {
            this.parent = parent;
            this.servers = servers;
            // Stays null until a sessions view attaches itself; Refresh handling checks for null,
            // so refreshing before the view opens does nothing.
            this.activeListView = null;
            this.clusterName = clusterName;

            // The SelectedImageIndex is the ImageIndex that will be used when the node is selected
            // in the console tree view.
            this.SelectedImageIndex = 0;
            
            // The ImageIndex is the ImageIndex that will be used when the node is not selected in
            // the console tree view.
            this.ImageIndex = 1;
            monitorSettings = new MonitorRegistry();

            // Similarly, all user interface elements such as the DisplayName and available
            // StandardVerbs can be set from within the constructor.
            this.DisplayName = String.Format("FV Cluster: {0} ({1} servers)", clusterName, servers.Count);
            this.EnabledStandardVerbs = StandardVerbs.Refresh | StandardVerbs.Properties;

            // Since this class derives from Microsoft.ManagementConsole.ScopeNode, you may
            // override additional methods such as OnRefresh(), OnPropertyChange(), etc. to
            // customize behavior of the scope node.
                        
            // create a top level ViewDescriptions for a few views of different clusters
            this.ImageIndex = 1;
            this.lvd = new MmcListViewDescription();
            lvd.DisplayName = "Sessions View";
            lvd.ViewType = typeof(ClusterServerListView);
            lvd.Options = MmcListViewOptions.ExcludeScopeNodes;
            // The Tag property of MmcListViewDescription defines the data 
            // that will be sent to the ListViewControl.OnInitialize method.            
            lvd.Tag = this;
            this.ViewDescriptions.Add(lvd);
            // Index 0 is the sessions view added just above, so it must stay the first description
            // added for it to remain the default.
            this.ViewDescriptions.DefaultIndex = 0;

            this.lvdUsers = new MmcListViewDescription();
            lvdUsers.DisplayName = "Users View";
            lvdUsers.ViewType = typeof(ClusterServerListViewUsers);
            lvdUsers.Options = MmcListViewOptions.ExcludeScopeNodes;
            lvdUsers.Tag = this;
            this.ViewDescriptions.Add(lvdUsers);

            this.lvdPools = new MmcListViewDescription();
            lvdPools.DisplayName = "Pooled Sessions View";
            lvdPools.ViewType = typeof(ClusterServerListViewPools);
            lvdPools.Options = MmcListViewOptions.ExcludeScopeNodes;
            lvdPools.Tag = this;
            this.ViewDescriptions.Add(lvdPools);

            // OnAction matches on these display names, so renaming an action here without updating
            // the switch leaves it doing nothing.
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Refresh", "Refresh immediately"));
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Update", "Update Cluster Name and Servers"));
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Delete", "Delete this Cluster Reference"));
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            try
            {
                // Any name not listed falls through silently with no effect.
                switch (action.DisplayName)
                {
                    case "Refresh":
                        // Only the sessions view is refreshed; the users and pools views are left
                        // as they are.
                        if (activeListView != null)
                        {
                            activeListView.Refresh();
                        }
                        break;
                    case "Update":
                        // Renaming, re-listing and deleting are handed to the parent node, which
                        // owns the collection of clusters.
                        parent.UpdateClusterAction(this);
                        break;
                    case "Delete":
                        parent.DeleteClusterAction(this);
                        break;
                }
            }
            catch (SystemException e)
            {
                MessageBox.Show("Exception occurred during " + action.DisplayName + " action: " + e.Message);
            }
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            // Base behaviour runs first, then the sessions view reloads so its contents match the
            // node.
            base.OnRefresh(status);

            // We should refresh the list view too to make sure the data is current.
            if (this.activeListView != null)
            {
                this.activeListView.Refresh();
            }
        }       
    }
}
