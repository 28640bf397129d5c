/*
 * Shows the server's recordings, filtered by the opener's name filter, in a list. It waits for a
 * choice with OK or a double click. On OK it writes the focused name and the full selection into
 * the opener, then closes with DialogResult.OK; Cancel or Escape closes with DialogResult.Cancel.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using OBVOZA;

namespace FVRecorder
{
    /// <summary>
    /// Picks one or several recordings of the server; the choice goes to the opener.
    /// </summary>
    public class SelectRecording : Form
    {
        private RecordingOpener opener;
        private RecListView recList;

        public SelectRecording(FVTermServer server, RecordingOpener opener)
        {
            this.opener = opener;
            Text = "Select Recording";
            ClientSize = new Size(660, 360);
            StartPosition = FormStartPosition.CenterParent;
            recList = new RecListView();
            recList.Location = new Point(0, 0);
            recList.Size = new Size(660, 318);
            // A double click on the list behaves exactly like the OK button, including its check
            // for an empty selection.
            recList.DoubleClick += delegate { btnOK.PerformClick(); };
            Controls.Add(recList);
            btnOK = new Button();
            btnOK.Text = "OK";
            btnOK.Location = new Point(494, 326);
            btnOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOK.Click += new EventHandler(btnOK_Click);
            Button btnCancel = new Button();
            btnCancel.Text = "Cancel";
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Location = new Point(576, 326);
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            Controls.Add(btnOK);
            Controls.Add(btnCancel);
            CancelButton = btnCancel;
            // The list is filled last, after all controls exist, using the filter held in the
            // opener's recording settings.
            recList.RefreshList(server, opener.RecSettings.RecordingNameFilter);
        }

        private Button btnOK;

        void btnOK_Click(object sender, EventArgs e)
        {
            // With nothing selected, the dialog stays open and the opener is left unchanged.
            if (recList.selectedRecordingName == null)
                return;
            opener.RecordingToOpen = recList.selectedRecordingName;
            // The selection is copied into a new list, so later changes to the list view's
            // selection do not reach the opener.
            opener.RecordingsToOpen = new List<string>(recList.selectedRecordingNames);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
