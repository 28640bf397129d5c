/*
 * Holds a web socket session's key, last sequence number and close type, plus a semaphore that
 * callers can wait on until a close is signalled. Restart frees any waiter blocked on the old
 * semaphore before installing a fresh, unsignalled one.
 */
using System;
using System.Threading;

namespace RennoRia
{
    public class FVWSStatus
    {
        public SemaphoreSlim closed;
        public SockCloseTypeEnum closeType;

        public string sessionKey;
        public int lastSequence;

        public FVWSStatus(string sessionKey)
        {
            Restart(sessionKey);
        }

        public void Restart(string sessionKey)
        {
            closeType = SockCloseTypeEnum.stillOpen;
            this.sessionKey = sessionKey;
            lastSequence = 0;

            try
            {
                if (closed != null && closed.CurrentCount == 0)
                {
                    closed.Release();
                }
            } 
            catch(Exception ex)
            {
            }

            closed = new SemaphoreSlim(0, 1);
        }

        public void WebSocketClosed(SockCloseTypeEnum type)
        {
            closeType = type;
            try
            {
                // Releasing only at count zero keeps repeated closes within the semaphore's
                // maximum of one.
                if (closed != null && closed.CurrentCount == 0)
                {
                    closed.Release();
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
