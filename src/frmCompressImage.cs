/*
 * Lets the user pick a source and a destination folder, then re-saves every readable image from
 * the source into the destination under the same file name. Each image is drawn at its original
 * size onto a new bitmap with high-quality GDI+ settings and saved in the source's format. All
 * work runs on the UI thread, so Application.DoEvents is called between steps to keep the progress
 * bar and label repainting. One FolderBrowserDialog serves both browse buttons.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace QuickSMSSync
{
    public class frmCompressImage : Form
    {
        private System.Windows.Forms.Panel pnlSave;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnCompress;
        private System.Windows.Forms.Panel pnlFolders;
        private System.Windows.Forms.TextBox txtDestination;
        private System.Windows.Forms.TextBox txtSource;
        private System.Windows.Forms.Label lblDestination;
        private System.Windows.Forms.Label lblSource;
        private System.Windows.Forms.ProgressBar pg;
        private System.Windows.Forms.Label lbl;
        private System.Windows.Forms.Button btnDestination;
        private System.Windows.Forms.Button btnSouce;
        private System.Windows.Forms.FolderBrowserDialog fld;
        private System.Windows.Forms.CheckBox chkThumbnail;
        private System.ComponentModel.IContainer components = null;
        public frmCompressImage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The button stays disabled during the run so that a click handled inside DoEvents cannot
        /// start a second pass. It is re-enabled at the end even when nothing ran.
        /// </summary>
        private void btnCompress_Click(object sender, EventArgs e)
        {
            btnCompress.Enabled = false;
            // Both boxes must contain non-whitespace text; otherwise the handler does nothing
            // beyond toggling the button.
            if (!string.IsNullOrEmpty(txtSource.Text.Trim()) && !string.IsNullOrEmpty(txtDestination.Text.Trim()))
            {
                // Every file in the folder is taken. Image.FromFile throws on one GDI+ cannot
                // read, such as a text file; that file is skipped and not counted.
                string[] imagesInFolder = Directory.GetFiles(txtSource.Text);
                Application.DoEvents();
                lbl.Visible = true;
                pg.Visible = true;
                Application.DoEvents();

                int fileCount = imagesInFolder.Length;
                pg.Value = 0;
                // Maximum counts every file, not just images, so skipped files leave the bar
                // short. For example, with 10 files of which 2 are text, the bar stops at 8 of 10.
                pg.Maximum = fileCount;
                Application.DoEvents();
                int i = 0;
                foreach (string image in imagesInFolder)
                {
                    try
                    {
                        using (Image imageobj = Image.FromFile(image))
                        {
                            int width = imageobj.Width;
                            int height = imageobj.Height;

                            // The bitmap matches the source's width and height, so pixel
                            // dimensions never change. The output differs only by being redrawn
                            // and re-encoded through GDI+.
                            using (Bitmap objBitmap = new Bitmap(width, height))
                            using (Graphics objGraphics = Graphics.FromImage(objBitmap))
                            {
                                objGraphics.CompositingQuality = CompositingQuality.HighQuality;
                                objGraphics.SmoothingMode = SmoothingMode.HighQuality;
                                objGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                Rectangle rectangle = new Rectangle(0, 0, width, height);
                                objGraphics.DrawImage(imageobj, rectangle);
                                // The output keeps the source file name, joined to the trimmed
                                // destination text with a backslash.
                                string desitnationPath = txtDestination.Text.Trim() + "\\" + Path.GetFileName(image);
                                objBitmap.Save(desitnationPath, imageobj.RawFormat);
                            }
                            Application.DoEvents();
                            // The counter and bar advance only after a successful save, so a
                            // skipped file changes neither.
                            i += 1;
                            pg.Value = pg.Value + 1;
                            lbl.Text = i.ToString() + " out of " + fileCount.ToString() + " file compressed successfully.";
                            Application.DoEvents();
                        }
                    }
                    catch
                    {

                    }
                }
                // The label and bar are hidden as soon as the loop ends, so the final count text
                // disappears with them.
                Application.DoEvents();
                lbl.Visible = false;
                pg.Visible = false;

            }
            btnCompress.Enabled = true;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSouce_Click(object sender, EventArgs e)
        {
            // One dialog serves both buttons, so on Cancel SelectedPath still holds the last
            // chosen folder; the box is set only when a folder is chosen.
            if (fld.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(fld.SelectedPath))
            {
                txtSource.Text = fld.SelectedPath;
            }
        }
        private void btnDestination_Click(object sender, EventArgs e)
        {
            if (fld.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(fld.SelectedPath))
            {
                txtDestination.Text = fld.SelectedPath;
            }
        }
        /// <summary>
        /// Disposes the designer component container, if any, before the base form's cleanup.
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
        /// Builds and lays out the two panels and wires the Compress, Close and two browse click
        /// handlers. btnClose also returns DialogResult.Cancel when the form is shown modally.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCompressImage));
            this.pnlFolders = new System.Windows.Forms.Panel();
            this.chkThumbnail = new System.Windows.Forms.CheckBox();
            this.btnDestination = new System.Windows.Forms.Button();
            this.btnSouce = new System.Windows.Forms.Button();
            this.txtDestination = new System.Windows.Forms.TextBox();
            this.txtSource = new System.Windows.Forms.TextBox();
            this.lblDestination = new System.Windows.Forms.Label();
            this.lblSource = new System.Windows.Forms.Label();
            this.pnlSave = new System.Windows.Forms.Panel();
            this.lbl = new System.Windows.Forms.Label();
            this.pg = new System.Windows.Forms.ProgressBar();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCompress = new System.Windows.Forms.Button();
            this.fld = new System.Windows.Forms.FolderBrowserDialog();
            this.pnlFolders.SuspendLayout();
            this.pnlSave.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlFolders
            // 
            this.pnlFolders.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlFolders.BackColor = System.Drawing.Color.FromArgb(250, 250, 250);
            this.pnlFolders.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlFolders.Controls.Add(this.chkThumbnail);
            this.pnlFolders.Controls.Add(this.btnDestination);
            this.pnlFolders.Controls.Add(this.btnSouce);
            this.pnlFolders.Controls.Add(this.txtDestination);
            this.pnlFolders.Controls.Add(this.txtSource);
            this.pnlFolders.Controls.Add(this.lblDestination);
            this.pnlFolders.Controls.Add(this.lblSource);
            this.pnlFolders.Location = new System.Drawing.Point(7, 7);
            this.pnlFolders.Name = "pnlFolders";
            this.pnlFolders.Size = new System.Drawing.Size(624, 119);
            this.pnlFolders.TabIndex = 0;
            // 
            // chkThumbnail
            // 
            this.chkThumbnail.AutoSize = true;
            this.chkThumbnail.Location = new System.Drawing.Point(127, 91);
            this.chkThumbnail.Name = "chkThumbnail";
            this.chkThumbnail.Size = new System.Drawing.Size(162, 17);
            this.chkThumbnail.TabIndex = 8;
            this.chkThumbnail.Text = "Tick, If Images are thumbnail";
            this.chkThumbnail.UseVisualStyleBackColor = true;
            // 
            // btnDestination
            // 
            this.btnDestination.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnDestination.Image = global::QuickSMSSync.Properties.Resources.iconfinder_Open_1493293;
            this.btnDestination.Location = new System.Drawing.Point(578, 58);
            this.btnDestination.Name = "btnDestination";
            this.btnDestination.Size = new System.Drawing.Size(32, 32);
            this.btnDestination.TabIndex = 7;
            this.btnDestination.UseVisualStyleBackColor = true;
            this.btnDestination.Click += new System.EventHandler(this.btnDestination_Click);
            // 
            // btnSouce
            // 
            this.btnSouce.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSouce.Image = global::QuickSMSSync.Properties.Resources.iconfinder_Open_1493293;
            this.btnSouce.Location = new System.Drawing.Point(578, 22);
            this.btnSouce.Name = "btnSouce";
            this.btnSouce.Size = new System.Drawing.Size(32, 32);
            this.btnSouce.TabIndex = 6;
            this.btnSouce.UseVisualStyleBackColor = true;
            this.btnSouce.Click += new System.EventHandler(this.btnSouce_Click);
            // 
            // txtDestination
            // 
            this.txtDestination.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.txtDestination.Location = new System.Drawing.Point(127, 64);
            this.txtDestination.Name = "txtDestination";
            this.txtDestination.Size = new System.Drawing.Size(445, 21);
            this.txtDestination.TabIndex = 5;
            // 
            // txtSource
            // 
            this.txtSource.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.txtSource.Location = new System.Drawing.Point(127, 28);
            this.txtSource.Name = "txtSource";
            this.txtSource.Size = new System.Drawing.Size(445, 21);
            this.txtSource.TabIndex = 2;
            // 
            // lblDestination
            // 
            this.lblDestination.AutoSize = true;
            this.lblDestination.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.lblDestination.Location = new System.Drawing.Point(28, 68);
            this.lblDestination.Name = "lblDestination";
            this.lblDestination.Size = new System.Drawing.Size(98, 13);
            this.lblDestination.TabIndex = 4;
            this.lblDestination.Text = "Destination Folder:";
            // 
            // lblSource
            // 
            this.lblSource.AutoSize = true;
            this.lblSource.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.lblSource.Location = new System.Drawing.Point(28, 32);
            this.lblSource.Name = "lblSource";
            this.lblSource.Size = new System.Drawing.Size(77, 13);
            this.lblSource.TabIndex = 1;
            this.lblSource.Text = "Source Folder:";
            // 
            // pnlSave
            // 
            this.pnlSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pnlSave.BackColor = System.Drawing.Color.FromArgb(250, 250, 250);
            this.pnlSave.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlSave.Controls.Add(this.lbl);
            this.pnlSave.Controls.Add(this.pg);
            this.pnlSave.Controls.Add(this.btnClose);
            this.pnlSave.Controls.Add(this.btnCompress);
            this.pnlSave.Location = new System.Drawing.Point(7, 132);
            this.pnlSave.Name = "pnlSave";
            this.pnlSave.Size = new System.Drawing.Size(624, 63);
            this.pnlSave.TabIndex = 1;
            // 
            // lbl
            // 
            this.lbl.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.lbl.Location = new System.Drawing.Point(4, 4);
            this.lbl.Name = "lbl";
            this.lbl.Size = new System.Drawing.Size(436, 13);
            this.lbl.TabIndex = 4;
            this.lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lbl.Visible = false;
            // 
            // pg
            // 
            this.pg.Location = new System.Drawing.Point(4, 20);
            this.pg.Name = "pg";
            this.pg.Size = new System.Drawing.Size(436, 23);
            this.pg.Step = 1;
            this.pg.TabIndex = 3;
            this.pg.Visible = false;
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(541, 19);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 25);
            this.btnClose.TabIndex = 2;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCompress
            // 
            this.btnCompress.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCompress.Location = new System.Drawing.Point(446, 19);
            this.btnCompress.Name = "btnCompress";
            this.btnCompress.Size = new System.Drawing.Size(94, 25);
            this.btnCompress.TabIndex = 0;
            this.btnCompress.Text = "&Compress Now";
            this.btnCompress.UseVisualStyleBackColor = true;
            this.btnCompress.Click += new System.EventHandler(this.btnCompress_Click);
            // 
            // frmCompressImage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(636, 201);
            this.Controls.Add(this.pnlFolders);
            this.Controls.Add(this.pnlSave);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmCompressImage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Compress Images";
            this.pnlFolders.ResumeLayout(false);
            this.pnlFolders.PerformLayout();
            this.pnlSave.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
