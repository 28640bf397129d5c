/*
 * Checks the monitor's live SessionViewer and the SessionDetails window against sessions that
 * SimSession opens and drives at the simulated host. The class fixture only makes sure the service
 * is running; each test opens and stops its own session. The viewer is checked by screen name and
 * by text cut from fixed screen positions. After the session stops, the viewer is expected to
 * report an error.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using OBVOZA;
using ValvoRa.Tests;
using Xunit;

namespace OBVOZA.Tests
{
    /// <summary>
    /// The monitor's screen (SessionViewer in live mode) and the session details window of 005,
    /// against the emulation service stand-in and a session at its simulated host.
    /// </summary>
    public class MonitorTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Read from the environment on each access.
        /// </summary>
        static int Port { get { return Int32.Parse(Environment.GetEnvironmentVariable("FV_ADMIN_PORT") ?? "18082"); } }

        [Fact]
        public void MonitorFollowsTheSessionUntilItEnds()
        {
            FVTermServer server = new FVTermServer("localhost", Port);
            SimSession user = new SimSession(server, false);
            SessionViewer sv = new SessionViewer();
            // The viewer attaches to the session that SimSession already opened, by its id.
            Assert.True(sv.Connect(server, user.id));
            Assert.Equal("SIGNON", sv.screenName);
            // Row 5 from column 9 for 13 characters.
            Assert.Equal("USER ID  ===>", sv.GetScreenText(5, 9, 13));

            user.Type("[enter]", "tester1");
            // The viewer follows the host screen by itself; the wait allows time for the update to
            // arrive.
            SimSession.WaitFor(() => sv.screenName == "MENU");
            Assert.Equal("USER: TESTER1", sv.GetScreenText(3, 9, 13));

            user.Stop();
            // Stopping the session makes the viewer's next request fail, and that failure is
            // exposed through ExceptionInfo.
            SimSession.WaitFor(() => sv.ExceptionInfo != null);
            Assert.StartsWith("Console Request Error: ", sv.ExceptionInfo);
        }

        [Fact]
        public void DetailsShowTheSessionsValues()
        {
            FVServer server = new FVServer("localhost", Port);
            SimSession user = new SimSession(server, false);
            try
            {
                SessionDetails details = new SessionDetails(server, server.SessionCommand("details", user.id));
                // The window's first control is taken as the ListView. Its rows are keyed by
                // path-like names, with the value in the second column.
                ListViewItem[] rows = ((ListView)details.Controls[0]).Items.Cast<ListViewItem>().ToArray();
                Assert.Contains(rows, r => r.Text == "Details/Session/@Identifier" && r.SubItems[1].Text == user.id);
                Assert.Contains(rows, r => r.Text == "Details/Session/ScreenName" && r.SubItems[1].Text == "SIGNON");
            }
            finally
            {
                // Stops the session even if an assertion fails.
                user.Stop();
            }
        }
    }
}
