/*
 * Edits two user settings, the discovery port and the discovery time in seconds. Load copies both
 * current values into masked text boxes, and OK rejects blanks, converts both values to integers,
 * range-checks the port and saves. Every close, whether by OK, Cancel or the window frame, enables
 * the menu item passed to the constructor again. Masks of five and three digits keep the boxes to
 * digits, so conversion only has to deal with blanks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CalriBex.Properties;

namespace CalriBex
{
    public class UStnPortSettingForm : Form
    {
        #region Declaration

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label ssdpLbl;
        private System.Windows.Forms.Label discLbl;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.MaskedTextBox ssdpMskdTxtBox;
        private System.Windows.Forms.MaskedTextBox discMskdTxtBox;
        private MenuItem mi;
        #endregion

        #region InitializeComponent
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UStnPortSettingForm));
            this.ssdpLbl = new System.Windows.Forms.Label();
            this.discLbl = new System.Windows.Forms.Label();
            this.OkBtn = new System.Windows.Forms.Button();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.ssdpMskdTxtBox = new System.Windows.Forms.MaskedTextBox();
            this.discMskdTxtBox = new System.Windows.Forms.MaskedTextBox();
            this.SuspendLayout();
            // 
            // ssdpLbl
            // 
            this.ssdpLbl.AutoSize = true;
            this.ssdpLbl.Location = new System.Drawing.Point(12, 15);
            this.ssdpLbl.Name = "ssdpLbl";
            this.ssdpLbl.Size = new System.Drawing.Size(168, 13);
            this.ssdpLbl.TabIndex = 0;
            this.ssdpLbl.Text = "Scanner Terminal Discovery Port: ";
            // 
            // discLbl
            // 
            this.discLbl.AutoSize = true;
            this.discLbl.Location = new System.Drawing.Point(12, 47);
            this.discLbl.Name = "discLbl";
            this.discLbl.Size = new System.Drawing.Size(134, 13);
            this.discLbl.TabIndex = 1;
            this.discLbl.Text = "Discovery Time (In Secs):  ";
            // 
            // OkBtn
            // 
            this.OkBtn.Location = new System.Drawing.Point(182, 81);
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.Size = new System.Drawing.Size(63, 23);
            this.OkBtn.TabIndex = 1;
            this.OkBtn.Text = "OK";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // cancelBtn
            // 
            this.cancelBtn.Location = new System.Drawing.Point(251, 81);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(63, 23);
            this.cancelBtn.TabIndex = 2;
            this.cancelBtn.Text = "Cancel";
            this.cancelBtn.UseVisualStyleBackColor = true;
            this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // ssdpMskdTxtBox
            // 
            this.ssdpMskdTxtBox.HidePromptOnLeave = true;
            this.ssdpMskdTxtBox.Location = new System.Drawing.Point(182, 13);
            this.ssdpMskdTxtBox.Mask = "00000";
            this.ssdpMskdTxtBox.Name = "ssdpMskdTxtBox";
            this.ssdpMskdTxtBox.Size = new System.Drawing.Size(132, 20);
            this.ssdpMskdTxtBox.TabIndex = 3;
            this.ssdpMskdTxtBox.ValidatingType = typeof(int); 
            // 
            // discMskdTxtBox
            // 
            this.discMskdTxtBox.HidePromptOnLeave = true;
            this.discMskdTxtBox.Location = new System.Drawing.Point(182, 44);
            this.discMskdTxtBox.Mask = "000";
            this.discMskdTxtBox.Name = "discMskdTxtBox";
            this.discMskdTxtBox.Size = new System.Drawing.Size(132, 20);
            this.discMskdTxtBox.TabIndex = 4;
            this.discMskdTxtBox.ValidatingType = typeof(int);
            // 
            // UStnPortSettingForm
            // 
            this.AcceptButton = this.OkBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(331, 120);
            this.Controls.Add(this.discMskdTxtBox);
            this.Controls.Add(this.ssdpMskdTxtBox);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.discLbl);
            this.Controls.Add(this.ssdpLbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UStnPortSettingForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.UStnPortSettingForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UStnPortSettingForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        public UStnPortSettingForm(MenuItem mi)
        {
            InitializeComponent();
            this.mi = mi;

            ssdpLbl.Text = (UStnResourceMgr.GetResouceString("SSDPLblStr"));
            discLbl.Text = (UStnResourceMgr.GetResouceString("DiscoveredLblStr"));
            OkBtn.Text = (UStnResourceMgr.GetResouceString("Ok"));
            cancelBtn.Text = (UStnResourceMgr.GetResouceString("Cancel"));
            this.Text = (UStnResourceMgr.GetResouceString("PortSettingsFormName"));
        }

        private void UStnPortSettingForm_Load(object sender, EventArgs e)
        {
            ssdpMskdTxtBox.Text = Settings.Default.SSDPort.ToString();
            discMskdTxtBox.Text = Settings.Default.DiscoveryTime.ToString();
            // Selecting the whole port text lets the first keystroke overwrite the stored value.
            ssdpMskdTxtBox.Select(0, ssdpMskdTxtBox.Text.Length);
            ssdpMskdTxtBox.Focus();
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            // Blank or all-space text, or a blank left between digits, is refused here because
            // Convert.ToInt32 throws on it.
            if (ssdpMskdTxtBox.Text.Length > 0 && ssdpMskdTxtBox.Text.Trim().Length == 0||
               (ssdpMskdTxtBox.Text.Trim().Length == 0) || ssdpMskdTxtBox.Text.Trim().Contains(" "))
            {
                MessageBox.Show( UStnResourceMgr.GetResouceString("SSDPEmpty"),UStnResourceMgr.GetResouceString("AppName"));
                ssdpMskdTxtBox.Focus();
                return;
            }
            if (discMskdTxtBox.Text.Length > 0 && discMskdTxtBox.Text.Trim().Length == 0||
               (discMskdTxtBox.Text.Trim().Length == 0) || discMskdTxtBox.Text.Trim().Contains(" "))
            {
                MessageBox.Show( UStnResourceMgr.GetResouceString("SSLEmpty"),UStnResourceMgr.GetResouceString("AppName"));
                discMskdTxtBox.Focus();
                return;
            }
            // Both boxes have passed the blank checks above, so each holds only digits. For
            // example, "50000" gives 50000 and "5" gives 5.
            int discoveryPort = Convert.ToInt32(ssdpMskdTxtBox.Text);
            int iDiscVal = Convert.ToInt32(discMskdTxtBox.Text);
            // The five-digit mask admits values up to 99999, so both ends are checked. 50000
            // passes, while 80 or 70000 is refused, focus returns to the port box and nothing is
            // saved. The three-digit mask limits the discovery time to 0 through 999.
            if (discoveryPort < 49152 || discoveryPort > 65535)
            {
                MessageBox.Show(UStnResourceMgr.GetResouceString("InvalidPortNumber"), UStnResourceMgr.GetResouceString("AppName"));
                ssdpMskdTxtBox.Focus();
                return;
            }
            
            Settings.Default.SSDPort = discoveryPort;
            Settings.Default.DiscoveryTime = iDiscVal;
            // Save raises SettingsSaving, whose handler in Settings reassigns every value before
            // it is written. Reload then rereads the stored values, so Settings.Default matches
            // what was written.
            Settings.Default.Save();
            Settings.Default.Reload();
            this.Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void UStnPortSettingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs for OK, Cancel and closing by the window frame alike, so the menu item is
            // always enabled again.
            mi.Enabled = true;
        }
    }
}
