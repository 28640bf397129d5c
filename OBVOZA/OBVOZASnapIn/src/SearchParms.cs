/*
 * A tool window whose Search button copies the search text and type into the SessionSearchView and
 * calls its DoSearch. The form stays open for repeated searches, and when it closes it calls back
 * into the view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBVOZA
{
    /// <summary>
    /// The Session Search view's search form: what to look for and in which session value. Search
    /// runs the view's search; closing tells the view the form is gone.
    /// </summary>
    public class SearchParms : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSearchArg;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbSearchType;
        private System.Windows.Forms.Button btnSearch;

        private SessionSearchView view;
        private FVServer server;

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtSearchArg = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbSearchType = new System.Windows.Forms.ComboBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Text = "Search for:";
            // 
            // txtSearchArg
            // 
            this.txtSearchArg.Location = new System.Drawing.Point(90, 15);
            this.txtSearchArg.Name = "txtSearchArg";
            this.txtSearchArg.Size = new System.Drawing.Size(200, 20);
            this.txtSearchArg.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 48);
            this.label2.Name = "label2";
            this.label2.Text = "Search in:";
            // 
            // cmbSearchType
            // 
            this.cmbSearchType.Location = new System.Drawing.Point(90, 45);
            this.cmbSearchType.Name = "cmbSearchType";
            this.cmbSearchType.Size = new System.Drawing.Size(200, 21);
            this.cmbSearchType.TabIndex = 1;
            this.cmbSearchType.Items.AddRange(new object[] { "user", "LU", "pool", "host" });
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(215, 78);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 24);
            this.btnSearch.TabIndex = 2;
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // SearchParms
            // 
            this.AcceptButton = this.btnSearch;
            this.ClientSize = new System.Drawing.Size(305, 115);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtSearchArg);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbSearchType);
            this.Controls.Add(this.btnSearch);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SearchParms";
            this.Text = "Session Search";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public SearchParms(SessionSearchView view, FVServer server, string searchArg, string searchType)
        {
            this.view = view;
            this.server = server;
            InitializeComponent();
            this.Text = "Session Search @ " + server.IPAddress;
            this.txtSearchArg.Text = searchArg;
            // A null search type shows "user". Other text is shown as given, even if it is not in
            // the list, since the default combo box style lets the user type.
            this.cmbSearchType.Text = searchType ?? "user";
        }

        private void btnSearch_Click(object sender, System.EventArgs e)
        {
            view.searchArg = txtSearchArg.Text;
            // The combo box's text is passed rather than a selected item, so a typed value reaches
            // the search too.
            view.searchType = cmbSearchType.Text;
            view.DoSearch();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The view is told before the base handler runs, whatever closed the form.
            view.SearchParmsFormClosing();
            base.OnFormClosed(e);
        }
    }
}
