/*
 * A tray-only program whose Main lets at most one copy run per logon session, then runs a hidden
 * form that shows only a notify icon and its context menu. The saved StartAtLogon setting and a
 * Run registry value are shared between Main and the menu. The start-at-logon item flips its
 * check, saves that setting and adds or removes the Run value, which carries the STARTATLOGON
 * argument Main checks for. The About, port-setting and server items each disable themselves and
 * pass the item to the window they open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;


using System.Security.Principal;

namespace CalriBex
{
    public class UStnMgrForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.NotifyIcon SScanUSMgrNotifyIcon;
        private System.Windows.Forms.ContextMenu SScanUSMgrContextMenu;
        private System.Windows.Forms.MenuItem aboutMenu;
        private System.Windows.Forms.MenuItem horzBarMenu1;
        private System.Windows.Forms.MenuItem startAtLogonMenu;
        private System.Windows.Forms.MenuItem horzBarMenu2;
        private System.Windows.Forms.MenuItem showServersMenu;
        private System.Windows.Forms.MenuItem horzBarMenu3;
        private System.Windows.Forms.MenuItem portSettingsMenu;
        private System.Windows.Forms.MenuItem horzBarMenu4;
        private System.Windows.Forms.MenuItem exitMenu;
        /// <summary>
        /// Holds the notify icon, which is created with this container, so Dispose also releases
        /// the tray icon.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public UStnMgrForm()
        {
            // Set before InitializeComponent, which looks up every menu and tooltip string through
            // UStnResourceMgr.
            UStnResourceMgr.SetCurrentCultureInfo();

            InitializeComponent();
            Properties.Settings.Default.Reload();
            // A saved true setting makes sure the Run entry exists on every start.
            if ((Properties.Settings.Default.StartAtLogon.Equals(true)) && (!startAtLogonMenu.Checked))
            {
                // InitializeComponent never sets Checked, so the item is unchecked here and only
                // the saved setting decides this branch.
                startAtLogonMenu.Checked = true;
                RunStartup(true);
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Each Index matches the item's position in the AddRange call: four separators split five
        /// commands.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UStnMgrForm));
            this.SScanUSMgrContextMenu = new System.Windows.Forms.ContextMenu();
            this.aboutMenu = new System.Windows.Forms.MenuItem();
            this.horzBarMenu1 = new System.Windows.Forms.MenuItem();
            this.startAtLogonMenu = new System.Windows.Forms.MenuItem();
            this.horzBarMenu2 = new System.Windows.Forms.MenuItem();
            this.showServersMenu = new System.Windows.Forms.MenuItem();
            this.horzBarMenu3 = new System.Windows.Forms.MenuItem();
            this.portSettingsMenu = new System.Windows.Forms.MenuItem();
            this.horzBarMenu4 = new System.Windows.Forms.MenuItem();
            this.exitMenu = new System.Windows.Forms.MenuItem();
            this.SScanUSMgrNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.SuspendLayout();
            // 
            // SScanUSMgrContextMenu
            // 
            this.SScanUSMgrContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.aboutMenu,
            this.horzBarMenu1,
            this.showServersMenu,
            this.horzBarMenu2,
            this.portSettingsMenu,
            this.horzBarMenu3,
            this.startAtLogonMenu,
            this.horzBarMenu4,
            this.exitMenu});
            // 
            // aboutMenu
            // 
            this.aboutMenu.Index = 0;
            this.aboutMenu.Text = UStnResourceMgr.GetResouceString("About");
            this.aboutMenu.Click += new System.EventHandler(this.aboutMenu_Click);
            // 
            // horzBarMenu1
            // 
            this.horzBarMenu1.Index = 1;
            this.horzBarMenu1.Text = "-";
            // 
            // showServersMenu
            // 
            this.showServersMenu.Index = 2;
            this.showServersMenu.Text = UStnResourceMgr.GetResouceString("ShowServers");
            this.showServersMenu.Click += new System.EventHandler(this.showServersMenu_Click);
            // 
            // horzBarMenu2
            // 
            this.horzBarMenu2.Index = 3;
            this.horzBarMenu2.Text = "-";
            // 
            // portSettingsMenu
            // 
            this.portSettingsMenu.Index = 4;
            this.portSettingsMenu.Text = UStnResourceMgr.GetResouceString("PortSetting");
            this.portSettingsMenu.Click += new System.EventHandler(this.portSettingsMenu_Click);
            // 
            // horzBarMenu3
            // 
            this.horzBarMenu3.Index = 5;
            this.horzBarMenu3.Text = "-";
            // 
            // startAtLogonMenu
            // 
            this.startAtLogonMenu.Index = 6;
            this.startAtLogonMenu.Text = UStnResourceMgr.GetResouceString("StartAtLogon");
            this.startAtLogonMenu.Click += new System.EventHandler(this.startAtLogonMenu_Click);
            // 
            // horzBarMenu4
            // 
            this.horzBarMenu4.Index = 7;
            this.horzBarMenu4.Text = "-";
            // 
            // exitMenu
            // 
            this.exitMenu.Index = 8;
            this.exitMenu.Text = UStnResourceMgr.GetResouceString("Exit");
            this.exitMenu.Click += new System.EventHandler(this.exitMenu_Click);
            // 
            // NotifyIcon for system tray notify
            // 
            this.SScanUSMgrNotifyIcon.ContextMenu = this.SScanUSMgrContextMenu;
            this.SScanUSMgrNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("SScanUSMgrNotifyIcon.Icon")));
            this.SScanUSMgrNotifyIcon.Text = UStnResourceMgr.GetResouceString("NotifyIconText");
            this.SScanUSMgrNotifyIcon.Visible = true;
            this.SScanUSMgrNotifyIcon.Disposed += new System.EventHandler(this.SScanUSMgrNotifyIcon_Disposed);
            // 
            // SScanUSMgrForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CausesValidation = false;
            this.ClientSize = new System.Drawing.Size(126, 106);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SScanUSMgrForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.SScanUSMgr_Load);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for the UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Loads the stored settings before the logon check reads StartAtLogon.
            Properties.Settings.Default.Reload();

            String MyKey = "STARTATLOGON";
            // Only a launch with the single STARTATLOGON argument, which RunStartup writes, is
            // gated by the setting; the match ignores case, and a manual launch always runs.
            if ((Properties.Settings.Default.StartAtLogon.Equals(false)) && (args.Length == 1) && (args[0].ToUpper().Equals(MyKey)))
                return;

            // A session-local named mutex keeps one instance per logon session; any process using
            // the same name blocks this one.
            using (Mutex mutex = new Mutex(false, @"Local\" + "CalriBex"))
            {
                try
                {
                    // An AbandonedMutexException means an earlier holder ended without releasing,
                    // and this thread then owns the mutex, so the run goes on.
                    try
                    {
                        // A zero timeout never waits: if another instance holds the mutex, this
                        // one exits at once.
                        if (!mutex.WaitOne(0, false)) return;
                    }
                    catch (AbandonedMutexException) { }

                    // Blocks until Application.Exit ends the message loop.
                    Application.Run(new UStnMgrForm());
                }
                finally
                {
                    // ReleaseMutex throws when this thread never got ownership, as after the early
                    // return, so the error is swallowed.
                    try
                    {
                        mutex.ReleaseMutex();
                        // The using block also disposes the mutex if this step throws.
                        mutex.Close();
                    }
                    catch (Exception) { }
                }
            }
        }


        #region EVENTHANDLER
        /// <summary>
        /// Hides the form so only the tray icon stays visible; if that fails, the form is disposed
        /// and the program quits.
        /// </summary>
        private void SScanUSMgr_Load(object sender, EventArgs e)
        {
            try
            {
                SScanUSMgrNotifyIcon.ContextMenu = SScanUSMgrContextMenu;
                this.Visible = false;
            }
            catch (Exception)
            {
                base.Dispose();
                Application.Exit();
            }
        }
        private void SScanUSMgrContextMenu_Popup(object sender, EventArgs e)
        {
            this.Visible = false;
        }
        private void SScanUSMgrNotifyIcon_Disposed(object sender, EventArgs e)
        {
        }
        #endregion

        #region CONTEXTUMENUEVENTHANDEL
        private void aboutMenu_Click(object sender, EventArgs e)
        {
            // The item stays disabled while the box is open, so repeated clicks open no second
            // copy.
            aboutMenu.Enabled = false;
            AboutBox form = new AboutBox(this.aboutMenu);
            form.Show();
        }
        private void startAtLogonMenu_Click(object sender, EventArgs e)
        {
            // Toggles the check, for example unchecked to checked, and that new state drives the
            // save and the registry change below.
            if (this.startAtLogonMenu.Checked)
            {
                this.startAtLogonMenu.Checked = false;
            }
            else
            {
                this.startAtLogonMenu.Checked = true;
            }
            // Main reads this setting on the next logon launch, so the save decides whether that
            // launch exits.
            Properties.Settings.Default.StartAtLogon = this.startAtLogonMenu.Checked;
            Properties.Settings.Default.Save();
            // Re-reads the values just saved so later reads see the stored state.
            Properties.Settings.Default.Reload();
            RunStartup(this.startAtLogonMenu.Checked);
        }
        private void portSettingsMenu_Click(object sender, EventArgs e)
        {
            portSettingsMenu.Enabled = false;
            UStnPortSettingForm form = new UStnPortSettingForm(this.portSettingsMenu);
            form.Show();
        }
        private void showServersMenu_Click(object sender, EventArgs e)
        {
            showServersMenu.Enabled = false;
            UStnDiscoverForm form = new UStnDiscoverForm(this.showServersMenu);
            form.Show();
        }
        private void exitMenu_Click(object sender, EventArgs e)
        {
            // Disposing the form disposes its components, including the notify icon, before the
            // message loop ends.
            base.Dispose();
            Application.Exit();
        }
        #endregion

        /// <summary>
        /// True writes the Run value, named after the product, with the executable path; false
        /// removes it.
        /// </summary>
        private void RunStartup(bool RunOnStartup)
        {
            try
            {
                // Writing under LocalMachine needs administrator rights; any failure is silently
                // ignored.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (key == null)
                {
                    // Creates the Run key when it is missing, then opens it again for writing,
                    // because CreateSubKey's returned key is closed at once.
                    Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                }
                if (RunOnStartup)
                {
                    // The appended argument lets Main tell a logon launch apart from a manual one.
                    key.SetValue(Application.ProductName, Application.ExecutablePath + " STARTATLOGON");
                }
                else
                {
                    // The false argument means no exception is thrown if the value is already
                    // absent.
                    key.DeleteValue(Application.ProductName, false);
                }
                key.Close();
            }
            catch (Exception)
            {

            }
        }
    }
}
