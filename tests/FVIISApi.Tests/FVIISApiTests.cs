/*
 * Drives the installer helper two ways: as a separate mono process whose exit codes are asserted,
 * and through Program's static methods called in the test process. Each test then checks the IIS
 * XML store and the FVTermInfo registry values those calls write. Both ways share one store file
 * and one registry, so Query resets them before most tests: it deletes the store, reruns the
 * in-process query and removes the planned application folder. The application path that query
 * records is the folder the later setup, backup and upgrade calls read and write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace FVIISApi.Tests
{
    // FVIISApi's commands on the IIS stand-in (its store out/iis/applicationHost.config) and the seeded registry.
    // Runs under scripts/env.sh (OUT, MONO_REGISTRY_PATH, MONO_IOMAP, DISPLAY). Only paths without message boxes.
    public class FVIISApiTests
    {
        /// <summary>
        /// OUT must be set by the environment; if it is not, Path.Combine throws on the null the
        /// first time the class is used, and every test fails.
        /// </summary>
        static readonly string Out = Environment.GetEnvironmentVariable("OUT");
        static readonly string Store = Path.Combine(Out, "iis", "applicationHost.config");

        static XElement StoreEntry(string element, string key, string value)
        {
            // Loads the store afresh on each call, so it sees what the last command wrote. It
            // returns the first element of that name whose attribute equals the value, or null if
            // none matches; callers dereference the result at once, so a missing entry shows as a
            // NullReferenceException.
            return XDocument.Load(Store).Descendants(element).FirstOrDefault(e => (string)e.Attribute(key) == value);
        }

        static string Info(string name)
        {
            // Reads one string value from the FVTermInfo subkey of the key Program.GetRK(false)
            // gives; that key is disposed after the read.
            using (RegistryKey rk = Program.GetRK(false))
                return (string)rk.OpenSubKey("FVTermInfo").GetValue(name);
        }

        // Runs out/bin/FVIISApi.exe as the installer does; returns its exit code (Linux keeps the low byte).
        static int Run(params string[] args)
        {
            // The arguments are joined with single spaces and not quoted, so each must be a single
            // word; only the program path is quoted.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Out, "bin", "FVIISApi.exe") + "\" " + string.Join(" ", args));
            psi.UseShellExecute = false;
            using (Process p = Process.Start(psi))
            {
                // A child that hangs is killed after 30 s, and the test fails with the command's
                // name instead of waiting for ever.
                if (!p.WaitForExit(30000)) { p.Kill(); throw new TimeoutException("FVIISApi " + args[0]); }
                // The cast turns the low byte back into a signed code: -9 arrives as 247, and
                // (sbyte)247 is -9 again, while 1 stays 1.
                return (sbyte)p.ExitCode;
            }
        }

        // A fresh store and a queried FVTermInfo; returns the (empty) application folder.
        static string Query()
        {
            // With the store deleted first, no pool or application left by an earlier test is
            // there when the query and any later setup run.
            File.Delete(Store);
            string msg = null;
            Assert.Equal(0, Program.DoInsQuery(ref msg));
            string appPath = Info("AppPath");
            // The query only plans the folder; deleting it recursively gives the tests that put
            // files there an empty start.
            if (Directory.Exists(appPath)) Directory.Delete(appPath, true);
            return appPath;
        }

        [Fact]
        public void InsQueryWritesVersionAndPlannedApplication()
        {
            File.Delete(Store);
            // From the command line a finished quiet query reports 1, whereas the in-process
            // DoInsQuery in Query returns 0.
            Assert.Equal(1, Run("insquery", "quiet"));
            using (RegistryKey rk = Program.GetRK(false))
                Assert.Equal("10.0", rk.GetValue("IISVersion"));
            Assert.Equal("FVTerm", Info("AppName"));
            Assert.Equal("Default Web Site", Info("SiteName"));
            Assert.Equal("FVTerm v4.0", Info("AppPool"));
            // The expected path is the site root under OUT with the application name appended
            // after a backslash, not through Path.Combine, matching the stored value.
            Assert.Equal(Path.Combine(Out, "inetpub", "wwwroot") + "\\FVTerm", Info("AppPath"));
        }

        [Fact]
        public void QuietInsQueryWithoutIISExitsMinus9()
        {
            // The value is removed from the registry that the child process reads, and Flush
            // writes the change out before the child starts. The finally block puts back the DWord
            // 10 that the query test reads as IIS version 10.0.
            using (RegistryKey inet = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", true))
            {
                inet.DeleteValue("MajorVersion");
                inet.Flush();
                try
                {
                    Assert.Equal(-9, Run("insquery", "quiet"));
                }
                finally
                {
                    inet.SetValue("MajorVersion", 10, RegistryValueKind.DWord);
                }
            }
        }

        [Fact]
        public void InsSetupCreatesV4PoolAndApplication()
        {
            string appPath = Query();
            string msg = null;
            // aspnet_regiis.exe (C:\Windows\Microsoft.NET\...) is not on this machine: setup stops after IIS's part.
            Assert.Equal(-2, Program.DoInsAction(ref msg));
            // The store entries below are read after that stop, so they show what the IIS part
            // alone wrote.
            Assert.Contains("aspnet_regiis", msg);
            // The pool is an add element keyed by name. The application is keyed by its path under
            // the site; it names the pool and, through its virtualDirectory, points at the planned
            // folder.
            XElement pool = StoreEntry("add", "name", "FVTerm v4.0");
            Assert.Equal("v4.0", (string)pool.Attribute("managedRuntimeVersion"));
            Assert.Equal("Integrated", (string)pool.Attribute("managedPipelineMode"));
            XElement app = StoreEntry("application", "path", "/FVTerm");
            Assert.Equal("FVTerm v4.0", (string)app.Attribute("applicationPool"));
            Assert.Equal(appPath, (string)app.Element("virtualDirectory").Attribute("physicalPath"));

            // Without a pool name a pre-4.0 application goes to an FVTerm pool of its runtime, not to the v4.0 one.
            SytaLin.IISAdmin.CreateAppPool("FVTerm v2.0", SytaLin.FrameworkVersionEnum.Version_2__0);
            // Here the pool name is null and the runtime is 2.0, so CheckVirtualFolder has to
            // choose the pool itself; it returns true when the application is in place.
            Assert.True(SytaLin.IISAdmin.CheckVirtualFolder("Default Web Site", "FVTermOld", appPath, "FVTerm", "Version_2__0", null, true));
            Assert.Equal("FVTerm v2.0", (string)StoreEntry("application", "path", "/FVTermOld").Attribute("applicationPool"));
        }

        [Fact]
        public void InsBackupCopiesExistingFilesOnlyWithWebConfig()
        {
            string appPath = Query();
            Directory.CreateDirectory(appPath);
            File.WriteAllText(appPath + "\\SCTerm.html", "page");
            string msg = null;
            // There is no web.config in the folder, only a page. The backup returns -7 and makes
            // no InsBackup folder.
            Assert.Equal(-7, Program.DoFVTermBackup(ref msg));
            Assert.False(Directory.Exists(appPath + "\\InsBackup"));

            File.WriteAllText(appPath + "\\web.config", "<configuration/>");
            Assert.Equal(0, Program.DoFVTermBackup(ref msg));
            // Both files are copied. The names are sorted because Directory.GetFiles gives no set
            // order.
            Assert.Equal(new[] { "SCTerm.html", "web.config" }, Directory.GetFiles(appPath + "\\InsBackup").Select(Path.GetFileName).OrderBy(f => f));
        }

        [Fact]
        public void InsUpgradeMergesPreservedTextSettingsAndHandlers()
        {
            string appPath = Query();
            string bak = appPath + "\\InsBackup";
            Directory.CreateDirectory(bak);
            foreach (string page in new[] { "SCTerm.html", "welcome.htm", "TopMenu.html" })
            {
                // Each page's current copy holds default text between the Preserve markers, and
                // its backup copy holds the user's own text there.
                File.WriteAllText(appPath + "\\" + page, "new<!--Preserve Start-->default<!--Preserve End-->new");
                File.WriteAllText(bak + "\\" + page, "old<!--Preserve Start-->mine<!--Preserve End-->old");
            }
            File.WriteAllText(appPath + "\\web.config", "<configuration><appSettings></appSettings></configuration>");
            // The backup's web.config carries an AutoStart setting that the bare new file lacks.
            File.WriteAllText(bak + "\\web.config", "<configuration><appSettings><add key=\"AutoStart\" value=\"no\" /></appSettings></configuration>");
            string msg = null;
            Assert.Equal(0, Program.DoFVTermUpgrade(ref msg));

            // Only the text between the markers comes from the backup: new…default…new merged with
            // old…mine…old gives new…mine…new.
            Assert.Equal("new<!--Preserve Start-->mine<!--Preserve End-->new", File.ReadAllText(appPath + "\\welcome.htm"));
            XDocument cfg = XDocument.Load(File.OpenRead(appPath + "\\web.config"));
            var settings = cfg.Root.Element("appSettings").Elements("add").ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            Assert.Equal("no", settings["AutoStart"]);
            // AutoStart keeps the backup's value. SecureSessions is in neither file, so the
            // upgrade adds it.
            Assert.Equal("httpOnly", settings["SecureSessions"]);
            // The bare new web.config had no system.webServer section; the upgrade writes one with
            // handlers keyed by path.
            var handlers = cfg.Root.Element("system.webServer").Element("handlers").Elements("add").ToDictionary(e => (string)e.Attribute("path"), e => (string)e.Attribute("type"));
            Assert.Equal("RennoRia.FVWSHandler, RennoRia", handlers["RennoRia"]);
            Assert.Equal("JalleBex.FVPrintHandler, JalleBex", handlers["*.fvp"]);
            Assert.Equal("FVExtensions.FVSessionFolder, FVSessionFolder", handlers["*.fvsf"]);
            // After the merge, the backup's web.config is kept under the .old name.
            Assert.True(File.Exists(bak + "\\web.config.old"));
        }

        [Fact]
        public void StopPoolAndStartPoolChangeThePoolState()
        {
            Query();
            string msg = null;
            // The return value is ignored: setup ends early here, but the pool it creates is all
            // the pool commands need.
            Program.DoInsAction(ref msg);
            // Each pool command reports success as 1 and writes the pool's state attribute into
            // the store.
            Assert.Equal(1, Run("stoppool"));
            Assert.Equal("Stopped", (string)StoreEntry("add", "name", "FVTerm v4.0").Attribute("state"));
            Assert.Equal(1, Run("startpool"));
            Assert.Equal("Started", (string)StoreEntry("add", "name", "FVTerm v4.0").Attribute("state"));
        }

        [Fact]
        public void UnknownCommandExitsMinus8()
        {
            // The -8 exit code arrives as 248 in the low byte and is restored by the cast in Run.
            Assert.Equal(-8, Run("nosuchcommand", "quiet"));
        }

        [Fact]
        public void FormQueriesAndCreatesTheFolder()
        {
            string appPath = Query();
            using (SetupForm form = new SetupForm())
            {
                form.Show();
                // Single() on each control type means the form must keep exactly one button panel,
                // one text box and one label at its top level; otherwise these lookups throw.
                Button[] buttons = form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().ToArray();
                // Query IIS fills the text box with lines such as AppPath = followed by the
                // planned path. Create Folder then makes that folder, which Query had deleted, and
                // sets the label to Done.
                buttons.Single(b => b.Text == "Query IIS").PerformClick();
                Assert.Contains("AppPath = " + appPath, form.Controls.OfType<TextBox>().Single().Text);
                buttons.Single(b => b.Text == "Create Folder").PerformClick();
                Assert.True(Directory.Exists(appPath));
                Assert.Equal("Done", form.Controls.OfType<Label>().Single().Text);
            }
        }
    }
}
