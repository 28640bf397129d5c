using System;
using System.Drawing;
using System.Windows.Forms;

namespace FVRecorder
{
    /// <summary>
    /// Search in Recording (Ctrl+F): asks for a text and raises searchEvent; the last text and the
    /// screen after the last hit are kept for Repeat Search (F3).
    /// </summary>
    public class RecTextSearch : Form
    {
        public static int searchResultOffset;
        private static string lastSearchText = "";

        public event SearchRequested searchEvent;
        private TextBox txtSearch;

        public RecTextSearch()
        {
            Text = "Search in Recording";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(330, 40);
            txtSearch = new TextBox();
            txtSearch.Location = new Point(8, 10);
            txtSearch.Width = 220;
            txtSearch.Text = lastSearchText;
            Button btnFind = new Button();
            btnFind.Text = "Find Next";
            btnFind.Location = new Point(236, 8);
            btnFind.Width = 86;
            btnFind.Click += new EventHandler(btnFind_Click);
            Controls.Add(txtSearch);
            Controls.Add(btnFind);
            AcceptButton = btnFind;
        }

        void btnFind_Click(object sender, EventArgs e)
        {
            if (txtSearch.Text != lastSearchText)
            {
                lastSearchText = txtSearch.Text;
                searchResultOffset = 0;
            }
            SearchInfoArgs args = CreateSearchInfoArgs();
            if (searchEvent != null)
                searchEvent(this, args);
            CheckSearchInfoArgs(args);
        }

        public static SearchInfoArgs CreateSearchInfoArgs()
        {
            return new SearchInfoArgs(lastSearchText, searchResultOffset);
        }

        /// <summary>
        /// After a search: the next one starts after the screen found, or the user hears of a miss.
        /// </summary>
        public static void CheckSearchInfoArgs(SearchInfoArgs args)
        {
            if (args.found)
                searchResultOffset = args.searchOffset + 1;
            else
            {
                searchResultOffset = 0;
                MessageBox.Show("\"" + args.searchText + "\" was not found in the recording", "Search in Recording");
            }
        }
    }
}
