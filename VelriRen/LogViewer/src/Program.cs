using System;
using System.Windows.Forms;

namespace VelriRen
{
    static class Program
    {
        /// <summary>
        /// The Application Log Viewer: one window with the graphical log and its work items.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new LogViewerForm());
        }
    }
}
