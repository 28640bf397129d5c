using System;
using System.Windows.Forms;

namespace FVLicense
{
    static class Program
    {
        /// <summary>
        /// Opens the Access Code and Maintenance Manager.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
