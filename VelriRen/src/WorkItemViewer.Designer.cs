namespace VelriRen
{
    partial class WorkItemViewer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkItemViewer));
            this.imgPointers = new System.Windows.Forms.ImageList(this.components);
            this.vScrollBar = new System.Windows.Forms.VScrollBar();
            this.SuspendLayout();
            // 
            // imgPointers
            // 
            this.imgPointers.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgPointers.ImageStream")));
            this.imgPointers.TransparentColor = System.Drawing.Color.FromArgb(206, 211, 216);
            this.imgPointers.Images.SetKeyName(0, "smallplus.gif");
            this.imgPointers.Images.SetKeyName(1, "smallminus.gif");
            // 
            // vScrollBar
            // 
            this.vScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vScrollBar.Location = new System.Drawing.Point(630, 0);
            this.vScrollBar.Name = "vScrollBar";
            this.vScrollBar.Size = new System.Drawing.Size(18, 418);
            this.vScrollBar.TabIndex = 0;
            // 
            // WorkItemViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vScrollBar);
            this.Name = "WorkItemViewer";
            this.Size = new System.Drawing.Size(648, 418);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ImageList imgPointers;
        private System.Windows.Forms.VScrollBar vScrollBar;
    }
}
