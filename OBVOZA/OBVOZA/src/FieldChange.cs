/*
 * Parses the text of one XML element into a list of field changes. The first text line holds the
 * field count before its first space and the key after its first '='. Each later line has the form
 * "row,column,length=value".
 */
using System;
using System.Xml;
using System.Collections.Generic;

namespace OBVOZA
{
    public class FieldChange
    {
        public int row;
        public int column;
        public int length;
        public string value;

        static public List<FieldChange> FromXmlLine(XmlElement line, out string aidKey)
        {
            string text = line.InnerText;
            string[] split = text.Split('\n', '\r');
            string[] headerPart = split[0].Split(' ');
            // aidKey is assigned before the zero-count return, so it is filled even when no fields
            // follow.
            string[] keyPart = split[0].Split('='); aidKey = keyPart[1];

            int fieldCount = int.Parse(headerPart[0]);
            if (fieldCount == 0)
                return new List<FieldChange>();

            int i = 0, c = 0; 
            List<FieldChange> list = new List<FieldChange>(fieldCount);
            for (; i < fieldCount; i++)
            {
                c++;
                // Splitting on both '\r' and '\n' leaves empty entries between the two characters
                // of a "\r\n" ending, and those entries are skipped.
                if (split[c] != "")
                {
                    string[] fieldPart = split[c].Split(',');
                    // Splitting at the first '=' only keeps any later '=' inside the value:
                    // "3,10,5=A=B" gives row 3, column 10, length 5 and value "A=B".
                    string[] values = fieldPart[2].Split(new char[] { '=' }, 2);
                    FieldChange field = new FieldChange(
                        int.Parse(fieldPart[0]), int.Parse(fieldPart[1]), int.Parse(values[0]), values[1]);
                    list.Add(field);
                }
            }
            return list;
        }

        public FieldChange(int row, int column, int length, string value)
        {
            this.row = row;
            this.column = column;
            this.length = length;
            this.value = value;
        }
        
    }
}
