/*
 * Runs as a hidden form that owns a tray icon and its context menu, from which the user starts,
 * stops and restarts one Windows service and launches tools found under
 * Registry.PrivitecRootFolder. Two bits of Registry.autoStartFlags steer startup: bit 1 opens a
 * SimControl window, and bit 2 shows the tray icon and creates the FVServiceControl. Status
 * changes reported by that service object arrive as events, which refresh the menu's enabled items
 * and tooltip or show a balloon tip. Because those events may be raised off the UI thread, both
 * handlers marshal themselves back through Invoke. Hovering over the icon asks the service object
 * to refresh its status, at most about twice a second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.ServiceProcess;
using System.Runtime.InteropServices;

namespace FVTaskBar {
    public class FVControl : System.Windows.Forms.Form {
        /// <summary>
        /// Used by UpdateMenuStatus to re-enter itself on the UI thread through Invoke.
        /// </summary>
        private delegate void VoidDelegate();
        /// <summary>
        /// Matches UpdateBalloonTip's signature so that it can be re-invoked on the UI thread with
        /// the same three arguments.
        /// </summary>
        private delegate void btipDelegate(string title, string text, ToolTipIcon icon);

        public const String FVServiceName = "FlyToolsSvr";
        /// <summary>
        /// Stays null when bit 2 of autoStartFlags is clear at startup, because the constructor
        /// then never creates it; the mouse-move handler checks for this.
        /// </summary>
        public FVServiceControl service;
        private IContainer components;
        private NotifyIcon notifyIcon1;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem administrationToolStripMenuItem;
        private ToolStripMenuItem privitecMicrosoftManagementConsoleToolStripMenuItem;
        private ToolStripMenuItem privitecRecorder20ToolStripMenuItem;
        private ToolStripMenuItem viewTraceToolStripMenuItem;
        private ToolStripMenuItem resetTraceToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem startServiceToolStripMenuItem;
        private ToolStripMenuItem stopServiceToolStripMenuItem;
        private ToolStripMenuItem restartServiceToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem privitecHelpTopToolStripMenuItem;
        private ToolStripMenuItem mapperLegacyToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem displayThisIconAtStartupToolStripMenuItem;
        private ToolStripMenuItem exitTrayIconToolStripMenuItem;
        private ToolStripMenuItem viewApplicationLogsToolStripMenuItem;
        private ToolStripMenuItem StudioToolStripMenuItem1;
        private ToolStripMenuItem privitecHelpToolStripMenuItem;
        private ToolStripMenuItem onlineHowToMatrixToolStripMenuItem;
        private ToolStripMenuItem onlineHelpPageToolStripMenuItem;
        /// <summary>
        /// Starts at MinValue so that the first hover always passes the 500 ms throttle in
        /// notifyIcon1_MouseMove.
        /// </summary>
        private DateTime lastMove = DateTime.MinValue;
        public FVControl() {
            try {
                InitializeComponent();
                notifyIcon1.MouseMove += new MouseEventHandler(notifyIcon1_MouseMove);
                // The form is hidden and minimized at once; OnResize also hides it whenever it
                // becomes minimized, so only the tray icon is ever visible.
                Hide();
                WindowState = FormWindowState.Minimized;
                // A value of zero is taken as first run: both bits are set (3 = SimControl window
                // plus tray icon) and persisted through SetAutoRun.
                if (Registry.autoStartFlags == 0) {
                    Registry.autoStartFlags = 3;
                    Registry.SetAutoRun();
                }

                if ((Registry.autoStartFlags & 1) != 0)
                {
                    SimControl simcontrol = new SimControl();
                    simcontrol.Show();
                }
                // With bit 2 clear the icon is hidden and the service object is never built, so
                // UpdateMenuStatus is not reached and must not be.
                if ((Registry.autoStartFlags & 2) == 0)
                    notifyIcon1.Visible = false;
                else {
                    // Menu entries whose target is absent are hidden before the menu is first
                    // shown: Studio when no access code exists, and Mapper and the log viewer when
                    // their executables are missing.
                    if (Registry.StudioAccessCode == null) {
                        StudioToolStripMenuItem1.Visible = false;
                    }
                    if (!File.Exists(Registry.PrivitecRootFolder + "bin\\mapper.exe")) {
                        mapperLegacyToolStripMenuItem.Visible = false;
                    }
                    if (!File.Exists(Registry.PrivitecRootFolder + "bin\\LogViewer.exe")) {
                        viewApplicationLogsToolStripMenuItem.Visible = false;
                    }

                    service = new FVServiceControl(FVServiceName, "Privitec Emulation Service",true);
                    // Both events are subscribed before the first UpdateMenuStatus call, so status
                    // changes raised from then on reach the menu.
                    service.StatusChanged += new EventHandler(service_StatusChanged);
                    service.StatusNewInfo += new ServiceUserInfo(this.service_StatusNewInfo);
                    displayThisIconAtStartupToolStripMenuItem.Checked = true;
                    UpdateMenuStatus();
                }
            } catch (SystemException e) {
                MessageBox.Show(e.ToString(), "FVControl Constructor Exception");
            }
        }

        private void service_StatusNewInfo(FVServiceStatusInfo statusArgs) {
            this.UpdateBalloonTip(statusArgs.title, statusArgs.text, statusArgs.icon);
        }

        /// <summary>
        /// Can be called from any thread; off the UI thread it hands the same arguments to Invoke,
        /// which blocks until the UI thread has run it, and then returns.
        /// </summary>
        public void UpdateBalloonTip(String title, String text, ToolTipIcon icon) {
            if (InvokeRequired) {
                btipDelegate d = new btipDelegate(UpdateBalloonTip);
                Invoke(d, new object[]{title, text, icon});
                return;
            }
            notifyIcon1.ShowBalloonTip((int)1000, title, text, icon);
        }
 
        private void service_StatusChanged(object sender, EventArgs e) {
            UpdateMenuStatus();
        }
        /// <summary>
        /// Sets the tooltip and which service commands are enabled from service.status; requires
        /// service to be non-null.
        /// </summary>
        private void UpdateMenuStatus() {
            if (InvokeRequired) {
                VoidDelegate d = new VoidDelegate(UpdateMenuStatus);
                Invoke(d, new object[]{});
                return;
            }
            // This tooltip text must stay within the NotifyIcon length limit. For example,
            // "Privitec Emulation Service (ContinuePending)" is 26 + 2 + 15 + 1 = 44 characters.
            notifyIcon1.Text = service.serviceTitle + " (" + service.status.ToString() + ")";
            // Pending states disable all three commands; Running allows Stop and Restart; Stopped
            // and Paused allow only Start. Any other status leaves the items as they were.
            switch (service.status) {
                case ServiceControllerStatus.StartPending : case ServiceControllerStatus.StopPending:
			    case ServiceControllerStatus.ContinuePending : case ServiceControllerStatus.PausePending:
				    stopServiceToolStripMenuItem.Enabled = false; startServiceToolStripMenuItem.Enabled = false;
				    restartServiceToolStripMenuItem.Enabled = false;
				    break;
                case ServiceControllerStatus.Running :
				    stopServiceToolStripMenuItem.Enabled = true; startServiceToolStripMenuItem.Enabled = false;
				    restartServiceToolStripMenuItem.Enabled = true;
				    break;
                case ServiceControllerStatus.Stopped : case ServiceControllerStatus.Paused:
				    stopServiceToolStripMenuItem.Enabled = false; startServiceToolStripMenuItem.Enabled = true;
				    restartServiceToolStripMenuItem.Enabled = false;
				    break;
            }
            // Setting Minimized again triggers OnResize, which hides the form.
            WindowState = FormWindowState.Minimized;
        }
	
        private void notifyIcon1_MouseMove(object sender, MouseEventArgs e) {
            // Throttles status polling: hovers at 0, 300 and 600 ms refresh at 0 and 600 only,
            // since 300 ms is not more than 500.
            if ((DateTime.Now-lastMove).TotalMilliseconds > 500) {
                lastMove = DateTime.Now;
                if (service != null) {
                    service.UpdateServiceStatus();
                }
            }
        }

        /// <summary>
        /// Keeps the form out of sight: every resize into the minimized state hides the window.
        /// </summary>
        protected override void OnResize(EventArgs e) {
            base.OnResize(e);
            if (FormWindowState.Minimized == this.WindowState) {
                Hide();
            }
        }


        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e) {

        }

        /// <summary>
        /// Each launcher builds a folder from the root folder plus a subfolder and passes it, the
        /// file name and a caption to Win32Funcs.ShellExecute.
        /// </summary>
        private void administrationToolStripMenuItem_Click(object sender, EventArgs e) {
            String path = Registry.PrivitecRootFolder + "admin";
            Win32Funcs.ShellExecute(path, "admin.hta", "Privitec Viewer Administration", null);
        }

        private void privitecMicrosoftManagementConsoleToolStripMenuItem_Click(object sender, EventArgs e) {
            String path = Registry.PrivitecRootFolder + "MMCSnapIn";
            Win32Funcs.ShellExecute(path, "OBVOZA.exe", "Privitec Viewer Management Console", null);
        }

        private void privitecRecorder20ToolStripMenuItem_Click(object sender, EventArgs e) {
            String path = Registry.PrivitecRootFolder + "Recorder";
            Win32Funcs.ShellExecute(path, "FVRecorder.exe", "Privitec Viewer Recordings Manager 2.0", null);
        }

        private void viewTraceToolStripMenuItem_Click(object sender, EventArgs e) {
            String path = Registry.PrivitecRootFolder + "admin";
            Win32Funcs.ShellExecute(path, "Viewtrace.hta", "Privitec Viewer Trace View", null);
        }

        /// <summary>
        /// Only Yes deletes the two trace files in the data folder; No and Cancel both leave them
        /// untouched. File.Delete does not throw when a file is simply absent.
        /// </summary>
        private void resetTraceToolStripMenuItem_Click(object sender, EventArgs e) {
            DialogResult result = MessageBox.Show("Are you SURE you want to reset (delete) the Privitec Trace Files?", "Reset Trace Confirmation", MessageBoxButtons.YesNoCancel);
            if (result == DialogResult.Yes) {
                String logPath = Registry.PrivitecDataFolder;
                File.Delete(logPath + "LandeLin.log");
                File.Delete(logPath + "FlyHL.log");
                UpdateBalloonTip("Trace Files Clear", "In folder " + logPath + ":\r\n\r\nLandelin.log and FlyHL.log were deleted, trace was cleared", ToolTipIcon.Info);
            }

        }

        /// <summary>
        /// Reachable only while Start is enabled, i.e. the last known status was Stopped or Paused.
        /// </summary>
        private void startServiceToolStripMenuItem_Click(object sender, EventArgs e) {
            service.StartService();
        }

        private void stopServiceToolStripMenuItem_Click(object sender, EventArgs e) {
            service.StopService();
        }
        private void restartServiceToolStripMenuItem_Click(object sender, EventArgs e) {

            DialogResult bkupResult;

            // The prompt depends on FVServiceControl.iisVersion: above major version 6 it offers
            // to recycle application pools, otherwise to restart the web publishing service.
            if (FVServiceControl.iisVersion.Major > 6) {
                bkupResult = MessageBox.Show("Recycle Privitec IIS Application Pools Also?\n\n Recommended: Will Recycle all IIS Application Pools with names that start with \"FV\"",
                "Recycle Privitec IIS Application Pools",MessageBoxButtons.YesNoCancel);
            } else {
                bkupResult = MessageBox.Show("Restart IIS WWW Publishing Service Also\n\n (recommended if any Privitec-connected ASP.NET applications have run since last Service Start)?","Restart IIS Also?",MessageBoxButtons.YesNoCancel) ;
            }
            
            // Cancel aborts the restart entirely; Yes passes true and No passes false to
            // RestartService.
            if (bkupResult == DialogResult.Cancel) return;
            service.RestartService(bkupResult == DialogResult.Yes);
        }

        private void privitecHelpToolStripMenuItem_Click(object sender, EventArgs e) {
            String path = Registry.PrivitecRootFolder + "help";
            Win32Funcs.ShellExecute(path, "FSCMain.chm", "Privitec Viewer Main Help", null);
        }
        private void mapperLegacyToolStripMenuItem_Click(object sender, EventArgs e) {
            String path = Registry.PrivitecRootFolder + "bin";
            Win32Funcs.ShellExecute(path, @"mapper.exe", "Privitec Screen Mapper", null);        
        }
        private void displayThisIconAtStartupToolStripMenuItem_Click(object sender, EventArgs e) {
            // Checked still shows the state before the click: unchecked sets bit 2, checked clears
            // it if set. With flags 3 and the item checked, flags become 1 and the item ends
            // unchecked.
            if (!displayThisIconAtStartupToolStripMenuItem.Checked)
                Registry.autoStartFlags |= 2;
            else if ((Registry.autoStartFlags & 2) != 0)
                Registry.autoStartFlags ^= 2;
            // The new flags are persisted, then the check mark is recomputed from them rather than
            // simply toggled.
            Registry.SetAutoRun();
            displayThisIconAtStartupToolStripMenuItem.Checked = !((Registry.autoStartFlags & 2) == 0);
        }

        /// <summary>
        /// Hides the icon and clears bit 2 in memory; SetAutoRun is not called here.
        /// </summary>
        private void exitTrayIconToolStripMenuItem_Click(object sender, EventArgs e) {
            notifyIcon1.Visible = false;
            if ((Registry.autoStartFlags & 2) != 0)
                Registry.autoStartFlags ^= 2;
            // The process ends only when no bits remain: flags 2 become 0 and it exits, flags 3
            // become 1 and it keeps running, presumably for the SimControl window.
            if (Registry.autoStartFlags == 0)
                Application.Exit();
        }

        private void notifyIcon1_BalloonTipShown(object sender, EventArgs e) {

        }

        private void viewApplicationLogsToolStripMenuItem_Click(object sender, EventArgs e) {
            String path = Registry.PrivitecRootFolder + "bin";
            Win32Funcs.ShellExecute(path, @"LogViewer.exe", "Privitec Application Log Viewer", null);        
        }

        private void StudioToolStripMenuItem1_Click(object sender, EventArgs e) {
            String path = Registry.PrivitecRootFolder + "Studio\\bin";
            Win32Funcs.ShellExecute(path, @"Privitec Viewer Studio.exe", "Privitec Viewer Studio", null);        
        }

        private void onlineHowToMatrixToolStripMenuItem_Click(object sender, EventArgs e) {
            // Opens an online help page through the shell's default handler for the address.
            Process.Start("http://vendorhelp.example/help/howto.html");
        }

        private void onlineHelpPageToolStripMenuItem_Click(object sender, EventArgs e) {
            Process.Start("http://vendorhelp.example/help/");
        }

 
        #region Windows Form Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            // The components container owns the tray icon and context menu, so disposing it
            // removes the icon as well.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FVControl));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.resetTraceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.startServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.stopServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.restartServiceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.displayThisIconAtStartupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitTrayIconToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.administrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.privitecMicrosoftManagementConsoleToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.privitecRecorder20ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewTraceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewApplicationLogsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.privitecHelpTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StudioToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.mapperLegacyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.privitecHelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onlineHowToMatrixToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onlineHelpPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Privitec Emulation Service Control";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.BalloonTipShown += new System.EventHandler(this.notifyIcon1_BalloonTipShown);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.administrationToolStripMenuItem,
            this.privitecMicrosoftManagementConsoleToolStripMenuItem,
            this.privitecRecorder20ToolStripMenuItem,
            this.viewTraceToolStripMenuItem,
            this.resetTraceToolStripMenuItem,
            this.viewApplicationLogsToolStripMenuItem,
            this.toolStripSeparator1,
            this.startServiceToolStripMenuItem,
            this.stopServiceToolStripMenuItem,
            this.restartServiceToolStripMenuItem,
            this.toolStripSeparator2,
            this.StudioToolStripMenuItem1,
            this.privitecHelpTopToolStripMenuItem,
            this.mapperLegacyToolStripMenuItem,
            this.toolStripSeparator3,
            this.displayThisIconAtStartupToolStripMenuItem,
            this.exitTrayIconToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(281, 352);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // resetTraceToolStripMenuItem
            // 
            this.resetTraceToolStripMenuItem.Name = "resetTraceToolStripMenuItem";
            this.resetTraceToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.resetTraceToolStripMenuItem.Text = "Reset Trace";
            this.resetTraceToolStripMenuItem.Click += new System.EventHandler(this.resetTraceToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(277, 6);
            // 
            // startServiceToolStripMenuItem
            // 
            this.startServiceToolStripMenuItem.Name = "startServiceToolStripMenuItem";
            this.startServiceToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.startServiceToolStripMenuItem.Text = "Start Service";
            this.startServiceToolStripMenuItem.Click += new System.EventHandler(this.startServiceToolStripMenuItem_Click);
            // 
            // stopServiceToolStripMenuItem
            // 
            this.stopServiceToolStripMenuItem.Name = "stopServiceToolStripMenuItem";
            this.stopServiceToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.stopServiceToolStripMenuItem.Text = "Stop Service";
            this.stopServiceToolStripMenuItem.Click += new System.EventHandler(this.stopServiceToolStripMenuItem_Click);
            // 
            // restartServiceToolStripMenuItem
            // 
            this.restartServiceToolStripMenuItem.Name = "restartServiceToolStripMenuItem";
            this.restartServiceToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.restartServiceToolStripMenuItem.Text = "Restart Service";
            this.restartServiceToolStripMenuItem.Click += new System.EventHandler(this.restartServiceToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(277, 6);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(277, 6);
            // 
            // displayThisIconAtStartupToolStripMenuItem
            // 
            this.displayThisIconAtStartupToolStripMenuItem.Name = "displayThisIconAtStartupToolStripMenuItem";
            this.displayThisIconAtStartupToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.displayThisIconAtStartupToolStripMenuItem.Text = "Display this Icon at Startup";
            this.displayThisIconAtStartupToolStripMenuItem.Click += new System.EventHandler(this.displayThisIconAtStartupToolStripMenuItem_Click);
            // 
            // exitTrayIconToolStripMenuItem
            // 
            this.exitTrayIconToolStripMenuItem.Name = "exitTrayIconToolStripMenuItem";
            this.exitTrayIconToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.exitTrayIconToolStripMenuItem.Text = "Exit Tray Icon";
            this.exitTrayIconToolStripMenuItem.Click += new System.EventHandler(this.exitTrayIconToolStripMenuItem_Click);
            // 
            // administrationToolStripMenuItem
            // 
            this.administrationToolStripMenuItem.Image = global::FVTaskBar.Properties.Resources.admin;
            this.administrationToolStripMenuItem.Name = "administrationToolStripMenuItem";
            this.administrationToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.administrationToolStripMenuItem.Text = "Administration";
            this.administrationToolStripMenuItem.Click += new System.EventHandler(this.administrationToolStripMenuItem_Click);
            // 
            // privitecMicrosoftManagementConsoleToolStripMenuItem
            // 
            this.privitecMicrosoftManagementConsoleToolStripMenuItem.Image = global::FVTaskBar.Properties.Resources.MMCSnapin;
            this.privitecMicrosoftManagementConsoleToolStripMenuItem.Name = "privitecMicrosoftManagementConsoleToolStripMenuItem";
            this.privitecMicrosoftManagementConsoleToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.privitecMicrosoftManagementConsoleToolStripMenuItem.Text = "Privitec Microsoft Management Console";
            this.privitecMicrosoftManagementConsoleToolStripMenuItem.Click += new System.EventHandler(this.privitecMicrosoftManagementConsoleToolStripMenuItem_Click);
            // 
            // privitecRecorder20ToolStripMenuItem
            // 
            this.privitecRecorder20ToolStripMenuItem.Image = global::FVTaskBar.Properties.Resources.FVRecorder;
            this.privitecRecorder20ToolStripMenuItem.Name = "privitecRecorder20ToolStripMenuItem";
            this.privitecRecorder20ToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.privitecRecorder20ToolStripMenuItem.Text = "Privitec Recorder 2.0";
            this.privitecRecorder20ToolStripMenuItem.Click += new System.EventHandler(this.privitecRecorder20ToolStripMenuItem_Click);
            // 
            // viewTraceToolStripMenuItem
            // 
            this.viewTraceToolStripMenuItem.Image = global::FVTaskBar.Properties.Resources.trace;
            this.viewTraceToolStripMenuItem.Name = "viewTraceToolStripMenuItem";
            this.viewTraceToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.viewTraceToolStripMenuItem.Text = "View Trace";
            this.viewTraceToolStripMenuItem.Click += new System.EventHandler(this.viewTraceToolStripMenuItem_Click);
            // 
            // viewApplicationLogsToolStripMenuItem
            // 
            this.viewApplicationLogsToolStripMenuItem.Image = global::FVTaskBar.Properties.Resources.FVLogView;
            this.viewApplicationLogsToolStripMenuItem.Name = "viewApplicationLogsToolStripMenuItem";
            this.viewApplicationLogsToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.viewApplicationLogsToolStripMenuItem.Text = "View Application Logs";
            this.viewApplicationLogsToolStripMenuItem.Click += new System.EventHandler(this.viewApplicationLogsToolStripMenuItem_Click);
            // 
            // privitecHelpTopToolStripMenuItem
            // 
            this.privitecHelpTopToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.privitecHelpToolStripMenuItem,
            this.onlineHowToMatrixToolStripMenuItem,
            this.onlineHelpPageToolStripMenuItem});
            this.privitecHelpTopToolStripMenuItem.Image = global::FVTaskBar.Properties.Resources.FVHelp16;
            this.privitecHelpTopToolStripMenuItem.Name = "privitecHelpTopToolStripMenuItem";
            this.privitecHelpTopToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.privitecHelpTopToolStripMenuItem.Text = "Privitec Help";
            // 
            // StudioToolStripMenuItem1
            // 
            this.StudioToolStripMenuItem1.Image = global::FVTaskBar.Properties.Resources.Privitec_Logo16x16;
            this.StudioToolStripMenuItem1.Name = "StudioToolStripMenuItem1";
            this.StudioToolStripMenuItem1.Size = new System.Drawing.Size(280, 22);
            this.StudioToolStripMenuItem1.Text = "Privitec Studio";
            this.StudioToolStripMenuItem1.ToolTipText = "Click to Run Privitec Studio";
            this.StudioToolStripMenuItem1.Click += new System.EventHandler(this.StudioToolStripMenuItem1_Click);
            // 
            // mapperLegacyToolStripMenuItem
            // 
            this.mapperLegacyToolStripMenuItem.Image = global::FVTaskBar.Properties.Resources.Mapper16;
            this.mapperLegacyToolStripMenuItem.Name = "mapperLegacyToolStripMenuItem";
            this.mapperLegacyToolStripMenuItem.Size = new System.Drawing.Size(280, 22);
            this.mapperLegacyToolStripMenuItem.Text = "Mapper";
            this.mapperLegacyToolStripMenuItem.Click += new System.EventHandler(this.mapperLegacyToolStripMenuItem_Click);
            // 
            // privitecHelpToolStripMenuItem
            // 
            this.privitecHelpToolStripMenuItem.Name = "privitecHelpToolStripMenuItem";
            this.privitecHelpToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.privitecHelpToolStripMenuItem.Text = "Local Windows Help";
            this.privitecHelpToolStripMenuItem.Click += new System.EventHandler(this.privitecHelpToolStripMenuItem_Click);
            // 
            // onlineHowToMatrixToolStripMenuItem
            // 
            this.onlineHowToMatrixToolStripMenuItem.Name = "onlineHowToMatrixToolStripMenuItem";
            this.onlineHowToMatrixToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.onlineHowToMatrixToolStripMenuItem.Text = "Online HowTo Matrix";
            this.onlineHowToMatrixToolStripMenuItem.Click += new System.EventHandler(this.onlineHowToMatrixToolStripMenuItem_Click);
            // 
            // onlineHelpPageToolStripMenuItem
            // 
            this.onlineHelpPageToolStripMenuItem.Name = "onlineHelpPageToolStripMenuItem";
            this.onlineHelpPageToolStripMenuItem.Size = new System.Drawing.Size(187, 22);
            this.onlineHelpPageToolStripMenuItem.Text = "Online Help Page";
            this.onlineHelpPageToolStripMenuItem.Click += new System.EventHandler(this.onlineHelpPageToolStripMenuItem_Click);
            // 
            // FVControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FVControl";
            this.ShowInTaskbar = false;
            this.Text = "Privitec Tray Control";
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

		#endregion
 
	}
}
