using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RennoRia {
    /// <summary>
    /// Implements a queue using slim semaphores to gate access
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SlimQueue<T> {
        /// <summary>
        /// Held with a count of one while theQueue is read or changed; both EnQueue and DeQueue
        /// release it only when its count is zero, so a second release never throws SemaphoreFull.
        /// </summary>
        private SemaphoreSlim guard;
        /// <summary>
        /// Maximum count is one, so it signals that items exist rather than how many; DeQueue
        /// re-signals while items remain.
        /// </summary>
        private SemaphoreSlim waiter;
        private Queue<T> theQueue;
        private CancellationToken canceler;

        /// <summary>
        /// Constructor, Initialize semaphores, queue
        /// The guard starts with a count of 1 (free), the waiter with a count of 0 (nothing queued)
        /// </summary>
        public SlimQueue(CancellationToken canceler) {
            this.canceler = canceler;
            this.theQueue = new Queue<T>();
            this.guard = new SemaphoreSlim(1, 1);
            this.waiter = new SemaphoreSlim(0, 1);
        }

        /// <summary>
        /// Task that adds items to the queue
        /// </summary>
        /// <param name="item"></param>
        /// <returns>true on success, false on cancellation or failure</returns>
        public async Task<bool> EnQueue(T item) {
            // Cancellation while waiting on the guard throws OperationCanceledException to the
            // caller instead of returning false.
            try {
                // Wait for access to variables
                await this.guard.WaitAsync(this.canceler);

                // Check cancellation request
                if (this.canceler.IsCancellationRequested) {
                    return false;
                }

                // Add item to queue
                try {
                    this.theQueue.Enqueue(item);

                    // Release, if no wait threads pending
                    if (this.theQueue.Count == 1) {
                        // Signalling only on the empty to one step keeps the waiter within its
                        // maximum of one, since later items are picked up by DeQueue
                        // re-signalling.
                        this.waiter.Release();
                    }

                    return true;
                }
                catch (System.Exception) {
                    // Just in case an error
                    return false;
                }
                finally {
                    // Release guard unless we failed to release
                    lock (this.guard) {
                        // Checking the count before releasing keeps SemaphoreFull from being
                        // thrown if the guard was already released.
                        if (this.guard.CurrentCount == 0) {
                            this.guard.Release();
                        }
                    }
                }
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Task that gets an item from the queue
        /// </summary>
        /// <returns></returns>
        public async Task<T> DeQueue() {
            // Wait for access to theQueue data
            await this.waiter.WaitAsync(this.canceler);

            // Cancellation during either wait throws OperationCanceledException, but a
            // cancellation seen after the guard is taken returns default(T) and leaves the item
            // queued.
            try {
                // Wait for access to theQueue variables
                await this.guard.WaitAsync(this.canceler);

                // Check cancellation request
                if (this.canceler.IsCancellationRequested) {
                    return default(T);
                }

                // Remove item from queue
                return this.theQueue.Dequeue();

            }
            finally  {
                try {
                    // Signal waiter again while items remain
                    if (this.theQueue.Count > 0) {
                        // Without this re-signal, items beyond the first would wait until another
                        // EnQueue, because EnQueue signals only when the count reaches one.
                        lock (this.waiter) {
                            if (this.waiter.CurrentCount == 0) {
                                this.waiter.Release();
                            }
                        }
                    }

                    // Release only if not already released
                    lock (this.guard) {
                        if (this.guard.CurrentCount == 0) {
                            this.guard.Release();
                        }
                    }
                }
                catch (System.Exception) {
                }
            }
        }
    }
}
