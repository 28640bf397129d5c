#region Using directives

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.ManagementConsole;

#endregion

namespace OBVOZA
{
    /// <summary>
    /// The SnapInSettings attribute must be specified on all SnapIns derived
    /// from the Microsoft.ManagementConsole.SnapIn class.  The attribute
    /// marks the assembly as a valid SnapIn and provides the System.Type
    /// for the SnapIn class.  If the SnapIn also specifies an Extension type,
    /// that System.Type must also be specified in the SnapInSettings
    /// attribute.
    /// </summary>
    /// <remarks>
    /// The Guid for this type is required and must be unique.  You can use
    /// the GUID utility shipped with Visual Studio to generate a new GUID.
    /// </remarks>
    [SnapInSettings("{7BF95811-4F8F-42f1-B730-EA6FFFA913E0}",
        DisplayName = "Privitec Viewer Service Access and Control",
        Description = "Provides MMC 3.0 Snap-in support for Privitec Viewer Administration from any workstation")]
    public class OBVOZASnapIn : SnapIn
    {
        public OBVOZAReg FVReg;
        /// <summary>
        /// Constructs a new instance of the SnapIn class.  SmallImages are
        /// the icons used by items within the ScopeTree.  ScopeTree items
        /// do NOT use a LargeImages object.  ResultPane items MAY use both
        /// SmallImages and LargeImages, based on the current ResultView.
        /// </summary>
        public OBVOZASnapIn()
        {

            FVReg = new OBVOZAReg();

            // Order sets the image indexes used elsewhere: 0 folder, 1 closed folder, 2 grey, 3
            // green, 4 red, 5 blue square, 6 yellow; the cluster view uses 3, 4, 6 for status and
            // 5 for totals.
            this.SmallImages.Add(OBVOZA.folder);
            this.SmallImages.Add(OBVOZA.folder_closed);
            this.SmallImages.Add(OBVOZA.bullet_ball_grey);
            this.SmallImages.Add(OBVOZA.bullet_ball_green);
            this.SmallImages.Add(OBVOZA.bullet_ball_red);
            this.SmallImages.Add(OBVOZA.bullet_square_blue);
            this.SmallImages.Add(OBVOZA.bullet_ball_yellow);


            // Create the root node for our ScopeTree.
            ScopeNode root = new FVTopScopeNode(this);
            this.RootNode = root;
        }
        /// <summary>
        /// Renames the root scope node, which labels the whole tree.
        /// </summary>
        public void SetView(string viewName)
        {
            ((Node)this.RootNode).DisplayName = viewName;
        }
    }
}
