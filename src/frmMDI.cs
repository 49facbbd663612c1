/*
 * An MDI parent window that opens maximized and has a single menu item; each click of that item
 * opens a new, separate image-compression form inside it.
 */
using System;
using System.Windows.Forms;

namespace QuickSMSSync
{
    /// <summary>
    /// The management window: an MDI parent whose menu opens the tools as its children.
    /// </summary>
    public class frmMDI : Form
    {
        private System.Windows.Forms.MenuStrip mnuMain;
        private System.Windows.Forms.ToolStripMenuItem mnuCompressImage;

        public frmMDI()
        {
            InitializeComponent();
        }

        private void mnuCompressImage_Click(object sender, EventArgs e)
        {
            frmCompressImage frmCompress = new frmCompressImage();
            // Setting MdiParent before Show makes the child open within this window instead of as
            // a top-level form.
            frmCompress.MdiParent = this;
            frmCompress.Show();
        }

        private void InitializeComponent()
        {
            this.mnuMain = new System.Windows.Forms.MenuStrip();
            this.mnuCompressImage = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mnuMain
            // 
            this.mnuMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.mnuCompressImage });
            this.mnuMain.Location = new System.Drawing.Point(0, 0);
            this.mnuMain.Name = "mnuMain";
            this.mnuMain.Size = new System.Drawing.Size(800, 24);
            this.mnuMain.TabIndex = 0;
            // 
            // mnuCompressImage
            // 
            this.mnuCompressImage.Name = "mnuCompressImage";
            this.mnuCompressImage.Size = new System.Drawing.Size(110, 20);
            this.mnuCompressImage.Text = "Compress &Images";
            this.mnuCompressImage.Click += new System.EventHandler(this.mnuCompressImage_Click);
            // 
            // frmMDI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.mnuMain);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.mnuMain;
            this.Name = "frmMDI";
            this.Text = "QuickSMS Synchronization";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.mnuMain.ResumeLayout(false);
            this.mnuMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
