/*
 * Builds its controls in code and fills them from the saved settings on Load. On OK it checks that
 * each port field holds digits and that the discovery port lies in 49152 to 65535. It then saves
 * all six values, reloads them and turns them, with the stored certificate thumbprint, into seven
 * start arguments. The service is stopped first if it is running, then started with those
 * arguments. The menu item passed in is re-enabled whenever the form closes.
 */
using System;
using System.ServiceProcess;
using System.Windows.Forms;
using PnSecMgrUtil.Properties;

namespace PnSecMgrUtil
{
    /// <summary>
    /// Dialog for the service's discovery, SSL and non-SSL ports and its SSL choice. OK saves the
    /// values once every check passes and restarts the service with them as start arguments.
    /// </summary>
    public class SSMgrPortSettingForm : Form
    {
        private MenuItem mi;
        /// <summary>
        /// Used only by OkBtn_Click, to read the service's status, stop it and start it.
        /// </summary>
        private ServiceController controller;
        private System.Windows.Forms.Label ssdpLbl;
        private System.Windows.Forms.Label sslLbl;
        private System.Windows.Forms.Label nonSslLbl;
        private System.Windows.Forms.MaskedTextBox ssdpMskdTxtBox;
        private System.Windows.Forms.MaskedTextBox sslMskdTxtBox;
        private System.Windows.Forms.MaskedTextBox nonSslMskdTxtBox;
        private System.Windows.Forms.CheckBox sslChkBox;
        private System.Windows.Forms.RadioButton ssl128RadioBtn;
        private System.Windows.Forms.RadioButton ssl256RadioBtn;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Button cancelBtn;

        public SSMgrPortSettingForm(MenuItem mi, ServiceController controller)
        {
            InitializeComponent();
            this.mi = mi;
            this.controller = controller;
        }

        /// <summary>
        /// Tab order runs top to bottom: the three port boxes 0 to 2, the SSL check box 3, the two
        /// radio buttons 4 and 5, then OK 6 and Cancel 7.
        /// </summary>
        private void InitializeComponent()
        {
            this.ssdpLbl = NewLabel(SSMgrResourceMgr.GetResouceString("SSDPLblStr"), 15);
            this.sslLbl = NewLabel(SSMgrResourceMgr.GetResouceString("SSLLblStr"), 47);
            this.nonSslLbl = NewLabel(SSMgrResourceMgr.GetResouceString("NonSSLLblStr"), 79);
            this.ssdpMskdTxtBox = NewPortBox(13, 0);
            this.sslMskdTxtBox = NewPortBox(45, 1);
            this.nonSslMskdTxtBox = NewPortBox(77, 2);
            this.sslChkBox = new System.Windows.Forms.CheckBox();
            this.sslChkBox.Location = new System.Drawing.Point(15, 108);
            this.sslChkBox.Size = new System.Drawing.Size(100, 24);
            this.sslChkBox.TabIndex = 3;
            this.sslChkBox.Text = SSMgrResourceMgr.GetResouceString("SSLStatusStr");
            this.sslChkBox.CheckedChanged += new System.EventHandler(this.sslChkBox_CheckedChanged);
            this.ssl128RadioBtn = NewBitsButton(SSMgrResourceMgr.GetResouceString("SSL128BitsStr"), 140, 4);
            this.ssl256RadioBtn = NewBitsButton(SSMgrResourceMgr.GetResouceString("SSL256BitsStr"), 230, 5);
            this.OkBtn = new System.Windows.Forms.Button();
            this.OkBtn.Location = new System.Drawing.Point(182, 144);
            this.OkBtn.Size = new System.Drawing.Size(63, 23);
            this.OkBtn.TabIndex = 6;
            this.OkBtn.Text = SSMgrResourceMgr.GetResouceString("Ok");
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            this.cancelBtn = new System.Windows.Forms.Button();
            this.cancelBtn.Location = new System.Drawing.Point(251, 144);
            this.cancelBtn.Size = new System.Drawing.Size(63, 23);
            this.cancelBtn.TabIndex = 7;
            this.cancelBtn.Text = SSMgrResourceMgr.GetResouceString("Cancel");
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            this.Controls.AddRange(new Control[] { this.ssdpLbl, this.sslLbl, this.nonSslLbl, this.ssdpMskdTxtBox, this.sslMskdTxtBox,
                this.nonSslMskdTxtBox, this.sslChkBox, this.ssl128RadioBtn, this.ssl256RadioBtn, this.OkBtn, this.cancelBtn });
            this.AcceptButton = this.OkBtn;
            this.ClientSize = new System.Drawing.Size(331, 180);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = SSMgrResourceMgr.GetResouceString("PortSettingsFormName");
            this.Load += new System.EventHandler(this.SSMgrPortSettingForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SSMgrPortSettingForm_FormClosing);
        }

        private static System.Windows.Forms.Label NewLabel(string text, int top)
        {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.Location = new System.Drawing.Point(12, top);
            label.AutoSize = true;
            label.Text = text;
            return label;
        }

        /// <summary>
        /// Each 0 in the mask is a required digit, so a box accepts at most five digits, 0 to
        /// 99999.
        /// </summary>
        private static System.Windows.Forms.MaskedTextBox NewPortBox(int top, int tabIndex)
        {
            System.Windows.Forms.MaskedTextBox box = new System.Windows.Forms.MaskedTextBox();
            box.HidePromptOnLeave = true;
            box.Location = new System.Drawing.Point(182, top);
            box.Mask = "00000";
            box.Size = new System.Drawing.Size(132, 20);
            box.TabIndex = tabIndex;
            box.ValidatingType = typeof(int);
            return box;
        }

