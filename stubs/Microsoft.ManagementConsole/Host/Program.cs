// Stand-in for MMC starting the OBVOZA snap-in (MMC 3.0 is not on this machine): the tray program (011)
// launches MMCSnapIn\OBVOZA.exe, which creates OBVOZASnapIn, as MMC does for a console that holds it, and
// runs it in the console window of the MMC stand-in (Microsoft.ManagementConsole.ConsoleHost).
using System;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole.Host
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ConsoleHost.Run(new OBVOZA.OBVOZASnapIn());
            // The snap-in's ticker threads are not background threads.
            Environment.Exit(0);
        }
    }
}
