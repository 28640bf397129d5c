using System;
using System.Configuration;
using System.Threading;
using ValvoRa;

namespace Privitec.SessionManager {
	/// <summary>
	/// PoolConfig class.  Pool settings loaded from the Application Configuration File.
	/// </summary>
	internal class PoolConfig {
		/// <summary>
		/// One slot per configured pool, filled in order of first use; a null slot or null name
		/// marks the end of the used slots.
		/// </summary>
		public static PoolInfo[] pools;
		public PoolInfo pool;

		/// <summary>
		/// Minus one means not read yet; a missing or bad fsc.numPools value becomes zero.
		/// </summary>
		static int statNumPools = -1; // Loaded from .config file on first use.
		/// <summary>
		/// Runs before any PoolConfig is made, so the size read here fixes how many pool names can
		/// ever be registered.
		/// </summary>
		static PoolConfig() {
			pools = new PoolInfo[numPools];
		}

		/// <summary>
		/// Finds the pool by name or claims the first empty slot for it; all PoolConfig objects for
		/// one name share the same PoolInfo. The lock keeps two threads from creating the same pool
		/// twice.
		/// </summary>
		public PoolConfig(string name, SessionManager sm) {
			int i;
            lock (pools) {
                // Is there a pool with this name?
                for (i = 0; i < numPools; i++) {
                    if (pools[i] == null || pools[i].name == null) {
                        break;
                    }
                    if (pools[i].name == name) {
                        pool = pools[i];
                        break;
                    }
                }
                // Reached only when every slot holds a different name, or when numPools is zero;
                // an unknown name otherwise gets a new slot.
                if (i == numPools) {
                    throw new Exception("PoolConfig object constructor: No Pool named " + name + " is defined in the Application configuration file");
                }

                // add it
                if (pools[i] == null) {
                    // retrieve keys from .config
                    AppSettingsReader configurationAppSettings = new AppSettingsReader();
                    int maxAllocSessions;
                    int minAvailSessions;
                    int timeoutMinutes;
                    string hostName;

                    //maxAllocSessions
                    try {
                        maxAllocSessions = (int)configurationAppSettings.GetValue("fsc.pool." + name + ".maxAllocSessions", typeof(int));
                    } catch {
                        maxAllocSessions = 2;
                    }

                    //minAvailSessions
                    try {
                        minAvailSessions = (int)configurationAppSettings.GetValue("fsc.pool." + name + ".minAvailSessions", typeof(int));
                    } catch {
                        minAvailSessions = 0;
                    }

                    //timeoutMinutes
                    try {
                        timeoutMinutes = (int)configurationAppSettings.GetValue("fsc.pool." + name + ".timeoutMinutes", typeof(int));
                    } catch {
                        timeoutMinutes = 0;
                    }

                    //hostName
                    try {
                        hostName = (String)configurationAppSettings.GetValue("fsc.pool." + name + ".hostName", typeof(String));
                    } catch {
                        hostName = "";
                    }

                    // create it
                    pools[i] = sm.PoolInfoFactory(name, maxAllocSessions, minAvailSessions, timeoutMinutes, hostName);
                    pool = pools[i];
                }//if (pools[i] == null) 
            }//lock(pools)
		}

		public string hostName {
			get {
                return pool.hostName;
			}
		}

		public string name {
			get {
				return pool.name;
			}
		}
		public int maxAllocSessions {
			get {
				return pool.maxAllocSessions;
			}
		}
		public int minAvailSessions {
			get {
				return pool.minAvailableSessions;
			}
		}
		public int timeoutMinutes {
			get {
				return pool.timeoutMinutes;
			}
		}
		/// <summary>
		/// Read once and cached; later changes to the configuration file are not seen.
		/// </summary>
		public static int numPools {
			get {
				if (statNumPools == -1) {
					try {
						AppSettingsReader configurationAppSettings = new AppSettingsReader();
						statNumPools = (int)configurationAppSettings.GetValue("fsc.numPools", typeof(int));
					} catch (Exception ke) {
						ke.Message.ToString();
						statNumPools = 0;
					}
				} //statNumPools == -1
				return statNumPools;
			}
		}
	} // end PoolConfig class

