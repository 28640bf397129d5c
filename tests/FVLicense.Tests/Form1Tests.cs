/*
 * Drives Form1 end to end on the machine registry: each test opens the form, sets or clicks its
 * controls, and checks both the controls and the values under the viewer and studio keys. xUnit
 * builds a new instance for each test, so the constructor and Dispose run around every test. The
 * constructor saves both access codes and starts MaintService.exe, and Dispose kills it and writes
 * the saved codes back, so tests that change a code leave it as they found it. Modal boxes raised
 * during a click are answered by a WinForms timer that polls the open forms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace FVLicense.Tests
{
    /// <summary>
    /// The Access Code and Maintenance Manager, driven through its own form on the seeded registry,
    /// with the refusing maintenance-service stand-in running on LICENSE_PORT.
    /// </summary>
    public class Form1Tests : IDisposable
    {
        /// <summary>
        /// Two folders above the test assembly's folder; MaintService.exe is looked up in the bin
        /// folder under it.
        /// </summary>
        static readonly string outDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        readonly Process service;
        readonly string viewerCode, studioCode;

        public Form1Tests()
        {
            viewerCode = Key(false).GetValue("Access Code") as string;
            studioCode = Key(true).GetValue("Access Code") as string;
            service = Process.Start(new ProcessStartInfo("mono", Path.Combine(outDir, "bin", "MaintService.exe")) { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the service writes its first line, so no test starts before the process
            // has produced output.
            service.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            service.Kill();
            Key(false, true).SetValue("Access Code", viewerCode);
            Key(true, true).SetValue("Access Code", studioCode);
        }

        /// <summary>
        /// Read-only unless write is true; OpenSubKey gives null if the key does not exist.
        /// </summary>
        static RegistryKey Key(bool studio, bool write = false)
        {
            return Registry.LocalMachine.OpenSubKey(studio ? @"SOFTWARE\Privitec\Studio" : @"SOFTWARE\Privitec\Viewer", write);
        }

        static T Get<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; Single throws if the name matches no control or more
            // than one, so a renamed or duplicated control fails the test here.
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>Answers the form's modal boxes: the save dialog gets savePath, message boxes are closed.</summary>
        static System.Windows.Forms.Timer AnswerDialogs(string savePath, List<string> seen)
        {
            // A WinForms timer ticks only while a message loop runs, such as the modal loop a
            // click opens, so it can answer a box while PerformClick is still waiting for it.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The list is copied because closing a form changes OpenForms during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    seen.Add(f.GetType().Name);
                    var all = new List<Control>();
                    // Controls holds only direct children, so a stack walks every nested control.
                    var todo = new Stack<Control>(f.Controls.Cast<Control>());
                    while (todo.Count > 0) { var c = todo.Pop(); all.Add(c); foreach (Control k in c.Controls) todo.Push(k); }
                    // A modal form with a combo box showing FlyViewer.fvl is taken as the save
                    // dialog; any other modal form is closed after its type name is recorded.
                    var name = all.OfType<ComboBox>().FirstOrDefault(c => c.Text == "FlyViewer.fvl");
                    if (name != null)
                    {
                        name.Text = savePath;
                        all.OfType<Button>().First(b => b.Text.Contains("Save")).PerformClick();
                    }
                    else
                        f.Close();
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void ShowsStoredCodesAndMaintenanceState()
        {
            using (var key = Key(false, true))
            {
                // Written before the form is built; the assertions below read the controls without
                // showing the form.
                key.SetValue("MaintKey", "K-OLD");
                key.SetValue("MaintExpires", "2020-01-31");
            }
            try
            {
                using (var form = new Form1())
                {
                    Assert.Equal(viewerCode, Get<TextBox>(form, "txtAccessCode").Text);
                    Assert.Equal(studioCode, Get<TextBox>(form, "txtStudioAccessCode").Text);
                    Assert.Equal("2020-01-31", Get<Label>(form, "dspMaintExpires").Text);
                    Assert.Equal("False", Get<Label>(form, "dspMaintValid").Text);
                    Assert.True(Get<Button>(form, "btnCheckCode").Enabled);
                    Assert.False(Get<Button>(form, "btnExport").Enabled);
                }
            }
            finally
            {
                // Both values are removed again so later tests see no maintenance state; false
                // makes a missing MaintKey no error.
                using (var key = Key(false, true)) { key.DeleteValue("MaintKey", false); key.DeleteValue("MaintExpires"); }
            }
        }

        [Fact]
        public void UpdateStoresTheCodeAndAnEmptyCodeCannotBeChecked()
        {
            // Set beforehand so the test can check that storing a new code removes it.
            Key(true, true).SetValue("MaintKey", "K-OLD");
            using (var form = new Form1())
            {
                form.Show();
                var code = Get<TextBox>(form, "txtStudioAccessCode");
                code.Text = "AT99-NEW";
                // Typing a code alone does not enable the check; only a stored, non-empty code
                // does, and storing an empty code disables it again.
                Assert.False(Get<Button>(form, "btnStudioMaint").Enabled);
                Assert.Equal("Check Subscription", Get<Button>(form, "btnStudioMaint").Text);
                Get<Button>(form, "btnStudioUpdate").PerformClick();
                Assert.Equal("AT99-NEW", Key(true).GetValue("Access Code"));
                Assert.Null(Key(true).GetValue("MaintKey"));
                Assert.True(Get<Button>(form, "btnStudioMaint").Enabled);

                code.Text = "";
                Get<Button>(form, "btnStudioUpdate").PerformClick();
                Assert.False(Get<Button>(form, "btnStudioMaint").Enabled);
            }
        }

        [Fact]
        public void CheckIsRefusedByTheServiceAndExportWritesTheStoredValues()
        {
            // A unique name, so repeated or parallel runs do not write the same file.
            string fvl = Path.Combine(Path.GetTempPath(), "FlyViewer-" + Guid.NewGuid().ToString("N") + ".fvl");
            var seen = new List<string>();
            using (var form = new Form1())
            using (AnswerDialogs(fvl, seen))
            {
                form.Show();
                // The service refuses the code, so validity stays False, a message box is shown
                // and closed, and the refusal is kept in MaintMessage.
                Get<Button>(form, "btnCheckCode").PerformClick();
                Assert.Equal("False", Get<Label>(form, "dspMaintValid").Text);
                Assert.Contains("MessageBoxForm", seen);
                Assert.Contains("'" + viewerCode + "' is not valid", Key(false).GetValue("MaintMessage") as string);
                Assert.True(Get<Button>(form, "btnExport").Enabled);

                Get<Button>(form, "btnExport").PerformClick();
                string[] lines = File.ReadAllLines(fvl);
                File.Delete(fvl);
                // The whole file is compared, so an extra, missing or reordered line fails.
                Assert.Equal(new[] { "Type=Viewer", "Access Code=" + viewerCode, "MaintExpires=?", "MaintCustomer=?", "MaintKey=?", "MaintServerName=?" }, lines);
            }
        }
    }
}
