using System;

namespace OBVOZA
{
    /// <summary>
    /// Represents the area between consecutive attributes that contain data.
    /// This is only of 'unprotected' fields: protected fields have no meaning to a BMS application.
    /// </summary>
    public class ScreenField
    {
        /// <summary>
        /// The ScreenAttr object of the ScreenAttr that marks the beginning of this field
        /// </summary>
        public ScreenAttr attr;
        private SessionViewer viewer;
        private int m_row, m_column;
        /// <summary>
        /// The length of the field in bytes (excluding the field attribute, if there is one)
        /// </summary>
        public int length;
        /// <summary>
        /// The value of text in the terminal when ScreenField was created
        /// </summary>
        private string m_text;
        /// <summary>
        /// Incidates whether this field has a field autoskip attribute
        /// </summary>
        public bool IsAutoSkip
        {
            get
            {
                return attr.IsAutoSkip;
            }
        }
        /// <summary>
        /// Indicates whether the text originally in this field has been changed
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // The field is re-read from the screen on every call, so the result follows later
                // screen updates.
                return m_text.TrimEnd() != viewer.GetScreenText(m_row, m_column, length).TrimEnd();
            }
        }
        /// <summary>
        /// The text in the field on the actual terminal
        /// </summary>
        public string TermText
        {
            get
            {
                return viewer.GetScreenText(m_row, m_column, length).TrimEnd();
            }
        }
        /// <summary>
        /// The 0-based row of the terminal that the field begins on
        /// </summary>
        public int row { get { return m_row; } }
        /// <summary>
        /// The 0-based offset (from the beginning of the screen buffer) of the beginning of the field
        /// </summary>
        public int offset { get { return m_row * viewer.screenCols + m_column; } }
        /// <summary>
        /// The 0-based column of the terminal that the field begins on
        /// </summary>
        public int column { get { return m_column; } }
        /// <summary>
        /// The text currently contained by this field object (not what is necessarily on the actual terminal)
        /// </summary>
        public string text { get { return m_text; } set { m_text = value; } }
        /// <summary>
        /// Construct a new field object based on a ScreenAttr object
        /// </summary>
        /// <param name="viewer"></param>
        /// <param name="attr"></param>
        public ScreenField(SessionViewer viewer, ScreenAttr attr)
        {
            this.viewer = viewer;
            this.attr = attr;
            // The attribute's buffer offset is split into row and column; the field's text starts
            // there unless the attribute byte occupies that position.
            m_row = viewer.GetRowColumn(attr.offset, out m_column);
            length = attr.fieldLength;
            if (attr.IncludesAttrByte)
            {
                // The attribute byte takes one position, so the data starts one cell later and is
                // one byte shorter.
                length--;
                m_column++;
                // Stepping past the last column moves to column 0 of the next row; past the last
                // row it wraps to row 0, so a field whose attribute sits in the final cell starts
                // at the top of the screen.
                if (m_column >= viewer.screenCols)
                {
                    m_column = 0;
                    m_row++;
                    if (m_row >= viewer.screenRows)
                    {
                        m_row = 0;
                    }
                }
            }
            // The text is captured untrimmed; IsChanged trims both sides, so trailing blanks never
            // count as a change.
            m_text = viewer.GetScreenText(m_row, m_column, length);
        }
        /// <summary>
        /// Queries whether the field, which can span multiple rows, contains the specified location
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        public bool ContainsLocation(int row, int column)
        {
            // Positions are compared as linear buffer offsets, so a field that runs past a row end
            // still matches cells on the following rows. With 80 columns, a field at offset 158 of
            // length 4 covers 158 through 161, which includes row 2, column 0 and row 2, column 1.
            int location = row * viewer.screenCols + column;
            if (offset > location) return false;
            if (offset + length <= location) return false;
            return true;
        }
    }
}