	//////////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Run some actions on a thread.
	/// </summary>
	internal class PooledSession {
		private SessionManager caller;
		public Thread thread;
		private string action;

		public PooledSession(SessionManager caller, string action) {
			this.caller = caller;
			this.action = action;
		}

		/// <summary>
		/// Runs one of release, expand or stop on its own thread. The finally releases
		/// sessionsMutex only when this thread still holds it, so every path that gives up the
		/// mutex must clear bLocked first.
		/// </summary>
		public void ThreadCode() {
			bool bLocked = false;
			try {
				if (action == "release") {
					try {
						// Perform last chance operations
						// 1) for SessionManager: none
						// 2) for the caller derivative class: do whatever they want.
						//		copyfile, append, update, http interactive whatever...
						caller.SessionPreRelease(caller.HostConnection);

						// If the mutex is not taken within 30 seconds, nothing is released or
						// stopped.
						bLocked = SessionManager.sessionsMutex.WaitOne(30000);
						if (bLocked) {
							// Release or shrink?
							if (caller.HostConnection.poolGetAllocCount() > caller.PoolCfg.maxAllocSessions) {
								// Terminate
								int allocCount = caller.HostConnection.poolGetAllocCount() - 1;
								caller.HostConnection.disconnect(DISCONNECT.STOP);
								bLocked = Shrink(allocCount);
							} else {
								caller.HostConnection.disconnect(DISCONNECT.RELEASE);
							}
						}
					} catch (Exception e) {
						caller.HostConnection.logText("FSCPool", "RELEASE thread...HostConnection Exception: " + e.Message);
					} //catch (Exception e)
				} else if (action == "expand") {
					bLocked = SessionManager.sessionsMutex.WaitOne(30000);
					if (!bLocked) {
						throw new Exception("During EXPAND could not get the sessionsMutex");
					}
					// Keeps adding one free session at a time until free sessions reach
					// minAvailSessions or allocation reaches maxAllocSessions. The mutex is
					// released while each new session starts, so counts are read again on every
					// pass.
					while (bLocked && caller.HostConnection.poolGetAllocCount() - caller.HostConnection.poolGetActiveCount() < caller.PoolCfg.minAvailSessions) {
						// A derived class may return a different SessionManager to start new
						// sessions; otherwise the caller itself does it.
						SessionManager usm = caller.Factory();
						if (usm == null) {
							usm = caller;
						}
						HostConnection oHost = new HostConnection();
						// This uses a fresh, unconnected connection and passes the pool name
						// because, as the comment below says, counts cannot be read while logged
						// in.
						if (oHost.poolGetAllocCount(caller.PoolCfg.name) >= caller.PoolCfg.maxAllocSessions) {
							break;
						}
						try {
							// Connect without starting a session, cannot run poolGetAllocCount when logged-in.
							string newOptions = "newsession:yes";
							oHost.sessionPool = caller.PoolCfg.name;
							oHost.hostName = caller.PoolCfg.hostName;
							if (caller.ConnectSessionOptions != null) {
								newOptions += ";" + caller.ConnectSessionOptions;
							}
							oHost.sessionOptions = newOptions;
							oHost.connect();

							// Free other threads to check availablity.
							bLocked = false;
							SessionManager.sessionsMutex.ReleaseMutex();

							// session the host
							usm.NewSession(oHost);

							oHost.disconnect(DISCONNECT.RELEASE);
						} catch (Exception e) {
							oHost.logText("FSCPool", "FSC Session Manager EXPAND thread...HostConnection Exception: " + e.Message);
							break;
						}
						// Retaken before the loop test; if this times out, the loop ends and the
						// finally has nothing to release.
						bLocked = SessionManager.sessionsMutex.WaitOne(30000);
					}
				} else if (action == "stop") {
					try {
						bLocked = SessionManager.sessionsMutex.WaitOne(30000);
						if (!bLocked) {
							throw new Exception("During STOP could not get the sessionsMutex");
						}

						// Calc the new shrinked alloccount
						int allocCount = caller.HostConnection.poolGetAllocCount() - 1;

						// Free other threads to check availablity.
						bLocked = false;
						// The mutex is not held while SessionPreStop runs, so a slow override does
						// not block other threads.
						SessionManager.sessionsMutex.ReleaseMutex();

						// Perform last chance operations
						// 1) for SessionManager: none
						// 2) for the caller derivative class: do whatever they want.
						//		copyfile, append, update, http interactive whatever...
						caller.SessionPreStop(caller.HostConnection);

						caller.HostConnection.disconnect(DISCONNECT.STOP);

						// Relock for shrinking.
						bLocked = SessionManager.sessionsMutex.WaitOne(30000);
						if (!bLocked) {
							throw new Exception("During STOP could not get the sessionsMutex");
						}
						// Shrink only runs when the pool stays above its maximum after this stop.
						if (allocCount > caller.PoolCfg.maxAllocSessions) {
							bLocked = Shrink(allocCount);
						}
					} catch (Exception e) {
						caller.HostConnection.logText("FSCPool", "FSC Session Manager STOP thread... Exception: " + e.Message);
					} //catch (Exception e)
				} //else if (action == "stop") 
			} catch (Exception e) {
				caller.HostConnection.logText("FSCPool", "FSC Session Manager " + action + " thread...HostConnection Exception: " + e.Message);
			} finally {
				if (bLocked) {
					SessionManager.sessionsMutex.ReleaseMutex();
				}
			} //try finally
		} //ThreadCode()

