/*
 * Builds a fixed-size, centred dialog in code whose four stacked labels and OK button take their
 * text from UStnResourceMgr by resource key. The menu item handed to the constructor is kept only
 * so the closing handler can turn it back on. The handler runs on every close path: OK, Enter
 * through the accept button, or the window's close box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalriBex
{
    /// <summary>
    /// Shows the product, version, copyright and company. Closing it enables the menu item that
    /// opened it again.
    /// </summary>
    public class AboutBox : Form
    {
        /// <summary>
        /// Must not be null: AboutBox_FormClosing sets its Enabled with no check, so a null item
        /// would throw as the dialog closes.
        /// </summary>
        private MenuItem mi;
        private System.Windows.Forms.Label productLbl;
        private System.Windows.Forms.Label versionLbl;
        private System.Windows.Forms.Label copyrightLbl;
        private System.Windows.Forms.Label companyLbl;
        private System.Windows.Forms.Button okBtn;

        public AboutBox(MenuItem mi)
        {
            this.mi = mi;
            // Label tops step by 24 pixels and each label is 20 high, which leaves a 4-pixel gap;
            // the last one ends at 104, above the button at 112.
            this.productLbl = NewLabel(UStnResourceMgr.GetResouceString("ProductNameStr"), 12);
            this.versionLbl = NewLabel(UStnResourceMgr.GetResouceString("Version"), 36);
            this.copyrightLbl = NewLabel(UStnResourceMgr.GetResouceString("CopyrightStr"), 60);
            this.companyLbl = NewLabel(UStnResourceMgr.GetResouceString("Company"), 84);
            this.okBtn = new System.Windows.Forms.Button();
            // The 75-pixel-wide button ends at x 287 and y 135, inside the 300 by 147 client area
            // set below.
            this.okBtn.Location = new System.Drawing.Point(212, 112);
            this.okBtn.Size = new System.Drawing.Size(75, 23);
            this.okBtn.Text = UStnResourceMgr.GetResouceString("Ok");
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            this.Controls.AddRange(new Control[] { this.productLbl, this.versionLbl, this.copyrightLbl, this.companyLbl, this.okBtn });
            // Makes Enter click OK, which closes the dialog through the same path.
            this.AcceptButton = this.okBtn;
            this.ClientSize = new System.Drawing.Size(300, 147);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = UStnResourceMgr.GetResouceString("About");
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.AboutBox_FormClosing);
        }

        /// <summary>
        /// x 12 plus width 276 ends at 288, leaving a 12-pixel margin on each side of the 300-pixel
        /// client area.
        /// </summary>
        private static System.Windows.Forms.Label NewLabel(string text, int top)
        {
            System.Windows.Forms.Label label = new System.Windows.Forms.Label();
            label.Location = new System.Drawing.Point(12, top);
            label.Size = new System.Drawing.Size(276, 20);
            label.Text = text;
            return label;
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Fires for OK, Enter and the close box alike, so the menu item is re-enabled however the
        /// dialog ends.
        /// </summary>
        private void AboutBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            mi.Enabled = true;
        }
    }
}
