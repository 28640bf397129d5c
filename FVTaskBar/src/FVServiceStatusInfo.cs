/*
 * Holds a balloon's title, text and icon for a service status change. ServiceUserInfo is the
 * handler signature that receives it.
 */
using System;
using System.Windows.Forms;

namespace FVTaskBar
{
    // Balloon text for a service status change, passed by FVServiceControl.StatusNewInfo.
    public class FVServiceStatusInfo
    {
        public string title;
        public string text;
        public ToolTipIcon icon;

        public FVServiceStatusInfo(string title, string text, ToolTipIcon icon)
        {
            this.title = title;
            this.text = text;
            this.icon = icon;
        }
    }

    public delegate void ServiceUserInfo(FVServiceStatusInfo statusArgs);
}