		/// <summary>
		/// Assumes we have the sessionsMutex.
		/// </summary>
		/// <param name="allocCount"></param>
		/// <returns>whether or not lock is still held</returns>
		private bool Shrink(int allocCount) {
			bool bLocked = true;
			try {
				HostConnection oHost = new HostConnection();
				while (bLocked && oHost.poolGetAllocCount(caller.PoolCfg.name) > caller.PoolCfg.maxAllocSessions
						  && oHost.poolGetActiveCount(caller.PoolCfg.name) < oHost.poolGetAllocCount(caller.PoolCfg.name)) {
					oHost.sessionPool = caller.PoolCfg.name;
					oHost.hostName = caller.PoolCfg.hostName;
					oHost.connect();	// Connect to a session to stop will wait until one is available.
					// For a session that already existed, the mutex is dropped while
					// SessionPreStop runs; if it cannot be retaken within 30 seconds, the loop
					// ends after this stop.
					if (!oHost.newSession) {
						bLocked = false;
						SessionManager.sessionsMutex.ReleaseMutex();

						// Perform last chance operations
						// 1) for SessionManager: none
						// 2) for the caller derivative class: do whatever they want.
						//		copyfile, append, update, http interactive whatever...
						caller.SessionPreStop(oHost);

						bLocked = SessionManager.sessionsMutex.WaitOne(30000);
					}
					oHost.disconnect(DISCONNECT.STOP);
				} //while
			} catch (Exception e) {
				caller.HostConnection.logText("FSCPool", "FSC Session Manager SHRINK method... Exception: " + e.Message);
			} //try/catch
			return bLocked;
		} //Shrink()
	} //end PooledSession class

	//////////////////////////////////////////////////////////////////////////////

	// All SM Derivatives must support this interface.
	public interface IFSCPoolReduction {
		void Stop();
		void NewSession(HostConnection oHost);
		// Perform last chance operations
		// 1) for SessionManager: none
		// 2) for the caller derivative class: do whatever they want.
		//		copyfile, append, update, http interactive whatever...
		void SessionPreRelease(HostConnection oHost);
		// Perform last chance operations
		// 1) for SessionManager: none
		// 2) for the caller derivative class: do whatever they want.
		//		copyfile, append, update, http interactive whatever...
		void SessionPreStop(HostConnection oHost);
	}

