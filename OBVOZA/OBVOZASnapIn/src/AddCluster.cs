/*
 * A Windows Forms dialog that collects a cluster name and up to eight address and port pairs, then
 * passes the resulting server list to topNode. The constructors that take topNode map the text
 * boxes into the txtServers grid. When given an existing cluster, the constructor switches to
 * update mode and preloads that cluster's name and servers; otherwise it asks FVReg for the next
 * cluster name. On click, btnAdd_Click checks the name, removes the old cluster in update mode,
 * and collects each non-blank row through AddServer into servers. It then adds the cluster and
 * closes. Rows whose port fails to parse, or whose remote machine check fails, are reported and
 * left out.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace OBVOZA
{
    public class AddCluster : System.Windows.Forms.Form
    {
        /// <summary>
        /// Sizes the txtServers grid and bounds the row loop in btnAdd_Click, so changing it needs
        /// matching text boxes wired in the constructor.
        /// </summary>
        private const int maxServers = 8;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TextBox txtServer1Port;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtServer1IP;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtServer2Port;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtServer2IP;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtServer4Port;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtServer4IP;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtServer3Port;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtServer3IP;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtServer8Port;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txtServer8IP;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox txtServer7Port;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox txtServer7IP;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.TextBox txtServer6Port;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.TextBox txtServer6IP;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txtServer5Port;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox txtServer5IP;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Label lblInstructions;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.TextBox txtClusterName;

        private FVTopScopeNode topNode;
        private OBVOZAReg FVReg;
        /// <summary>
        /// Set once in the constructor, true exactly when an updatingCluster was passed; it selects
        /// the update path in both the constructor and btnAdd_Click.
        /// </summary>
        private bool asUpdate;
        private FVClusterNode updatingCluster;

        /// <summary>
        /// Row i holds server i+1, with the address box in column 0 and the port box in column 1.
        /// </summary>
        private System.Windows.Forms.TextBox[,] txtServers = new System.Windows.Forms.TextBox[maxServers, 2];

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddCluster));
            this.txtServer1Port = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtServer1IP = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtServer2Port = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtServer2IP = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtServer4Port = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtServer4IP = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtServer3Port = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.txtServer3IP = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtServer8Port = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtServer8IP = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtServer7Port = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtServer7IP = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.txtServer6Port = new System.Windows.Forms.TextBox();
            this.label13 = new System.Windows.Forms.Label();
            this.txtServer6IP = new System.Windows.Forms.TextBox();
            this.label14 = new System.Windows.Forms.Label();
            this.txtServer5Port = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.txtServer5IP = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.btnAdd = new System.Windows.Forms.Button();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.label18 = new System.Windows.Forms.Label();
            this.label19 = new System.Windows.Forms.Label();
            this.txtClusterName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtServer1Port
            // 
            this.txtServer1Port.Location = new System.Drawing.Point(541, 47);
            this.txtServer1Port.Name = "txtServer1Port";
            this.txtServer1Port.Size = new System.Drawing.Size(42, 20);
            this.txtServer1Port.TabIndex = 10;
            this.txtServer1Port.Text = "82";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(506, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Port:";
            // 
            // txtServer1IP
            // 
            this.txtServer1IP.Location = new System.Drawing.Point(228, 47);
            this.txtServer1IP.Name = "txtServer1IP";
            this.txtServer1IP.Size = new System.Drawing.Size(272, 20);
            this.txtServer1IP.TabIndex = 8;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(32, 50);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(190, 13);
            this.label2.TabIndex = 7;
            this.label2.Text = "Server 1 Network Name or IP Address:";
            // 
            // txtServer2Port
            // 
            this.txtServer2Port.Location = new System.Drawing.Point(541, 74);
            this.txtServer2Port.Name = "txtServer2Port";
            this.txtServer2Port.Size = new System.Drawing.Size(42, 20);
            this.txtServer2Port.TabIndex = 14;
            this.txtServer2Port.Text = "82";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(506, 77);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 13;
            this.label1.Text = "Port:";
            // 
            // txtServer2IP
            // 
            this.txtServer2IP.Location = new System.Drawing.Point(228, 74);
            this.txtServer2IP.Name = "txtServer2IP";
            this.txtServer2IP.Size = new System.Drawing.Size(272, 20);
            this.txtServer2IP.TabIndex = 12;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(32, 77);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(190, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Server 2 Network Name or IP Address:";
            // 
            // txtServer4Port
            // 
            this.txtServer4Port.Location = new System.Drawing.Point(541, 127);
            this.txtServer4Port.Name = "txtServer4Port";
            this.txtServer4Port.Size = new System.Drawing.Size(42, 20);
            this.txtServer4Port.TabIndex = 22;
            this.txtServer4Port.Text = "82";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(506, 130);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(29, 13);
            this.label5.TabIndex = 21;
            this.label5.Text = "Port:";
            // 
            // txtServer4IP
            // 
            this.txtServer4IP.Location = new System.Drawing.Point(228, 127);
            this.txtServer4IP.Name = "txtServer4IP";
            this.txtServer4IP.Size = new System.Drawing.Size(272, 20);
            this.txtServer4IP.TabIndex = 20;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(32, 130);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(190, 13);
            this.label6.TabIndex = 19;
            this.label6.Text = "Server 4 Network Name or IP Address:";
            // 
            // txtServer3Port
            // 
            this.txtServer3Port.Location = new System.Drawing.Point(541, 100);
            this.txtServer3Port.Name = "txtServer3Port";
            this.txtServer3Port.Size = new System.Drawing.Size(42, 20);
            this.txtServer3Port.TabIndex = 18;
            this.txtServer3Port.Text = "82";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(506, 103);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(29, 13);
            this.label7.TabIndex = 17;
            this.label7.Text = "Port:";
            // 
            // txtServer3IP
            // 
            this.txtServer3IP.Location = new System.Drawing.Point(228, 100);
            this.txtServer3IP.Name = "txtServer3IP";
            this.txtServer3IP.Size = new System.Drawing.Size(272, 20);
            this.txtServer3IP.TabIndex = 16;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(32, 103);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(190, 13);
            this.label8.TabIndex = 15;
            this.label8.Text = "Server 3 Network Name or IP Address:";
            // 
            // txtServer8Port
            // 
            this.txtServer8Port.Location = new System.Drawing.Point(541, 233);
            this.txtServer8Port.Name = "txtServer8Port";
            this.txtServer8Port.Size = new System.Drawing.Size(42, 20);
            this.txtServer8Port.TabIndex = 38;
            this.txtServer8Port.Text = "82";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(506, 236);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(29, 13);
            this.label9.TabIndex = 37;
            this.label9.Text = "Port:";
            // 
            // txtServer8IP
            // 
            this.txtServer8IP.Location = new System.Drawing.Point(228, 233);
            this.txtServer8IP.Name = "txtServer8IP";
            this.txtServer8IP.Size = new System.Drawing.Size(272, 20);
            this.txtServer8IP.TabIndex = 36;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(32, 236);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(190, 13);
            this.label10.TabIndex = 35;
            this.label10.Text = "Server 8 Network Name or IP Address:";
            // 
            // txtServer7Port
            // 
            this.txtServer7Port.Location = new System.Drawing.Point(541, 206);
            this.txtServer7Port.Name = "txtServer7Port";
            this.txtServer7Port.Size = new System.Drawing.Size(42, 20);
            this.txtServer7Port.TabIndex = 34;
            this.txtServer7Port.Text = "82";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(506, 209);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(29, 13);
            this.label11.TabIndex = 33;
            this.label11.Text = "Port:";
            // 
            // txtServer7IP
            // 
            this.txtServer7IP.Location = new System.Drawing.Point(228, 206);
            this.txtServer7IP.Name = "txtServer7IP";
            this.txtServer7IP.Size = new System.Drawing.Size(272, 20);
            this.txtServer7IP.TabIndex = 32;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(32, 209);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(190, 13);
            this.label12.TabIndex = 31;
            this.label12.Text = "Server 7 Network Name or IP Address:";
            // 
            // txtServer6Port
            // 
            this.txtServer6Port.Location = new System.Drawing.Point(541, 180);
            this.txtServer6Port.Name = "txtServer6Port";
            this.txtServer6Port.Size = new System.Drawing.Size(42, 20);
            this.txtServer6Port.TabIndex = 30;
            this.txtServer6Port.Text = "82";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(506, 183);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(29, 13);
            this.label13.TabIndex = 29;
            this.label13.Text = "Port:";
            // 
            // txtServer6IP
            // 
            this.txtServer6IP.Location = new System.Drawing.Point(228, 180);
            this.txtServer6IP.Name = "txtServer6IP";
            this.txtServer6IP.Size = new System.Drawing.Size(272, 20);
            this.txtServer6IP.TabIndex = 28;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(32, 183);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(190, 13);
            this.label14.TabIndex = 27;
            this.label14.Text = "Server 6 Network Name or IP Address:";
            // 
            // txtServer5Port
            // 
            this.txtServer5Port.Location = new System.Drawing.Point(541, 153);
            this.txtServer5Port.Name = "txtServer5Port";
            this.txtServer5Port.Size = new System.Drawing.Size(42, 20);
            this.txtServer5Port.TabIndex = 26;
            this.txtServer5Port.Text = "82";
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(506, 156);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(29, 13);
            this.label15.TabIndex = 25;
            this.label15.Text = "Port:";
            // 
            // txtServer5IP
            // 
            this.txtServer5IP.Location = new System.Drawing.Point(228, 153);
            this.txtServer5IP.Name = "txtServer5IP";
            this.txtServer5IP.Size = new System.Drawing.Size(272, 20);
            this.txtServer5IP.TabIndex = 24;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(32, 156);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(190, 13);
            this.label16.TabIndex = 23;
            this.label16.Text = "Server 5 Network Name or IP Address:";
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(453, 278);
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(115, 24);
            this.btnAdd.TabIndex = 39;
            this.btnAdd.Text = "Add to Treeview";
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // lblInstructions
            // 
            this.lblInstructions.AutoSize = true;
            this.lblInstructions.Location = new System.Drawing.Point(32, 284);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(336, 13);
            this.lblInstructions.TabIndex = 40;
            this.lblInstructions.Text = "Please enter the addresses of up to 8 servers that are in your cluster...";
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(225, 253);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(135, 13);
            this.label18.TabIndex = 41;
            this.label18.Text = "Leave extra entries blank...";
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(36, 14);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(73, 13);
            this.label19.TabIndex = 42;
            this.label19.Text = "Cluster Name:";
            // 
            // txtClusterName
            // 
            this.txtClusterName.Location = new System.Drawing.Point(115, 11);
            this.txtClusterName.Name = "txtClusterName";
            this.txtClusterName.Size = new System.Drawing.Size(178, 20);
            this.txtClusterName.TabIndex = 43;
            // 
            // AddCluster
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(657, 321);
            this.Controls.Add(this.txtClusterName);
            this.Controls.Add(this.label19);
            this.Controls.Add(this.label18);
            this.Controls.Add(this.lblInstructions);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.txtServer8Port);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.txtServer8IP);
            this.Controls.Add(this.label10);
            this.Controls.Add(this.txtServer7Port);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.txtServer7IP);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.txtServer6Port);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.txtServer6IP);
            this.Controls.Add(this.label14);
            this.Controls.Add(this.txtServer5Port);
            this.Controls.Add(this.label15);
            this.Controls.Add(this.txtServer5IP);
            this.Controls.Add(this.label16);
            this.Controls.Add(this.txtServer4Port);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.txtServer4IP);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.txtServer3Port);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.txtServer3IP);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.txtServer2Port);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtServer2IP);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtServer1Port);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtServer1IP);
            this.Controls.Add(this.label2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AddCluster";
            this.Text = "Add a Server Cluster";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Builds the controls only, leaving topNode, FVReg and the txtServers grid unset.
        /// </summary>
        public AddCluster()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Add mode: chains with a null updatingCluster, so asUpdate ends up false.
        /// </summary>
        public AddCluster(FVTopScopeNode topNode, OBVOZAReg FVReg) : this (topNode, FVReg, null)
        {

        }

        public AddCluster(FVTopScopeNode topNode, OBVOZAReg FVReg, FVClusterNode updatingCluster)
        {
            asUpdate = (updatingCluster != null);
            this.updatingCluster = updatingCluster;  
            this.topNode = topNode;
            this.FVReg = FVReg;

            
            // Must run before the grid mapping below, because the text box fields stay null until
            // InitializeComponent creates them.
            InitializeComponent();

            //make the txtServers array
            txtServers[0, 0] = this.txtServer1IP;
            txtServers[0, 1] = this.txtServer1Port;
            txtServers[1, 0] = this.txtServer2IP;
            txtServers[1, 1] = this.txtServer2Port;
            txtServers[2, 0] = this.txtServer3IP;
            txtServers[2, 1] = this.txtServer3Port;
            txtServers[3, 0] = this.txtServer4IP;
            txtServers[3, 1] = this.txtServer4Port;
            txtServers[4, 0] = this.txtServer5IP;
            txtServers[4, 1] = this.txtServer5Port;
            txtServers[5, 0] = this.txtServer6IP;
            txtServers[5, 1] = this.txtServer6Port;
            txtServers[6, 0] = this.txtServer7IP;
            txtServers[6, 1] = this.txtServer7Port;
            txtServers[7, 0] = this.txtServer8IP;
            txtServers[7, 1] = this.txtServer8Port;
            
            if (asUpdate)
            {
                //if this is really an update, preset the contents of the form text (byIP and port)
                int i = 0;
                this.lblInstructions.Text = "Update, Add or Remove servers then click Update or Close form to cancel changes...";
                this.originalName = updatingCluster.clusterName;
                this.txtClusterName.Text = originalName;
                this.btnAdd.Text = "Update Cluster";
                // Servers fill grid rows in list order from row 0, so the cluster may hold at most
                // maxServers servers.
                foreach (FVServer s in updatingCluster.servers)
                {
                    txtServers[i, 0].Text = s.IPAddress;
                    txtServers[i, 1].Text = s.Port.ToString();
                    i++;
                }
            }
            else  //this is an add
            {
                // In add mode the name box starts with the registry's suggested name, which the
                // user may still edit.
                this.txtClusterName.Text = FVReg.GetNextClusterName() ;
            }
        }

        /// <summary>
        /// Set only in update mode; btnAdd_Click compares the edited name to it without regard to
        /// case and passes it to DeleteCluster.
        /// </summary>
        string originalName; //the original name of the cluster, in case we are editing

        private void btnAdd_Click(object sender, System.EventArgs e)
        {
            //validate the cluster name first; an update that keeps its original name may reuse it
            if (!(asUpdate && string.Equals(this.txtClusterName.Text, this.originalName, StringComparison.OrdinalIgnoreCase)) && !FVReg.NewClusterNameOK(this.txtClusterName.Text))
            {
                // Joins the existing keys with ", ", so registered names A and B are shown as "A,
                // B".
                System.Text.StringBuilder sb = new System.Text.StringBuilder ();
                foreach (string s in FVReg.clusters.Keys)
                {
                    if (sb.Length > 0)
                        sb.Append(", ");
                    sb.Append(s);
                }
                MessageBox.Show("The Cluster Name " + txtClusterName.Text + " is a duplicate of an existing cluster name--please change the name.  Existing cluster names are: " + sb.ToString(), "Invalid Cluster Name");
                return;
            }
            // This runs after the name check, so a rejected name leaves the existing cluster in place.
            if (asUpdate)
            {
                //delete the cluster from the topnode and the registry so we can re-add it back...
                topNode.DeleteCluster(this.updatingCluster, this.originalName);
            }
            //then add all the servers
            servers = new System.Collections.Generic.List<FVServer>();
            // Rows may have gaps: if only rows 1 and 3 hold addresses, both are added in row
            // order.
            for (int i = 0; i < maxServers; i++)
            {

                // A row is kept or skipped by its address alone, so a blank address with the
                // default port text adds nothing.
                if (!string.IsNullOrEmpty(txtServers[i, 0].Text))  //if there's any content
                {
                    AddServer(txtServers[i, 0].Text, txtServers[i, 1].Text);
                }
            }
            // The cluster is added even when AddServer rejected rows, so its list can be shorter
            // than the filled rows or even empty.
            topNode.AddCluster(txtClusterName.Text, servers, true);
            this.Close();
        }

        /// <summary>
        /// Recreated on every click before any AddServer call, since AddServer appends to it.
        /// </summary>
        private System.Collections.Generic.List<FVServer> servers;

        private void AddServer(string address, string serverPortText)
        {
            int port = 82;  //the default to start off
            // Non-integer text such as "8a" shows a message and drops only this server; the
            // number's range is not checked.
            if (!int.TryParse(serverPortText, out port))
            {
                MessageBox.Show("Problem with Machine name (" + address + "): the port " + serverPortText + " is an invalid integer", "Problem with Port", MessageBoxButtons.OK);
                return;
            }
            bool weAreLocal = ((address.ToLower() == "localhost") || (address == "127.0.0.1"));
            ServiceControl SC = null;
            if (!weAreLocal)
            {
                SC = new ServiceControl();
                // A remote address must pass CheckMachine; on failure its lastMessage is shown and
                // the server is not added.
                if (!SC.CheckMachine(address))
                {
                    MessageBox.Show("Problem with Machine name (" + SC.lastMessage + "): please try a different name or close form to cancel add", "Problem Opening Service Control on target Machine", MessageBoxButtons.OK);
                    SC.Dispose();
                    return;
                }
            }
            //if tests passed then 
            this.servers.Add(new FVServer(address, port));
            
           



        }

    }
}
