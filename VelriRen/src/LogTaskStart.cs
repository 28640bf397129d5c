/*
 * Represents a log line that marks the start of a task. The constructor keeps only the first
 * space-separated word of the text as the task name and display text. ReadLines then consumes the
 * tab-indented name=value lines that follow it in the stream, which BodyText lists under a "Return
 * Values" or "Parameters" heading. GetWorkItem records the task as active in the shared LogInfo,
 * and DrawType paints a rounded box behind the type area.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace VelriRen
{
    public class LogTaskStart : LogLine
    {
        string taskName;
        Dictionary<string, string> contextValues;
        
        public LogTaskStart(DateTime timeStamp, int LogLevel, string type, string text)
            : base(LogTypeEnum.TaskStart, timeStamp, LogLevel, type, text) 
        {
            // "Load a b" gives "Load"; empty text splits to a single empty string, so the task
            // name is then empty.
            string[] sNames=text.Split(' ');
            taskName = sNames[0];
            this.text = taskName;
            contextValues = new Dictionary<string, string>();
        }

        public override FVWorkItem GetWorkItem(LogInfo info)
        {
            // Writes this task's name into the shared info first, then leaves building the work
            // item to the base class.
            info.activeTask = taskName;
            return base.GetWorkItem(info);
        }

        protected override Font BodyFont { get { return options.StateFont;  } }

        protected override void DrawType(PaintEventArgs e)
        {
            // The box starts 2 pixels right of the active column gap plus span width, so with a
            // gap of 4 and a span width of 10 it starts at 16.
            float boxLeft = options.activeColumnGap+options.activeSpanWidth + 2;
            Rectangle r = new Rectangle((int)boxLeft, (int)(BoxRect.Y + 6), (int)(BoxRect.Width-boxLeft), (int)HeaderRect.Height+15);
            RoundedBox.PaintBackground(e.Graphics, r, 
                Color.SteelBlue,
                Color.White,
                Color.DarkBlue,
                2); 
            base.DrawType(e);
        }

        protected override void DrawHeader(PaintEventArgs e)
        {
            base.DrawHeader(e);
        }
        
        
        protected override SolidBrush BodyBrush { get { return options.StateBrush; } }

        public override bool HasBody
        {
            get { return true; }
        }

        public override string BodyText
        {
            get 
            {

                StringBuilder sb = new StringBuilder();
                // Set to true once the heading has been written, so every later pair is preceded
                // by a newline: pairs a=1 and b=2 give "Parameters: \n\ta = 1\n\tb = 2". With no
                // pairs the result is empty, even though HasBody is true.
                bool first=false;
                 
                foreach(KeyValuePair<string, string> item in contextValues)
				{

                    if(first)
                    {
                        sb.Append("\n");
                    }
                    else
                    {
                        
                        if (taskName.Contains("-Return"))
                        {
                            sb.Append("Return Values: \n");
                        }
                        else
                        {
                            sb.Append("Parameters: \n");
                        }
                        first = true;
                    }
                    sb.Append("\t"+item.Key + " = " + item.Value);
				}

                

                return sb.ToString(); 
            }
        }

        public string ReadLines(StreamReader sr)
        {
            // Returns the first line that is not tab-indented so the caller can process it, or
            // null when the stream runs out.
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                // The length test short-circuits first, because Substring(0, 1) throws on an empty
                // line.
                if (line.Length == 0 || line.Substring(0, 1) != "\t")
                {
                    return line;
                }
                // Only the outer spaces and tabs are trimmed, so "\tx = 5" stores key "x " with
                // value " 5".
                string nameValuePair = line.Trim(new char[] { ' ', '\t' });
                // Splits on every '=', so only the text before the second '=' is kept as the
                // value; a line with no '=' gets an empty value, and a repeated name keeps its
                // last value.
                string[] pair = nameValuePair.Split(new char[] { '=' });
                contextValues[pair[0]] = pair.Length > 1 ? pair[1] : "";
            }
            return null;
        }
	}
}
