namespace FVLicense
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnCheckCode = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtAccessCode = new System.Windows.Forms.TextBox();
            this.lblMaintSubExpires = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblMainSubKey = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.dspMaintExpires = new System.Windows.Forms.Label();
            this.dspCustName = new System.Windows.Forms.Label();
            this.dspMaintKey = new System.Windows.Forms.Label();
            this.dspMaintValid = new System.Windows.Forms.Label();
            this.txtBuildDate = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtStudioAccessCode = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.gbMaintInfo = new System.Windows.Forms.GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.dspLicenseName = new System.Windows.Forms.Label();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnStudioMaint = new System.Windows.Forms.Button();
            this.btnEmulUpdate = new System.Windows.Forms.Button();
            this.btnStudioUpdate = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.gbMaintInfo.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnCheckCode
            // 
            this.btnCheckCode.Location = new System.Drawing.Point(280, 32);
            this.btnCheckCode.Name = "btnCheckCode";
            this.btnCheckCode.Size = new System.Drawing.Size(112, 24);
            this.btnCheckCode.TabIndex = 0;
            this.btnCheckCode.Text = "Check Maintenance";
            this.toolTip1.SetToolTip(this.btnCheckCode, "Click to Check status of Customer Maintenance for this Code");
            this.btnCheckCode.UseVisualStyleBackColor = true;
            this.btnCheckCode.Click += new System.EventHandler(this.btnCheckCode_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(158, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Emulation Service Access Code";
            // 
            // txtAccessCode
            // 
            this.txtAccessCode.Location = new System.Drawing.Point(173, 6);
            this.txtAccessCode.Name = "txtAccessCode";
            this.txtAccessCode.Size = new System.Drawing.Size(219, 20);
            this.txtAccessCode.TabIndex = 2;
            this.txtAccessCode.TextChanged += new System.EventHandler(this.txtAccessCode_TextChanged);
            // 
            // lblMaintSubExpires
            // 
            this.lblMaintSubExpires.Location = new System.Drawing.Point(3, 25);
            this.lblMaintSubExpires.Name = "lblMaintSubExpires";
            this.lblMaintSubExpires.Size = new System.Drawing.Size(121, 13);
            this.lblMaintSubExpires.TabIndex = 3;
            this.lblMaintSubExpires.Text = "Maintenance Expires:";
            this.lblMaintSubExpires.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(39, 51);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(85, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Customer Name:";
            // 
            // lblMainSubKey
            // 
            this.lblMainSubKey.Location = new System.Drawing.Point(6, 102);
            this.lblMainSubKey.Name = "lblMainSubKey";
            this.lblMainSubKey.Size = new System.Drawing.Size(118, 13);
            this.lblMainSubKey.TabIndex = 5;
            this.lblMainSubKey.Text = "Maintenance Key:";
            this.lblMainSubKey.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(91, 162);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(33, 13);
            this.label5.TabIndex = 6;
            this.label5.Text = "Valid:";
            // 
            // dspMaintExpires
            // 
            this.dspMaintExpires.AutoSize = true;
            this.dspMaintExpires.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dspMaintExpires.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.dspMaintExpires.Location = new System.Drawing.Point(129, 25);
            this.dspMaintExpires.Name = "dspMaintExpires";
            this.dspMaintExpires.Size = new System.Drawing.Size(19, 13);
            this.dspMaintExpires.TabIndex = 7;
            this.dspMaintExpires.Text = "...";
            // 
            // dspCustName
            // 
            this.dspCustName.AutoSize = true;
            this.dspCustName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dspCustName.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.dspCustName.Location = new System.Drawing.Point(129, 51);
            this.dspCustName.Name = "dspCustName";
            this.dspCustName.Size = new System.Drawing.Size(19, 13);
            this.dspCustName.TabIndex = 8;
            this.dspCustName.Text = "...";
            // 
            // dspMaintKey
            // 
            this.dspMaintKey.AutoSize = true;
            this.dspMaintKey.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dspMaintKey.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.dspMaintKey.Location = new System.Drawing.Point(129, 102);
            this.dspMaintKey.Name = "dspMaintKey";
            this.dspMaintKey.Size = new System.Drawing.Size(19, 13);
            this.dspMaintKey.TabIndex = 9;
            this.dspMaintKey.Text = "...";
            // 
            // dspMaintValid
            // 
            this.dspMaintValid.AutoSize = true;
            this.dspMaintValid.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dspMaintValid.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.dspMaintValid.Location = new System.Drawing.Point(129, 162);
            this.dspMaintValid.Name = "dspMaintValid";
            this.dspMaintValid.Size = new System.Drawing.Size(19, 13);
            this.dspMaintValid.TabIndex = 10;
            this.dspMaintValid.Text = "...";
            // 
            // txtBuildDate
            // 
            this.txtBuildDate.Location = new System.Drawing.Point(129, 129);
            this.txtBuildDate.Name = "txtBuildDate";
            this.txtBuildDate.Size = new System.Drawing.Size(131, 20);
            this.txtBuildDate.TabIndex = 13;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(19, 132);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(105, 13);
            this.label6.TabIndex = 12;
            this.label6.Text = "Assumed Build Date:";
            // 
            // txtStudioAccessCode
            // 
            this.txtStudioAccessCode.Location = new System.Drawing.Point(173, 73);
            this.txtStudioAccessCode.Name = "txtStudioAccessCode";
            this.txtStudioAccessCode.Size = new System.Drawing.Size(219, 20);
            this.txtStudioAccessCode.TabIndex = 15;
            this.txtStudioAccessCode.TextChanged += new System.EventHandler(this.txtStudioAccessCode_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 76);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(155, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "Developer Studio Access Code";
            // 
            // gbMaintInfo
            // 
            this.gbMaintInfo.Controls.Add(this.label8);
            this.gbMaintInfo.Controls.Add(this.dspLicenseName);
            this.gbMaintInfo.Controls.Add(this.btnExport);
            this.gbMaintInfo.Controls.Add(this.lblMaintSubExpires);
            this.gbMaintInfo.Controls.Add(this.label3);
            this.gbMaintInfo.Controls.Add(this.lblMainSubKey);
            this.gbMaintInfo.Controls.Add(this.txtBuildDate);
            this.gbMaintInfo.Controls.Add(this.label5);
            this.gbMaintInfo.Controls.Add(this.label6);
            this.gbMaintInfo.Controls.Add(this.dspMaintExpires);
            this.gbMaintInfo.Controls.Add(this.dspMaintValid);
            this.gbMaintInfo.Controls.Add(this.dspCustName);
            this.gbMaintInfo.Controls.Add(this.dspMaintKey);
            this.gbMaintInfo.Location = new System.Drawing.Point(12, 141);
            this.gbMaintInfo.Name = "gbMaintInfo";
            this.gbMaintInfo.Size = new System.Drawing.Size(528, 191);
            this.gbMaintInfo.TabIndex = 16;
            this.gbMaintInfo.TabStop = false;
            this.gbMaintInfo.Text = "Maintenance / Subscription Information";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(46, 76);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(78, 13);
            this.label8.TabIndex = 21;
            this.label8.Text = "License Name:";
            // 
            // dspLicenseName
            // 
            this.dspLicenseName.AutoSize = true;
            this.dspLicenseName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dspLicenseName.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.dspLicenseName.Location = new System.Drawing.Point(129, 76);
            this.dspLicenseName.Name = "dspLicenseName";
            this.dspLicenseName.Size = new System.Drawing.Size(19, 13);
            this.dspLicenseName.TabIndex = 22;
            this.dspLicenseName.Text = "...";
            // 
            // btnExport
            // 
            this.btnExport.Location = new System.Drawing.Point(204, 156);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(125, 24);
            this.btnExport.TabIndex = 20;
            this.btnExport.Text = "Create License Export";
            this.toolTip1.SetToolTip(this.btnExport, "Click to Update Value in Registry");
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnStudioMaint
            // 
            this.btnStudioMaint.Location = new System.Drawing.Point(280, 99);
            this.btnStudioMaint.Name = "btnStudioMaint";
            this.btnStudioMaint.Size = new System.Drawing.Size(112, 24);
            this.btnStudioMaint.TabIndex = 17;
            this.btnStudioMaint.Text = "Check Maintenance";
            this.toolTip1.SetToolTip(this.btnStudioMaint, "Click to Check status of Customer Maintenance for this Code");
            this.btnStudioMaint.UseVisualStyleBackColor = true;
            this.btnStudioMaint.Click += new System.EventHandler(this.btnStudioMaint_Click);
            // 
            // btnEmulUpdate
            // 
            this.btnEmulUpdate.Location = new System.Drawing.Point(173, 32);
            this.btnEmulUpdate.Name = "btnEmulUpdate";
            this.btnEmulUpdate.Size = new System.Drawing.Size(92, 24);
            this.btnEmulUpdate.TabIndex = 18;
            this.btnEmulUpdate.Text = "Update";
            this.toolTip1.SetToolTip(this.btnEmulUpdate, "Click to Update value in Registry");
            this.btnEmulUpdate.UseVisualStyleBackColor = true;
            this.btnEmulUpdate.Click += new System.EventHandler(this.btnEmulUpdate_Click);
            // 
            // btnStudioUpdate
            // 
            this.btnStudioUpdate.Location = new System.Drawing.Point(173, 99);
            this.btnStudioUpdate.Name = "btnStudioUpdate";
            this.btnStudioUpdate.Size = new System.Drawing.Size(92, 24);
            this.btnStudioUpdate.TabIndex = 19;
            this.btnStudioUpdate.Text = "Update";
            this.toolTip1.SetToolTip(this.btnStudioUpdate, "Click to Update Value in Registry");
            this.btnStudioUpdate.UseVisualStyleBackColor = true;
            this.btnStudioUpdate.Click += new System.EventHandler(this.btnStudioUpdate_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(704, 390);
            this.Controls.Add(this.btnStudioUpdate);
            this.Controls.Add(this.btnEmulUpdate);
            this.Controls.Add(this.btnStudioMaint);
            this.Controls.Add(this.gbMaintInfo);
            this.Controls.Add(this.txtStudioAccessCode);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtAccessCode);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCheckCode);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "Privitec Viewer Access Code and Maintenance Manager";
            this.gbMaintInfo.ResumeLayout(false);
            this.gbMaintInfo.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCheckCode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtAccessCode;
        private System.Windows.Forms.Label lblMaintSubExpires;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblMainSubKey;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label dspMaintExpires;
        private System.Windows.Forms.Label dspCustName;
        private System.Windows.Forms.Label dspMaintKey;
        private System.Windows.Forms.Label dspMaintValid;
        private System.Windows.Forms.TextBox txtBuildDate;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.TextBox txtStudioAccessCode;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.GroupBox gbMaintInfo;
        private System.Windows.Forms.Button btnStudioMaint;
        private System.Windows.Forms.Button btnEmulUpdate;
        private System.Windows.Forms.Button btnStudioUpdate;
        private System.Windows.Forms.Button btnExport;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label dspLicenseName;
    }
}
