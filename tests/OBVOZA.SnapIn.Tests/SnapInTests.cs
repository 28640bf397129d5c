/*
 * Builds a fresh snap-in and console host for each test and drives them as a console would: it
 * shows views of a server or cluster node, selects result rows, runs their actions and applies
 * property pages. Registry changes are checked by reading the registry again through a new
 * OBVOZAReg. Session changes are checked by asking the shared service fixture or by refreshing the
 * view. Tests that add clusters, hold a server or change the admin config undo it in finally
 * blocks, because the registry and the service outlive each test. A timer closes the modal boxes a
 * click opens and records their captions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Microsoft.ManagementConsole;
using Xunit;
using MmcAction = Microsoft.ManagementConsole.Action;

namespace OBVOZA.SnapIn.Tests
{
    /// <summary>
    /// The OBVOZA snap-in as the MMC stand-in runs it (ConsoleHost: views, actions, verbs, property pages),
    /// on the seeded registry (settings/registry/005-mmcsnapin.reg: localhost and Cluster1 on FV_ADMIN_PORT)
    /// and the emulation service stand-in with three signed-on sessions.
    /// </summary>
    public class SnapInTests : IClassFixture<ServiceFixture>, IDisposable
    {
        readonly ServiceFixture service;
        readonly OBVOZASnapIn snapIn;
        readonly FVTopScopeNode root;
        readonly ConsoleHost host;

        public SnapInTests(ServiceFixture service)
        {
            // xUnit builds a new instance for each test, so each test gets its own snap-in, read
            // from the registry as it is at that moment, and its own host. The service fixture is
            // shared by the whole class.
            this.service = service;
            snapIn = new OBVOZASnapIn();
            root = (FVTopScopeNode)snapIn.RootNode;
            host = new ConsoleHost(snapIn);
        }

        public void Dispose()
        {
            // Hiding the view stops its ticker thread.
            host.HideCurrent();
        }

        FVServerNode ServerNode
        {
            // The node is looked up on each use, so code after a refresh gets it as it then is.
            // First throws if no node uses the fixture's port.
            get { return root.Children.ToArray().OfType<FVServerNode>().First(n => n.server.Port == ServiceFixture.Port); }
        }

        FVClusterNode ClusterNode
        {
            get { return root.Children.ToArray().OfType<FVClusterNode>().First(n => n.clusterName == "Cluster1"); }
        }

        T Show<T>(ScopeNode node, int view) where T : Microsoft.ManagementConsole.View
        {
            // The index picks one of the node's views; for a server node the tests use 0 for the
            // session list, 1 for the tiles and 2 for the search. The panel gives the view a 600
            // by 400 area.
            return (T)host.ShowView(node, node.ViewDescriptions.ToArray()[view], new Panel { Size = new System.Drawing.Size(600, 400) });
        }

        static MmcAction Action(ActionsPaneItemCollection items, string name)
        {
            // Single throws unless exactly one action has the name, so a renamed or duplicated
            // action fails the test.
            return items.ToArray().Cast<MmcAction>().Single(a => a.DisplayName == name);
        }

        /// <summary>Closes the modal boxes a click opens and keeps their captions.</summary>
        static Timer CloseDialogs(List<string> captions)
        {
            // A click that opens a modal box blocks inside that box's message loop. The WinForms
            // timer still ticks there, so every 200 ms it records and closes each open modal form,
            // and the click returns. The forms are copied to a list first because closing them
            // changes Application.OpenForms. Disposing the timer stops it.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    captions.Add(f.Text);
                    f.Close();
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void ConsoleShowsTheServersAndClustersOfTheRegistry()
        {
            Assert.Equal("Privitec Viewer Services", root.DisplayName);
            string[] names = root.Children.ToArray().Select(n => n.DisplayName).ToArray();
            Assert.Contains("FV Server @ localhost", names);
            // A cluster's display text counts its servers; the seeded Cluster1 has one.
            Assert.Contains("FV Cluster: Cluster1 (1 servers)", names);
        }

        [Fact]
        public void AddedServerPersistsUntilDeleted()
        {
            // With true as the second argument the server also reaches the registry, as a fresh
            // OBVOZAReg shows.
            root.AddServer(new FVServer("localhost", 1), true);
            FVServerNode added = root.Children.ToArray().OfType<FVServerNode>().Single(n => n.server.Port == 1);
            Assert.Contains(new OBVOZAReg().servers.Values, s => s.IPAddress == "localhost" && s.Port == 1);

            // The node's own Delete action removes both the node and its registry entry.
            host.RunAction(added, Action(added.ActionsPaneItems, "Delete"));
            Assert.DoesNotContain(added, root.Children.ToArray());
            Assert.DoesNotContain(new OBVOZAReg().servers.Values, s => s.Port == 1);
        }

        [Fact]
        public void BadPortInAddClusterGetsTheCodesMessage()
        {
            List<string> captions = new List<string>();
            // The name is taken before the form opens, and the form must propose the same next
            // name.
            string name = snapIn.FVReg.GetNextClusterName();
            using (AddCluster form = new AddCluster(root, snapIn.FVReg))
            using (Timer timer = CloseDialogs(captions))
            {
                form.Show();
                Assert.Equal(name, form.Controls["txtClusterName"].Text);
                form.Controls["txtServer1IP"].Text = "localhost";
                form.Controls["txtServer2IP"].Text = "localhost";
                // 8x2 is not a number, so clicking Add shows one Problem with Port box.
                form.Controls["txtServer2Port"].Text = "8x2";
                ((Button)form.Controls["btnAdd"]).PerformClick();
            }
            Assert.Equal(new[] { "Problem with Port" }, captions);
            // The bad row is left out and the cluster added without it, as coded.
            FVClusterNode added = root.Children.ToArray().OfType<FVClusterNode>().Single(n => n.clusterName == name);
            Assert.Equal(new[] { "localhost" }, new OBVOZAReg().clusters[name].Select(s => s.IPAddress));
            root.DeleteCluster(added, name);
            Assert.False(new OBVOZAReg().clusters.ContainsKey(name));
        }

        [Fact]
        public void UpdatedClusterIsKeptUnderItsNewNameAndADuplicateNameIsRefused()
        {
            List<string> captions = new List<string>();
            // Update1 is saved with the fixture's port, and the edit form opened on its node must
            // show that port.
            root.AddCluster("Update1", new List<FVServer> { new FVServer("localhost", ServiceFixture.Port) }, true);
            FVClusterNode node = root.Children.ToArray().OfType<FVClusterNode>().Single(n => n.clusterName == "Update1");
            try
            {
                using (AddCluster form = new AddCluster(root, snapIn.FVReg, node))
                using (Timer timer = CloseDialogs(captions))
                {
                    form.Show();
                    Assert.Equal(ServiceFixture.Port.ToString(), form.Controls["txtServer1Port"].Text);
                    // cluster1 differs from the seeded Cluster1 only in case, yet it is refused as
                    // a duplicate, so the name check ignores case; Update1 stays in the registry.
                    form.Controls["txtClusterName"].Text = "cluster1";
                    ((Button)form.Controls["btnAdd"]).PerformClick();
                    Assert.Equal(new[] { "Invalid Cluster Name" }, captions);
                    Assert.True(new OBVOZAReg().clusters.ContainsKey("Update1"));
                    // A new name is accepted: the cluster is saved as Update2, and Update1 is
                    // removed.
                    form.Controls["txtClusterName"].Text = "Update2";
                    ((Button)form.Controls["btnAdd"]).PerformClick();
                }
                OBVOZAReg reg = new OBVOZAReg();
                Assert.False(reg.clusters.ContainsKey("Update1"));
                Assert.Equal(new[] { "localhost" }, reg.clusters["Update2"].Select(s => s.IPAddress));
                Assert.Contains(root.Children.ToArray(), n => n.DisplayName == "FV Cluster: Update2 (1 servers)");
            }
            finally
            {
                // Removes every Update cluster a failing step left behind, whichever name it ended
                // up under.
                foreach (FVClusterNode n in root.Children.ToArray().OfType<FVClusterNode>().Where(n => n.clusterName.StartsWith("Update")))
                    root.DeleteCluster(n, n.clusterName);
            }
        }

        [Fact]
        public void DetailsViewListsTheSessionsAndStopEndsOneInTheService()
        {
            // The fixture signs three users on and maps each name to its session id.
            int id = service.Sessions["CAROL"];
            SessionListView view = Show<SessionListView>(ServerNode, 0);
            // Rows are named by the id padded to four digits, so 7 becomes 0007. Column 4 holds
            // the status.
            ResultNode row = view.ResultNodes.ToArray().Single(n => n.DisplayName == id.ToString("0000"));
            Assert.Equal("Active", row.SubItemDisplayNames[4]);

            // Stop Selected acts on the selected rows, and the service then reports the session as
            // Stopped.
            view.Select(new[] { row });
            host.RunAction(view, Action(view.SelectionData.ActionsPaneItems, "Stop Selected"));
            Assert.Equal("Stopped", ServerNode.server.GetSessionInfo(id).LUStatus);

            // The row is looked up again after the refresh, and it must show the service's new
            // status.
            host.Refresh(ServerNode);
            row = view.ResultNodes.ToArray().Single(n => n.DisplayName == id.ToString("0000"));
            Assert.Equal("Stopped", row.SubItemDisplayNames[4]);
        }

        [Fact]
        public void DetailsViewFollowsSessionsStartedAndStoppedInTheService()
        {
            SessionListView view = Show<SessionListView>(ServerNode, 0);
            // Each change shows at the ticker's next poll (RefreshSeconds 5): six polls in a row.
            for (int round = 0; round < 3; round++)
            {
                // connect/default starts a session in the service, and its answer carries the new
                // Identifier; stop/ followed by that id ends the session.
                int id = int.Parse(Regex.Match(ServiceFixture.Get("connect/default"), "Identifier=\"(\\d+)\"").Groups[1].Value);
                Assert.True(Shows(view, id, "Active"));
                ServiceFixture.Get("stop/" + id);
                Assert.True(Shows(view, id, "Stopped"));
            }
        }

        /// <summary>Waits up to 10 s (two polls) for the session's row to show the status.</summary>
        static bool Shows(SessionListView view, int id, string status)
        {
            // Makes fifty checks with a 200 ms sleep after each miss. A row counts only when both
            // its padded id and its status match.
            for (int i = 0; i < 50; i++, System.Threading.Thread.Sleep(200))
                if (view.ResultNodes.ToArray().Any(n => n.DisplayName == id.ToString("0000") && n.SubItemDisplayNames[4] == status))
                    return true;
            return false;
        }

        [Fact]
        public void TilesShowTheSessionStates()
        {
            SessionQListView view = Show<SessionQListView>(ServerNode, 1);
            // SessionsStatus holds one character per session slot, with slot n at index n - 1; the
            // session with id 3 is states[2].
            string states = ((QListViewer)view.Control).SessionsStatus;
            // Signed on: idle (2) or active (3); a slot without a session: 0.
            Assert.InRange(states[service.Sessions["ALICE"] - 1], '2', '3');
            // A 0 anywhere shows that at least one slot has no session.
            Assert.Contains('0', states);
        }

        [Fact]
        public void TilesAreHitTestedSafelyAfterTheSessionCountShrinks()
        {
            using (QListViewer tiles = new QListViewer { Width = 400, Height = 300 })
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(400, 300))
            {
                tiles.SessionsStatus = "0000000000";
                // Drawing to a bitmap lays out ten tiles without showing the control; the count
                // then drops to two.
                tiles.DrawToBitmap(bmp, new System.Drawing.Rectangle(0, 0, 400, 300));
                tiles.SessionsStatus = "00";
                // OnMouseDown is protected on Control, so it is invoked through reflection at
                // 390,290, a point within the ten-tile layout. The test passes if no exception
                // escapes.
                typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(tiles, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 390, 290, 0) });
            }
        }

        [Fact]
        public void SearchByUserFindsTheSession()
        {
            SessionSearchView view = Show<SessionSearchView>(ServerNode, 2);
            // Showing the search view opens a SearchParms form, which the test fills in and
            // submits by clicking Search.
            Form form = Application.OpenForms.OfType<SearchParms>().Single();
            form.Controls["txtSearchArg"].Text = "bob";
            form.Controls["cmbSearchType"].Text = "user";
            ((Button)form.Controls["btnSearch"]).PerformClick();
            // The search matches on user name, so the searched user's session appears and another
            // user's does not.
            string[] found = view.ResultNodes.ToArray().Select(n => n.DisplayName).ToArray();
            Assert.Contains(service.Sessions["BOB"].ToString("0000"), found);
            Assert.DoesNotContain(service.Sessions["ALICE"].ToString("0000"), found);
        }

        [Fact]
        public void HoldOnTheClusterRefusesNewSessionsUntilReleased()
        {
            ClusterServerListView view = Show<ClusterServerListView>(ClusterNode, 0);
            try
            {
                // Row 0 is the cluster's only server. Hold Selected marks it On Hold in column 0,
                // and the service then answers a new connect with on hold.
                view.Select(new[] { view.ResultNodes[0] });
                host.RunAction(view, Action(view.SelectionData.ActionsPaneItems, "Hold Selected"));
                Assert.Equal("On Hold", view.ResultNodes[0].SubItemDisplayNames[0]);
                Assert.Contains("on hold", ServiceFixture.Get("connect/default"));
            }
            finally
            {
                // The server is released in finally so that later connects to the service are not
                // refused.
                view.Select(new[] { view.ResultNodes[0] });
                host.RunAction(view, Action(view.SelectionData.ActionsPaneItems, "Release Selected"));
            }
            Assert.Equal("Active", view.ResultNodes[0].SubItemDisplayNames[0]);
        }

        [Fact]
        public void UsersViewListsTheClusterUsers()
        {
            ClusterServerListViewUsers view = Show<ClusterServerListViewUsers>(ClusterNode, 1);
            ResultNode bob = view.ResultNodes.ToArray().Single(n => n.DisplayName == "BOB");
            // Column 3 lists the user's session ids, unpadded and separated by commas.
            Assert.Contains(service.Sessions["BOB"].ToString(), bob.SubItemDisplayNames[3].Split(','));
        }

        [Fact]
        public void AdminPropertiesChangeTheServiceConfig()
        {
            PropertyPage[] pages = host.GetPropertyPages(ServerNode).Pages.ToArray();
            // The server node has two pages, client settings first, then admin settings.
            Assert.Equal(new[] { "Client Settings", "Admin Settings" }, pages.Select(p => p.Title));
            AdminPropertyPage admin = (AdminPropertyPage)pages[1];
            // The second text box on the admin page is the recording setting, which the test flips
            // between true and false.
            TextBox recording = admin.props.Controls.OfType<TextBox>().ElementAt(1);
            string before = recording.Text;
            try
            {
                recording.Text = before == "true" ? "false" : "true";
                admin.DoApply();
                admin.DoDestroy();
                // After DoApply and DoDestroy, the service's getconfig answer carries the new
                // value.
                Assert.Contains("<Recording>" + recording.Text + "</Recording>", ServiceFixture.Get("getconfig"));

                // A save that does not reach the service is reported.
                List<string> captions = new List<string>();
                // With port 1 the save cannot reach the service, so applying shows one Error
                // Saving Server Configuration box.
                admin.server.Port = 1;
                recording.Text = before;
                using (Timer timer = CloseDialogs(captions))
                {
                    admin.DoApply();
                    admin.DoDestroy();
                }
                Assert.Equal(new[] { "Error Saving Server Configuration!" }, captions);
            }
            finally
            {
                // The port and the original value are put back and applied, leaving the service
                // config as the test found it.
                admin.server.Port = ServiceFixture.Port;
                recording.Text = before;
                admin.DoApply();
                admin.DoDestroy();
            }
        }
    }
}
