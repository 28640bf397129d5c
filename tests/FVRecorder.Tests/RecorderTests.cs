/*
 * Checks the recorder's list, viewer, saved screen details, auto-start replay and error dialogs
 * against one recorded session. RecordingFixture is built once for the class and shared by every
 * test. It opens a recorded session at the simulated host, goes from sign-on to the menu and then
 * to the inquiry screen, and stops the session. It then takes the newest recording carrying that
 * session's prefix. Each test opens that recording by name. Two tests run a WinForms timer that
 * closes modal forms, because the ViewRecording constructor can raise dialogs that would otherwise
 * block the test thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using OBVOZA;
using OBVOZA.Tests;
using ValvoRa.Tests;
using Xunit;

namespace FVRecorder.Tests
{
    /// <summary>
    /// A recorded session at the simulated host: signed on, inquiry chosen, ended.
    /// </summary>
    public class RecordingFixture : ServiceFixture
    {
        /// <summary>
        /// Shared with the tests, which reach the server and settings through it.
        /// </summary>
        public Main main;
        /// <summary>
        /// Recording name without its extension, as ViewRecording and the server calls take it.
        /// </summary>
        public string recName;

        public RecordingFixture()
        {
            main = new Main();
            // The true argument makes SimSession add the record option to its connect request.
            SimSession user = new SimSession(main.server, true);
            user.Type("[enter]", "tester1", "secret");
            // Each step waits on the screen's name attribute before typing again, because typing
            // into the previous screen's fields would send the wrong values.
            SimSession.WaitFor(() => user.Screen.GetAttribute("name") == "MENU");
            // Choosing option 1 on the menu leads to the INQUIRY screen.
            user.Type("[enter]", "1");
            SimSession.WaitFor(() => user.Screen.GetAttribute("name") == "INQUIRY");
            user.Stop();
            // Names of this session's recordings start with this prefix, with the id padded to
            // three digits; for id "7" it is "default_S007_".
            string prefix = "default_S" + user.id.PadLeft(3, '0') + "_";
            // Max picks the greatest matching name in string order. If no name matches, Max
            // returns null and the Substring call below throws.
            recName = main.server.SessionCommand("listrecs", null).DocumentElement.SelectNodes("File")
                .Cast<System.Xml.XmlElement>().Select(f => f.GetAttribute("name")).Where(n => n.StartsWith(prefix)).Max();
            // Drops the last four characters, the ".rec" that the list test appends again;
            // "default_S007_x.rec" becomes "default_S007_x".
            recName = recName.Substring(0, recName.Length - 4);
        }
    }

    public class RecorderTests : IClassFixture<RecordingFixture>
    {
        RecordingFixture rec;

        public RecorderTests(RecordingFixture rec)
        {
            this.rec = rec;
        }

        [Fact]
        public void ManagerListsTheRecordingThroughItsFilter()
        {
            RecListView list = new RecListView();
            list.RefreshList(rec.main.server, "default*");
            Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.Text == rec.recName + ".rec");
            // A filter that matches nothing leaves the list empty, so RefreshList replaces the
            // earlier items rather than adding to them.
            list.RefreshList(rec.main.server, "nomatch*");
            Assert.Empty(list.Items);
        }

        [Fact]
        public void ViewerShowsTheScreensInOrderAndFindsTheUserIDWhereItWasTyped()
        {
            ViewRecording vr = new ViewRecording(rec.main, rec.main.server, rec.recName, false);
            // Only the first three screens are compared, in the order the fixture passed through
            // them.
            Assert.Equal(new[] { "SIGNON", "MENU", "INQUIRY" }, vr.recScreens.Select(s => s.sv.screenName).Take(3));
            // The search text differs in case from the typed "tester1", so this passes only if the
            // search ignores case.
            SearchInfoArgs args = new SearchInfoArgs("Tester1", 0);
            Assert.True(vr.SearchForText(args));
            // Assert.Same requires the very object at index 0, the sign-on screen where the user
            // ID was typed.
            Assert.Same(vr.recScreens[0], vr.recScreens.Find(s => s.ContainsText("tester1")));
        }

        [Fact]
        public void SavedScreenDetailsComeBackOnReopening()
        {
            ViewRecording vr = new ViewRecording(rec.main, rec.main.server, rec.recName, false);
            // The second screen is addressed by its timestamp; the empty argument is passed
            // between the short description and the comment.
            rec.main.server.UpdateRecScreenDetails(rec.recName, vr.recScreens[1].screenTS, "Main menu", "After sign-on", "", "line 1\nline 2");
            vr = new ViewRecording(rec.main, rec.main.server, rec.recName, false);
            Assert.Equal("Main menu", vr.recScreens[1].sv.screenName);
            Assert.Equal("After sign-on", vr.recScreens[1].sv.screenShortDesc);
            // The comment was saved with "\n" and comes back with "\r\n", so line ends are
            // converted on the way.
            Assert.Equal("line 1\r\nline 2", vr.recScreens[1].sv.screenComment);
        }

        [Fact]
        public void AutoStartReplaysTheRecordingUpToTheChosenScreen()
        {
            ViewRecording vr = new ViewRecording(rec.main, rec.main.server, rec.recName, true);
            rec.main.settings.AddAutoStart("To Menu", rec.recName, "default", "", vr.recScreens[1].screenTS);
            // The name "To Menu" is stored as "to_menu". Single throws unless exactly one stored
            // name matches, ignoring case.
            string name = rec.main.settings.AutoStartNames.Single(n => n.ToLower() == "to_menu");
            SessionViewer sv = new SessionViewer();
            try
            {
                Assert.True(sv.StartSession(rec.main.server, "default", "", false, new AutoStarter(rec.main.server, rec.main, name)));
                // Replay is given up to 40 seconds to reach MENU.
                SimSession.WaitFor(() => sv.screenName == "MENU", 40000);
                // Waiting three more seconds and still finding MENU shows that replay stops at the
                // chosen screen instead of going on to INQUIRY.
                Thread.Sleep(3000);
                Assert.Equal("MENU", sv.screenName);
                // Row 3 from column 9 for 13 characters, the length of "USER: TESTER1".
                Assert.Equal("USER: TESTER1", sv.GetScreenText(3, 9, 13));
            }
            finally
            {
                // Disconnects and deletes the auto-start even when an assertion fails, so later
                // runs do not find a second "to_menu".
                sv.Disconnect();
                Assert.True(rec.main.settings.DeleteAutoStart(name));
            }
        }

        [Fact]
        public void MergedRecordingsAreShownWhenTheLastOneFailsToLoad()
        {
            // The timer ticks on the UI thread. A modal dialog's own message loop still dispatches
            // these ticks, so the dialogs raised inside the constructor get closed.
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 300 };
            closer.Tick += delegate
            {
                // ToList takes a snapshot first, because closing a form changes
                // Application.OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    f.Close();
            };
            closer.Start();
            // The first name exists and the second does not, so loading fails on the last
            // recording of the list.
            ViewRecording vr = new ViewRecording(rec.main, rec.main.server, new List<string> { rec.recName, "nosuch" }, false);
            closer.Stop();
            // The sessions panel still holds controls, so the recording that did load is shown.
            Assert.NotEmpty(vr.Controls.Find("pnlSessions", true).Single().Controls);
        }

        [Fact]
        public void TypedValuesKeepAnEqualsSign()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // The value part "A=B" holds an equals sign of its own, after the row, column and
            // length.
            doc.LoadXml("<Line>1 changes=[enter]\n3,10,5=A=B</Line>");
            string aid;
            // Single also requires that exactly one field change is parsed from the line.
            Assert.Equal("A=B", FieldChange.FromXmlLine(doc.DocumentElement, out aid).Single().value);
        }

        [Fact]
        public void MissingRecordingGetsTheCodesMessage()
        {
            List<string> seen = new List<string>();
            System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 300 };
            closer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    seen.Add(f.Text);
                    f.Close();
                }
            };
            closer.Start();
            ViewRecording vr = new ViewRecording(rec.main, rec.main.server, "nosuch", false);
            closer.Stop();
            Assert.True(vr.Cancelled);
            // Exactly one modal form appeared, and its title names the missing recording.
            Assert.Equal(new[] { "Unable to Read nosuch" }, seen);
        }
    }
}
