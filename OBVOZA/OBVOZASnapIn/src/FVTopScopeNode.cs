/*
 * Builds the root scope node of the snap-in tree: one child per server and per cluster read from
 * FVReg, plus two action-pane items whose display names OnAction switches on. The add and delete
 * helpers keep the child list and FVReg in step. The register flag decides whether an added node
 * is also written to FVReg.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;


namespace OBVOZA
{
	public class FVTopScopeNode : ScopeNode
	{
		public OBVOZASnapIn FVSnapIn;

		public FVTopScopeNode(OBVOZASnapIn snapin)
		{
			FVSnapIn = snapin;
			this.DisplayName = "Privitec Viewer Services";

			// register is false because these servers and clusters are already in FVReg.
			foreach (FVServer server in snapin.FVReg.servers.Values)
				AddServer(server, false);

			SelectedImageIndex = 0;
			ImageIndex =1;

			if (snapin.FVReg.clusters.Count > 0)
			{
				foreach (KeyValuePair<string, List<FVServer>> cluster in snapin.FVReg.clusters)
				{
					AddCluster(cluster.Key, cluster.Value, false);
				}
			}
			
			this.ActionsPaneItems.Add (new Microsoft.ManagementConsole.Action("Add Server", "Add a new Privitec Viewer Server to View"));
			this.ActionsPaneItems.Add(new Microsoft.ManagementConsole.Action("Add Server Cluster", "Add a new Privitec Viewer Server Cluster to View"));
		}

		public void AddServer(FVServer newServer, bool register)
		{
			Children.Add(new FVServerNode (this, newServer));

			if (register)
				FVSnapIn.FVReg.AddServer(newServer);
		}

		public void AddCluster(string clusterName, List<FVServer> newServers, bool register)
		{
			try
			{
				// If building the cluster node throws, nothing is written to FVReg and the error
				// is shown in a message box.
				Children.Add(new FVClusterNode (this, clusterName, newServers));

				if (register)
					FVSnapIn.FVReg.AddCluster(clusterName, newServers);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception: " + ex.ToString(), "Sorry, an Exception Occurred during the Cluster Add");
			}
		}
		public void UpdateClusterAction (FVClusterNode updateNode)
		{
			AddCluster addClusterNameForm = new AddCluster(  this, FVSnapIn.FVReg, updateNode);
			addClusterNameForm.ShowDialog();
			addClusterNameForm.TopMost = true;
		}

		public void DeleteClusterAction (FVClusterNode deleteNode)
		{
			DialogResult answer = (MessageBox.Show(
					"Are you sure you want to delete the Cluster reference " + deleteNode.DisplayName + "?",
					"Delete Confirmation",
					MessageBoxButtons.YesNoCancel
					)
					);
			// Only Yes deletes; No and Cancel both leave the cluster in place.
			if (answer == DialogResult.Yes)
				DeleteCluster(deleteNode, deleteNode.clusterName);
		}

		public void DeleteCluster(FVClusterNode deleteNode, string deleteName)
		{
			try
			{
				Children.Remove(deleteNode);
				FVSnapIn.FVReg.RemoveCluster(deleteName);
			}
			catch (Exception ex)
			{
				MessageBox.Show("Exception: " + ex.ToString(), "Sorry, an Exception Occurred during the Cluster Deletion");
			}
		}

		public void DeleteServer(FVServerNode serverNode)
		{
			// The node leaves the tree before FVReg is updated, and exceptions here are not
			// caught, unlike in DeleteCluster.
			Children.Remove(serverNode);
			FVSnapIn.FVReg.RemoveServer(serverNode.server);
		}

		protected override void OnAction(Microsoft.ManagementConsole.Action action, AsyncStatus status)
		{
			try
			{
				// The case labels must match the display names added in the constructor; any other
				// action matches no case and does nothing.
				switch (((Microsoft.ManagementConsole.ActionsPaneExtendedItem)action).DisplayName)
				{
					case "Add Server" : 

						AddServer addServerForm = new AddServer(this);
						addServerForm.ShowDialog();
						addServerForm.TopMost = true;

						break;
					case "Add Server Cluster" : 
						AddCluster addClusterNameForm = new AddCluster(  this, FVSnapIn.FVReg);
						addClusterNameForm.ShowDialog();
						addClusterNameForm.TopMost = true;

						break;
				}
			}
			catch(SystemException ex)
			{
				MessageBox.Show("Exception occurred during " + ((Microsoft.ManagementConsole.ActionsPaneExtendedItem)action).DisplayName + " action: " + ex.Message);
			}
		}
	}
}
