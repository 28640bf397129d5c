/*
 * Checks an address and port typed by the user, and checks a non-local machine through
 * ServiceControl. It then adds an FVServer to the top scope node and closes the form. Bad input
 * leaves the form open, so the user can correct it or close the form to cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OBVOZA
{
    /// <summary>
    /// Asks for the address and admin port of one server and adds it to the tree and the registry,
    /// with the checks AddCluster makes for each of its rows.
    /// </summary>
    public class AddServer : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtServerIP;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtServerPort;
        private System.Windows.Forms.Button btnAdd;

        private FVTopScopeNode topNode;

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtServerIP = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtServerPort = new System.Windows.Forms.TextBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Text = "Server Network Name or IP Address:";
            // 
            // txtServerIP
            // 
            this.txtServerIP.Location = new System.Drawing.Point(208, 15);
            this.txtServerIP.Name = "txtServerIP";
            this.txtServerIP.Size = new System.Drawing.Size(220, 20);
            this.txtServerIP.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(436, 18);
            this.label2.Name = "label2";
            this.label2.Text = "Port:";
            // 
            // txtServerPort
            // 
            this.txtServerPort.Location = new System.Drawing.Point(471, 15);
            this.txtServerPort.Name = "txtServerPort";
            this.txtServerPort.Size = new System.Drawing.Size(50, 20);
            this.txtServerPort.TabIndex = 1;
            this.txtServerPort.Text = "82";
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(406, 50);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(115, 24);
            this.btnAdd.TabIndex = 2;
            this.btnAdd.Text = "Add to Treeview";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // AddServer
            // 
            this.AcceptButton = this.btnAdd;
            this.ClientSize = new System.Drawing.Size(540, 88);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtServerIP);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtServerPort);
            this.Controls.Add(this.btnAdd);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddServer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add a Server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public AddServer(FVTopScopeNode topNode)
        {
            this.topNode = topNode;
            InitializeComponent();
        }

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            string address = txtServerIP.Text.Trim();
            int port;
            // An address that is blank after Trim is ignored without a message, and the form stays
            // open.
            if (address.Length == 0)
                return;
            // A port that does not parse, such as "8a", shows a message and keeps the form open.
            // The range is not checked here, so 0 or 99999 gets through.
            if (!int.TryParse(txtServerPort.Text, out port))
            {
                MessageBox.Show("Problem with Machine name (" + address + "): the port " + txtServerPort.Text + " is an invalid integer", "Problem with Port", MessageBoxButtons.OK);
                return;
            }
            // Only these two literal forms count as local, and only they skip the remote machine
            // check.
            bool weAreLocal = ((address.ToLower() == "localhost") || (address == "127.0.0.1"));
            if (!weAreLocal)
            {
                ServiceControl SC = new ServiceControl();
                if (!SC.CheckMachine(address))
                {
                    MessageBox.Show("Problem with Machine name (" + SC.lastMessage + "): please try a different name or close form to cancel add", "Problem Opening Service Control on target Machine", MessageBoxButtons.OK);
                    SC.Dispose();
                    return;
                }
            }
            // The form closes only after the top node's AddServer returns.
            topNode.AddServer(new FVServer(address, port), true);
            this.Close();
        }
    }
}
