/*
 * Gives ClusterServerListViewGroups the pool heading, the csquery element, the columns and the
 * totals label, and that base class builds the rows. Once initialised, the view registers itself
 * with the parent node.
 */
using Microsoft.ManagementConsole;

namespace OBVOZA
{
    /// <summary>
    /// The cluster's Pooled Sessions view: each member's session pools and their use.
    /// </summary>
    public class ClusterServerListViewPools : ClusterServerListViewGroups
    {
        protected override string groupHeading { get { return "Pool"; } }
        protected override string groupElement { get { return "Pool"; } }
        protected override string[,] groupColumns
        {
            // All four counts are marked "+", so the totals row sums each of them across every
            // listed pool.
            get { return new string[,] { { "allocated", "Allocated", "+" }, { "active", "Active", "+" }, { "available", "Available", "+" }, { "max", "Max", "+" } }; }
        }
        protected override string totalsName { get { return "Totals for Cluster Pooled Sessions"; } }

        protected override void OnInitialize(AsyncStatus status)
        {
            base.OnInitialize(status);
            // Set after base initialisation, so the parent refers to this view only once its
            // columns exist.
            parent.activeListViewPools = this;
        }
    }
}
