using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace FVRecorder
{
    partial class ViewRecording
    {
        #region Windows Form Designer generated code
        private IContainer components;
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null) {
                    this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.Windows.Forms.Panel pnlSessions;
        private System.Windows.Forms.VScrollBar vScrollScreens;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem searchInRecordingToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem repeatSearchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem autoChangeDisplayToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsKeysAutoDisplay;
        private System.Windows.Forms.ToolStripMenuItem tsKeysAnimate;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addAnotherRecordingToolStripMenuItem;
        private ToolStripMenuItem screenDetailsToolStripMenuItem;
        private ToolStripMenuItem tsDisplayDetails;

        #endregion
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewRecording));
            this.pnlSessions = new System.Windows.Forms.Panel();
            this.vScrollScreens = new System.Windows.Forms.VScrollBar();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addAnotherRecordingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.searchInRecordingToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.repeatSearchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.autoChangeDisplayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsKeysAutoDisplay = new System.Windows.Forms.ToolStripMenuItem();
            this.tsKeysAnimate = new System.Windows.Forms.ToolStripMenuItem();
            this.screenDetailsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsDisplayDetails = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            this.pnlSessions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlSessions.BackColor = System.Drawing.Color.LightSteelBlue;
            this.pnlSessions.Location = new System.Drawing.Point(0, 24);
            this.pnlSessions.Name = "pnlSessions";
            this.pnlSessions.Size = new System.Drawing.Size(856, 460);
            this.pnlSessions.TabIndex = 2;
            this.vScrollScreens.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vScrollScreens.Location = new System.Drawing.Point(857, 24);
            this.vScrollScreens.Name = "vScrollScreens";
            this.vScrollScreens.Size = new System.Drawing.Size(21, 463);
            this.vScrollScreens.TabIndex = 3;
            this.vScrollScreens.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollScreens_Scroll);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.searchToolStripMenuItem,
            this.autoChangeDisplayToolStripMenuItem,
            this.screenDetailsToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(876, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.addAnotherRecordingToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            this.addAnotherRecordingToolStripMenuItem.Name = "addAnotherRecordingToolStripMenuItem";
            this.addAnotherRecordingToolStripMenuItem.Size = new System.Drawing.Size(197, 22);
            this.addAnotherRecordingToolStripMenuItem.Text = "Add another Recording";
            this.addAnotherRecordingToolStripMenuItem.Click += new System.EventHandler(this.addAnotherRecordingToolStripMenuItem_Click);
            this.searchToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.searchInRecordingToolStripMenuItem,
            this.repeatSearchToolStripMenuItem});
            this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
            this.searchToolStripMenuItem.Size = new System.Drawing.Size(54, 20);
            this.searchToolStripMenuItem.Text = "Search";
            this.searchInRecordingToolStripMenuItem.Name = "searchInRecordingToolStripMenuItem";
            this.searchInRecordingToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.F)));
            this.searchInRecordingToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.searchInRecordingToolStripMenuItem.Text = "Search in Recording";
            this.searchInRecordingToolStripMenuItem.Click += new System.EventHandler(this.searchInRecordingToolStripMenuItem_Click);
            this.repeatSearchToolStripMenuItem.Name = "repeatSearchToolStripMenuItem";
            this.repeatSearchToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.F3;
            this.repeatSearchToolStripMenuItem.Size = new System.Drawing.Size(219, 22);
            this.repeatSearchToolStripMenuItem.Text = "Repeat Search";
            this.repeatSearchToolStripMenuItem.Click += new System.EventHandler(this.repeatSearchToolStripMenuItem_Click);
            this.autoChangeDisplayToolStripMenuItem.Checked = true;
            this.autoChangeDisplayToolStripMenuItem.CheckOnClick = true;
            this.autoChangeDisplayToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.autoChangeDisplayToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsKeysAutoDisplay,
            this.tsKeysAnimate});
            this.autoChangeDisplayToolStripMenuItem.Name = "autoChangeDisplayToolStripMenuItem";
            this.autoChangeDisplayToolStripMenuItem.Size = new System.Drawing.Size(101, 20);
            this.autoChangeDisplayToolStripMenuItem.Text = "User Keystrokes";
            this.tsKeysAutoDisplay.CheckOnClick = true;
            this.tsKeysAutoDisplay.Name = "tsKeysAutoDisplay";
            this.tsKeysAutoDisplay.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.K)));
            this.tsKeysAutoDisplay.Size = new System.Drawing.Size(225, 22);
            this.tsKeysAutoDisplay.Text = "Auto Display";
            this.tsKeysAutoDisplay.Click += new System.EventHandler(this.tsKeysAutoDisplay_Click);
            this.tsKeysAnimate.CheckOnClick = true;
            this.tsKeysAnimate.Name = "tsKeysAnimate";
            this.tsKeysAnimate.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A)));
            this.tsKeysAnimate.Size = new System.Drawing.Size(225, 22);
            this.tsKeysAnimate.Text = "Animate During Play";
            this.tsKeysAnimate.Click += new System.EventHandler(this.tsKeysAnimate_Click);
            this.screenDetailsToolStripMenuItem.CheckOnClick = true;
            this.screenDetailsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsDisplayDetails});
            this.screenDetailsToolStripMenuItem.Name = "screenDetailsToolStripMenuItem";
            this.screenDetailsToolStripMenuItem.Size = new System.Drawing.Size(92, 20);
            this.screenDetailsToolStripMenuItem.Text = "Screen Details";
            this.screenDetailsToolStripMenuItem.ToolTipText = "When active, details including summary and comments are included in the display";
            this.tsDisplayDetails.CheckOnClick = true;
            this.tsDisplayDetails.Name = "tsDisplayDetails";
            this.tsDisplayDetails.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.D)));
            this.tsDisplayDetails.Size = new System.Drawing.Size(154, 22);
            this.tsDisplayDetails.Text = "Display";
            this.tsDisplayDetails.Click += new System.EventHandler(this.tsDisplayDetails_Click);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(876, 486);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.vScrollScreens);
            this.Controls.Add(this.pnlSessions);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "ViewRecording";
            this.Text = "View Recording";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
