/*
 * Turns a code-point log record into a box whose body is the explanation text from the
 * tab-indented lines after its header. The parser builds the record, then calls ReadLines to fill
 * the body. Drawing comes from LogLine, with a slate-gray header and a body no wider than 500.
 */
using System;
using System.Text;

namespace VelriRen
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class LogCodePoint : LogLine
    {
        private string description;

        public LogCodePoint(DateTime timeStamp, int LogLevel, string type, string text)
            : base(LogTypeEnum.CodePoint, timeStamp, LogLevel, type, text)
        {
            // A trailing "explanation:" in any letter case is cut off by its 12 characters, so
            // "Login explanation:" becomes "Login ".
            if (text.ToLower().EndsWith("explanation:"))
            {
                this.text = text.Substring(0, text.Length - 12);
            }
            this.type = "Explain";
        }

        protected override System.Drawing.SolidBrush HeaderBrush
        {
            get
            {
                return (System.Drawing.SolidBrush)System.Drawing.Brushes.DarkSlateGray;
            }
        }
        public override bool HasBody { get { return true; } }
        /// <summary>
        /// The body is measured at no more than 500 wide, so wide panels still wrap the
        /// explanation.
        /// </summary>
        public override System.Drawing.SizeF CalculateBodySize(System.Windows.Forms.PaintEventArgs e, float width)
        {
            return base.CalculateBodySize(e, Math.Min(500, width));
        }
        public override string BodyText
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// Reads tab-indented lines and skips blank ones. It returns the first line that is not
        /// indented so the parser can handle it as the next record, or null at end of stream.
        /// Trimmed lines are joined with spaces, and a line containing "=" starts a new row unless
        /// it comes first.
        /// </summary>
        public string ReadLines(System.IO.StreamReader sr)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                if (line.Trim() == "")
                    continue;

                if (line.Substring(0,1) != "\t")
                {
                    //end of this block
                    description = sb.ToString();
                    return line;
                }

                string trimLine = line.Trim();

                if (trimLine.Contains("=") && sb.Length > 0)
                    sb.Append("\n");
                sb.Append(trimLine + " ");
            }

            description = sb.ToString();
            return null;
        }
    }
}
