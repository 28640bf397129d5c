/*
 * Works out how many idle sessions to drop from a named pool and stops that many sessions supplied
 * by an overridable GetSession. ReductionAlgorithm reads the pool's allocated and active counts
 * and applies the chosen rule; Reduce then calls Stop once per reduction and returns the count.
 */
using System;
using ValvoRa;

namespace Privitec.SessionManager {
    public enum ReductionAlgorithms {
        Basic,
        HalveAvailable
    }

    public abstract class PoolReducer {

        /// <summary>
        /// Set only for the span of one Stop call and cleared after each.
        /// </summary>
        private IFSCPoolReduction session;

        public int Reduce(string PoolName, ReductionAlgorithms Algorithm) {
            int NumberOfReductions;
            ReductionAlgorithm alg;

            alg = new ReductionAlgorithm(PoolName, Algorithm);

            NumberOfReductions = alg.ReduceBy();

            // Stop() the number of sessions needed to complete the requested reduction.
            for (int i = 0; i < NumberOfReductions; i++) {
                // Subclasses must override GetSession, since the base returns null and the Stop
                // call would then fail whenever the count is non-zero.
                session = GetSession();
                session.Stop();
                session = null;
            }

            return NumberOfReductions;
        }

        // Create IFSCPoolReduction object.
        // Default - returns null; override to supply the session to stop.
        public virtual IFSCPoolReduction GetSession() {
            return null; 
        }
    }

    class ReductionAlgorithm {
        private string pool;
        private ReductionAlgorithms algorithm;

        public ReductionAlgorithm(string PoolName, ReductionAlgorithms Algorithm) {
            pool = PoolName;
            algorithm = Algorithm;
        }

        public int ReduceBy() {

            int reduceby = 0;
            HostConnection oHost = new HostConnection();
            int currentAllocated = oHost.poolGetAllocCount(pool);
            int currentActive = oHost.poolGetActiveCount(pool);
            // Available means allocated but not active, for example 7 allocated and 2 active gives
            // 5.
            int currentAvailable = currentAllocated - currentActive;

            switch (algorithm) {
                case ReductionAlgorithms.Basic:  // Always go down by one, if possible.
                    if(currentAvailable > 0){
                        reduceby = 1;
                    }
                    break;
                case ReductionAlgorithms.HalveAvailable:
                    if (currentAvailable > 0) {
                        // Integer division: 5 available gives 2 + 1 = 3, 2 gives 2, and 1 gives 1,
                        // so the result is at least one whenever any session is free.
                        reduceby = (currentAvailable / 2) + 1;
                    }
                    break;
                // Reached only by a value outside the two named members, such as a cast integer.
                default:
                    if (oHost != null) { oHost = null; }
                    throw new Exception("Unknown reduction algorithm.");
            }

            oHost = null;

            return reduceby;
        }
    }
}
