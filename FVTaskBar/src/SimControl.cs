/*
 * Tray-icon form that controls the simulated host service through an FVServiceControl: its context
 * menu starts, stops and restarts the service and sends a custom compile command, while menu
 * enabling and the icon tooltip follow the service status. Status changes and balloon messages can
 * arrive on the monitor thread, so UpdateMenuStatus and UpdateBalloonTip move onto the UI thread
 * with Invoke. The compileCheckPending flag links the actions: start and restart arm it, the next
 * change to Running runs CheckCompile once, and compile arms it after its own wait. The startup
 * and exit items both work on bit 0x1 of Registry.autoStartFlags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.ServiceProcess;
using System.IO;
using System.Threading;

namespace FVTaskBar
{
    public class SimControl : Form
    {
        public const string SimServiceName = "FlySimHost";

        // Compile Command Value for Simulated Hosts
        const int CompileCommand = 128;

        private IContainer components;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem compileToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem startToolStripMenuItem;
        private ToolStripMenuItem stopToolStripMenuItem;
        private ToolStripMenuItem restartToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem displayAtStartupToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem exitTrayIconToolStripMenuItem;
        // Network control class for service
        public FVServiceControl service = null;

        // Locals
        private bool compileCheckPending = true;
        /// <summary>
        /// Time of the last poll triggered by mouse movement; MinValue lets the first hover poll at
        /// once.
        /// </summary>
        private DateTime lastMove = DateTime.MinValue;

        // Constructor
        public SimControl()
        {
            InitializeComponent();
            // The form is never meant to be seen: together with the minimized state and OnResize,
            // only the tray icon shows.
            this.Hide();
            WindowState = FormWindowState.Minimized;
            // Created with IISRestarter false, so no IIS controller exists; this form only issues
            // plain restarts.
            service = new FVServiceControl(SimControl.SimServiceName, "Privitec Simulated Host", false);
            service.StatusChanged += new EventHandler(service_StatusChanged);
            service.StatusNewInfo += new ServiceUserInfo(service_StatusNewInfo);
            displayAtStartupToolStripMenuItem.Checked = true;
            // The controller's first status read happened inside its constructor, before these
            // handlers were attached, so the menu and tooltip are set up here directly.
            UpdateMenuStatus();
        }

        // If minimized, then hide...
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (FormWindowState.Minimized == WindowState)
                Hide();
        }
        
        // Display of balloon tip
        private void service_StatusNewInfo(FVServiceStatusInfo statusArgs)
        {
            UpdateBalloonTip(statusArgs.title, statusArgs.text, statusArgs.icon);
        }

        // Needed to update balloontip only...
        private delegate void btipDelegate(string title, string text, ToolTipIcon icon);

        // Update the balloon tip text.
        public void UpdateBalloonTip(string title, string text, ToolTipIcon icon)
        {
            // Balloon messages come from the monitor thread; Invoke blocks that thread until the
            // UI thread has shown the tip. 1000 ms is the requested display time.
            if (this.InvokeRequired)
                this.Invoke(new btipDelegate(UpdateBalloonTip), new object[] { title, text, icon });
            else
                notifyIcon1.ShowBalloonTip(1000, title, text, icon);
        }

        // Update Service Status by changing menu
        private void service_StatusChanged(Object sender, EventArgs e)
        {
            UpdateMenuStatus();
            // Runs on whichever thread refreshed the status, so a compile-check message box can
            // appear from the monitor thread.
            if (compileCheckPending && service.status == ServiceControllerStatus.Running)
                CheckCompile();
        }

        // need to kick status updates to UI (int) thread.
        private delegate void VoidDelegate();

        // Update the menu option enables based on status
        private void UpdateMenuStatus()
        {
            // Update UI if necessary
            if (this.InvokeRequired)
            {
                this.Invoke(new VoidDelegate(UpdateMenuStatus));
                return;
            }

            // NotifyIcon.Text longer than 63 characters throws. The longest text here is "Privitec
            // Simulated Host (ContinuePending)" at 41.
            notifyIcon1.Text = service.serviceTitle + " (" + service.status.ToString() + ")";
            // Pending states disable all four service items until the status settles. Running
            // enables compile, stop and restart; Stopped and Paused enable only start. Settings,
            // help and exit are never changed.
            switch (service.status)
            {
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.PausePending:
                    stopToolStripMenuItem.Enabled = false;
                    startToolStripMenuItem.Enabled = false;
                    restartToolStripMenuItem.Enabled = false;
                    compileToolStripMenuItem.Enabled = false;
                    break;
                case ServiceControllerStatus.Running:
                    compileToolStripMenuItem.Enabled = true;
                    stopToolStripMenuItem.Enabled = true;
                    startToolStripMenuItem.Enabled = false;
                    restartToolStripMenuItem.Enabled = true;
                    break;
                case ServiceControllerStatus.Stopped:
                case ServiceControllerStatus.Paused:
                    compileToolStripMenuItem.Enabled = false;
                    stopToolStripMenuItem.Enabled = false;
                    startToolStripMenuItem.Enabled = true;
                    restartToolStripMenuItem.Enabled = false;
                    break;
            }
        }

        // Request a compile operation.
        private void compileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Disarmed first so status changes caused by the compile command don't run
            // CheckCompile before the wait below finishes.
            compileCheckPending = false;
            string response;
            // CompileCommand (128) is sent to the service as a custom control code through
            // Win32Funcs.
            if (Win32Funcs.ServiceCommand(service.serviceName, CompileCommand, out response))
            {
                // Blocks the UI thread: 500 ms, then up to 50 polls of 200 ms (about 10.5 s in
                // all) waiting for Running. It goes on to the check whether or not Running was
                // seen.
                System.Threading.Thread.Sleep(500);
                int patience = 0;
                do
                {
                    if (ServiceControllerStatus.Running == service.UpdateServiceStatus())
                        break;
                    Thread.Sleep(200);
 
                } while (++patience < 50);
                compileCheckPending = true;
                CheckCompile();
            }
            else
                MessageBox.Show("Compile Exception initiating compile: " + response, "Simulated Host Compile Status");
        }

        // This happens when the driver is running after attempted compile.  Check the results...
        void CheckCompile()
        {
            if (compileCheckPending)
            {
                // Cleared before the status test, so one check happens per arming even when the
                // service is not Running and nothing is reported.
                compileCheckPending = false;
                if (service.status == ServiceControllerStatus.Running)
                {
                    // The existence of the log file counts as a compile failure and its contents
                    // are shown; no file gives the success balloon.
                    string compileErrors = Registry.SimCompileLog;
                    if (File.Exists(compileErrors))
                    {
                        StreamReader srd = new StreamReader(compileErrors);
                        string errors = srd.ReadToEnd();
                        srd.Close();
                        MessageBox.Show("Active Simulated Host Script=" + Registry.SimHostActiveScript + "\r\n\r\n" +
                                        errors, "Privitec Simulated Host Script Compile Errors");
                    }
                    else
                        UpdateBalloonTip("Simulated Host Compile", "Compile Completed Successfully...", ToolTipIcon.Info);
                }
            }
        }

        // Request to settings
        private void settingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SimHostSettings shs = new SimHostSettings();
            // The settings dialog can ask for a compile, which goes to the same handler as the
            // menu item while the modal dialog is still open.
            shs.compileRequested += new EventHandler(shs_compileRequested);
            shs.ShowDialog();
        }

        private void shs_compileRequested(object sender, EventArgs e)
        {
            this.compileToolStripMenuItem_Click(sender, e);
        }

        // Perform start
        private void startToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Armed so that the first Running status reported by the monitor thread runs the
            // compile check.
            compileCheckPending = true;
            service.StartService();
        }

        private void stopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                service.StopService();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Exception while stopping Service");
            }
        }

        private void restartToolStripMenuItem_Click(object sender, EventArgs e)
        {
            compileCheckPending = true;
            // false gives a plain stop and start, with no application-pool or IIS work.
            service.RestartService(false);
        }

        private void displayAtStartupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Checked still holds its state from before the click, because the item does not check
            // itself on click. Unchecked sets bit 0x1, and checked clears it only if set. Example:
            // checked with flags 0x3 gives 0x2, and the item ends unchecked.
            if (!displayAtStartupToolStripMenuItem.Checked)
                Registry.autoStartFlags |= 0x1;
            else if ((Registry.autoStartFlags & 0x1) != 0)
                Registry.autoStartFlags ^= 0x1;
            Registry.SetAutoRun();
            // The check mark is read back from the flag so it matches what was saved.
            displayAtStartupToolStripMenuItem.Checked = (Registry.autoStartFlags & 0x1) != 0;
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Plain concatenation, so the root folder value must end with a path separator.
            string path = Registry.PrivitecRootFolder + "help";
            Win32Funcs.ShellExecute(path, "SimHost.chm", "Privitec Screen Simulator Help", null);
        }


        // Context menu option
        private void exitTrayIconToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Hides the icon and clears bit 0x1; the process exits only if no other autostart bits
            // remain, e.g. flags 0x2 leave it running with no visible icon.
            notifyIcon1.Visible = false;
            if ((Registry.autoStartFlags & 0x1) != 0)
                Registry.autoStartFlags ^= 0x1;
            if (Registry.autoStartFlags == 0)
                Application.Exit();
        }

        // Periodically update menus as mouse crosses
        private void notifyIcon1_MouseMove(object sender, MouseEventArgs e)
        {
            // Hovering refreshes the status at most once per 500 ms; a change fires StatusChanged,
            // which updates the menu before it is opened.
            if ((DateTime.Now - lastMove).TotalMilliseconds > 500)
            {
                lastMove = DateTime.Now;
                service.UpdateServiceStatus();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: attaches the context menu to the tray icon and hooks each menu item's
        /// Click and the icon's MouseMove to the handlers above; the form's own size and text
        /// hardly matter since it stays hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SimControl));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.compileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.startToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.displayAtStartupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.exitTrayIconToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Simulated Host Control";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseMove);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.compileToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.toolStripSeparator1,
            this.startToolStripMenuItem,
            this.stopToolStripMenuItem,
            this.restartToolStripMenuItem,
            this.toolStripSeparator2,
            this.displayAtStartupToolStripMenuItem,
            this.helpToolStripMenuItem,
            this.toolStripSeparator3,
            this.exitTrayIconToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(172, 198);
            // 
            // compileToolStripMenuItem
            // 
            this.compileToolStripMenuItem.Name = "compileToolStripMenuItem";
            this.compileToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.compileToolStripMenuItem.Text = "Compile";
            this.compileToolStripMenuItem.Click += new System.EventHandler(this.compileToolStripMenuItem_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.settingsToolStripMenuItem.Text = "Settings";
            this.settingsToolStripMenuItem.Click += new System.EventHandler(this.settingsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(168, 6);
            // 
            // startToolStripMenuItem
            // 
            this.startToolStripMenuItem.Name = "startToolStripMenuItem";
            this.startToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.startToolStripMenuItem.Text = "Start Service";
            this.startToolStripMenuItem.Click += new System.EventHandler(this.startToolStripMenuItem_Click);
            // 
            // stopToolStripMenuItem
            // 
            this.stopToolStripMenuItem.Name = "stopToolStripMenuItem";
            this.stopToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.stopToolStripMenuItem.Text = "Stop Service";
            this.stopToolStripMenuItem.Click += new System.EventHandler(this.stopToolStripMenuItem_Click);
            // 
            // restartToolStripMenuItem
            // 
            this.restartToolStripMenuItem.Name = "restartToolStripMenuItem";
            this.restartToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.restartToolStripMenuItem.Text = "Restart Service";
            this.restartToolStripMenuItem.Click += new System.EventHandler(this.restartToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(168, 6);
            // 
            // displayAtStartupToolStripMenuItem
            // 
            this.displayAtStartupToolStripMenuItem.Name = "displayAtStartupToolStripMenuItem";
            this.displayAtStartupToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.displayAtStartupToolStripMenuItem.Text = "Display at Startup";
            this.displayAtStartupToolStripMenuItem.Click += new System.EventHandler(this.displayAtStartupToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(168, 6);
            // 
            // exitTrayIconToolStripMenuItem
            // 
            this.exitTrayIconToolStripMenuItem.Name = "exitTrayIconToolStripMenuItem";
            this.exitTrayIconToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.exitTrayIconToolStripMenuItem.Text = "Exit Tray Icon";
            this.exitTrayIconToolStripMenuItem.Click += new System.EventHandler(this.exitTrayIconToolStripMenuItem_Click);
            // 
            // SimControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SimControl";
            this.ShowInTaskbar = false;
            this.Text = "Privitec Simulated Host Settings";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
