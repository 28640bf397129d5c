/*
 * Sets up ClusterServerListViewGroups for csquery User elements, and registers the view with its
 * parent node after base initialisation.
 */
using Microsoft.ManagementConsole;

namespace OBVOZA
{
    /// <summary>
    /// The cluster's Users view: each member's users and their sessions.
    /// </summary>
    public class ClusterServerListViewUsers : ClusterServerListViewGroups
    {
        protected override string groupHeading { get { return "User"; } }
        protected override string groupElement { get { return "User"; } }
        /// <summary>
        /// Only Sessions is marked "+", so the totals row shows its sum and leaves the Session IDs
        /// column empty.
        /// </summary>
        protected override string[,] groupColumns { get { return new string[,] { { "sessions", "Sessions", "+" }, { "ids", "Session IDs", "" } }; } }
        protected override string totalsName { get { return "Totals for Cluster Users"; } }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            parent.activeListViewUsers = this;
        }
    }
}
