using System.Windows.Forms;

namespace OBVOZA
{
   /// <summary>
   /// The monitor's control strip; MonitorFieldChanges handlers receive it as their sender.
   /// </summary>
   public class MonitorControls : UserControl
   {
   }
}