	public abstract class SessionManager : IFSCPoolReduction {
		/// <summary>
		/// Shared by every pool and every SessionManager in the process, and guards pool growth and
		/// shrinking. Every WaitOne on it has a 30 second limit.
		/// </summary>
		public static Mutex sessionsMutex = new Mutex(false);

        #region Session Routing Methods

        /// <summary>
        /// Override this function to make your SessionManager descended class make a connection before Session routing and initialization.
        /// </summary>
        public virtual SessionManager Factory() {
			return null;
		}

		// Override this function to append to the connectSession's default sessionOptions
		public virtual string ConnectSessionOptions {
			get {
				return null;
			}
		}

        #endregion

        PoolConfig poolCfg;
		ValvoRa.HostConnection oHost;
		string connectError = null;

        #region Destructor/Constructors

        /// <summary>
        /// Releases a connected host session when the object is garbage-collected.
        /// </summary>
        ~SessionManager() {
            // Releases rather than stops; a session ended by Reserve or Stop is already
            // disconnected and is skipped here.
            if (oHost != null && oHost.connected) {
                oHost.disconnect(DISCONNECT.RELEASE);
            }
        }

        /// <summary>
        /// This construction with no parameters allows a child class defination which pass no parameters to it's SessionManager base class.
        /// </summary>
        /// <seealso cref="SessionManager(string, int)"/>
        public SessionManager() {
            return;
        }

        /// <summary>
        /// Construct the SessionManager object from a connectionKey.
        /// </summary>
        /// <param name="sessionKey">the connectionKey for the host to connect to.</param>
        /// <remarks>
        /// The pool config object will be initialized from key values in the Application Configuration File.
        /// To run the SessionManager constructor with no retries.  Either pass -1 for the retrySeconds parameter or use the SessionManager constructor without a retrySeconds parameter.
        /// The created SessionManager derived class object will have a non-null ConnectError property if the constructor fails, and the HostConnection ErrorMessage property will also be set in this case.
        /// The child SessionManager object must implement the following three virtual functions, for call back routing and initialization:<code>
        ///    public virtual SessionManager Factory()
        ///    public virtual string ConnectSessionOptions{get;}
        ///    public virtual void NewSession(ValvoRa.HostConnection oHost)
        /// </code></remarks>
        /// <example>The following example illustrates the connectionKey pool and pool config concepts:<code>
        ///    global::PrivitecSessionManager.SessionManager.main pSession;
        ///    foreach (string key in heldSessionKeys.keys) {
        ///       pSession = new connection.sessionManager.main(key);
        ///       if (pSession.connectError == null) {
        ///          Console.WriteLine("SessionKey {0} connected to HostConnection which has HostScreen ScreenClass {0}", key, pSession.HostScreen.screenClass);
        ///          pSession.Release();
        ///       }
        ///    }
        ///    pSession = new global::PrivitecSessionManager.SessionManager.main("ibm9c_50");
        /// </code>
        ///  This particular example illustrates it is possible to make a pSession connectionKey from a pool HostConnection.  However, it is NOT primarily a pooling concept
        ///    to do so.  Furthermore, when you reserve or hold a session the name of the connection pool is ignored completely.
        /// </example>
        public SessionManager(string sessionKey) {
			// Reconnects to a reserved session by its key, and the pool is taken from the session,
			// not passed in. On failure the session is stopped and ConnectError holds the message.
			connectError = null;
			try {
				// HostConnection first, it might be an error
				oHost = new HostConnection();
				oHost.sessionKey = sessionKey;
				oHost.connect();

				// connected
				PoolInfo.FreeHeldSessionKey(sessionKey);

				// PoolConfig second (after clear errors)
				poolCfg = new PoolConfig(oHost.sessionPool, this);
			} catch (Exception e) {
				connectError = e.Message;
				try {
					if (oHost != null) {
						oHost.disconnect(DISCONNECT.STOP);
					}
				} catch (SystemException) {
				}
				return;
			} //try/catch
		} //SessionManager(string sessionKey)

