/*
 * Exercises HostConnection against the shared ServiceFixture's emulation service: a sign-on that
 * types a user ID and reads it back, and a connect while the service is stopped.
 */
using System;
using Xunit;

namespace ValvoRa.Tests
{
	/// <summary>
	/// ValvoRa as its callers use it, against the emulation service stand-in and its simulated host.
	/// </summary>
	public class HostConnectionTests : IClassFixture<ServiceFixture>
	{
		readonly ServiceFixture service;

		public HostConnectionTests(ServiceFixture service)
		{
			this.service = service;
		}

		[Fact]
		public void SignOnAnswersWithTheUserID()
		{
			HostConnection conn = new HostConnection();
			conn.connect();
			try {
				HostScreen screen = conn.getScreen();
				// Read before typing so the later comparison shows the host wrote the screen after
				// enter.
				int before = screen.hostWriteCount;
				screen.putKeys("TESTUSR");
				Assert.True(screen.putCommand("[enter]", 10000));
				Assert.Equal("changed", screen.waitForUpdateFlag);
				Assert.True(screen.hostWriteCount > before);
				Assert.Contains("TESTUSR", screen.text);
				Assert.True(HostConnection.CheckKey(conn.sessionKey));
			} finally {
				conn.disconnect("stop");
			}
			// After the stop disconnect the same key no longer passes the check.
			string why = null;
			Assert.False(HostConnection.CheckKey(conn.sessionKey, ref why));
		}

		[Fact]
		public void ConnectWithTheServiceDownEndsInSCException()
		{
			// A service started outside the fixture would keep answering after Stop, so connect
			// would not fail.
			Assert.True(service.Owned, "stop the service started outside the tests first");
			service.Stop();
			try {
				HostConnection conn = new HostConnection();
				SCException e = Assert.Throws<SCException>(() => conn.connect());
				Assert.Equal("Screen Integration Error during HostConnection.connect (terminal service not available)", e.Message);
				Assert.False(conn.connected);
				// the server-wide queries answer as FVHealth and SCWebSvc test for an engine that is not there
				Assert.Equal(-1, conn.availableSessions);
				Assert.Equal(0, HostConnection.allocatedSessions);
				Assert.False(HostConnection.serverOnHold);
				Assert.Equal((FVTermFeatures)0, HostConnection.GetFVTermFeatures());
			} finally {
				// Restarted in finally so the other tests still find the service when an assertion
				// here fails.
				service.Start();
			}
		}
	}
}
