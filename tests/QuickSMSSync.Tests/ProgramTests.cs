/*
 * Drives three parts of the application directly, with no job runner. First it opens the main MDI
 * window and clicks its "Compress Images" menu item. It then fills the child form's private text
 * boxes, reached by reflection, and checks that each image is written out at its size and format.
 * It also checks that DBHelper reports a failed connection or an unknown provider through a null
 * result and a filled error string, or through -1. Last, it checks that DatabaseSecurity reads a
 * config file written by the test helpers and decrypts strings made by Helpers.Encrypt.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QuickSMS.BusinessAccess.BeanHelper;
using QuickSMSDatabaseConfiguration.Configurations;
using Xunit;

namespace QuickSMSSync.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Reads a private instance field from a form by name, so tests can reach its controls
        /// without public accessors; a misspelt name makes GetField return null and the call throw
        /// NullReferenceException.
        /// </summary>
        static T Field<T>(object oForm, string sName)
        {
            return (T)oForm.GetType().GetField(sName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(oForm);
        }

        [Fact]
        public void CompressImagesFromManagementWindowCopiesEachImage()
        {
            // Each folder comes fresh from Helpers.NewFolder, so the empty-destination check below
            // sees no files left over from earlier runs.
            string sSource = Helpers.NewFolder("compress-src");
            string sDestination = Helpers.NewFolder("compress-dst");
            using (Bitmap bmpRed = new Bitmap(40, 30))
            using (Bitmap bmpBlue = new Bitmap(20, 10))
            {
                bmpRed.SetPixel(1, 1, Color.Red);
                bmpRed.Save(Path.Combine(sSource, "red.png"), ImageFormat.Png);
                bmpBlue.Save(Path.Combine(sSource, "blue.jpg"), ImageFormat.Jpeg);
            }
            // A file that is not an image is skipped; the others are still compressed.
            File.WriteAllText(Path.Combine(sSource, "notes.txt"), "not an image");

            using (frmMDI frmManagement = new frmMDI())
            {
                frmManagement.Show();
                MenuStrip mnuMain = frmManagement.MainMenuStrip;
                // The menu text is matched after removing '&', so a mnemonic marker in the caption
                // does not stop the match; Single fails the test unless exactly one item matches.
                mnuMain.Items.Cast<ToolStripItem>().Single(i => i.Text.Replace("&", "") == "Compress Images").PerformClick();
                // Clicking the menu item must open exactly one MDI child, the compress form.
                Form frmCompress = frmManagement.MdiChildren.Single();
                Assert.Equal("Compress Images", frmCompress.Text);

                // A blank destination runs nothing.
                Field<TextBox>(frmCompress, "txtSource").Text = sSource;
                // Whitespace only counts as blank, so no files may appear in the destination.
                Field<TextBox>(frmCompress, "txtDestination").Text = "  ";
                Field<Button>(frmCompress, "btnCompress").PerformClick();
                Assert.Empty(Directory.GetFiles(sDestination));

                Field<TextBox>(frmCompress, "txtDestination").Text = sDestination;
                Field<Button>(frmCompress, "btnCompress").PerformClick();
                // The count is out of 3 because the folder holds three files (two images and the
                // text file), and only the two images succeed.
                Assert.Equal("2 out of 3 file compressed successfully.", Field<Label>(frmCompress, "lbl").Text);
                // The button must be enabled again once the run ends.
                Assert.True(Field<Button>(frmCompress, "btnCompress").Enabled);
                frmManagement.Close();
            }

            // Under Mono the code's "\\" separator is part of the file name, beside the folder.
            string sRed = Directory.GetFiles(Path.GetDirectoryName(sDestination), Path.GetFileName(sDestination) + "*red.png").Single();
            string sBlue = Directory.GetFiles(Path.GetDirectoryName(sDestination), Path.GetFileName(sDestination) + "*blue.jpg").Single();
            using (Image imgRed = Image.FromFile(sRed))
            using (Image imgBlue = Image.FromFile(sBlue))
            {
                // Both outputs keep the source dimensions and formats, so "compressed" does not
                // mean resized or converted here.
                Assert.Equal(new Size(40, 30), imgRed.Size);
                Assert.Equal(ImageFormat.Png, imgRed.RawFormat);
                Assert.Equal(new Size(20, 10), imgBlue.Size);
                Assert.Equal(ImageFormat.Jpeg, imgBlue.RawFormat);
            }
        }

        [Fact]
        public void DBHelperFailureGivesNullAndTheMessage()
        {
            string sError = string.Empty;
            // Port 1 with a two-second timeout makes the MySQL connection fail quickly, and
            // FillTable must hand back null with the message in sError.
            Assert.Null(DBHelper.FillTable("MySql.Data.MySqlClient", "Server=127.0.0.1;Port=1;Database=none;UID=none;Password=none;Connection Timeout=2", "Select 1", ref sError));
            Assert.False(string.IsNullOrEmpty(sError));

            // sError is reset so the next assertion checks only the FillDataset call's message.
            sError = string.Empty;
            Assert.Null(DBHelper.FillDataset("No.Such.Provider", "x", "Select 1", ref sError));
            Assert.False(string.IsNullOrEmpty(sError));

            // ExecuteNonQuery takes its arguments in a different order (query, connection string,
            // provider) and reports failure as -1 instead of an error string.
            Assert.Equal(-1, DBHelper.ExecuteNonQuery("Select 1", "Server=127.0.0.1;Port=1;Connection Timeout=2", "MySql.Data.MySqlClient"));
        }

        [Fact]
        public void DatabaseSecurityReadsConfigWrittenWithOpenssl()
        {
            // The config goes in the base directory, where DatabaseSecurity looks for it, and the
            // finally block deletes it so other tests do not read it.
            string sConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBConfig.QuickSMS");
            Helpers.WriteDBConfig(sConfig, "Data Source=127.0.0.1,1433;Initial Catalog=QuickSMS;User ID=sa;Password=a=b", "System.Data.SqlClient");
            try
            {
                DatabaseSecurity dsSecurity = new DatabaseSecurity();
                dsSecurity.DecryptFiletoString();
                // The password holds '=', so this checks that the whole connection string comes
                // back intact.
                Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=QuickSMS;User ID=sa;Password=a=b", dsSecurity.Conn_Lcl);
                Assert.Equal("System.Data.SqlClient", dsSecurity.ProviderName);
                Assert.Equal("smtp secret", dsSecurity.DecryptString(Helpers.Encrypt("smtp secret")));
                // Sixteen zero bytes were never produced by Helpers.Encrypt, and decrypting them
                // must throw rather than return text.
                Assert.ThrowsAny<Exception>(() => dsSecurity.DecryptString(Convert.ToBase64String(new byte[16])));
            }
            finally
            {
                File.Delete(sConfig);
            }
        }
    }
}