		/// <summary>
		/// Construct the SessionManager object from a pool name.
		/// </summary>
		/// <param name="name">the session pool name</param>
		/// <param name="retrySeconds">number of seconds until time-out</param>
		/// <remarks>
		/// The pool config object will be initialized from key values in the Application Configuration File.
		/// To run the SessionManager constructor with no retries.  Either pass 
		/// -1 for the retrySeconds parameter or use the other SessionManger 
		/// constructor without a retrySeconds parameter.
		/// The created SessionManager derived class object will have a non-null 
		/// 	ConnectError property if the constructor fails, and the HostConnection 
		/// 	ErrorMessage property will also be set in this case.
		/// The child SessionManager object must implement the following three
		/// 	virtual functions, for call back routing and initialization:
		/// <code>
		///		public virtual SessionManager Factory()
		///		public virtual string ConnectSessionOptions{get;}
		///		public virtual void NewSession(ValvoRa.HostConnection oHost)
		/// </code></remarks>
		public SessionManager(string name, int retrySeconds) {
			CreateSessionManager(name, retrySeconds, true);
		} //SessionManager(string name, int retrySeconds)

		public SessionManager(string name, int retrySeconds, bool expand) {
			CreateSessionManager(name, retrySeconds, expand);
		} //SessionManager(string name, int retrySeconds)

        #endregion

        void CreateSessionManager(string name, int retrySeconds, bool expand) {
			connectError = null;

			int freeSessions;

			// PoolConfig first
			try {
				poolCfg = new PoolConfig(name, this);
				// Once Shutdown has run for a pool, every later pool-name constructor for it fails
				// without connecting.
				if (poolCfg.pool.shuttingDown) {
					connectError = "Cannot connect to pooled session " + name + ": system is shutting-down";
					return;
				}

				// HostConnection second (after clear errors)
				oHost = new HostConnection();
				oHost.sessionPool = name;
				oHost.hostName = poolCfg.hostName;
				// A retrySeconds of -1 turns this constructor into a pool shutdown: it stops every
				// session and returns without a connection.
				if (retrySeconds == -1) {
					Shutdown();

					// Prevent Stop from running.
					oHost = null;
					return;
				}

				if (ConnectSessionOptions != null) {
					oHost.sessionOptions = ConnectSessionOptions;
				}
				// Retries every 200 ms, so the attempts span about retrySeconds; for example 10
				// seconds gives 50 tries.
				oHost.connectRetries = retrySeconds * 5;
				oHost.connectRetryDelay = 200;
				oHost.connect();
			} catch (Exception e) {
				connectError = e.Message;
				return;
			}
			// NewSession runs only for a freshly started session, not one reused from the pool.
			if (oHost.newSession) {
				NewSession(oHost);
			}

			// Expand the session pool?
			if (expand) {
				freeSessions = oHost.poolGetAllocCount() - oHost.poolGetActiveCount();
				// Growth runs on a separate thread so this constructor returns as soon as its own
				// session is connected.
				if (freeSessions < poolCfg.minAvailSessions && oHost.poolGetAllocCount() < poolCfg.maxAllocSessions) {

					// Expand by creating and releasing another session.
					PooledSession session = new PooledSession(this, "expand");
					session.thread = new Thread(new ThreadStart(session.ThreadCode));
					session.thread.Start();
				}
			} //if (expand)
		} //CreateSessionManager()

