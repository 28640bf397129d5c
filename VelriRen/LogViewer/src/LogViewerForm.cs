using System;
using System.IO;
using System.Windows.Forms;

namespace VelriRen
{
    /// <summary>
    /// Host of the LogViewer and WorkItemViewer controls. File / Open loads a log into the
    /// LogViewer and hands that viewer to the WorkItemViewer as its partner; selecting a work
    /// item scrolls the log to the item's line.
    /// </summary>
    public class LogViewerForm : Form
    {
        private const string title = "Application Log Viewer";
        public LogViewer logViewer;
        public WorkItemViewer workItemViewer;

        public LogViewerForm()
        {
            // The WorkItemViewer comes first: the work items read its options when they are built.
            workItemViewer = new WorkItemViewer();
            workItemViewer.Dock = DockStyle.Fill;
            logViewer = new LogViewer();
            logViewer.Dock = DockStyle.Fill;
            // Options set before any log is loaded, so the empty view shows its File / Open hint.
            logViewer.Options = new LogViewerOptions();
            // After a log that failed to parse the work items of the previous log stay listed,
            // but the LogViewer has no lines to scroll to.
            workItemViewer.lineSelected += delegate(string timeStamp)
            {
                if (logViewer.lines != null)
                    logViewer.ScrollIntoView(timeStamp);
            };

            SplitContainer split = new SplitContainer();
            split.Dock = DockStyle.Fill;
            split.Orientation = Orientation.Horizontal;
            split.Panel1.Controls.Add(logViewer);
            split.Panel2.Controls.Add(workItemViewer);

            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(new ToolStripMenuItem("&Open...", null, mnuOpen_Click, Keys.Control | Keys.O));
            file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, delegate { Close(); }));
            menu.Items.Add(file);

            Text = title;
            ClientSize = new System.Drawing.Size(900, 700);
            Controls.Add(split);
            Controls.Add(menu);
            MainMenuStrip = menu;
            split.SplitterDistance = 480;
        }

        private void mnuOpen_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Open Log File";
            dlg.Filter = "Log files (*.log)|*.log|All files (*.*)|*.*";
            if (Directory.Exists(logViewer.Options.FileOpenFolder))
                dlg.InitialDirectory = logViewer.Options.FileOpenFolder;
            if (dlg.ShowDialog(this) == DialogResult.OK)
                OpenLog(dlg.FileName);
        }

        /// <summary>
        /// A log that cannot be parsed leaves the LogViewer empty (it reports the error itself)
        /// and the work items unchanged.
        /// </summary>
        public void OpenLog(string fileName)
        {
            logViewer.LogFilePath = fileName;
            workItemViewer.PartnerLogViewer = logViewer;
            // FileOpenFolder is the last folder used; the next File / Open starts there.
            logViewer.Options.FileOpenFolder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Text = title + " - " + Path.GetFileName(fileName);
        }
    }
}
