namespace PnSecMgrUtil
{
    partial class SSMgrCertificateForm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SSMgrCertificateForm));
            this.certificateListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.rootCertificateLbl = new System.Windows.Forms.Label();
            this.OkBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // certificateListView
            // 
            this.certificateListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.certificateListView.FullRowSelect = true;
            resources.ApplyResources(this.certificateListView, "certificateListView");
            this.certificateListView.MultiSelect = false;
            this.certificateListView.Name = "certificateListView";
            this.certificateListView.UseCompatibleStateImageBehavior = false;
            this.certificateListView.View = System.Windows.Forms.View.Details;
            this.certificateListView.SelectedIndexChanged += new System.EventHandler(this.certificateListView_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = global::PnSecMgrUtil.Properties.Resources.CertIssuedTo;
            resources.ApplyResources(this.columnHeader1, "columnHeader1");
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = global::PnSecMgrUtil.Properties.Resources.CertIssuedBy;
            resources.ApplyResources(this.columnHeader2, "columnHeader2");
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = global::PnSecMgrUtil.Properties.Resources.CertExpDate;
            resources.ApplyResources(this.columnHeader3, "columnHeader3");
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = global::PnSecMgrUtil.Properties.Resources.CertFriendlyName;
            resources.ApplyResources(this.columnHeader4, "columnHeader4");
            // 
            // rootCertificateLbl
            // 
            resources.ApplyResources(this.rootCertificateLbl, "rootCertificateLbl");
            this.rootCertificateLbl.Name = "rootCertificateLbl";
            // 
            // OkBtn
            // 
            resources.ApplyResources(this.OkBtn, "OkBtn");
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.UseVisualStyleBackColor = true;
            this.OkBtn.Click += new System.EventHandler(this.OkBtn_Click);
            // 
            // closeBtn
            // 
            resources.ApplyResources(this.closeBtn, "closeBtn");
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // SSMgrCertificateForm
            // 
            this.AcceptButton = this.OkBtn;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.rootCertificateLbl);
            this.Controls.Add(this.certificateListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SSMgrCertificateForm";
            this.ShowIcon = false;
            this.Load += new System.EventHandler(this.SScanSSMgrCertificateForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SScanSSMgrCertificateForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView certificateListView;
        private System.Windows.Forms.Label rootCertificateLbl;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.Button closeBtn;
    }
}