        /// <summary>
        /// Both buttons sit on the form itself, so checking one unchecks the other.
        /// </summary>
        private static System.Windows.Forms.RadioButton NewBitsButton(string text, int left, int tabIndex)
        {
            System.Windows.Forms.RadioButton button = new System.Windows.Forms.RadioButton();
            button.Location = new System.Drawing.Point(left, 108);
            button.Size = new System.Drawing.Size(84, 24);
            button.TabIndex = tabIndex;
            button.Text = text;
            return button;
        }

        private void SSMgrPortSettingForm_Load(object sender, EventArgs e)
        {
            // Re-reads the stored file, so the fields show what was last saved rather than values
            // held in memory.
            Settings.Default.Reload();
            ssdpMskdTxtBox.Text = Settings.Default.DiscoveryPortNumber.ToString();
            sslMskdTxtBox.Text = Settings.Default.SSLPortNumber.ToString();
            nonSslMskdTxtBox.Text = Settings.Default.NonSSLPortNumber.ToString();
            sslChkBox.Checked = Settings.Default.SSLStatus;
            ssl128RadioBtn.Checked = Settings.Default.SSL128Bits;
            ssl256RadioBtn.Checked = Settings.Default.SSL256Bits;
            // Called by hand because setting Checked to the value it already has, such as false on
            // first load, raises no CheckedChanged. The radio buttons would otherwise stay enabled
            // while SSL is off.
            sslChkBox_CheckedChanged(sslChkBox, EventArgs.Empty);
        }

        /// <summary>
        /// The 128 and 256-bit choices can only be changed while SSL is checked. Their states are
        /// still saved either way.
        /// </summary>
        private void sslChkBox_CheckedChanged(object sender, EventArgs e)
        {
            ssl128RadioBtn.Enabled = sslChkBox.Checked;
            ssl256RadioBtn.Enabled = sslChkBox.Checked;
        }

        /// <summary>
        /// Shows the message and returns true when the field holds nothing, or a blank between
        /// digits, which Convert.ToInt32 cannot read.
        /// </summary>
        private bool IsEmpty(MaskedTextBox box, string messageId)
        {
            // An entry of "50000" passes. An empty entry, or one whose trimmed text still holds a
            // blank such as "5 000", shows the message.
            if (box.Text.Trim().Length > 0 && !box.Text.Trim().Contains(" ")) return false;
            MessageBox.Show(SSMgrResourceMgr.GetResouceString(messageId), SSMgrResourceMgr.GetResouceString("AppName"));
            box.Focus();
            return true;
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            // The || stops at the first failing field, so only one message appears, and focus goes
            // to that field.
            if (IsEmpty(ssdpMskdTxtBox, "SSDPEmpty") || IsEmpty(sslMskdTxtBox, "SSLEmpty") || IsEmpty(nonSslMskdTxtBox, "NonSSLEmpty"))
            {
                return;
            }
            int discoveryPort = Convert.ToInt32(ssdpMskdTxtBox.Text);
            // For example, 50000 is accepted, while 443 or 70000 is rejected. Only the discovery
            // port gets this range check.
            if (discoveryPort < 49152 || discoveryPort > 65535)
            {
                MessageBox.Show(SSMgrResourceMgr.GetResouceString("InvalidPortNumber"), SSMgrResourceMgr.GetResouceString("AppName"));
                ssdpMskdTxtBox.Focus();
                return;
            }

            Settings.Default.DiscoveryPortNumber = discoveryPort;
            Settings.Default.SSLPortNumber = Convert.ToInt32(sslMskdTxtBox.Text);
            Settings.Default.NonSSLPortNumber = Convert.ToInt32(nonSslMskdTxtBox.Text);
            Settings.Default.SSLStatus = sslChkBox.Checked;
            Settings.Default.SSL128Bits = ssl128RadioBtn.Checked;
            Settings.Default.SSL256Bits = ssl256RadioBtn.Checked;
            // Save and then Reload, so the arguments below are built from what was actually
            // stored.
            Settings.Default.Save();
            Settings.Default.Reload();

            // The service reads its start arguments in this order.
            string[] args = { Settings.Default.DiscoveryPortNumber.ToString(), Settings.Default.SSLPortNumber.ToString(),
                Settings.Default.NonSSLPortNumber.ToString(), Settings.Default.SSLStatus.ToString(), Settings.Default.SSL128Bits.ToString(),
                Settings.Default.SSL256Bits.ToString(), Settings.Default.CertificateThumbPrint };
            try
            {
                // Refresh is needed because Status is otherwise a cached value.
                controller.Refresh();
                if (controller.Status == ServiceControllerStatus.Running)
                {
                    controller.Stop();
                    // If the service is not stopped within 30 seconds, WaitForStatus throws. The
                    // catch below logs it and Start is skipped.
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
                // A service that was already stopped is simply started with the new arguments.
                controller.Start(args);
            }
            catch (Exception ex)
            {
                SSMgrLogs.LogMessage(ex, "OkBtn_Click", "SSMgrPortSettingForm");
            }
            this.Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs for OK, Cancel and the close box alike.
        /// </summary>
        private void SSMgrPortSettingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            mi.Enabled = true;
        }
    }
}
