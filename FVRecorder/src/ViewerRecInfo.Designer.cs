namespace FVRecorder
{
    partial class ViewerRecInfo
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

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblScreenName = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.cbAttrs = new System.Windows.Forms.CheckBox();
            this.btnAnimate = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.btnAutoStartHere = new System.Windows.Forms.Button();
            this.dspShortDesc = new System.Windows.Forms.Label();
            this.lblShortDesc = new System.Windows.Forms.Label();
            this.lblComment = new System.Windows.Forms.Label();
            this.dspComment = new System.Windows.Forms.TextBox();
            this.txtScreenName = new System.Windows.Forms.TextBox();
            this.txtShortDesc = new System.Windows.Forms.TextBox();
            this.lblKeyInfo = new System.Windows.Forms.Label();
            this.btnSave = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblScreenName
            // 
            this.lblScreenName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblScreenName.ForeColor = System.Drawing.SystemColors.Desktop;
            this.lblScreenName.Location = new System.Drawing.Point(83, 3);
            this.lblScreenName.Name = "lblScreenName";
            this.lblScreenName.Size = new System.Drawing.Size(233, 20);
            this.lblScreenName.TabIndex = 8;
            this.lblScreenName.Text = "Welcome";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(-1, 3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(88, 20);
            this.label1.TabIndex = 6;
            this.label1.Text = "Screen Name:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // cbAttrs
            // 
            this.cbAttrs.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.cbAttrs.Location = new System.Drawing.Point(322, 4);
            this.cbAttrs.Name = "cbAttrs";
            this.cbAttrs.Size = new System.Drawing.Size(76, 19);
            this.cbAttrs.TabIndex = 7;
            this.cbAttrs.TabStop = false;
            this.cbAttrs.Text = "Attributes";
            this.cbAttrs.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.cbAttrs.UseVisualStyleBackColor = true;
            this.cbAttrs.CheckedChanged += new System.EventHandler(this.cbAttrs_CheckedChanged);
            // 
            // btnAnimate
            // 
            this.btnAnimate.BackgroundImage = global::FVRecorder.Properties.Resources.rplay;
            this.btnAnimate.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.btnAnimate.Location = new System.Drawing.Point(404, 0);
            this.btnAnimate.Name = "btnAnimate";
            this.btnAnimate.Size = new System.Drawing.Size(27, 26);
            this.btnAnimate.TabIndex = 9;
            this.toolTip1.SetToolTip(this.btnAnimate, "Click to Animate Changes made during the recording\r\n");
            this.btnAnimate.UseVisualStyleBackColor = true;
            this.btnAnimate.Click += new System.EventHandler(this.btnAnimate_Click);
            // 
            // btnAutoStartHere
            // 
            this.btnAutoStartHere.Location = new System.Drawing.Point(437, 2);
            this.btnAutoStartHere.Name = "btnAutoStartHere";
            this.btnAutoStartHere.Size = new System.Drawing.Size(90, 23);
            this.btnAutoStartHere.TabIndex = 10;
            this.btnAutoStartHere.Text = "Auto-Start Here";
            this.btnAutoStartHere.UseVisualStyleBackColor = true;
            this.btnAutoStartHere.Click += new System.EventHandler(this.btnAutoStartHere_Click);
            // 
            // dspShortDesc
            // 
            this.dspShortDesc.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dspShortDesc.ForeColor = System.Drawing.SystemColors.Desktop;
            this.dspShortDesc.Location = new System.Drawing.Point(83, 28);
            this.dspShortDesc.Name = "dspShortDesc";
            this.dspShortDesc.Size = new System.Drawing.Size(474, 20);
            this.dspShortDesc.TabIndex = 12;
            this.dspShortDesc.Text = "Desc";
            // 
            // lblShortDesc
            // 
            this.lblShortDesc.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblShortDesc.Location = new System.Drawing.Point(9, 27);
            this.lblShortDesc.Name = "lblShortDesc";
            this.lblShortDesc.Size = new System.Drawing.Size(78, 20);
            this.lblShortDesc.TabIndex = 11;
            this.lblShortDesc.Text = "Description:";
            this.lblShortDesc.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // lblComment
            // 
            this.lblComment.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblComment.Location = new System.Drawing.Point(9, 48);
            this.lblComment.Name = "lblComment";
            this.lblComment.Size = new System.Drawing.Size(78, 29);
            this.lblComment.TabIndex = 13;
            this.lblComment.Text = "Comment:";
            this.lblComment.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // dspComment
            // 
            this.dspComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dspComment.ForeColor = System.Drawing.SystemColors.Desktop;
            this.dspComment.Location = new System.Drawing.Point(86, 50);
            this.dspComment.Multiline = true;
            this.dspComment.Name = "dspComment";
            this.dspComment.ReadOnly = true;
            this.dspComment.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dspComment.Size = new System.Drawing.Size(611, 73);
            this.dspComment.TabIndex = 3;
            this.dspComment.TextChanged += new System.EventHandler(this.details_TextChanged);
            this.dspComment.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ViewerRecInfo_KeyDown);
            this.dspComment.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dspComment_MouseDown);
            // 
            // txtScreenName
            // 
            this.txtScreenName.Location = new System.Drawing.Point(86, 3);
            this.txtScreenName.Name = "txtScreenName";
            this.txtScreenName.Size = new System.Drawing.Size(170, 20);
            this.txtScreenName.TabIndex = 1;
            this.txtScreenName.TextChanged += new System.EventHandler(this.details_TextChanged);
            this.txtScreenName.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ViewerRecInfo_KeyDown);
            this.txtScreenName.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtScreenName_MouseDown);
            // 
            // txtShortDesc
            // 
            this.txtShortDesc.Location = new System.Drawing.Point(86, 26);
            this.txtShortDesc.Name = "txtShortDesc";
            this.txtShortDesc.Size = new System.Drawing.Size(406, 20);
            this.txtShortDesc.TabIndex = 2;
            this.txtShortDesc.TextChanged += new System.EventHandler(this.details_TextChanged);
            this.txtShortDesc.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ViewerRecInfo_KeyDown);
            this.txtShortDesc.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtShortDesc_MouseDown);
            // 
            // lblKeyInfo
            // 
            this.lblKeyInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblKeyInfo.Location = new System.Drawing.Point(262, 3);
            this.lblKeyInfo.Name = "lblKeyInfo";
            this.lblKeyInfo.Size = new System.Drawing.Size(268, 20);
            this.lblKeyInfo.TabIndex = 14;
            this.lblKeyInfo.Text = "Ctrl-T = Terminal Mode, Ctrl-I=Information Entry";
            this.lblKeyInfo.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(646, 2);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(51, 23);
            this.btnSave.TabIndex = 15;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // ViewerRecInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.lblKeyInfo);
            this.Controls.Add(this.txtShortDesc);
            this.Controls.Add(this.txtScreenName);
            this.Controls.Add(this.dspComment);
            this.Controls.Add(this.lblComment);
            this.Controls.Add(this.dspShortDesc);
            this.Controls.Add(this.lblShortDesc);
            this.Controls.Add(this.btnAutoStartHere);
            this.Controls.Add(this.btnAnimate);
            this.Controls.Add(this.lblScreenName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cbAttrs);
            this.Name = "ViewerRecInfo";
            this.Size = new System.Drawing.Size(712, 126);
            this.Enter += new System.EventHandler(this.ViewerRecInfo_Enter);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ViewerRecInfo_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblScreenName;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbAttrs;
        private System.Windows.Forms.Button btnAnimate;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Button btnAutoStartHere;
        private System.Windows.Forms.Label dspShortDesc;
        private System.Windows.Forms.Label lblShortDesc;
        private System.Windows.Forms.Label lblComment;
        private System.Windows.Forms.TextBox dspComment;
        private System.Windows.Forms.TextBox txtScreenName;
        private System.Windows.Forms.TextBox txtShortDesc;
        private System.Windows.Forms.Label lblKeyInfo;
        private System.Windows.Forms.Button btnSave;
    }
}
