using System.Windows.Forms;

using Microsoft.ManagementConsole;

namespace OBVOZA
{
    /// <summary>
    /// "Client Settings": the server's browsable settings (connection, list range, refresh and tile
    /// settings) in a property grid; changes are kept with EndChange on Apply and undone on Cancel.
    /// </summary>
    public class ClientPropertyPage : PropertyPage
    {
        public FVServerNode serverNode;
        public FVServer server;

        public ClientPropertyPage(FVServerNode serverNode)
        {
            this.Title = "Client Settings";
            this.serverNode = serverNode;
            this.server = serverNode.server;

            PropertyGrid grid = new PropertyGrid();
            grid.ToolbarVisible = false;
            grid.SelectedObject = server;
            this.Control = grid;
        }

        protected override void OnInitialize()
        {
            server.StartChange();
            base.OnInitialize();
        }

        protected override bool OnApply()
        {
            server.EndChange(false);
            // Later edits on this page are undone by Cancel back to what was applied now.
            server.StartChange();
            return true;
        }

        protected override void OnCancel()
        {
            server.EndChange(true);
            base.OnCancel();
        }
    }
}
