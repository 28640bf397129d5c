using System;

namespace OBVOZA
{
   /// <summary>
   /// Raised by a SessionViewer when its screen changed; aidPending is true while an AID key sent
   /// from the viewer waits for the host's answer.
   /// </summary>
   public class ChangeEventArgs : EventArgs
   {
      public bool aidPending;

      public ChangeEventArgs(bool aidPending)
      {
         this.aidPending = aidPending;
      }
   }

   public class BuffersEventArgs : EventArgs
   {
   }

   public class MonitorEventArgs : EventArgs
   {
   }

   public class SendingEventArgs : EventArgs
   {
   }
}
