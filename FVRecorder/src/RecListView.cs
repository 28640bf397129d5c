/*
 * Shows the recordings a terminal server reports, narrowed by a simple wildcard filter, in a
 * four-column details list that sorts when a column header is clicked. RefreshList drives the
 * flow: it fetches the recording list from the server once and caches it, turns the filter text
 * into a prefix and a suffix, then rebuilds the rows from the cache. Selection changes keep two
 * public fields with the chosen names, minus their ".rec" extension, for callers to read.
 */
using System;
using System.Collections;       // IComparer
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FVRecorder
{
    public class RecListView : ListView
    {
        private IContainer components;
        private ColumnHeader hdrName;
        private ColumnHeader hdrCreated;
        private ColumnHeader hdrSize;
        private ColumnHeader hdrModified;
        /// <summary>
        /// Stays null until a server reply with a root element arrives; after that it is reused by
        /// every RefreshList call and is never fetched again.
        /// </summary>
        private List<RecListItem> recList;
        public string selectedRecordingName;
        /// <summary>
        /// Rebuilt on every selection change, holding each selected name with its last four
        /// characters removed.
        /// </summary>
        public List<string> selectedRecordingNames;

        private string listFilter;
        /// <summary>
        /// Holds the lowercased text before the first '*', or null when there is none.
        /// </summary>
        private string startsWith;      // rec name filter
        /// <summary>
        /// Holds the lowercased text after the first '*' with ".rec" appended, or null when nothing
        /// follows the star.
        /// </summary>
        private string endsWith;
        /// <summary>
        /// Starts at 0, which matches the name column, so the first click on that header flips the
        /// constructor's Ascending order to Descending.
        /// </summary>
        private int sortColumn;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RecListView
            // 
            this.Name = "RecListView";
            this.Size = new System.Drawing.Size(737, 402);
            this.ResumeLayout(false);

        }

        public RecListView()
        {
            InitializeComponent();
            selectedRecordingNames = new List<string>();
            this.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);

            hdrName = new ColumnHeader();
            hdrCreated = new ColumnHeader();
            hdrSize = new ColumnHeader();
            hdrModified = new ColumnHeader();
            // The order name, created, modified, size must match the order of sub-item values in
            // FillList, or values land under the wrong headers.
            Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                    hdrName,
                    hdrCreated,
                    hdrModified,
                    hdrSize
            });
            hdrName.Text = "Recording Name";
            hdrName.Width = 239;
            hdrCreated.Text = "Created";
            hdrCreated.Width = 159;
            hdrSize.Text = "Size";
            hdrSize.TextAlign = HorizontalAlignment.Right;
            hdrSize.Width = 84;
            hdrModified.Text = "Modified";
            hdrModified.Width = 157;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FullRowSelect = true;
            this.Location = new Point(1, -1);
            this.MultiSelect = true;
            this.ShowGroups = false;
            this.Size = new Size(656, 313);
            this.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.TabIndex = 0;
            this.UseCompatibleStateImageBehavior = false;
            this.View = View.Details;
        }

        /// <summary>
        /// When no reply has been cached, the warning is shown and the rows are left unchanged; the
        /// next call asks the server again.
        /// </summary>
        public void RefreshList(OBVOZA.FVTermServer server, string filter)
        {
            if (recList == null) GetRecordingList(server);
            if (recList == null) { server.ServiceNotFoundWarning(); return; }
            listFilter = filter;
            SetupFilter();
            FillList();
        }

        public bool RecordingExists(string name)
        {
            if (null == recList)
                return false;

            // Matching ignores case, so "Demo" finds "demo.REC"; before the list has loaded, the
            // answer is always false.
            string fileName = name.ToLower() + ".rec";

            foreach (RecListItem item in recList)
            {
                if (item.fileName.ToLower() == fileName)
                    return true;
            }
            return false;
        }
            
        /// <summary>
        /// Example: "ab*cd" gives startsWith "ab" and endsWith "cd.rec". "ab" with no star gives
        /// only a prefix, so it also matches "abc.rec". An empty filter or "*" leaves both null,
        /// which shows every row.
        /// </summary>
        private void SetupFilter()
        {
            string filter = listFilter;
            startsWith = null;
            endsWith = null;
            if (filter != "" && filter != "*")
            {
                int state = 0;
                for (int i = 0; i < filter.Length; i++)  // parse filter
                {
                    switch (state)
                    {
                        case 0:
                            if (filter[i] == '*') { state = 1; }
                            else if (startsWith != null) { startsWith += filter.Substring(i, 1); }
                            else { startsWith = new string(filter[i],1); }
                            break;

                        // A second '*' does not change the state, so it is appended literally to
                        // the suffix.
                        case 1:     // found wildcard; append to endsWith
                            if (endsWith != null) { endsWith += filter.Substring(i, 1); }
                            else { endsWith = new string(filter[i],1); }
                            break;

                    }
                }
                if (startsWith != null) { startsWith = startsWith.ToLower(); }
                // Appending the extension makes "*x" match only names whose text ends in x just
                // before ".rec".
                if (endsWith != null) { endsWith = endsWith.ToLower() + ".rec"; }
            }
        }

        private void FillList()
        {
            this.Items.Clear();
            foreach (RecListItem item in recList)
            {
                // A null part lets every item through, and both tests must pass for the row to be
                // added.
                if (startsWith == null || item.fileName.ToLower().StartsWith(startsWith))
                {
                    if (endsWith == null || item.fileName.ToLower().EndsWith(endsWith))
                    {
                        this.Items.Add(new ListViewItem(new[] { 
                                item.fileName,
                                item.created,
                                item.modified,
                                item.size.ToString()
                            }));
                    }
                }
            }
        }

        private void GetRecordingList(OBVOZA.FVTermServer server)
        {
            string args = Program.recFolderGetArg;

            System.Xml.XmlDocument xmldoc = server.SessionCommand("listrecs", null, args);
            // A missing reply or an empty document leaves recList null, so RefreshList warns and
            // tries again later.
            if (null == xmldoc || null == xmldoc.DocumentElement) return;

            System.Xml.XmlNodeList nodes = xmldoc.DocumentElement.SelectNodes("File");
            // A reply with no File elements still caches an empty list, so later refreshes show
            // nothing and never ask the server again.
            recList = new List<RecListItem>();
            if (nodes.Count > 0)
            {
                RecListItem rlItem;
                foreach (System.Xml.XmlElement node in nodes)
                {
                    // Each File element must carry name, size, created and modified attributes,
                    // and size must parse as an int.
                    rlItem = new RecListItem(node.Attributes["name"].Value, int.Parse(node.Attributes["size"].Value), node.Attributes["created"].Value, node.Attributes["modified"].Value);
                    recList.Add(rlItem);
                }
            }
        }

        protected override void OnItemSelectionChanged(ListViewItemSelectionChangedEventArgs e)
        {
            // chop off .rec from filename for user return
            selectedRecordingName = e.Item.SubItems[0].Text;
            // Removes the last four characters, so "demo.rec" becomes "demo".
            selectedRecordingName = selectedRecordingName.Substring(0, selectedRecordingName.Length - 4);

            selectedRecordingNames.Clear();
            foreach (ListViewItem li in SelectedItems)
            {
                string rn = li.SubItems[0].Text;
                rn = rn.Substring(0, rn.Length - 4);
                selectedRecordingNames.Add(rn);
            }
            base.OnItemSelectionChanged(e);
        }

        protected override void OnColumnClick(ColumnClickEventArgs e)
        {
            // Clicking a new column always sorts it ascending, and clicking the same column again
            // flips the order.
            if (e.Column != sortColumn) 
            { 
                sortColumn = e.Column;
                Sorting = SortOrder.Ascending;
            }
            else
            {
                if (Sorting == SortOrder.Ascending)
                    Sorting = SortOrder.Descending;
                else
                    Sorting = SortOrder.Ascending;
            }
            // A new sorter is built for the clicked column and order each time, and Sort applies
            // it to the current rows.
            this.ListViewItemSorter = new RecListSorter(e.Column, Sorting);
            Sort();
            base.OnColumnClick(e);
        }

    }
}
