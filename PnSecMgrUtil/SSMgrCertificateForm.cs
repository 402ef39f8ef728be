/*
 * Lets the user pick one certificate from a list and saves the choice in application settings. On
 * load the form lists the certificates found by CEnumPSNSSCert, keeps each thumbprint in the row's
 * Tag, and marks the row whose thumbprint matches the stored setting with a star prefix and dark
 * blue text. Choosing an unmarked row enables OK, which looks the thumbprint up in the current
 * user's Root store, saves it with a '#'-joined summary string, and moves the mark to that row.
 * The menu item given to the constructor is enabled again whenever the form closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Resources;
using PnSecMgrUtil.Properties;
using FenveVo;
using System.Drawing;

namespace PnSecMgrUtil
{
    public partial class SSMgrCertificateForm : Form
    {
        /// <summary>
        /// Prefix put before the applied row's first column; the Load handler builds it as "*" plus
        /// spacesAfterStar spaces, so it is 4 characters long.
        /// </summary>
        private string certSelectionMark = "";
        /// <summary>
        /// OkBtn_Click strips spacesAfterStar + 1 characters to remove the mark, so this count must
        /// match the mark built on load.
        /// </summary>
        private const int spacesAfterStar = 3;
        /// <summary>
        /// Menu item that is set enabled again when the form closes.
        /// </summary>
        private MenuItem mi;
        public SSMgrCertificateForm(MenuItem mi)
        {
            this.InitializeComponent();
            this.mi = mi;
            // These captions from SSMgrResourceMgr replace the ones InitializeComponent set, so
            // they must be assigned after it runs.
            this.columnHeader1.Text = SSMgrResourceMgr.GetResouceString("CertIssuedTo");
            this.columnHeader2.Text = SSMgrResourceMgr.GetResouceString("CertIssuedBy");
            this.columnHeader3.Text = SSMgrResourceMgr.GetResouceString("CertExpDate");
            this.columnHeader4.Text = SSMgrResourceMgr.GetResouceString("CertFriendlyName");
            this.rootCertificateLbl.Text = SSMgrResourceMgr.GetResouceString("SelectCertLblStr");
            this.OkBtn.Text = SSMgrResourceMgr.GetResouceString("Ok");
            this.closeBtn.Text = SSMgrResourceMgr.GetResouceString("Close"); 
            this.Text = SSMgrResourceMgr.GetResouceString("SelectRootCertFormName");
        }

        private void SScanSSMgrCertificateForm_Load( object sender, EventArgs e)
        {
            certSelectionMark = "*";
            for (int i = 0; i < spacesAfterStar; i++)
            {
                certSelectionMark += " ";
            }

            CEnumPSNSSCert certs = new CEnumPSNSSCert();
            certs.PSNSSEnumCertificates();
            
            // With no certificates the form shows a message and closes; the loop below then adds
            // no rows.
            if (certs._SSCertList.Count == 0)
            {
                MessageBox.Show(SSMgrResourceMgr.GetResouceString("NoCertificates"), SSMgrResourceMgr.GetResouceString("AppName"));
                mi.Enabled=true;
                this.Close();
            }
            
            
            this.certificateListView.Items.Clear();
           
            //Initially disable the ok button text
            this.OkBtn.Enabled=false;

            //we need to populate the root certificate list
            for (int i = 0; i < certs._SSCertList.Count; i++)
            {
                bool isSelectedCertApplied = false;
                string storedThumbPrint;             
                // A stored value of "-1" skips the comparison, so no row gets the mark.
                if (PnSecMgrUtil.Properties.Settings.Default.CertificateThumbPrint != "-1")
                {
                    storedThumbPrint=PnSecMgrUtil.Properties.Settings.Default.CertificateThumbPrint;
                    //if user had previously selected this cert then put a star mark and set the select index to it    
                    if (storedThumbPrint.Equals(certs._SSCertList[i].thumbPrint))
                    {                  
                        isSelectedCertApplied = true;
                    }
                }
                // Columns follow the header order: holder, issuer and expiry date, then the holder
                // again under the friendly-name header.
                ListViewItem item = new ListViewItem(new string[] {certs._SSCertList[i].certHolder.ToString(),
                                                                   certs._SSCertList[i].certIssuer.ToString(),
                                                                   certs._SSCertList[i].expDate.ToString(),
                                                                   certs._SSCertList[i].certHolder.ToString()});
                // The Tag keeps the thumbprint so OkBtn_Click can find the certificate without
                // parsing the shown text.
                item.Tag = certs._SSCertList[i].thumbPrint;
                this.certificateListView.Items.Add(item);
                //add a start if we need to mark it as selected
                if(isSelectedCertApplied)
                {
                    // Index i is the item just added, because the list was cleared above and rows
                    // are appended in order. DarkBlue is the marker the SelectedIndexChanged
                    // handler checks to keep OK off for the applied row.
                    this.certificateListView.Items[i].Text = certSelectionMark + this.certificateListView.Items[i].Text;
                    this.certificateListView.Items[i].ForeColor = Color.DarkBlue;
                }                
            }
        }

        private void SScanSSMgrCertificateForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, including the one from the Load handler, so the menu item is
            // enabled however the form ends.
            mi.Enabled = true;
        }    

        private void OkBtn_Click(object sender, EventArgs e)
        {
            // Reads only the first selected row; MultiSelect is off and OK is enabled only for an
            // unmarked row, so these texts carry no star prefix.
            ListView.SelectedListViewItemCollection items = this.certificateListView.SelectedItems;
            string cerHolder = items[0].SubItems[0].Text;
            string issuedBy = items[0].SubItems[1].Text;
            string expDate = items[0].SubItems[2].Text;
            string friendlyName = items[0].SubItems[3].Text;
            string thumbPrint = items[0].Tag.ToString();
            string certString = cerHolder + "#" + issuedBy + "#" + expDate + "#" + friendlyName;
            //Save it in the Certificates Table
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            // The thumbprint setting changes only when a certificate with that thumbprint is in
            // the CurrentUser Root store; otherwise it keeps its earlier value, while the list
            // mark and the Certificates setting still change below.
            store.Open(OpenFlags.ReadOnly);
            X509Certificate2Collection certificates = store.Certificates;
            foreach (X509Certificate2 cert in certificates)
            {
                if (thumbPrint.Equals(cert.Thumbprint))
                {
                    //set the thumb print
                    PnSecMgrUtil.Properties.Settings.Default.CertificateThumbPrint = cert.Thumbprint;
                    break;
                }
            }
            int selectIndex = this.certificateListView.SelectedIndices[0];
            //Put a * mark int he selected item's prefix
            for (int i = 0; i < this.certificateListView.Items.Count; i++ )
            {
                if (i == selectIndex)
                {
                    this.certificateListView.Items[i].Text = this.certSelectionMark + this.certificateListView.Items[i].Text;
                    this.certificateListView.Items[i].ForeColor = Color.DarkBlue;
                }
                else
                {
                    //remove or modify existing mark if any
                    if (this.certificateListView.Items[i].Text.StartsWith(@"*"))
                    {
                        // Removes spacesAfterStar + 1 = 4 characters, exactly the "*   " mark,
                        // from the row that held it before.
                        this.certificateListView.Items[i].Text = this.certificateListView.Items[i].Text.Remove(0, spacesAfterStar + 1);
                    }
                    // Color.Empty gives the row back its default color, so it no longer counts as
                    // applied.
                    this.certificateListView.Items[i].ForeColor = Color.Empty;
                }
            }            
            // Certificates keeps only the latest choice; Save writes it and the thumbprint, then
            // Reload reads the settings back.
            PnSecMgrUtil.Properties.Settings.Default.Certificates.Clear();
            PnSecMgrUtil.Properties.Settings.Default.Certificates.Add(certString);
            PnSecMgrUtil.Properties.Settings.Default.Save();
            PnSecMgrUtil.Properties.Settings.Default.Reload();
            // The newly marked row is now DarkBlue, so OK stays off until another row is chosen.
            this.OkBtn.Enabled=false;
            this.certificateListView.Focus();
            this.certificateListView.Items[selectIndex].Selected = true;
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // Closing raises FormClosing, which enables the menu item again.
            this.Close();
        }

        private void certificateListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.OkBtn.Enabled=true;
            //let us disable the ok button run the root cert tasks twice if user has selected the starred item
            ListView.SelectedListViewItemCollection items = this.certificateListView.SelectedItems;
            // The check reads SubItems[0].ForeColor, where the row's ForeColor set on load and by
            // OK is kept.
            if (items.Count == 0 || items[0].SubItems[0].ForeColor == Color.DarkBlue)
            {
                this.OkBtn.Enabled=false;
            }
        }
    }
}
