using System;
using System.IO;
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
			string why = null;
			Assert.False(HostConnection.CheckKey(conn.sessionKey, ref why));
		}

		[Fact]
		public void TransfersByKeyWithoutConnecting()
		{
			HostConnection conn = new HostConnection();
			conn.connect();
			conn.disconnect("reserve");
			string name = "vr" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt";
			File.WriteAllText(Path.Combine(HostConnection.GetXferRootFolder(), "xfersTo", name), "DATA SET TEXT");
			HostConnection byKey = new HostConnection();      // as FlowMacros (xfer3270, endxfer) and 008 call them
			byKey.sessionKey = conn.sessionKey;
			try {
				Assert.StartsWith("OK", byKey.send3270File(name, "TEST.VR", ""));
				Assert.StartsWith("OK", byKey.receive3270File("TEST.VR", name, ""));
				Assert.Equal("DATA SET TEXT", File.ReadAllText(Path.Combine(HostConnection.GetXferRootFolder(), "xfersFrom", name)));
				Assert.StartsWith("OK", byKey.endFileXfer());
				Assert.False(byKey.connected);
			} finally {
				conn.connect();
				conn.disconnect("stop");
			}
		}

		[Fact]
		public void ConnectWithTheServiceDownEndsInSCException()
		{
			if (!service.Owned)
				return;     // a service started outside the tests is not stopped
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
				service.Start();
			}
		}
	}
}
