/*
 * Models a state-handler log line. The constructor pulls the handler name out of the text.
 * GetWorkItem records that name on the shared LogInfo, and the box is painted as a beige rounded
 * panel that starts to the right of the active column area and runs to the panel's edge.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using VelriRen;

namespace VelriRen
{
    class LogState : LogLine
    {
        public string handler;
        const float StateHeight = 15;

        /// <summary>
        /// The type argument is not passed on; the base always gets LogTypeEnum.StateHandler and
        /// the type "StateHandler".
        /// </summary>
        public LogState( DateTime timeStamp, int LogLevel, string type, string text)
            : base( LogTypeEnum.StateHandler, timeStamp, LogLevel, "StateHandler", text)
        {
            string info = text.Trim();
            string[] parts = info.Split(' ');
            // Takes the last word and drops its final 2 characters. This assumes a last word that
            // is long enough; otherwise Substring throws.
            handler = parts[parts.Length - 1].Substring(0, parts[parts.Length - 1].Length - 2);
        }

        public override FVWorkItem GetWorkItem(LogInfo info)
        {
            // Set before the base call, so info already names this handler when the base builds
            // the work item.
            info.activeStateHandler = handler;
            return base.GetWorkItem(info);
        }

        public override string HeaderText { get { return handler; } }

        public override SizeF CalculateBoxSize(PaintEventArgs e, float panelWidth, float boxTop, bool paint)
        {
            // Measures with paint forced to false, whatever the caller passed.
            SizeF box = base.CalculateBoxSize(e, panelWidth, boxTop, false);
            // Left edge is gap plus span plus 2; e.g. gap 10, span 20 gives 32, so a 400-wide
            // panel yields width 368.
            float boxLeft = options.activeColumnGap + options.activeSpanWidth + 2;
            box.Width = panelWidth - boxLeft;
            // The rectangle starts 6 below boxTop and is 5 shorter than the returned height.
            BoxRect = new Rectangle((int)(boxLeft), (int)(boxTop + 6), (int)box.Width, (int)(box.Height - 5));
            return box;
        }
        public override void PaintBox(PaintEventArgs e)
        {
            RoundedBox.PaintBackground(e.Graphics, BoxRect, Color.Beige, Color.BlanchedAlmond, Color.DarkBlue, 2);
            base.PaintBox(e);
        }

    }
}
