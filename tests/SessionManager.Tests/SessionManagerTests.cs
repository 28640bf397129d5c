/*
 * Drives one pooled session through its life cycle with the session-pool SDK and checks each step
 * against the session table read straight from the engine. Each assertion depends on the state
 * left by the step before, so the steps must keep their order.
 */
using System;
using System.Threading;
using FVTermLink;
using ValvoRa.Tests;
using Xunit;

namespace SessionManager.Tests
{
	/// <summary>
	/// A pooled session taken, reserved, released and stopped through the session-pool SDK, as the
	/// service's session table shows it.
	/// </summary>
	public class SessionManagerTests : IClassFixture<ServiceFixture>
	{
		class Pooled : Privitec.SessionManager.SessionManager
		{
			public Pooled(string pool) : base(pool, 10, false) { }
			public Pooled(string sessionKey, bool reattach) : base(sessionKey) { }
		}

		static SessionInfo Row(string key)
		{
			return EngineLink.Engine.GetSession(key);
		}

		/// <summary>
		/// Polls up to 100 times at 100 ms, about 10 seconds, then asserts once more.
		/// </summary>
		static void WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 100 && !done(); i++)
				Thread.Sleep(100);
			Assert.True(done());
		}

		[Fact]
		public void PooledSessionIsTakenReservedReleasedAndStopped()
		{
			Pooled taken = new Pooled("testpool");
			Assert.Null(taken.ConnectError);
			string key = taken.HostConnection.sessionKey;
			Assert.Equal("active", Row(key).state);

			Assert.Equal(key, taken.Reserve());
			Assert.Equal("reserved", Row(key).state);

			Pooled reattached = new Pooled(key, true);
			Assert.Null(reattached.ConnectError);
			reattached.Release();
			// Polled rather than read once, since the table may not show the release at once.
			WaitFor(() => Row(key).state == "available");

			Pooled again = new Pooled("testpool");
			Assert.Equal(key, again.HostConnection.sessionKey);
			// The same key with newSession false shows the released session was handed out again,
			// not a new one started.
			Assert.False(again.HostConnection.newSession);
			again.Stop();
			WaitFor(() => Row(key) == null);
		}
	}
}
