using System;
using System.Windows.Forms;

namespace FVTaskBar
{
    static class Program
    {
        /// <summary>
        /// SCControl.exe, the tray control that Registry.SetAutoRun registers: FVControl reads the
        /// AutoTrayIcon flags and shows its icon and the SimControl icon. Run shows the form, which
        /// creates its window handle (the service monitor thread Invokes on it) and hides it again.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FVControl());
        }
    }
}
