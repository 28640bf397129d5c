/*
 * Lets the installer tool register the snap-in with MMC, through the RunInstaller attribute on an
 * empty installer class.
 */
using System.ComponentModel;
using Microsoft.ManagementConsole;

namespace OBVOZA
{
    [RunInstaller(true)]
    public class OBVOZASnapInInstall : SnapInInstaller
    {
        private System.ComponentModel.IContainer components;

        private void InitializeComponent()
        {
        }

        public OBVOZASnapInInstall()
        {
        }
    }
}
