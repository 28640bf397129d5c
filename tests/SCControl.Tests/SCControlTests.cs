/*
 * Runs the tray forms through Tray by clicking menu items. Each outcome is checked in balloon
 * texts, message boxes, the admin port, running processes, files, an IIS config file and registry
 * values. Tests that start services stop them in finally through StopServices, which waits until
 * each one reports Stopped. Processes reads /proc command lines, so it finds programs run under
 * mono by their file name argument.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace FVTaskBar.Tests
{
    // The tray control's jobs under scripts/env.sh (seeded registry, DISPLAY). The services are the stand-in
    // programs of out/bin, run by the service-control stand-in; every test leaves them stopped.
    public class SCControlTests
    {
        /// <summary>
        /// No default here: without FV_ADMIN_PORT, int.Parse throws when the class is first used.
        /// </summary>
        static readonly int AdminPort = int.Parse(Environment.GetEnvironmentVariable("FV_ADMIN_PORT"));

        static void StopServices()
        {
            string response;
            // Waits only for a service whose stop request succeeded; a failed request is not
            // waited on.
            foreach (string name in new[] { FVControl.FVServiceName, SimControl.SimServiceName })
                if (Win32Funcs.StopService(name, out response))
                    Tray.WaitFor(() => Win32Funcs.GetServiceStatus(name) == System.ServiceProcess.ServiceControllerStatus.Stopped, name + " to stop");
        }

        /// <summary>
        /// Ids of processes whose command line has an argument with this file name. For "mono
        /// /x/bin/FVRecorder.exe", "FVRecorder.exe" matches.
        /// </summary>
        static int[] Processes(string program)
        {
            return Process.GetProcesses().Where(p =>
            {
                // A process that exits between listing and reading makes the read throw, and the
                // catch skips it.
                try { return File.ReadAllText("/proc/" + p.Id + "/cmdline").Split('\0').Any(a => Path.GetFileName(a) == program); }
                catch (Exception) { return false; }
            }).Select(p => p.Id).ToArray();
        }

        [Fact]
        public void StopAndStartTheEmulationService()
        {
            string response;
            // The response text becomes the assertion message when the start fails.
            Assert.True(Win32Funcs.StartService(FVControl.FVServiceName, out response), response);
            try
            {
                using (Tray tray = new Tray())
                {
                    // The stop is clicked only after the port accepts connections, so the closed
                    // port checked next is due to the stop.
                    Tray.WaitFor(() => Tray.PortOpen(AdminPort), "the admin port to open");
                    Tray.Click(tray.Control, "stopServiceToolStripMenuItem");
                    Tray.WaitFor(() => tray.Balloon("Privitec Emulation Service Stop: Stop Command Completed, current status=Stopped"), "the stop balloon");
                    // Checked right after the stop balloon, so the port must already be closed by
                    // then.
                    Assert.False(Tray.PortOpen(AdminPort));
                    Tray.Click(tray.Control, "startServiceToolStripMenuItem");
                    Tray.WaitFor(() => tray.Balloon("Privitec Emulation Service Start: Start Command Completed, current status=Running"), "the start balloon");
                    Tray.WaitFor(() => Tray.PortOpen(AdminPort), "the admin port to open again");
                }
            }
            finally
            {
                StopServices();
            }
        }

        [Fact]
        public void RestartRecyclesTheFVApplicationPools()
        {
            // The pool must exist before the restart, which recycles it and records that in
            // applicationHost.config.
            SytaLin.IISAdmin.CreateAppPool("FVTerm v4.0", SytaLin.FrameworkVersionEnum.Version_4__0);
            string response;
            Assert.True(Win32Funcs.StartService(FVControl.FVServiceName, out response), response);
            try
            {
                using (Tray tray = new Tray())
                {
                    tray.Control.service.RestartService(true);
                    // Waits for the last balloon of the restart; the recycle and stop balloons
                    // come earlier and are only checked afterwards.
                    Tray.WaitFor(() => tray.Balloon("Start Command Completed, current status=Running"), "the restart to end");
                    Assert.True(tray.Balloon("Recycling Application Pool FVTerm v4.0"));
                    Assert.True(tray.Balloon("Stop Command Completed, current status=Stopped"));
                    // Single throws unless exactly one pool with this name is in the config.
                    XElement pool = XDocument.Load(Path.Combine(Tray.Out, "iis", "applicationHost.config")).Descendants("add")
                        .Single(e => (string)e.Attribute("name") == "FVTerm v4.0");
                    Assert.NotNull(pool.Attribute("lastRecycle"));
                }
            }
            finally
            {
                StopServices();
            }
        }

        [Fact]
        public void LaunchersStartInstalledProgramsAndReportMissingOnes()
        {
            using (Tray tray = new Tray())
            {
                // Snapshot taken first so that recorder processes already running are neither
                // counted nor killed.
                int[] before = Processes("FVRecorder.exe");
                Tray.Click(tray.Control, "privitecRecorder20ToolStripMenuItem");
                Tray.WaitFor(() => Processes("FVRecorder.exe").Except(before).Any(), "FVRecorder.exe to start");
                // Kills only the processes started by the click.
                foreach (int pid in Processes("FVRecorder.exe").Except(before))
                    Process.GetProcessById(pid).Kill();
                Tray.Click(tray.Control, "StudioToolStripMenuItem1");
                // The missing program is reported in a message box whose text names the
                // executable.
                Tray.WaitFor(() => tray.Boxes.Any(b => b.Contains("Privitec Viewer Studio.exe")), "Studio to be reported missing");
            }
        }

        [Fact]
        public void ResetTraceDeletesBothTraceFiles()
        {
            string folder = Registry.PrivitecDataFolder;
            // The file names are appended to the folder without a separator, so the folder path
            // must end with one.
            Directory.CreateDirectory(folder);
            File.WriteAllText(folder + "LandeLin.log", "trace");
            File.WriteAllText(folder + "FlyHL.log", "trace");
            using (Tray tray = new Tray())
            {
                // Yes answers the confirmation box that the reset shows.
                tray.Answer = DialogResult.Yes;
                Tray.Click(tray.Control, "resetTraceToolStripMenuItem");
            }
            // Checked after the tray is disposed; both files must be gone.
            Assert.False(File.Exists(folder + "LandeLin.log"));
            Assert.False(File.Exists(folder + "FlyHL.log"));
        }

        static object Value(string key, string name)
        {
            // Returns null for a missing value. A missing key makes OpenSubKey return null and
            // GetValue throw.
            using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key))
                return k.GetValue(name);
        }

        [Fact]
        public void DisplayAtStartupTogglesTheFlagsAndTheRunEntry()
        {
            const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", settings = @"SOFTWARE\Privitec\Viewer\Settings";
            using (Tray tray = new Tray())
            {
                // Starting from the flags the tray set, the first click writes 1 and adds the Run
                // entry.
                Tray.Click(tray.Control, "displayThisIconAtStartupToolStripMenuItem");
                Assert.Equal(1, Value(settings, "AutoTrayIcon"));
                Assert.Equal(Registry.PrivitecRootFolder + @"bin\SCControl.exe", Value(run, "SCControl"));
                Tray.Click(tray.Sim, "displayAtStartupToolStripMenuItem");
                // The simulated host's item writes 0 and removes the Run entry.
                Assert.Equal(0, Value(settings, "AutoTrayIcon"));
                Assert.Null(Value(run, "SCControl"));
                Tray.Click(tray.Control, "displayThisIconAtStartupToolStripMenuItem");
                // The same item as before now writes 2, so the value written depends on the state
                // left by the previous clicks.
                Assert.Equal(2, Value(settings, "AutoTrayIcon"));
                Assert.NotNull(Value(run, "SCControl"));
                using (Microsoft.Win32.RegistryKey k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(run, true))
                    k.DeleteValue("SCControl");
                Tray.Click(tray.Control, "displayThisIconAtStartupToolStripMenuItem");
                Assert.Equal(0, Value(settings, "AutoTrayIcon"));   // turned off though the Run entry was already gone
                Tray.Click(tray.Sim, "displayAtStartupToolStripMenuItem");
            }
        }

        [Fact]
        public void ExitHidesTheIconAndKeepsRunningWhileSimControlShows()
        {
            using (Tray tray = new Tray())
            {
                Tray.Click(tray.Control, "exitTrayIconToolStripMenuItem");
                // Starting from the 3 set in Tray, exit leaves 1, and the form is not disposed.
                Assert.Equal(1, Registry.autoStartFlags);
                Assert.False(tray.Control.IsDisposed);
            }
        }

        [Fact]
        public void SimulatedHostStartsStopsAndRestarts()
        {
            try
            {
                using (Tray tray = new Tray())
                {
                    Tray.Click(tray.Sim, "startToolStripMenuItem");
                    Tray.WaitFor(() => tray.Balloon("Privitec Simulated Host Start: Start Command Completed, current status=Running"), "the start balloon");
                    int[] first = Processes("FlySimHost.exe");
                    // Exactly one host process is running after the start.
                    Assert.Single(first);
                    // Cleared so that the restart wait cannot match the start balloon already
                    // collected.
                    tray.Balloons.Clear();
                    Tray.Click(tray.Sim, "restartToolStripMenuItem");
                    Tray.WaitFor(() => tray.Balloon("Start Command Completed, current status=Running"), "the restart to end");
                    // Different process ids after the restart show that a new host process was
                    // started.
                    Assert.NotEqual(first, Processes("FlySimHost.exe"));
                    tray.Balloons.Clear();
                    Tray.Click(tray.Sim, "stopToolStripMenuItem");
                    Tray.WaitFor(() => tray.Balloon("Privitec Simulated Host Stop: Stop Command Completed, current status=Stopped"), "the stop balloon");
                    Assert.Empty(Processes("FlySimHost.exe"));
                }
            }
            finally
            {
                StopServices();
            }
        }

        static string ActiveScript()
        {
            // Creates the script's folder so that tests can write the script file there.
            string script = Registry.SimHostActiveScript;
            Directory.CreateDirectory(Path.GetDirectoryName(script));
            return script;
        }

        [Fact]
        public void CompileShowsSuccessOrTheCompileLog()
        {
            string script = ActiveScript();
            // A well-formed script, which is expected to compile.
            File.WriteAllText(script, "<script/>");
            try
            {
                using (Tray tray = new Tray())
                {
                    Tray.Click(tray.Sim, "startToolStripMenuItem");
                    Tray.WaitFor(() => tray.Balloon("Start Command Completed, current status=Running"), "the start balloon");
                    Tray.Click(tray.Sim, "compileToolStripMenuItem");
                    Tray.WaitFor(() => tray.Balloon("Simulated Host Compile: Compile Completed Successfully"), "the compile balloon");
                    // An unclosed element, so the second compile fails and shows its error log in
                    // a box.
                    File.WriteAllText(script, "<script>");
                    Tray.Click(tray.Sim, "compileToolStripMenuItem");
                    Tray.WaitFor(() => tray.Boxes.Any(b => b.StartsWith("Privitec Simulated Host Script Compile Errors")), "the compile errors");
                }
            }
            finally
            {
                StopServices();
            }
        }

        [Fact]
        public void SettingsStoreTheActiveScriptAndCompileIt()
        {
            string script = Path.Combine(Path.GetDirectoryName(ActiveScript()), "Other Script.xml");
            File.WriteAllText(script, "<script/>");
            // Kept so that the finally block can restore the active script for later tests.
            string before = Registry.SimHostActiveScript;
            try
            {
                using (Tray tray = new Tray())
                {
                    Tray.Click(tray.Sim, "startToolStripMenuItem");
                    Tray.WaitFor(() => tray.Balloon("Start Command Completed, current status=Running"), "the start balloon");
                    // Handles the settings dialog itself and returns true, so Tray neither records
                    // it nor answers it. It returns false for every other modal form.
                    tray.OnModal = f =>
                    {
                        if (!(f is SimHostSettings)) return false;
                        f.Controls.OfType<TextBox>().Single().Text = script;
                        f.Controls.OfType<Button>().Single(b => b.Text == "Compile").PerformClick();
                        f.Close();
                        return true;
                    };
                    Tray.Click(tray.Sim, "settingsToolStripMenuItem");
                    // The dialog is modal, so the click returns only after it closes. By then the
                    // chosen path must already be stored.
                    Assert.Equal(script, Registry.SimHostActiveScript);
                    Tray.WaitFor(() => tray.Balloon("Compile Completed Successfully"), "the compile balloon");
                }
            }
            finally
            {
                Registry.SimHostActiveScript = before;
                StopServices();
            }
        }
    }
}
