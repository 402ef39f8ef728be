/*
 * Runs a tray utility whose form stays hidden, so only a notify icon and its context menu show.
 * Main lets one instance per session run, using a named mutex, and stores a two-argument command
 * line as a service verb and its arguments. The form's Load handler then starts the service, or
 * stops and restarts it, with those arguments. Menu items open the about, port and certificate
 * dialogs, and toggle a start-at-logon setting that is mirrored as a Run entry in the registry.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using PnSecMgrUtil.Properties;
using Microsoft.Win32;
using System.Security.Principal;

namespace PnSecMgrUtil 
{
	public class SSMgrForm : System.Windows.Forms.Form
	{        
        private System.Windows.Forms.NotifyIcon	SScanSSMgrNotifyIcon;
        private System.Windows.Forms.ContextMenu SScanSSMgrContextMenu;
        private System.Windows.Forms.MenuItem aboutMenu;
        private System.Windows.Forms.MenuItem horzBarMenu1;
        private System.Windows.Forms.MenuItem startAtLogonMenu;
        private System.Windows.Forms.MenuItem horzBarMenu2;
        private System.Windows.Forms.MenuItem optionsMenu;
        private System.Windows.Forms.MenuItem horzBarMenu3;
        private System.Windows.Forms.MenuItem exitMenu;
        private System.Windows.Forms.MenuItem settingsSubMenu;
        private System.Windows.Forms.MenuItem selectCertSubMenu;
        private ServiceController controller;
        private IContainer components;

        /// <summary>
        /// Exactly two arguments mark a relaunch: the first is upper-cased as the verb, and the
        /// second holds the service arguments joined by '|'.
        /// </summary>
        private const int ELEVATED_NUM_ARGS = 2;
        /// <summary>
        /// Static so Main can fill these before the form exists and Load can read them; an empty
        /// status means no service action.
        /// </summary>
        private static string elevateStatus = "";
        private static string elevateArgs = "";

		/// <summary>
		/// When the saved setting is on, the Run registry entry is rewritten at every launch; the
		/// menu item starts unchecked, so this test rests on the setting alone.
		/// </summary>
		public SSMgrForm()
		{
            SSMgrResourceMgr.SetCurrentCultureInfo();
            this.InitializeComponent();

            controller = new ServiceController();
            Settings.Default.Reload();

            if (Settings.Default.StartAtLogon.Equals(true) && !startAtLogonMenu.Checked)
            {
                startAtLogonMenu.Checked = true;
                RunStartup(true);
            }
		}

        /// <summary>
        /// Disposing the container also disposes the notify icon created with it.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
                components.Dispose();
            base.Dispose( disposing );
        }

        /// <summary>
        /// Menu order comes from the AddRange array, and each Index matches that position; "-"
        /// items draw separators. The borderless, minimized form with no taskbar entry leaves the
        /// tray icon as the only visible part.
        /// </summary>
        private void InitializeComponent() 
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SSMgrForm));
            this.SScanSSMgrContextMenu = new System.Windows.Forms.ContextMenu();
            this.aboutMenu = new System.Windows.Forms.MenuItem();
            this.horzBarMenu1 = new System.Windows.Forms.MenuItem();
            this.startAtLogonMenu = new System.Windows.Forms.MenuItem();
            this.horzBarMenu2 = new System.Windows.Forms.MenuItem();
            this.optionsMenu = new System.Windows.Forms.MenuItem();
            this.settingsSubMenu = new System.Windows.Forms.MenuItem();
            this.selectCertSubMenu = new System.Windows.Forms.MenuItem();
            this.horzBarMenu3 = new System.Windows.Forms.MenuItem();
            this.exitMenu = new System.Windows.Forms.MenuItem();
            this.SScanSSMgrNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // SScanSSMgrContextMenu
            // 
            this.SScanSSMgrContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.aboutMenu,
            this.horzBarMenu1,
            this.optionsMenu,
            this.horzBarMenu2,
            this.startAtLogonMenu,
            this.horzBarMenu3,
            this.exitMenu});
            this.SScanSSMgrContextMenu.Popup += new System.EventHandler(this.SScanSSMgrContextMenu_Popup);
            // 
            // aboutMenu
            // 
            this.aboutMenu.Index = 0;
            this.aboutMenu.Text = SSMgrResourceMgr.GetResouceString("About");
            this.aboutMenu.Click += new System.EventHandler(this.aboutMenu_Click);
            // 
            // horzBarMenu1
            // 
            this.horzBarMenu1.Index = 1;
            this.horzBarMenu1.Text = "-";
            // 
            // startAtLogonMenu
            // 
            this.startAtLogonMenu.Index = 4;
            this.startAtLogonMenu.Text = SSMgrResourceMgr.GetResouceString("StartAtLogon");
            this.startAtLogonMenu.Click += new System.EventHandler(this.startAtLogonMenu_Click);
            // 
            // horzBarMenu2
            // 
            this.horzBarMenu2.Index = 3;
            this.horzBarMenu2.Text = "-";
            // 
            // optionsMenu
            // 
            this.optionsMenu.Index = 2;
            this.optionsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.settingsSubMenu,
            this.selectCertSubMenu});
            this.optionsMenu.Text = SSMgrResourceMgr.GetResouceString("Options");
            // 
            // settingsSubMenu
            // 
            this.settingsSubMenu.Index = 0;
            this.settingsSubMenu.Text = SSMgrResourceMgr.GetResouceString("PortSetting");
            this.settingsSubMenu.Click += new System.EventHandler(this.settingsSubMenu_Click);
            // 
            // selectCertSubMenu
            // 
            this.selectCertSubMenu.Index = 1;
            this.selectCertSubMenu.Text = SSMgrResourceMgr.GetResouceString("SelectCert");
            this.selectCertSubMenu.Click += new System.EventHandler(this.selectCertSubMenu_Click);
            // 
            // horzBarMenu3
            // 
            this.horzBarMenu3.Index = 5;
            this.horzBarMenu3.Text = "-";
            // 
            // exitMenu
            // 
            this.exitMenu.Index = 6;
            this.exitMenu.Text = SSMgrResourceMgr.GetResouceString("Exit");
            this.exitMenu.Click += new System.EventHandler(this.exitMenu_Click);
            // 
            // SScanSSMgrNotifyIcon
            // 
            this.SScanSSMgrNotifyIcon.ContextMenu = this.SScanSSMgrContextMenu;
            this.SScanSSMgrNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("SScanSSMgrNotifyIcon.Icon")));
            this.SScanSSMgrNotifyIcon.Text = SSMgrResourceMgr.GetResouceString("NotifyIconText");
            this.SScanSSMgrNotifyIcon.Visible = true;
            this.SScanSSMgrNotifyIcon.Disposed += new System.EventHandler(this.SScanSSMgrNotifyIcon_Disposed);
            // 
            // SScanSSMgrForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(73, 62);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "SScanSSMgrForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.SScanSSMgrForm_Load);
            this.ResumeLayout(false);

        }

		[STAThread]
        static private void Main(string[] args)
        {
            Mutex mutex = null;

            if (args.Length == ELEVATED_NUM_ARGS)
            {
                elevateStatus = args[0].ToUpper();
                elevateArgs = args[1];
            }

            Settings.Default.Reload();

            // Matches the argument that RunStartup appends to the Run entry.
            string cmd = "STARTATLOGON";

            // A logon launch quits at once when the setting has since been turned off.
            if (Settings.Default.StartAtLogon.Equals(false) && args.Length == 1 && args[0].ToUpper().Equals(cmd))
            {
                return;
            }

            try
            {
                // The Local\ prefix scopes the mutex to the current session, so other sessions may
                // each run one instance.
                mutex = new Mutex(false, @"Local\PnSecMgrUtil");

                try
                {
                    // WaitOne(0) returns at once, and false means another instance owns the mutex.
                    // An abandoned mutex still hands ownership to this thread, so the empty catch
                    // lets the launch go on.
                    if (!mutex.WaitOne(0, false))
                    {
                        return;
                    }
                }
                catch (AbandonedMutexException ex)
                {

                }

                // Blocks until Application.Exit, after which the finally releases the mutex.
                Application.Run(new SSMgrForm());
            }
            finally
            {
                // Release throws when this instance returned without owning the mutex, or mutex is
                // null when creating it failed; the catch keeps exit quiet.
                try
                {
                    mutex.ReleaseMutex();
                    mutex.Close();
                }
                catch (Exception ex)
                {

                }      
            }
        }

        /// <summary>
        /// Points the shared controller at the service on the local machine ("."); the port dialog
        /// later receives this same controller.
        /// </summary>
        private void SScanSSMgrForm_Load(object sender, EventArgs e)
        {
            string[] args;

            try
            {
                controller.MachineName = ".";
                controller.ServiceName = Settings.Default.ServiceName;
                
                if (elevateStatus == "STARTSVC")
                {
                    // For example, elevateArgs "a|b" starts the service with the arguments "a" and
                    // "b".
                    args = elevateArgs.Split('|');

                    SSMgrLogs.LogMessage("Lorvolin Share Scan Service was stopped.");
                    controller.Refresh();
                    
                    controller.Start(args);

                    SSMgrLogs.LogMessage("Lorvolin Share Scan Service started.");
                    controller.Refresh();
                }

                if (elevateStatus == "STOPSTARTSVC")
                {
                    args = elevateArgs.Split('|');

                    SSMgrLogs.LogMessage("Lorvolin Share Scan Service was running.");
                    controller.Refresh();
                    
                    // Stop only sends the request; Start runs once Status reads Stopped. A
                    // service that has not stopped within 30 seconds lands in the catch below.
                    controller.Stop();
                    SSMgrLogs.LogMessage("Lorvolin Share Scan Service stopped.");
                    controller.Refresh();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));

                    // After a completed wait Status reads Stopped, and Refresh keeps later reads
                    // current.
                    if (controller.Status == ServiceControllerStatus.Stopped)
                    {
                        SSMgrLogs.LogMessage("Lorvolin Share Scan Service was stopped.");
                        controller.Refresh();                        

                        controller.Start(args);

                        SSMgrLogs.LogMessage("Lorvolin Share Scan Service started.");
                        controller.Refresh();
                    }
                }

                SScanSSMgrNotifyIcon.ContextMenu = SScanSSMgrContextMenu;
                
                // On a first run the collection is null, so it is seeded with a single "-1" entry
                // and saved, letting later readers find a non-null list.
                StringCollection certificates = Settings.Default.Certificates;

                if (certificates == null)
                {
                    certificates = new StringCollection();
                    certificates.Add("-1");

                    Settings.Default.Certificates = certificates;
                    Settings.Default.Save();
                    Settings.Default.Reload();
                }

                // Keeps the form hidden once loading ends.
                this.Visible = false;

            }
            catch (Exception ex)
            {
                // Any failure, including a failed service start or stop, logs the error and closes
                // the whole utility.
                SSMgrLogs.LogMessage(ex, "SScanSSMgrForm_Load", "SSMgrForm");
                this.Dispose();
                Application.Exit();
            }
        }


        /// <summary>
        /// Hides the form again each time the tray menu opens.
        /// </summary>
        private void SScanSSMgrContextMenu_Popup(object sender, EventArgs e)
        {
            this.Visible = false;
        }

        private void SScanSSMgrNotifyIcon_Disposed(object sender, EventArgs e)
        {

        }

        private void aboutMenu_Click(object sender, EventArgs e)
        {
            // The item is disabled and handed to the dialog; nothing in this form enables it
            // again.
            aboutMenu.Enabled = false;
            AboutBox about = new AboutBox(aboutMenu);
            about.Show();
        }

        /// <summary>
        /// The saved setting changes before the registry write, and RunStartup swallows its errors,
        /// so the two can disagree when the write fails.
        /// </summary>
        private void startAtLogonMenu_Click(object sender, EventArgs e)
        {
            if (startAtLogonMenu.Checked)
            {
                startAtLogonMenu.Checked = false;
            }
            else
            {
                startAtLogonMenu.Checked = true;
            }

            Settings.Default.StartAtLogon = startAtLogonMenu.Checked;
            Settings.Default.Save();
            Settings.Default.Reload();
            RunStartup(startAtLogonMenu.Checked);
        }

        private void selectCertSubMenu_Click(object sender, EventArgs e)
        {
            // Disabled and handed to the dialog, as with the about item.
            selectCertSubMenu.Enabled = false;

            SSMgrCertificateForm certSetting = new SSMgrCertificateForm(selectCertSubMenu);
            certSetting.Show();
        }

        private void settingsSubMenu_Click(object sender, EventArgs e)
        {
            settingsSubMenu.Enabled = false;

            // Receives the controller set up in Load so the dialog can work with the same service.
            SSMgrPortSettingForm portSetting = new SSMgrPortSettingForm(settingsSubMenu, controller);
            portSetting.Show();
        }

        private void exitMenu_Click(object sender, EventArgs e)
        {
            // Disposing the form also disposes the tray icon before the message loop ends.
            this.Dispose();
            Application.Exit();
        }

        /// <summary>
        /// Writes to HKLM, which normally needs administrator rights; any failure is swallowed,
        /// leaving the Run entry unchanged.
        /// </summary>
        private void RunStartup(bool RunOnStartup)
        {
            try
            {
                RegistryKey startupKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

                // Creates the Run key when it is missing, then reopens it for writing.
                if (startupKey == null)
                {
                    Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();
                    startupKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                }

                if (RunOnStartup)
                {
                    // The value is named after the product and launches the executable with
                    // STARTATLOGON, which Main checks against the saved setting.
                    startupKey.SetValue(Application.ProductName, Application.ExecutablePath + " STARTATLOGON");
                }
                else
                {
                    // Passing false means no exception is thrown when the value is absent.
                    startupKey.DeleteValue(Application.ProductName, false);
                }
                startupKey.Close();
            }
            catch (Exception ex)
            {

            }
        }

    }
}