		/// <summary>
		/// SessionManager constructor is allowed to try to create the object if and only if 
		/// there is already a pool established.  Simply shutdown pool.
		/// </summary>
		private void Shutdown() {
			try {
				poolCfg.pool.shuttingDown = true;
				while (oHost.poolGetAllocCount() > 0) {
					// Stop any available pool sessions.
					int freeSessions = oHost.poolGetAllocCount() - oHost.poolGetActiveCount();
					if (freeSessions > 0) {
						// Stop the shutdown for the duration of the connection.
						oHost.connect();

						// Perform last chance operations
						// 1) for SessionManager: none
						// 2) for the caller derivative class: do whatever they want.
						//		copyfile, append, update, http interactive whatever...
						SessionPreStop(oHost);

						oHost.disconnect(DISCONNECT.STOP);
					} else {
						Thread.Sleep(400);
					}
				}
			} catch (Exception e) {
				connectError = "Shutdown Exception: " + e.Message;
			}
		} //Shutdown()

		// Safe null read-only property
		public string ConnectError {
			get {
				return connectError;
			}
		}

		/// <summary>
		/// Release pool session.
		/// </summary>
		/// <remarks>In general you must call this method as your last statement.  This is 
		/// to allow the thread to complete the release before any potential Stop() in the destructor.</remarks>
		public bool Release() {
			PooledSession session = new PooledSession(this, "release");
			session.thread = new Thread(new ThreadStart(session.ThreadCode));
			session.thread.Start();
			return true;
		}

		/// <summary>
		/// Reserve a Privitec session for use across multiple HTTP request connections.
		/// 
		/// Note that the session manager object is released from the session.  This page 
		/// is allowed to land in any appropriate web farm server each time it is called.
		/// The next time Reserve(sessionkey, pool, hostname) is called, the named session 
		/// will still be available.
		/// </summary>
		/// <returns>a key for use to call with SessionManager.reserve(key, pool, hostname)</returns>
		public string Reserve() {
			// Get the key to return it.
			string sessionKey = oHost.sessionKey;

			if (oHost.connected) {
				oHost.disconnect(DISCONNECT.RESERVE);
				PoolInfo.AddHeldSessionKey(sessionKey);
				return sessionKey; // success
			} else {
				throw new Exception("SessionManager.Reserve() - No active HostConnection");
			}
		}

		/// <summary>
		/// Stop a pooled session and wait for it to release.
		/// </summary>
		public void Stop() {
			PooledSession session = new PooledSession(this, "stop");
			session.thread = new Thread(new ThreadStart(session.ThreadCode));
			session.thread.Start();
		}

		/// <summary>
		/// Pool configuration.
		/// </summary>
		internal PoolConfig PoolCfg {
			get {
				return poolCfg;
			}
		}
		public HostConnection HostConnection {
			get {
				return oHost;
			}
		}
		public HostScreen HostScreen {
			get {
				return oHost.getScreen();
			}
		}

        /// <summary>
        /// Call back method when new sessions are created and running with PRIVITEC.
        /// </summary>
        /// <param name="oHost">the session connection object</param>
        public virtual void NewSession(HostConnection oHost) {
        }

        /// <summary>
        /// Override this virtual method to have it called when a new pool is created.
        /// </summary>
        /// <param name="name">the pool name</param>
        /// <param name="maxAllocSessions">pool.Maximum</param>
        /// <param name="minAvailableSessions">pool.Minimum</param>
        /// <param name="timeoutMinutes">pool.TimeoutMinutes (not used)</param>
        /// <param name="hostName">optional host override</param>
        /// <returns></returns>
        public virtual PoolInfo PoolInfoFactory(string name, int maxAllocSessions, int minAvailableSessions, int timeoutMinutes, string hostName) {
            return new PoolInfo(name, maxAllocSessions, minAvailableSessions, timeoutMinutes, hostName);
        }

        #region IFSCPoolReduction Members

        /// <summary>
        /// Override this virtual function to perform last chance operations before session release.
        /// </summary>
        /// <param name="oHost">the session to work on</param>
        /// <remarks>
        /// 1) for SessionManager: none
        /// 2) for the caller derivative class: do whatever they want. copyfile, append, update, http interactive whatever...
        /// </remarks>
        public virtual void SessionPreRelease(HostConnection oHost) {
        }

        public virtual void SessionPreStop(HostConnection oHost) {
        }

        #endregion
    }
}
