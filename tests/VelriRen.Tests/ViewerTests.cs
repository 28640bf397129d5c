/*
 * Tests the log viewer form and its parser, partly on a bundled sample log and partly on small
 * logs written to the temp folder. Forms are shown and painted into bitmaps so that their drawing
 * code runs, and mouse input reaches the controls by calling their protected handlers through
 * reflection. Parse and settings errors open modal message boxes, so a timer closes them and
 * records their captions for the asserts. The settings test rewrites the viewer's config file and
 * puts back the earlier content afterward.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace VelriRen.Tests
{
    /// <summary>
    /// The Application Log Viewer and the viewer controls, run under Xvfb on Sample.log (the layout
    /// 012's SentinelCommon writes) and SampleTask.xml.
    /// </summary>
    public class ViewerTests
    {
        static readonly string dir = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string sample = Path.Combine(dir, "Sample.log");

        static void Paint(Control c)
        {
            // Drawing into a bitmap runs the control's paint code without a screen capture; the
            // bitmap is thrown away.
            using (Bitmap bmp = new Bitmap(c.Width, c.Height))
                c.DrawToBitmap(bmp, new Rectangle(0, 0, c.Width, c.Height));
        }

        static void Mouse(Control c, string handler, MouseButtons button, int x, int y)
        {
            // OnMouseMove and OnMouseDown are protected on Control, so reflection is the only way
            // to call them from here; the event carries one click and no wheel movement.
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(c, new object[] { new MouseEventArgs(button, 1, x, y, 0) });
        }

        static string WriteLog(string name, params string[] lines)
        {
            // The fixed name in the temp folder means each run overwrites the file from the
            // previous run.
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>A stopped timer that closes the modal boxes and keeps their captions once started.</summary>
        static Timer Closer(List<string> boxes)
        {
            // This is a Windows Forms timer, so its ticks run on the UI thread, and the modal
            // box's own message loop keeps them firing while the box is open.
            Timer closer = new Timer { Interval = 200 };
            closer.Tick += delegate
            {
                // The open forms are copied to a list first, because closing a form changes the
                // collection being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    boxes.Add(f.Text);
                    f.Close();
                }
            };
            return closer;
        }

        [Fact]
        public void FileOpen_ShowsTheLogAndItsWorkItems_AndSelectingAnItemScrollsTheLog()
        {
            using (LogViewerForm form = new LogViewerForm())
            {
                form.Show();
                form.OpenLog(sample);
                Paint(form.logViewer);
                Paint(form.workItemViewer);

                // The sample log holds 14 entries, and each must parse into the line class for its
                // kind, in file order.
                Assert.Equal(new[] { "LogTaskStart", "LogState", "LogLine", "LogLine", "LogCodePoint", "LogNextScreen", "LogState",
                    "LogLine", "LogNextScreen", "LogState", "LogNextScreen", "LogAlert", "LogWSExcpt", "LogTaskStart" },
                    form.logViewer.lines.Select(l => l.GetType().Name));
                // Only four of these entries count as work items.
                Assert.Equal(new[] { "LogHighResponseTime", "LogMonitorReject", "LogAlertStuck", "LogWSExcept" },
                    LogLine.FindWorkItems(sample, form.logViewer.lines).Select(w => w.itemSource.ToString()));
                // The next start's File / Open begins in the folder of this log (saved in LogViewer.cfg).
                Assert.Equal(Path.GetDirectoryName(sample), new LogViewerOptions().FileOpenFolder);

                // Click the last work item (the exception): the log scrolls to its line.
                List<string> selected = new List<string>();
                form.workItemViewer.lineSelected += selected.Add;
                // The scan starts at the bottom edge and moves up at x = 20 until the cursor turns
                // into a hand over an item, so it finds the lowest item, the exception; if it
                // never changes, the loop ends at y = 0.
                int y = form.workItemViewer.Height;
                while (form.workItemViewer.Cursor != Cursors.Hand && --y > 0)
                    Mouse(form.workItemViewer, "OnMouseMove", MouseButtons.None, 20, y);
                Mouse(form.workItemViewer, "OnMouseDown", MouseButtons.Left, 20, y);
                // The selection event reports the time of the selected item's log line.
                Assert.Equal(new[] { "09:15:15:100" }, selected);
                // A scroll position above zero shows that the log moved to reach that line.
                Assert.True(form.logViewer.Controls.OfType<VScrollBar>().Single().Value > 0);
            }
        }

        [Fact]
        public void FileOpen_OfAMalformedLog_ReportsTheParseErrorAndLeavesTheViewEmpty()
        {
            // The second line has a non-digit level in its brackets, which is the parse error
            // under test.
            string bad = WriteLog("VelriRen-bad.log", "09:15:00:100 [1] Connect        ok", "09:15:01:000 [x] Connect        level is no digit", "09:15:02:000 [1] Connect        ok");
            List<string> boxes = new List<string>();
            Timer closer = Closer(boxes);
            using (LogViewerForm form = new LogViewerForm())
            {
                form.Show();
                // The timer must be running before OpenLog, because OpenLog does not return until
                // its message box is closed.
                closer.Start();
                form.OpenLog(bad);
                closer.Stop();
                Paint(form.logViewer);
                // After the error, no lines are kept.
                Assert.Null(form.logViewer.lines);
                Assert.Equal(new[] { "Log File Parsing Exception" }, boxes);
            }
        }

        [Fact]
        public void Options_OfAnEmptySettingsFile_ReportTheErrorAndStartFromTheirDefaults()
        {
            string cfg = SchemaOptions.GetConfigFileName("LogViewer");
            string saved = File.Exists(cfg) ? File.ReadAllText(cfg) : null;
            // An empty file makes loading the options fail.
            File.WriteAllText(cfg, "");
            List<string> boxes = new List<string>();
            try
            {
                LogViewerOptions options;
                using (Timer closer = Closer(boxes))
                {
                    closer.Start();
                    options = new LogViewerOptions();
                }
                // One message box is reported, and the options still hold their default font.
                Assert.Equal(new[] { "Exception Loading Configuration" }, boxes);
                Assert.Equal("Arial", options.BodyFontString);
                options.BodyFontString = "Courier New";
                // Setting the font saves it, so a fresh instance reads Courier New back from the
                // file.
                Assert.Equal("Courier New", new LogViewerOptions().BodyFontString);
            }
            finally
            {
                // Restores the earlier config file, or deletes the one this test created.
                if (saved == null) File.Delete(cfg); else File.WriteAllText(cfg, saved);
            }
        }

        [Fact]
        public void ParseLogFile_SkipsTextBeforeTheFirstEntry_AndKeepsAnEntryWithABadTime()
        {
            // The first two lines come before any timestamped entry and are skipped; the hour 99
            // cannot be parsed as a time.
            string path = WriteLog("VelriRen-loose.log", "header text", "\tindented", "99:15:00:100 [1] Connect        ok");
            List<LogLine> lines = LogLine.ParseLogFile(path, new LogViewerOptions(), true);
            // The entry is kept with the smallest DateTime value in place of its time.
            Assert.Equal(DateTime.MinValue, lines.Single().timeStamp);
        }

        [Fact]
        public void ParseLogFile_TakesBlankLinesAndEntriesWithoutTheirUsualParts()
        {
            string path = WriteLog("VelriRen-odd.log",
                "09:15:00:000 [1] TaskStart      Inquiry Start",
                "\tUserID",
                "09:15:00:100 [2] Execute        StateHandler x doLogin()",
                "09:15:00:150 [1] AdminAlert     Stuck on screen A",
                "09:15:00:200 [4] NextScreen     Keys=[enter]",
                "09:15:00:200 [4] Monitor        FieldChanges",
                "\t1,2,3=a=b",
                "",
                "09:15:00:200 [4] Before         Screen: A (1-1); OriginOffset:0; Cursor:1,1",
                "\t   1234567890",
                "\t 1 first line",
                "",
                "09:15:10:000 [4] After          Screen: B (2-2); OriginOffset:0; Cursor:1,1",
                "\t   1234567890",
                "\t 1 second    ");
            List<LogLine> lines = LogLine.ParseLogFile(path, new LogViewerOptions(), true);
            // The Execute entry gets the type StateHandler, while the Monitor, Before and After
            // entries and the blank lines add no entries to the list.
            Assert.Equal(new[] { "TaskStart", "StateHandler", "AdminAlert", "NextScreen" }, lines.Select(l => l.type));
        }

        [Fact]
        public void FindWorkItems_ExceptionsAboutTheMonitorAndDelaysAtTheLimitAreNoIssues()
        {
            // Before and After are exactly 10,000 ms apart (09:15:00:000 to 09:15:10:000), which
            // this test shows is not reported as a high response time.
            string path = WriteLog("VelriRen-rules.log",
                "09:15:00:000 [4] NextScreen     Keys=[enter]",
                "09:15:00:000 [4] Before         Screen: A (1-1); OriginOffset:0; Cursor:1,1",
                "\t   1234567890",
                "\t 1 first line",
                "09:15:10:000 [4] After          Screen: B (2-2); OriginOffset:0; Cursor:1,1",
                "\t   1234567890",
                "\t 1 second    ",
                "09:15:10:000 [1] WSExcpt        Monitor connection closed",
                "09:15:10:100 [1] WSExcpt        Host session lost");
            List<LogLine> lines = LogLine.ParseLogFile(path, new LogViewerOptions(), true);
            // The exception about the monitor connection is not reported; only the host session
            // exception becomes a work item.
            Assert.Equal(new[] { "Host session lost" }, LogLine.FindWorkItems(path, lines).Select(w => w.description));
        }
    }
}
