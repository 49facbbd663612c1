/*
 * Turns stored data into outgoing messages and files, in four groups of routines that share no
 * state apart from the SMTP server, user and password fields the report mailer fills from the
 * settings file. The daily report mailer reads pending dates, renders each result set of a report
 * procedure as an HTML table and marks a date sent only when the mail goes out. The image
 * exporters fetch each pending picture through GetImageFromDB or GetImageFromDB_Promoter and pass
 * the bytes to ConvertBinaryToFile, whose success is the only thing that lets the source row be
 * deleted. The SMS sync queues texts through SaveSMS, which throws on failure so its caller can
 * keep the order status unsent, and UpdateSMSCredit copies each account's provider balance into
 * SMSSettings.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32.TaskScheduler;
using System.Data.SqlClient;
using System.Net.Mail;
using QuickSMS.BusinessAccess;
using BeanHelper = QuickSMS.BusinessAccess.BeanHelper;

namespace QuickSMSSync
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Sends one HTML mail for each tblEmail_EveryDay row that is unsent and whose ForDate has
        /// arrived, with one table per result set the report procedure returns for that date. The
        /// date's IsSent flag is set only after SendMail succeeds, so failed dates are picked up
        /// again on the next run. An exception outside the per-mail try is shown in a message box
        /// and ends the loop, leaving later dates for the next run.
        /// </summary>
        private void EmailSync_SageReport_Elvino()
        {
            try
            {
                string constring = ApplicationHelper.DatabaseHelper.QuickSMSConnectionString;
                string strprovider = "System.Data.SqlClient";
                string sQry = string.Empty;
                string sToEmailId = string.Empty;
                int iSMTPPort = 0;
                bool blnSSL = false;

                // The settings file sits in the user's Documents folder. Without it the port stays
                // 0, SSL off and the receiver empty, and the SMTP server, user and password fields
                // keep whatever they already held.
                string strDocumentPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (File.Exists(strDocumentPath + Path.DirectorySeparatorChar.ToString() + "SignCabProfilesettings.xml"))
                {
                    DataSet dsSettings = new DataSet();
                    dsSettings.ReadXml(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar.ToString() + "SignCabProfilesettings.xml");
                    // Only the first row of the first table is read, and the assignments run in
                    // order. If one fails, for example a non-numeric port, the user name and
                    // password are already updated but the server, receiver and SSL flag are not,
                    // and the mail is still attempted.
                    try
                    {
                        QuickSMSDatabaseConfiguration.Configurations.DatabaseSecurity objDS = new QuickSMSDatabaseConfiguration.Configurations.DatabaseSecurity();
                        sSMTPUserName_IxvoTix = dsSettings.Tables[0].Rows[0]["Id"].ToString();
                        // The password is stored encrypted in the file and is decrypted here
                        // before it reaches SendMail.
                        sSMTPPassword_IxvoTix = objDS.DecryptString(dsSettings.Tables[0].Rows[0]["pass"].ToString());
                        iSMTPPort = Convert.ToInt32(dsSettings.Tables[0].Rows[0]["port"]);
                        sSMTPServer_IxvoTix = dsSettings.Tables[0].Rows[0]["server"].ToString();
                        sToEmailId = dsSettings.Tables[0].Rows[0]["receiver"].ToString();
                        blnSSL = Convert.ToBoolean(dsSettings.Tables[0].Rows[0]["ssl"]);
                    }
                    catch
                    {

                    }
                }

                // Holds the footer total of the table being rendered. It is reset for each result
                // table.
                decimal grandtotal = 0;

                int fieldcounter = 0;
                string sError = string.Empty;
                // A failed send writes IsSent = 0 again, so this query also retries every earlier
                // date that never went out.
                sQry = "Select * From tblEmail_EveryDay Where ForDate <= GetDate() And IsSent = 0";
                DataTable dt1 = BeanHelper.DBHelper.FillTable(strprovider, constring, sQry);
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    for (int rCounter = 0; rCounter < dt1.Rows.Count; rCounter++)
                    {
                        string Body = string.Empty;
                        int counter = 0;

                        // The date is sent as a quoted dd-MMM-yyyy literal, and the month
                        // abbreviation comes from the current culture. The same text is reused in
                        // the mail subject.
                        sQry = "Exec [uspSage_ReportGet] @CurrDate = '" + Convert.ToDateTime(dt1.Rows[rCounter]["ForDate"]).ToString("dd-MMM-yyyy") + "'";
                        DataSet dts = BeanHelper.DBHelper.FillDataset(strprovider, constring, sQry, ref sError);
                        // When the procedure returns no tables, no mail is built and the date row
                        // stays unsent for the next pass.
                        if (dts != null && dts.Tables.Count > 0)
                        {
                            Body = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                            Body += "<font style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif;'>";
                            Body += "<BR>";
                            for (int tCounter = 0; tCounter < dts.Tables.Count; tCounter++)
                            {
                                // Serial numbers restart at 1 in every result table.
                                counter = 0;
                                Body += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='5' cellPadding='0' style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif; background:white;'>";
                                Body += "<tr>";

                                Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt\">";
                                Body += "<B>";
                                Body += "SR#";
                                Body += "</B>";
                                Body += "</td>";

                                // The header row is an SR# cell followed by one bold cell per
                                // column name, in result-set order.
                                foreach (DataColumn dc in dts.Tables[tCounter].Columns)
                                {
                                    Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt\">";
                                    Body += "<B>";
                                    Body += dc.ColumnName;
                                    Body += "</B>";
                                    Body += "</td>";

                                }
                                Body += "</tr>";

                                grandtotal = 0;
                                foreach (DataRow dr in dts.Tables[tCounter].Rows)
                                {
                                    counter++;
                                    // Rows 1, 3, 5 get a plain row and rows 2, 4, 6 a light grey
                                    // background.
                                    if (counter % 2 == 1)
                                        Body += "<tr>";
                                    else
                                        Body += "<TR style='background: #F5F5F5;'>";

                                    Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt\">";
                                    Body += counter.ToString();
                                    Body += "</td>";

                                    fieldcounter = 0;
                                    foreach (DataColumn dc in dts.Tables[tCounter].Columns)
                                    {
                                        fieldcounter++;
                                        // Decimal columns are right-aligned and passed through
                                        // FormatCurrency. All other columns go through
                                        // Convert.ToString, which turns DBNull into an empty cell.
                                        if (dc.DataType == System.Type.GetType("System.Decimal"))
                                        {
                                            // Only in the second result set, every decimal cell of
                                            // a row is shaded yellow when the row's last two
                                            // columns differ, e.g. 100.00 against 95.00. Both
                                            // columns must convert to decimal, and a DBNull in
                                            // either throws out to the outer handler.
                                            if (tCounter == 1)
                                            {
                                                if (Convert.ToDecimal(dr[dts.Tables[tCounter].Columns.Count - 2]) != Convert.ToDecimal(dr[dts.Tables[tCounter].Columns.Count - 1]))
                                                {
                                                    Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt; text-align: right; background-color: yellow;\">";
                                                    Body += FormatCurrency(dr[dc.ColumnName]);
                                                    Body += "</td>";
                                                }
                                                else
                                                {
                                                    Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt; text-align: right;\">";
                                                    Body += FormatCurrency(dr[dc.ColumnName]);
                                                    Body += "</td>";
                                                }

                                                // Only the last column feeds the total, and only
                                                // when it is decimal. For last-column values 10 and
                                                // 20.5 the footer shows 30.5, and a non-decimal last
                                                // column leaves the footer at 0.
                                                if (fieldcounter == dts.Tables[tCounter].Columns.Count)
                                                {
                                                    grandtotal = grandtotal + Convert.ToDecimal(dr[dc.ColumnName]);
                                                }
                                            }
                                            else
                                            {
                                                Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt; text-align: right;\">";
                                                Body += FormatCurrency(dr[dc.ColumnName]);
                                                Body += "</td>";

                                                if (fieldcounter == dts.Tables[tCounter].Columns.Count)
                                                {
                                                    grandtotal = grandtotal + Convert.ToDecimal(dr[dc.ColumnName]);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt\">";
                                            Body += Convert.ToString(dr[dc.ColumnName]);
                                            Body += "</td>";
                                        }
                                    }
                                    Body += "</tr>";
                                }

                                // The footer row has a blank under SR#, blanks under every column
                                // but the last, and the bold grand total under the last column.
                                Body += "<tr>";

                                Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt\">";
                                Body += "&nbsp;";
                                Body += "</td>";

                                fieldcounter = 0;
                                foreach (DataColumn dc in dts.Tables[tCounter].Columns)
                                {
                                    fieldcounter++;
                                    if (fieldcounter == dts.Tables[tCounter].Columns.Count)
                                    {
                                        Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt; text-align: right;\">";
                                        Body += "<B>";
                                        Body += FormatCurrency(grandtotal);
                                        Body += "</B>";
                                        Body += "</td>";
                                    }
                                    else
                                    {
                                        Body += "<Td style=\"padding: .75pt .75pt .75pt .75pt\">";
                                        Body += "&nbsp;";
                                        Body += "</td>";
                                    }
                                }

                                Body += "</Table>";
                                Body += "<BR>";
                            }

                            if (!string.IsNullOrEmpty(Body))
                            {
                                try
                                {
                                    string sOutPut = string.Empty;
                                    // The subject is "Daily Report - " plus the same formatted
                                    // date. On failure IsSent is written back as 0, so the row
                                    // stays queued. An exception in the send or the update is
                                    // swallowed and leaves the row as it was.
                                    if (SendMail(sToEmailId, string.Empty, "Daily Report - " + Convert.ToDateTime(dt1.Rows[rCounter]["ForDate"]).ToString("dd-MMM-yyyy"), Body, sSMTPServer_IxvoTix, iSMTPPort, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnSSL, string.Empty, ref sOutPut))
                                    {
                                        sQry = "Update tblEmail_EveryDay Set IsSent = 1 Where EveryDayId = " + Convert.ToString(dt1.Rows[rCounter]["EveryDayId"]);
                                        BeanHelper.DBHelper.ExecuteNonQuery(sQry, constring, strprovider);
                                    }
                                    else
                                    {
                                        sQry = "Update tblEmail_EveryDay Set IsSent = 0 Where EveryDayId = " + Convert.ToString(dt1.Rows[rCounter]["EveryDayId"]);
                                        BeanHelper.DBHelper.ExecuteNonQuery(sQry, constring, strprovider);
                                    }
                                }
                                catch
                                {

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Writes each tblPostImage picture to disk as &lt;PostId&gt;.png and deletes that
        /// PostImageId row once the file is written. A row whose image is missing or fails to load
        /// or save is kept, so the next run tries it again. Each row has its own try, so one bad
        /// row does not stop the rest, and a failure of the initial query ends the method silently.
        /// </summary>
        public void DumpImagestoHarddisk(string Conn, string DBProvider)
        {
            try
            {

                // The folder string ends with a separator, so the file name is appended to it
                // directly.
                string filename = "C:\\\\HostingSpaces\\\\fortune\\\\mfs.ixvotix.example\\\\wwwroot\\\\WebService\\\\PostPics\\\\";


                string sQry = "Select PostImageId, PostId From tblPostImage";
                DataTable dtReport = BeanHelper.DBHelper.FillTable(DBProvider, Conn, sQry);
                if (dtReport != null && dtReport.Rows.Count > 0)
                {
                    for (int rCounter = 0; rCounter < dtReport.Rows.Count; rCounter++)
                    {
                        try
                        {
                            // The picture is looked up by PostId rather than PostImageId. Two rows
                            // sharing a PostId therefore write the same file, the second
                            // overwriting the first, and each deletes its own row.
                            byte[] bPic1 = GetImageFromDB(Conn, Convert.ToInt64(dtReport.Rows[rCounter]["PostId"]));
                            string ErrorMessage = string.Empty;

                            // For example, PostId 42 gives a file named 42.png in this folder.
                            string filename1 = filename + Convert.ToString(dtReport.Rows[rCounter]["PostId"]) + ".png";

                            bool bResult = ConvertBinaryToFile(filename1, bPic1, ref ErrorMessage);

                            // Deleting only after the bytes are on disk means a failed write never
                            // loses the stored image.
                            if (bResult)
                            {
                                sQry = "Delete From tblPostImage Where PostImageId = " + Convert.ToString(dtReport.Rows[rCounter]["PostImageId"]);
                                BeanHelper.DBHelper.ExecuteNonQuery(sQry, Conn, DBProvider);
                            }
                        }
                        catch
                        {

                        }
                    }
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Same export-then-delete scheme as DumpImagestoHarddisk, using tblPost_PromoterImage,
        /// GetImageFromDB_Promoter and the promoter picture folder. Files are named
        /// &lt;Post_PromoterId&gt;.png, and rows are deleted by Post_PromoterImageId.
        /// </summary>
        public void DumpImagestoHarddisk_Promoter(string Conn, string DBProvider)
        {
            try
            {
                string filename = "C:\\HostingSpaces\\fortune\\mfs.ixvotix.example\\wwwroot\\WebService\\Post_PromoterPics\\";

                string sQry = "Select Post_PromoterImageId, Post_PromoterId From tblPost_PromoterImage";
                DataTable dtReport = BeanHelper.DBHelper.FillTable(DBProvider, Conn, sQry);
                if (dtReport != null && dtReport.Rows.Count > 0)
                {
                    for (int rCounter = 0; rCounter < dtReport.Rows.Count; rCounter++)
                    {
                        try
                        {
                            byte[] bPic1 = GetImageFromDB_Promoter(Conn, Convert.ToInt64(dtReport.Rows[rCounter]["Post_PromoterId"]));
                            string ErrorMessage = string.Empty;

                            string filename1 = filename + Convert.ToString(dtReport.Rows[rCounter]["Post_PromoterId"]) + ".png";

                            bool bResult = ConvertBinaryToFile(filename1, bPic1, ref ErrorMessage);

                            if (bResult)
                            {
                                sQry = "Delete From tblPost_PromoterImage Where Post_PromoterImageId = " + Convert.ToString(dtReport.Rows[rCounter]["Post_PromoterImageId"]);
                                BeanHelper.DBHelper.ExecuteNonQuery(sQry, Conn, DBProvider);
                            }
                        }
                        catch
                        {

                        }
                    }
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Same table, lookup and delete steps as DumpImagestoHarddisk, but the files go to the
        /// other site's folder. Which database is read depends only on the Conn passed in.
        /// </summary>
        public void DumpImagestoHarddisk_FoodApp(string Conn, string DBProvider)
        {
            try
            {

                string filename = "C:\\\\HostingSpaces\\\\fortune\\\\foodapp.ixvotix.example\\\\wwwroot\\\\WebService\\\\PostPics\\\\";


                string sQry = "Select PostImageId, PostId From tblPostImage";
                DataTable dtReport = BeanHelper.DBHelper.FillTable(DBProvider, Conn, sQry);
                if (dtReport != null && dtReport.Rows.Count > 0)
                {
                    for (int rCounter = 0; rCounter < dtReport.Rows.Count; rCounter++)
                    {
                        try
                        {
                            byte[] bPic1 = GetImageFromDB(Conn, Convert.ToInt64(dtReport.Rows[rCounter]["PostId"]));
                            string ErrorMessage = string.Empty;

                            string filename1 = filename + Convert.ToString(dtReport.Rows[rCounter]["PostId"]) + ".png";

                            bool bResult = ConvertBinaryToFile(filename1, bPic1, ref ErrorMessage);

                            if (bResult)
                            {
                                sQry = "Delete From tblPostImage Where PostImageId = " + Convert.ToString(dtReport.Rows[rCounter]["PostImageId"]);
                                BeanHelper.DBHelper.ExecuteNonQuery(sQry, Conn, DBProvider);
                            }
                        }
                        catch
                        {

                        }
                    }
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Promoter counterpart of DumpImagestoHarddisk_FoodApp. It reads tblPost_PromoterImage
        /// through Conn and writes to that site's promoter folder.
        /// </summary>
        public void DumpImagestoHarddisk_Promoter_FoodApp(string Conn, string DBProvider)
        {
            try
            {
                string filename = "C:\\HostingSpaces\\fortune\\foodapp.ixvotix.example\\wwwroot\\WebService\\Post_PromoterPics\\";

                string sQry = "Select Post_PromoterImageId, Post_PromoterId From tblPost_PromoterImage";
                DataTable dtReport = BeanHelper.DBHelper.FillTable(DBProvider, Conn, sQry);
                if (dtReport != null && dtReport.Rows.Count > 0)
                {
                    for (int rCounter = 0; rCounter < dtReport.Rows.Count; rCounter++)
                    {
                        try
                        {
                            byte[] bPic1 = GetImageFromDB_Promoter(Conn, Convert.ToInt64(dtReport.Rows[rCounter]["Post_PromoterId"]));
                            string ErrorMessage = string.Empty;

                            string filename1 = filename + Convert.ToString(dtReport.Rows[rCounter]["Post_PromoterId"]) + ".png";

                            bool bResult = ConvertBinaryToFile(filename1, bPic1, ref ErrorMessage);

                            if (bResult)
                            {
                                sQry = "Delete From tblPost_PromoterImage Where Post_PromoterImageId = " + Convert.ToString(dtReport.Rows[rCounter]["Post_PromoterImageId"]);
                                BeanHelper.DBHelper.ExecuteNonQuery(sQry, Conn, DBProvider);
                            }
                        }
                        catch
                        {

                        }
                    }
                }

            }
            catch
            {

            }
        }

        /// <summary>
        /// Opens a fresh connection on every call and runs uspPostImageGet for one PostId. The
        /// result is the first column of the first row cast with as. No row, a DBNull or a
        /// non-binary value gives null, and any exception, including a failed connection, also
        /// gives null, which ConvertBinaryToFile then reports as a failure.
        /// </summary>
        private byte[] GetImageFromDB(string Conn, long PostId)
        {
            try
            {
                using (SqlConnection myConnection = new SqlConnection())
                {
                    myConnection.ConnectionString = Conn;

                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("uspPostImageGet", myConnection);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    // The id goes to the procedure as a 32-bit int parameter even though the
                    // method takes a long.
                    myCommand.Parameters.Add("PostId", SqlDbType.Int).Value = PostId;
                    byte[] imageFromDB = myCommand.ExecuteScalar() as byte[];
                    myConnection.Close();

                    return imageFromDB;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Promoter twin of GetImageFromDB: it runs uspPost_PromoterImageGet with Post_PromoterId
        /// and turns no result or any error into null.
        /// </summary>
        private byte[] GetImageFromDB_Promoter(string Conn, long Post_PromoterId)
        {
            try
            {
                using (SqlConnection myConnection = new SqlConnection())
                {
                    myConnection.ConnectionString = Conn;

                    myConnection.Open();
                    SqlCommand myCommand = new SqlCommand("uspPost_PromoterImageGet", myConnection);
                    myCommand.CommandType = CommandType.StoredProcedure;
                    myCommand.Parameters.Add("Post_PromoterId", SqlDbType.Int).Value = Post_PromoterId;
                    byte[] imageFromDB = myCommand.ExecuteScalar() as byte[];
                    myConnection.Close();

                    return imageFromDB;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Creates or overwrites filePath with the given bytes and returns true. A null array
        /// returns false with sError set to "Pic1", and an I/O exception returns false with its
        /// message. An empty array still produces a zero-length file and returns true.
        /// </summary>
        protected bool ConvertBinaryToFile(string filePath, byte[] Pic, ref string sError)
        {
            try
            {
                if (Pic == null)
                {
                    sError = "Pic1";
                    return false;
                }

                // FileShare.ReadWrite lets other processes open the file while it is being
                // written.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    bw.Write(Pic);
                    bw.Flush();
                    fs.Flush();
                }
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Scales image to newWidth while keeping its aspect ratio, and falls back to fitting
        /// maxHeight when the height would exceed it. For 1600x1200 with newWidth 800 and maxHeight
        /// 500, the height would be 600, so the result is 666x500 after integer division. With
        /// onlyResizeIfWider set, a 400x300 image stays 400x300. Without it, smaller images are
        /// enlarged. The caller owns and must dispose the returned bitmap.
        /// </summary>
        private System.Drawing.Image ResizeImage(System.Drawing.Image image, int newWidth, int maxHeight, bool onlyResizeIfWider)
        {
            if (onlyResizeIfWider && image.Width <= newWidth) newWidth = image.Width;

            // Integer arithmetic truncates: the multiplication runs before the division, so
            // precision is lost only at the final step.
            var newHeight = image.Height * newWidth / image.Width;
            if (newHeight > maxHeight)
            {
                // Resize with height instead  
                newWidth = image.Width * maxHeight / image.Height;
                newHeight = maxHeight;
            }

            var res = new System.Drawing.Bitmap(newWidth, newHeight);

            using (var graphic = System.Drawing.Graphics.FromImage(res))
            {
                graphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                graphic.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                graphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                graphic.DrawImage(image, 0, 0, newWidth, newHeight);
            }

            return res;
        }

        private void SavePNG(string path, System.Drawing.Image img)
        {
            var qualityParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            var pngCodec = GetEncoderInfo("image/png");
            var encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            img.Save(path, pngCodec, encoderParams);
        }

        /// <summary>
        /// Draws sDateTime in bold 12pt red Arial 10 pixels in from the top-left corner, then saves
        /// as PNG. The text is painted onto the caller's own image, not a copy, and the cast throws
        /// if img is not a Bitmap.
        /// </summary>
        private void SavePNG(string path, System.Drawing.Image img, string sDateTime)
        {
            var qualityParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            var pngCodec = GetEncoderInfo("image/png");
            var encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;

            /* Point where your overlay data will start - top left corner of the image */
            System.Drawing.PointF pointF = new System.Drawing.PointF(10, 10);

            System.Drawing.Bitmap bitmap = (System.Drawing.Bitmap)img;
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                using (System.Drawing.Font arialFont = new System.Drawing.Font("Arial", 12, System.Drawing.FontStyle.Bold))
                {
                    graphics.DrawString(sDateTime, arialFont, System.Drawing.Brushes.Red, pointF);
                }
            }

            bitmap.Save(path, pngCodec, encoderParams);
            
        }

        /// <summary>
        /// Returns the first installed encoder whose MIME type matches exactly, or null when none
        /// does.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            return System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().FirstOrDefault(t => t.MimeType == mimeType);
        }

        /// <summary>
        /// Saves with whatever codec the caller supplies, always requesting quality 100.
        /// </summary>
        private void Save(string path, System.Drawing.Image img, System.Drawing.Imaging.ImageCodecInfo imageCodecInfo)
        {
            var qualityParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
            var encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
            encoderParams.Param[0] = qualityParam;
            img.Save(path, imageCodecInfo, encoderParams);
        }

        /// <summary>
        /// Reads unsent order statuses through the MySql.Data.MySqlClient provider and queues one
        /// SMS per status row to the order's main number. A copy also goes to the second number
        /// when one exists, and the status is marked sent once both queue calls succeed. Orders
        /// lacking the Field_ID 12 meta row are excluded by the inner join, while the Field_ID 16
        /// number is optional through the left join.
        /// </summary>
        private void SMSSync_MYSql()
        {
            string connString = "Server=localhost;Database=dorlenixdb;UID=dorlenixu;Password=YOUR_PASSWORD;";
            string sProvider = "MySql.Data.MySqlClient";

            // The query yields one row per unsent status, so an order with three unsent statuses
            // produces three messages.
            string sQry = "Select Ord.Order_ID, Ord.Order_Name, Ord.Order_Number, OrdD.Order_Status_ID, OrdD.Order_Status, OrdD.Order_Location, OrdM.MobileNo, OrdMC.MobileNo As CMobileNo\r\n                            From wp_ewd_otp_orders Ord\r\n\t                            Inner Join wp_ewd_otp_order_statuses OrdD On Ord.Order_ID = OrdD.Order_ID\r\n\t                            Inner Join (Select Order_ID, Meta_Value As MobileNo From wp_ewd_otp_fields_meta Where Field_ID = 12) OrdM On Ord.Order_ID = OrdM.Order_ID\r\n                                Left Outer Join (Select Order_ID, Meta_Value As MobileNo From wp_ewd_otp_fields_meta Where Field_ID = 16) OrdMC On Ord.Order_ID = OrdMC.Order_ID\r\n                            Where OrdD.IsSent = 0";

            if (!string.IsNullOrEmpty(connString))
            {
                DataTable dtData = BeanHelper.DBHelper.FillTable(sProvider, connString, sQry);
                if (dtData != null && dtData.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtData.Rows)
                    {
                        // The text repeats the order number, status and location of this status
                        // row, and Convert.ToString turns a null location into an empty string.
                        string sSMSText = "Dear Customer, found your CG No. : " + Convert.ToString(dr["Order_Number"]) +
                                            " details here.\r\n" +
                                            "Status : " + Convert.ToString(dr["Order_Status"]) + " \t\r\n" +
                                            "Location : " + Convert.ToString(dr["Order_Location"]) + "\r\n" +
                                            "Thanks for business with us.\r\n" +
                                            "DorleNix";

                        string sMobileNo = string.Empty;
                        bool blnSaved = true;

                        try
                        {
                            sMobileNo = Convert.ToString(dr["MobileNo"]);
                            // The main number is queued without an emptiness check. SaveSMS throws
                            // when the insert is not saved, which clears blnSaved.
                            SaveSMS(10, sSMSText, sMobileNo);
                        }
                        catch
                        {
                            blnSaved = false;
                        }

                        // If the main number was queued but this call fails, the status stays
                        // unsent, and the next pass queues the main number a second time.
                        try
                        {
                            // A missing second number arrives from the left join as DBNull, and
                            // Convert.ToString turns it into an empty string, so it is skipped.
                            sMobileNo = Convert.ToString(dr["CMobileNo"]);
                            if (!string.IsNullOrEmpty(sMobileNo))
                                SaveSMS(10, sSMSText, sMobileNo);
                        }
                        catch
                        {
                            blnSaved = false;
                        }

                        // The status stays unsent when an SMS could not be saved, so the next pass
                        // queues it again.
                        if (blnSaved)
                        {
                            // Only this Order_Status_ID is marked, so other unsent statuses of the
                            // same order are still sent on later passes.
                            sQry = "Update wp_ewd_otp_order_statuses Set IsSent = 1 Where Order_Status_ID = " + Convert.ToString(dr["Order_Status_ID"]);
                            BeanHelper.DBHelper.ExecuteNonQuery(sQry, connString, sProvider);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Queues one approved SMS by inserting a scheduler row, then a mobile-number row and a
        /// schedule-date row linked to it through Scope_Identity, all in one batch on the QuickSMS
        /// database. Single quotes are doubled so that text like Don't is stored as written. It
        /// throws when the helper reports a negative result, which lets SMSSync_MYSql keep the
        /// status unsent.
        /// </summary>
        private void SaveSMS(int CompanyId, string Message, string MobileNo)
        {
            string sSafeMessage = (Message ?? string.Empty).Replace("'", "''");
            string sSafeMobileNo = (MobileNo ?? string.Empty).Replace("'", "''");
            // ProfileName is Profile_ followed by the server date in style 104 with its dots
            // removed and the time in style 108 with its colons removed, giving ddmmyyyy_hhmiss.
            // ScheduleDate keeps the first 11 characters of style 113 (dd mon yyyy) with spaces
            // turned into dashes, plus the first 5 characters of style 108 (hh:mi). It is also
            // used as CreatedOn.
            string sQry = "Declare @SMSSchedulerId As BigInt = 0\r\nDeclare @ProfileName As nVarchar(Max) = ''\r\nDeclare @ScheduleDate As nVarchar(Max) = ''\r\n\r\nSet @SMSSchedulerId = 0\r\nSet @ProfileName = 'Profile_' + Replace(Convert(Varchar(11), GetDate(), 104), '.', '') + '_' + Replace(Convert(Varchar(8), GetDate(), 108), ':', '')\r\nSet @ScheduleDate = Replace(Convert(Varchar(11), GetDate(), 113), ' ', '-') + ' ' + Convert(Varchar(5), GetDate(), 108)\r\n\r\nInsert Into SMSScheduler (ProfileName, SMSMessage, SMSType, SchedulerStartDate, RecurrenceRule, RecurrenceProperty, CreatedOn, DeletedOn, CompanyId, IsApproved, SecondDiff)\r\nValues (@ProfileName, '" + sSafeMessage + "', 0, @ScheduleDate, '', '', @ScheduleDate, Null, " + CompanyId + ", 1, 0)\r\n\r\nSet @SMSSchedulerId = Scope_Identity()\r\n\r\nInsert Into SMSScheduler_ClientMobile (SMSSchedulerId, ClientMobileNo, ClientId)\r\nValues (@SMSSchedulerId, '" + sSafeMobileNo + "', 0)\r\n\r\nInsert Into SMSScheduler_ScheduleDate (SMSSchedulerId, ScheduleDate)\r\nValues (@SMSSchedulerId, @ScheduleDate)";
            if (BeanHelper.DBHelper.ExecuteNonQuery(sQry, ApplicationHelper.DatabaseHelper.QuickSMSConnectionString, ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider) < 0)
                throw new InvalidOperationException("The SMS to " + MobileNo + " was not saved.");
        }

        /// <summary>
        /// For each SMSSettings account, decrypts the password, asks CheckCreditBalance with the
        /// API_Credit value from the first SMSAPI row (empty if there is none) and stores the
        /// reported balance in TotalSMS. Two replies are accepted: text containing
        /// &lt;credit&gt;...&lt;/credit&gt; with no error message, or a bare number. Anything else
        /// leaves TotalSMS unchanged.
        /// </summary>
        private void UpdateSMSCredit()
        {
            string sAPICredit = string.Empty;
            DataTable dtAPI = BeanHelper.DBHelper.FillTable("Select API_Credit From SMSAPI");
            if (dtAPI != null && dtAPI.Rows.Count > 0)
            {
                sAPICredit = Convert.ToString(dtAPI.Rows[0]["API_Credit"]);
            }

            string sUserName = string.Empty;
            string sUserPassword = string.Empty;
            string sZibraErrorMsg = string.Empty;

            DataTable dtSMSSettings = BeanHelper.DBHelper.FillTable("Select ID, UserName, UserPassword From SMSSettings");
            if (dtSMSSettings != null && dtSMSSettings.Rows.Count > 0)
            {
                foreach (DataRow dr in dtSMSSettings.Rows)
                {
                    // The error text is cleared for each account so one account's failure does not
                    // block the next.
                    sZibraErrorMsg = string.Empty;
                    sUserName = Convert.ToString(dr["UserName"]);
                    sUserPassword = QuickSMS.BusinessAccess.GlobalFunctions.Decrypt(Convert.ToString(dr["UserPassword"]));

                    string sBalance = ApplicationHelper.CommonHelper.CheckCreditBalance(sAPICredit, sUserName, sUserPassword, ref sZibraErrorMsg);
                    
                    // When an error message is present, the tagged branch is skipped even if the
                    // tags exist. The else branch then fails to parse the whole reply, so no
                    // update happens.
                    if (sBalance.IndexOf("<credit>") >= 0 && sBalance.IndexOf("</credit>") >= 0 && string.IsNullOrEmpty(sZibraErrorMsg))
                    {
                        int iStart = sBalance.IndexOf("<credit>");
                        int iEnd = sBalance.IndexOf("</credit>");
                        // The value starts right after the 8-character opening tag. For
                        // "<credit>250</credit>", iStart is 0 and iEnd is 11, so the length is 11
                        // - 0 - 8 = 3 and the result is "250".
                        string sCredit = sBalance.Substring(iStart + 8, iEnd - iStart - 8);
                        decimal dcmCredit = 0;
                        // The text is written into the update only after it parses as a decimal.
                        if (decimal.TryParse(sCredit, out dcmCredit))
                        {
                            BeanHelper.DBHelper.ExecuteNonQuery("Update SMSSettings Set TotalSMS = " + sCredit + " Where ID = " + Convert.ToString(dr["ID"]));
                        }
                    }
                    else
                    {
                        decimal dcmCreditBalance = 0;
                        if (decimal.TryParse(sBalance, out dcmCreditBalance))
                        {
                            BeanHelper.DBHelper.ExecuteNonQuery("Update SMSSettings Set TotalSMS = " + sBalance + " Where ID = " + Convert.ToString(dr["ID"]));
                        }
                    }
                }
            }
        }
    }
}
