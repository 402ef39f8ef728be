/*
 * Shows the scanner terminal and scanner saved in the user settings and lets the user either start
 * discovery or cancel. The menu item passed to the constructor is kept so that closing the dialog
 * can enable it again. When Discover is chosen, the item is instead handed to a new servers list
 * form and left unchanged here. A flag set by the Discover click and read in the FormClosing
 * handler decides which of the two happens.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CalriBex.Properties;

namespace CalriBex
{
    public class UStnDiscoverForm : Form
    {
        private MenuItem mi;

        /// <summary>
        /// False until Discover is clicked; it tells the closing handler not to enable the menu
        /// item.
        /// </summary>
        private bool bIsDiscoveryBtnPressed;

        public UStnDiscoverForm(MenuItem mi)
        {
            InitializeComponent();

            this.mi = mi;
            bIsDiscoveryBtnPressed = false;

            this.Text = UStnResourceMgr.GetResouceString("DiscoverFormStr");
            scanStationLbl.Text = UStnResourceMgr.GetResouceString("ScanStationLblStr");
            STIScannerLbl.Text = UStnResourceMgr.GetResouceString("STIScannerLblStr");
            discoverBtn.Text = UStnResourceMgr.GetResouceString("DiscoverBtnStr");
            cacelBtn.Text = UStnResourceMgr.GetResouceString("Cancel");
            scanStationNameLbl.Text = "";
            STIScannerNameLbl.Text = "";
            string ssName = Settings.Default.ScanStation;
            string scannerName = Settings.Default.STIScanner;
            // "-1" is the default of both settings, so names are shown only once both have been
            // stored. If either still holds the default, both labels stay blank.
            if (!ssName.Equals("-1") && !scannerName.Equals("-1"))
            {
                scanStationNameLbl.Text = ssName;
                STIScannerNameLbl.Text = scannerName;
            }
        }

        private void discoverBtn_Click(object sender, EventArgs e)
        {
            // Set before Close, because Close raises FormClosing and the handler must already see
            // the flag.
            bIsDiscoveryBtnPressed = true;
            UStnServersListForm serverListForm = new UStnServersListForm(mi);
            serverListForm.Show();
            this.Close();
        }

        private void cacelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void UStnDiscoverForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // On Cancel or on closing by the window frame, the flag is still false, so the menu
            // item is enabled again.
            if (!bIsDiscoveryBtnPressed)
            {
                mi.Enabled = true;
            }
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label scanStationLbl;
        private System.Windows.Forms.Label scanStationNameLbl;
        private System.Windows.Forms.Label STIScannerLbl;
        private System.Windows.Forms.Label STIScannerNameLbl;
        private System.Windows.Forms.Button discoverBtn;
        private System.Windows.Forms.Button cacelBtn;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UStnDiscoverForm));
            this.scanStationLbl = new System.Windows.Forms.Label();
            this.scanStationNameLbl = new System.Windows.Forms.Label();
            this.STIScannerLbl = new System.Windows.Forms.Label();
            this.STIScannerNameLbl = new System.Windows.Forms.Label();
            this.discoverBtn = new System.Windows.Forms.Button();
            this.cacelBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // scanStationLbl
            // 
            this.scanStationLbl.AutoSize = true;
            this.scanStationLbl.Location = new System.Drawing.Point(2, 12);
            this.scanStationLbl.Name = "scanStationLbl";
            this.scanStationLbl.Size = new System.Drawing.Size(96, 13);
            this.scanStationLbl.TabIndex = 0;
            this.scanStationLbl.Text = "Scanner Terminal: ";
            // 
            // scanStationNameLbl
            // 
            this.scanStationNameLbl.Location = new System.Drawing.Point(100, 12);
            this.scanStationNameLbl.Name = "scanStationNameLbl";
            this.scanStationNameLbl.Size = new System.Drawing.Size(264, 31);
            this.scanStationNameLbl.TabIndex = 1;
            this.scanStationNameLbl.Text = "scan-host-xp (203.0.113.51)";
            // 
            // STIScannerLbl
            // 
            this.STIScannerLbl.AutoSize = true;
            this.STIScannerLbl.Location = new System.Drawing.Point(2, 43);
            this.STIScannerLbl.Name = "STIScannerLbl";
            this.STIScannerLbl.Size = new System.Drawing.Size(53, 13);
            this.STIScannerLbl.TabIndex = 2;
            this.STIScannerLbl.Text = "Scanner: ";
            // 
            // STIScannerNameLbl
            // 
            this.STIScannerNameLbl.Location = new System.Drawing.Point(100, 43);
            this.STIScannerNameLbl.Name = "STIScannerNameLbl";
            this.STIScannerNameLbl.Size = new System.Drawing.Size(264, 26);
            this.STIScannerNameLbl.TabIndex = 3;
            this.STIScannerNameLbl.Text = "KV-S4085C";
            // 
            // discoverBtn
            // 
            this.discoverBtn.Location = new System.Drawing.Point(102, 90);
            this.discoverBtn.Name = "discoverBtn";
            this.discoverBtn.Size = new System.Drawing.Size(75, 23);
            this.discoverBtn.TabIndex = 4;
            this.discoverBtn.Text = "Discover...";
            this.discoverBtn.UseVisualStyleBackColor = true;
            this.discoverBtn.Click += new System.EventHandler(this.discoverBtn_Click);
            // 
            // cacelBtn
            // 
            this.cacelBtn.Location = new System.Drawing.Point(199, 90);
            this.cacelBtn.Name = "cacelBtn";
            this.cacelBtn.Size = new System.Drawing.Size(75, 23);
            this.cacelBtn.TabIndex = 5;
            this.cacelBtn.Text = "Cancel";
            this.cacelBtn.UseVisualStyleBackColor = true;
            this.cacelBtn.Click += new System.EventHandler(this.cacelBtn_Click);
            // 
            // UStnDiscoverForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(376, 124);
            this.Controls.Add(this.cacelBtn);
            this.Controls.Add(this.discoverBtn);
            this.Controls.Add(this.STIScannerNameLbl);
            this.Controls.Add(this.STIScannerLbl);
            this.Controls.Add(this.scanStationNameLbl);
            this.Controls.Add(this.scanStationLbl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "UStnDiscoverForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UStnDiscoverForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
