/*
 * Declares the handler signature for events carrying ViewerRecInfo and RecInfoArgs.
 */
using System.Windows.Forms;
using System.Web;

namespace FVRecorder
{
    public delegate void RecInfoEvent(ViewerRecInfo sender, RecInfoArgs e);
    
}
