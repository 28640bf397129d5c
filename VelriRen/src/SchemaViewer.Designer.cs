namespace VelriRen
{
    partial class SchemaViewer
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.ImageList imgActions;
        private System.Windows.Forms.ImageList imgConditions;
        private System.Windows.Forms.ImageList imgPointers;
        private System.Windows.Forms.ImageList imgInquiry;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchemaViewer));
            this.imgActions = new System.Windows.Forms.ImageList(this.components);
            this.imgConditions = new System.Windows.Forms.ImageList(this.components);
            this.imgPointers = new System.Windows.Forms.ImageList(this.components);
            this.imgInquiry = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // imgActions
            // 
            this.imgActions.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgActions.ImageStream")));
            this.imgActions.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(180)))), ((int)(((byte)(180)))), ((int)(((byte)(180)))));
            this.imgActions.Images.SetKeyName(0, "action_AutoSelect.gif");
            this.imgActions.Images.SetKeyName(1, "action_DefaultHandler.gif");
            this.imgActions.Images.SetKeyName(2, "action_Enter.gif");
            this.imgActions.Images.SetKeyName(3, "action_Navigate.gif");
            this.imgActions.Images.SetKeyName(4, "action_Read.gif");
            this.imgActions.Images.SetKeyName(5, "action_SaveMessage.gif");
            this.imgActions.Images.SetKeyName(6, "action_SaveStatus.gif");
            this.imgActions.Images.SetKeyName(7, "action_SetStatus.gif");
            this.imgActions.Images.SetKeyName(8, "action_WaitForUpdate.gif");
            this.imgActions.Images.SetKeyName(9, "action_Write.gif");
            this.imgActions.Images.SetKeyName(10, "action_CheckInput.gif");
            this.imgActions.Images.SetKeyName(11, "action_SetVariable.gif");
            this.imgActions.Images.SetKeyName(12, "action_SendKeys.gif");
            this.imgActions.Images.SetKeyName(13, "action_WSCall.gif");
            this.imgActions.Images.SetKeyName(14, "action_Event.gif");
            this.imgActions.Images.SetKeyName(15, "action_LogError.gif");
            this.imgActions.Images.SetKeyName(16, "action_MethodCall.gif");
            // 
            // imgConditions
            // 
            this.imgConditions.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgConditions.ImageStream")));
            this.imgConditions.TransparentColor = System.Drawing.Color.White;
            this.imgConditions.Images.SetKeyName(0, "condition_Always.gif");
            this.imgConditions.Images.SetKeyName(1, "condition_MessageTest.gif");
            this.imgConditions.Images.SetKeyName(2, "condition_MessageTestNot.gif");
            this.imgConditions.Images.SetKeyName(3, "condition_ParmValue.gif");
            this.imgConditions.Images.SetKeyName(4, "condition_RowMatch.gif");
            this.imgConditions.Images.SetKeyName(5, "condition_RowMatchNot.gif");
            this.imgConditions.Images.SetKeyName(6, "condition_ScreenTest.gif");
            this.imgConditions.Images.SetKeyName(7, "condition_ScreenTestNot.gif");
            this.imgConditions.Images.SetKeyName(8, "condition_StateTest.gif");
            this.imgConditions.Images.SetKeyName(9, "condition_VarValue.gif");
            // 
            // imgPointers
            // 
            this.imgPointers.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgPointers.ImageStream")));
            this.imgPointers.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(198)))), ((int)(((byte)(204)))), ((int)(((byte)(210)))));
            this.imgPointers.Images.SetKeyName(0, "MarginPointer.gif");
            this.imgPointers.Images.SetKeyName(1, "plus.gif");
            this.imgPointers.Images.SetKeyName(2, "minus.gif");
            this.imgPointers.Images.SetKeyName(3, "close.gif");
            // 
            // imgInquiry
            // 
            this.imgInquiry.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgInquiry.ImageStream")));
            this.imgInquiry.TransparentColor = System.Drawing.Color.FromArgb(((int)(((byte)(198)))), ((int)(((byte)(204)))), ((int)(((byte)(210)))));
            this.imgInquiry.Images.SetKeyName(0, "NavQuery.gif");
            this.imgInquiry.Images.SetKeyName(1, "NavQueryErr.gif");
            // 
            // SchemaViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "SchemaViewer";
            this.Size = new System.Drawing.Size(555, 307);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
