/*
 * Scope tree node for one server, labelled with the server's address. It offers a details list, a
 * tiles form and a session search view, each tagged with this node so the view can reach the node
 * and its server. Actions from the pane open a session monitor, refresh the view that is showing,
 * or ask the parent node to delete this node. Property pages are built from the server's
 * configuration document.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

namespace OBVOZA
{
    public class FVServerNode : ScopeNode
    {
        public enum FVServerViewEnum { none, Details, Tiles, Search };

        public FVServer server;
        private FVTopScopeNode parent;
        private MmcListViewDescription lvd;
        private FormViewDescription qlfvd;
        private FormViewDescription ssfvd;
        private MmcListViewDescription ssvd;

        /// <summary>
        /// Set by the session views themselves; RefreshActiveServerView only refreshes one whose
        /// Visible is true.
        /// </summary>
        public SessionListView activeListView;
        public SessionQListView activeQListView;
        public SessionSearchView activeSListView;
        
        /// <summary>
        /// Settings handed to each session monitor that this node opens.
        /// </summary>
        private MonitorRegistry monitorSettings;

        public FVServerNode(FVTopScopeNode parent, FVServer server)
        {
            this.parent = parent;
            this.server = server;
            activeListView = null;
            SelectedImageIndex = 0;
            ImageIndex = 1;
            monitorSettings = new MonitorRegistry();

            DisplayName = "FV Server @ " + server.IPAddress;
            EnabledStandardVerbs = StandardVerbs.Refresh | StandardVerbs.Properties;
            lvd = new MmcListViewDescription();
            lvd.DisplayName = "Details View";
            lvd.ViewType = typeof(SessionListView);
            lvd.Options = MmcListViewOptions.ExcludeScopeNodes;
            lvd.Tag = this;
            this.ViewDescriptions.Add(lvd);
            // The details list opens first, since it was added at index 0.
            ViewDescriptions.DefaultIndex = 0;
            qlfvd = new FormViewDescription();
            qlfvd.DisplayName = "Tiles View";
            qlfvd.ViewType = typeof(SessionQListView);
            qlfvd.ControlType = typeof(QListViewer);
            qlfvd.Tag = this;
            this.ViewDescriptions.Add(qlfvd);

            ssvd = new MmcListViewDescription();
            ssvd.DisplayName = "Session Search";
            ssvd.ViewType = typeof(SessionSearchView);
            ssvd.Options = MmcListViewOptions.ExcludeScopeNodes;
            ssvd.Tag = this;
            this.ViewDescriptions.Add(ssvd);

            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Refresh", "refresh", -1, "Refresh"));
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Start a Monitor", "Displays a session monitor for live interactive testing."));
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Hold", "Puts the server on Hold to Stop New Sessions"));
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Release", "If the server is on Hold, will release the server"));
            this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Delete", "Deletes the server reference from the active list"));
        }

        protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
        {
            try
            {
                switch (action.DisplayName)
                {
                    case "Search":
                        break;
                    case "Start a Monitor":
                        {
                            // The server is cast to FVTermServer; if the cast fails, the exception
                            // is caught below and shown in a message box.
                            SessionMonitor sm = new SessionMonitor((FVTermServer)this.server, (IMonitorSettings)monitorSettings);
                            sm.Show();
                            sm.Focus();
                        }
                        break;
                    case "Refresh":
                        RefreshActiveServerView();
                        break;
                    case "Delete":
                        // The parent node removes this node from its server list.
                        parent.DeleteServer(this);
                        break;
                }
            }
            catch (SystemException se)
            {
                MessageBox.Show("Exception occurred during " + action.DisplayName + " action: " + se.Message);
            }
        }

        /// <summary>
        /// Refreshes only one view: the details list if it is showing, or else the tiles view.
        /// </summary>
        public void RefreshActiveServerView()
        {
            if (activeListView != null && activeListView.Visible)
                activeListView.Refresh();
            else
                if (activeQListView != null && activeQListView.Visible)
                    activeQListView.Refresh();
        }

        /// <summary>
        /// No pages appear if the configuration document can't be fetched; the admin page is added
        /// only when the server says its configuration is available.
        /// </summary>
        protected override void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
            XmlDocument configTree = this.server.RefreshConfigDoc();
            if (configTree == null)
                return;
            ClientPropertyPage pptp = new ClientPropertyPage(this);
            propertyPageCollection.Add(pptp);
            if (server.ServerConfigAvailable == true)
            {
                propertyPageCollection.Add(new AdminPropertyPage(this, configTree));
            }
        }

        protected override void OnRefresh(AsyncStatus status)
        {
            base.OnRefresh(status);
            RefreshActiveServerView();
        }
    }
}
