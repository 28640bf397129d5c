/*
 * Tracks one session pool's settings and, when a timeout is set, runs a background thread that
 * periodically tops up the pool, hands each new session to a hook and then releases it. The static
 * heldSessionKeys table is shared by every pool. It maps each reserved session key to the time it
 * was held, and the three static helpers lock it for each access. After each top-up pass, the
 * thread passes every held key and its age to FreeHeldSession. PokeSession and FreeHeldSession do
 * nothing here, so derived classes override them to act.
 */
using System;
using System.Threading;
using System.Collections;
using ValvoRa;

namespace Privitec.SessionManager {

    // Structures for use in the FSC Session Manager classes and derivatives.

	public class PoolInfo {
		/// <summary>
		/// Shared by all PoolInfo instances, so every pool's poke pass counts held keys from every
		/// pool.
		/// </summary>
		public static Hashtable heldSessionKeys = new Hashtable(); // sessionKey=>DateTime

		/// <summary>
		/// Stays null when timeoutMinutes is zero or less, because the constructor starts no thread
		/// then.
		/// </summary>
		public Thread pokeThread;
		public string name;
		public string hostName;
		public int maxAllocSessions;
		public int timeoutMinutes;
		public int minAvailableSessions;

		/// <summary>
		/// Read only before each sleep, so a thread already sleeping when this is set still runs
		/// one more full pass.
		/// </summary>
		public bool shuttingDown = false;

		public static void FreeHeldSessionKey(string sessionKey) {
            lock (heldSessionKeys) {
                if (heldSessionKeys.ContainsKey(sessionKey)) {
				    heldSessionKeys.Remove(sessionKey);
			    }
            }
		}

		/// <summary>
		/// Indexer assignment overwrites, so holding a key again restarts its age from now.
		/// </summary>
		public static void AddHeldSessionKey(string sessionKey) {
            lock (heldSessionKeys) {
                heldSessionKeys[sessionKey] = DateTime.Now;
            }
        }

		/// <summary>
		/// Returns TimeSpan.MinValue for an unknown key or one stored as DateTime.MinValue;
		/// otherwise returns the elapsed time, so a key held 25 minutes ago gives 25 minutes.
		/// </summary>
		public static TimeSpan GetHeldSessionAge(string sessionKey) {
            lock (heldSessionKeys) {
			    if (heldSessionKeys.ContainsKey(sessionKey)) {
				    DateTime heldAt = (DateTime)heldSessionKeys[sessionKey];
				    if (heldAt != System.DateTime.MinValue) {
					    return System.DateTime.Now - heldAt;
				    }
				    return System.TimeSpan.MinValue;
			    }
            }
			return System.TimeSpan.MinValue;
		}

        public PoolInfo(string name, int maxAllocSessions, int minAvailableSessions, int timeoutMinutes, string hostName) {
			this.name = name;
			this.maxAllocSessions = maxAllocSessions;
			this.minAvailableSessions = minAvailableSessions;
			this.timeoutMinutes = timeoutMinutes;
			this.hostName = hostName;

			if (timeoutMinutes > 0) {
				pokeThread = new Thread(new ThreadStart(PokeThread));
				// A background thread does not keep the process alive at exit.
				pokeThread.IsBackground = true;
				pokeThread.Start();
			}
		}

		~PoolInfo() {
			if (pokeThread != null) {
				pokeThread.Abort();
			}
		}

		protected virtual void PokeThread() {
			int currentConnections;
			int i;

			// get session maximums required for pre-allocation
			HostConnection prepHost = new HostConnection();
			// Caps the connections opened per pass, using the pool maximum and falling back to
			// pooled licenses; if both are zero the thread ends without ever looping.
			int maxConnnections = prepHost.poolGetMaxCount(name);
			if (maxConnnections == 0) {
				maxConnnections = prepHost.sessionPooledLicenses;
			}
			if (maxConnnections == 0) {
				return; // no sessions are allocated
			}
			// Reused every pass; only the first currentConnections slots are read, so entries left
			// from earlier passes are ignored.
			HostConnection[] holInitialConnections = new HostConnection[maxConnnections];

			int srcActive;
            int srcAlloc;

			while (!shuttingDown) {
				Thread.Sleep(timeoutMinutes * 60000);

				HostConnection oHost = null;
				// Any exception in a pass is swallowed so the loop keeps running.
				try {
					currentConnections = 0;

					// Allocate and release new sessions until there are no more
					// pool sessions allocated than active.
					srcActive = prepHost.poolGetActiveCount(name);
					srcAlloc = prepHost.poolGetAllocCount(name);
					// Example: active 3, held 1, allocated 6 gives 4 < 6, so one session connects;
					// the counts are then re-read.
					while (currentConnections < maxConnnections && srcActive + heldSessionKeys.Count < srcAlloc) {
						oHost = null;
						try {
							oHost = holInitialConnections[currentConnections] = new HostConnection();
							oHost.sessionPool = name;
							oHost.hostName = hostName;
							oHost.connectRetries = 0;
							// With zero retries, a connect that gets no session fails at once, and
							// the catch ends allocation for this pass.
							oHost.connect();
							oHost.logText("Pool", "Poke thread for Pool [" + name + "], Host [" + hostName + "] Session " + oHost.sessionKey);

							currentConnections++;
						} catch (Exception e) {
							if (oHost != null) {
								oHost.logText("Pool", "Poke thread for Pool [" + name + "], Exception: " + e.ToString());
								if (oHost.connected) {
									oHost.disconnect(DISCONNECT.STOP);
								}
							}
							break;
						}

						srcActive = prepHost.poolGetActiveCount(name);
						srcAlloc = prepHost.poolGetAllocCount(name);
					}

					// Poke and release the prepared sessions
					for (i = 0; i < currentConnections; i++) {
						oHost = holInitialConnections[i];
						if (oHost == null) {
							continue;
						}
						// Runs before release; a session the hook leaves disconnected or keyless
						// is not released.
						PokeSession(oHost);
						if (oHost.connected && !String.IsNullOrEmpty(oHost.sessionKey)) {
							oHost.logText("Pool", "Releasing Session: " + oHost.sessionKey);
							oHost.disconnect(DISCONNECT.RELEASE);
						}
					}

					// Free any held sessions which have been abandoned.
					if (heldSessionKeys.Count > 0) {
						string[] sessions = null;

                        // The keys are copied under the lock, so FreeHeldSession can remove keys
                        // without invalidating an enumeration.
                        lock (heldSessionKeys) {
                            sessions = new String[heldSessionKeys.Count];
                            heldSessionKeys.Keys.CopyTo(sessions, 0);
                        }

						if (sessions != null) {
							foreach (String s in sessions) {
								// The age is TimeSpan.MinValue if the key was freed after the
								// copy.
								FreeHeldSession(s, GetHeldSessionAge(s));
							}
						}
					}
				} catch (Exception) {
				}
			}
		}

		public virtual void PokeSession(HostConnection oHost) {
		}

		public virtual void FreeHeldSession(string sessionKey, TimeSpan age) {
		}
	}
}
