/*
 * Runs one pass of report mailing against the database named by
 * DatabaseHelper.QuickSMSConnectionString. The pass first empties the folder that holds HTML
 * attachments. It then sends per-agency attendance mails and per-agency absent mails for every due
 * day row. Last, it works through the EmailStatus queue, building an agency-wise, promoter-wise or
 * detail report, plus an optional summary, for each queued request. Every report is an HTML table
 * built from stored-procedure results and passed to SendMail with the form's SMTP fields. Progress
 * lives in the database: tblEmail_Sent, tblEmail_Absent, IsSent, IsAbsentSent and Status decide
 * what the next pass picks up.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Net.Mail;
using Microsoft.Win32.TaskScheduler;
using QuickSMS.BusinessAccess;
using ApplicationHelper;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using DBHelper = QuickSMS.BusinessAccess.BeanHelper.DBHelper;

namespace QuickSMSSync
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Takes no arguments and returns nothing; its results are mails sent, thumbnail and
        /// attachment files written to disk, and flags and record rows written back to the
        /// database. The three sections run in a fixed order within one call, and each section
        /// reads its pending rows fresh from the database. A day row or request that a section
        /// finishes is therefore not selected again by that section on a later call. Work that is
        /// not finished stays pending in the database and is simply retried the next time this
        /// method runs.
        /// </summary>
        private void EmailSync_TalbeZo_Khichdi()
        {
            // Everything below sits in this outer try. Many steps have their own empty catch and
            // carry on past a failure. Other failures reach the handler at the end and abandon the
            // rest of the pass, with nothing rolled back. These include a FillTable call outside
            // those inner blocks or an ExecuteNonQuery in a no-data branch. Database writes
            // already made stay in place, so the next pass resumes from whatever the flags and
            // record tables then say.
            try
            {
                #region File Dump Delete

                // Clearing the attachment folder comes first, so HTML files written by the
                // previous pass are removed before new ones are created later in this pass. The
                // empty catch keeps a failure here from stopping the reports. Because the loop is
                // inside the try, the first file that cannot be deleted ends the loop, and the
                // files after it are left in place until a later pass.
                try
                {
                    // This is the same folder that the Level 3 detail report and the summary
                    // report write their attachment files into, so a change to this path has to be
                    // matched in both of those places as well.
                    string DumpPath = "C:\\HostingSpaces\\brightmark\\mfs.brightmark.example\\wwwroot\\WebService_Khichdi\\HTML";
                    if (Directory.Exists(DumpPath))
                    {
                        // Directory.GetFiles without a search option lists only files directly in
                        // this folder, so subfolders and anything inside them are never touched by
                        // the delete loop.
                        foreach (var v_File in Directory.GetFiles(DumpPath))
                        {
                            System.IO.File.Delete(v_File);
                        }
                    }
                }
                catch { }

                #endregion

                #region Email for Reports
                // Read once and shared by every query and update in the pass. Only the EmailStatus
                // section tests it for emptiness before querying; the attendance and absent
                // sections pass it straight to DBHelper.
                string sDBConnection = DatabaseHelper.QuickSMSConnectionString;
                // Provider name handed to every DBHelper call together with the connection string.
                // FillTable takes the provider first and the connection second, while
                // ExecuteNonQuery takes the SQL text, then the connection, then the provider, so
                // argument order differs between the two helpers and is easy to swap by mistake.
                string sProvider = "System.Data.SqlClient";
                string sSQL = string.Empty;
                // One table variable is reused. It first holds the due attendance day rows and is
                // later reassigned to the due absent day rows, so nothing from the attendance
                // section is carried into the absent section through it.
                DataTable oDatatable;

                // Both helpers run before any report query, with the same connection string and
                // provider as the rest of the pass. They are inside the outer try, so an exception
                // from either one ends the pass before any mail is sent or any flag is written.
                DumpImagestoHarddisk(sDBConnection, sProvider);
                DumpImagestoHarddisk_Promoter(sDBConnection, sProvider);

                //Email to Agencies : After Sync....
                sSQL = "Select * From tblEmail_EveryDay_Khichdi Where ForDate <= GetDate() And IsSent = 0";
                // Selects day rows whose ForDate has been reached by the database server's clock
                // and whose attendance mailing is not yet complete. GetDate() is evaluated on the
                // server, so the server's time, not this machine's, decides when a day becomes
                // due.
                oDatatable = DBHelper.FillTable(sProvider, sDBConnection, sSQL);
                if (oDatatable != null && oDatatable.Rows.Count > 0)
                {
                    // Each due day row is handled on its own. Its EveryDayId keys every
                    // tblEmail_Sent lookup, insert and IsSent update for that day, and its ForDate
                    // is passed to the attendance procedure and shown in each agency's subject
                    // line.
                    for (int iCount_Everyday = 0; iCount_Everyday < oDatatable.Rows.Count; iCount_Everyday++)
                    {
                        #region Attendance Email

                        // Lists agencies that still need this day's attendance mail: those with no
                        // EndDate, other than AgencyId 6, and with no tblEmail_Sent row for this
                        // EveryDayId. The left join with the IS NULL test keeps only agencies
                        // missing from tblEmail_Sent. An agency therefore drops out as soon as a
                        // row is inserted for it, whether a mail went or its report was empty.
                        string sSQL_EveryDay_Agency = @"Select AM.AgencyId, AM.AgencyName, AM.AgencyEmailId
                                                From tblAgency AM
	                                                Left Outer Join (Select * From tblEmail_Sent Where EveryDayId = " + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]) + @") SM On AM.AgencyId = SM.AgencyId
                                                Where AM.AgencyId <> 6 And AM.EndDate Is Null And SM.AgencyId Is Null";

                        // Read fresh for every day row. Inserts made while processing an earlier
                        // day belong to a different EveryDayId, so they do not change this list.
                        DataTable oDatatable_EveryDay_Agency = DBHelper.FillTable(sProvider, sDBConnection, sSQL_EveryDay_Agency);
                        // When no agency is pending for this day, nothing is sent or written, and
                        // the day's IsSent flag is left exactly as it was.
                        if (oDatatable_EveryDay_Agency != null && oDatatable_EveryDay_Agency.Rows.Count>0)
                        {
                            // Failure flag for this day only, reset to false for each day row.
                            // Example: agencies A, B and C, where B's send fails. IsSent is
                            // written as 1 after A, 0 after B, and 0 again after C.
                            bool blnAgencyFailed = false;
                            for (int iCount_EveryDay_Agency = 0; iCount_EveryDay_Agency < oDatatable_EveryDay_Agency.Rows.Count; iCount_EveryDay_Agency++)
                            {
                                // An empty body marks a procedure result with no rows. The test
                                // after the table is built uses this to choose between sending a
                                // mail and only recording the agency as done for this day.
                                string sEMailBody_EveryDay_Agency = string.Empty;
                                // Serial number printed in the first column of each data row; it
                                // restarts at 1 for every agency's mail.
                                int iCount_Atten_Agency = 0;

                                // Builds the procedure call as text. The agency id goes in as an
                                // integer and the day as dd-MMM-yyyy inside quotes.
                                // Convert.ToInt32 makes sure the id is numeric. The month
                                // abbreviation comes from this machine's current culture, so the
                                // server must be able to parse the text that culture produces.
                                string sSQL_Attendance_Agency = "Exec [uspPostInfo_Attendance_Khichdi] @AgencyId = " + Convert.ToInt32(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyId"]) + ", @ForDate = '" + Convert.ToDateTime(oDatatable.Rows[iCount_Everyday]["ForDate"]).ToString("dd-MMM-yyyy") + "'";
                                DataTable oDatatable_Attendance_Agency = DBHelper.FillTable(sProvider, sDBConnection, sSQL_Attendance_Agency);
                                // A null or empty result leaves the body empty, which leads to the
                                // no-data branch further down instead of a mail that would contain
                                // only the heading row.
                                if (oDatatable_Attendance_Agency != null && oDatatable_Attendance_Agency.Rows.Count > 0)
                                {
                                    // The DOCTYPE and the font element open the body. The font
                                    // element gives 10-point Calibri to the text that follows,
                                    // including the table.
                                    sEMailBody_EveryDay_Agency = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    sEMailBody_EveryDay_Agency += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    sEMailBody_EveryDay_Agency += "<BR><BR><BR>";
                                    // Cells get one-pixel black borders on a white background with
                                    // no spacing or padding. The absent mail and the Level 2,
                                    // Level 3 and summary tables repeat this style; only the Level
                                    // 1 report differs.
                                    sEMailBody_EveryDay_Agency += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    // The heading row has 17 cells. Each data row below appends
                                    // exactly 17 in the same order: the counter, thirteen
                                    // procedure columns and three photo cells. Adding or removing
                                    // a column needs matching changes in both places, or the
                                    // headings shift against the values beneath them.
                                    sEMailBody_EveryDay_Agency += "<tr>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "SR#";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Agency";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Supervisor";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "City";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Promoter";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Store";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Store Code";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Store Address";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "In Time";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "MidDay";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Out Time";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Duration";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    // The Sales(LTR) heading is filled from the procedure's
                                    // StockValue column, and MTD(LTR) is filled from MTD. Both
                                    // values are printed exactly as returned, with no conversion
                                    // or rounding done here.
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Sales(LTR)";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "MTD(LTR)";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    // The three photo headings match the in-time, mid-day and
                                    // out-time thumbnail cells, which are appended in that order
                                    // after the thirteen text cells of each row.
                                    sEMailBody_EveryDay_Agency += "Photo 1";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Photo 2";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Photo 3";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";

                                    sEMailBody_EveryDay_Agency += "</tr>";

                                    // Rows are written in the order the procedure returns them; no
                                    // sorting, filtering or grouping happens in this loop.
                                    foreach (DataRow oDataRow in oDatatable_Attendance_Agency.Rows)
                                    {
                                        iCount_Atten_Agency = iCount_Atten_Agency + 1;

                                        sEMailBody_EveryDay_Agency += "<tr>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += iCount_Atten_Agency.ToString();
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        // Every value goes through Convert.ToString, so a database
                                        // NULL prints as an empty cell instead of throwing. The
                                        // same applies to every text cell in this method.
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["AgencyName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["SupervisorName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["CityName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["PromoterName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["StoreName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["StoreCode"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["StoreAddress"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        // InTime, MidDay and OutTime are printed through
                                        // Convert.ToString. A DateTime column would appear in this
                                        // machine's default culture format, while a text column
                                        // appears exactly as the procedure formatted it.
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["InTime"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["MidDay"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["OutTime"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        // The Duration heading is filled from TimeDiffDisp. Any
                                        // difference between in and out times is worked out by the
                                        // procedure; nothing is computed here.
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["TimeDiffDisp"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["StockValue"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["MTD"]);
                                        sEMailBody_EveryDay_Agency += "</td>";

                                        #region Image Extraction
                                        // Each slot starts empty. A row without a photo, or one
                                        // whose thumbnail step fails, still gets an img cell with
                                        // an empty src, which keeps every row at 17 cells.
                                        string sInTimeThumbnail = string.Empty;
                                        string sMidTimeThumbnail = string.Empty;
                                        string sOutTimeThumbnail = string.Empty;
                                        // Scratch path shared by the three photo slots. Each slot
                                        // assigns it before use, so no value carries over from one
                                        // slot to the next or from one row to the next.
                                        string sThumbnailPath;

                                        // Each photo slot has its own try. A missing or unreadable
                                        // photo file blanks only that cell, and the rest of the
                                        // row and the remaining rows are still written.
                                        try
                                        {
                                            // Testing through Convert.ToString means both a NULL
                                            // and an empty string count as no photo for this slot,
                                            // and the slot stays empty.
                                            if (!string.IsNullOrEmpty(Convert.ToString(oDataRow["InTime_PostPhoto"])))
                                            {
                                                sInTimeThumbnail = Convert.ToString(oDataRow["InTime_PostPhoto"]);
                                                // Maps the stored web address of the photo to its
                                                // file on this server by swapping the web prefix for
                                                // the local PostPics folder. String.Replace is
                                                // case-sensitive. A value without that exact prefix
                                                // passes through unchanged, and Image.FromFile then
                                                // fails on it unless a thumbnail with the same file
                                                // name already exists.
                                                sInTimeThumbnail = sInTimeThumbnail.Replace("http://mfs.brightmark.example/webservice/PostPics", @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\PostPics");

                                                // Thumbnails are keyed only by the photo's file
                                                // name, taken from the last segment of the mapped
                                                // path. Photos that share a file name share one
                                                // thumbnail, and whichever is created first is the
                                                // one kept.
                                                sThumbnailPath = @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\" + Path.GetFileName(sInTimeThumbnail);

                                                // An existing thumbnail is reused without any date
                                                // check. Each photo is therefore resized only the
                                                // first time a report needs it, and deleting the
                                                // Thumbnail folder makes the next pass rebuild every
                                                // thumbnail it meets.
                                                if (!File.Exists(sThumbnailPath))
                                                {
                                                    // The thumbnail fits within 150x150. The boolean
                                                    // argument is passed the same way at every call
                                                    // site.
                                                    // The row's InTime text is passed with the
                                                    // thumbnail. Each photo slot passes the time that
                                                    // belongs to it.
                                                    using (Image img = Image.FromFile(sInTimeThumbnail))
                                                    using (Image imgNew = ResizeImage(img, 150, 150, true))
                                                        SavePNG(sThumbnailPath, imgNew, Convert.ToString(oDataRow["InTime"]));
                                                }

                                                // Turns the local thumbnail path into the address
                                                // used by the img tag by swapping the Thumbnail
                                                // folder prefix for its web prefix. Only the file
                                                // name follows that prefix, so no backslashes remain
                                                // in the result.
                                                sThumbnailPath = sThumbnailPath.Replace(@"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\", @"http://mfs.brightmark.example/webservice_khichdi/Thumbnail/");
                                                // On any failure before this line, the catch
                                                // empties the variable, so the cell gets an empty src.
                                                sInTimeThumbnail = sThumbnailPath;
                                            }
                                        }
                                        catch { sInTimeThumbnail = string.Empty; }

                                        // The mid-day slot repeats the in-time steps, reading
                                        // MidDay_PostPhoto and writing the row's MidDay text onto
                                        // a newly created thumbnail.
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(Convert.ToString(oDataRow["MidDay_PostPhoto"])))
                                            {
                                                sMidTimeThumbnail = Convert.ToString(oDataRow["MidDay_PostPhoto"]);
                                                sMidTimeThumbnail = sMidTimeThumbnail.Replace("http://mfs.brightmark.example/webservice/PostPics", @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\PostPics");

                                                sThumbnailPath = @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\" + Path.GetFileName(sMidTimeThumbnail);

                                                if (!File.Exists(sThumbnailPath))
                                                {
                                                    using (Image img = Image.FromFile(sMidTimeThumbnail))
                                                    using (Image imgNew = ResizeImage(img, 150, 150, true))
                                                        SavePNG(sThumbnailPath, imgNew, Convert.ToString(oDataRow["MidDay"]));
                                                }

                                                sThumbnailPath = sThumbnailPath.Replace(@"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\", @"http://mfs.brightmark.example/webservice_khichdi/Thumbnail/");
                                                sMidTimeThumbnail = sThumbnailPath;
                                            }
                                        }
                                        catch { sMidTimeThumbnail = string.Empty; }

                                        // The out-time slot repeats the same steps with
                                        // OutTime_PostPhoto and the row's OutTime text.
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(Convert.ToString(oDataRow["OutTime_PostPhoto"])))
                                            {
                                                sOutTimeThumbnail = Convert.ToString(oDataRow["OutTime_PostPhoto"]);
                                                sOutTimeThumbnail = sOutTimeThumbnail.Replace("http://mfs.brightmark.example/webservice/PostPics", @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\PostPics");

                                                sThumbnailPath = @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\" + Path.GetFileName(sOutTimeThumbnail);

                                                if (!File.Exists(sThumbnailPath))
                                                {
                                                    using (Image img = Image.FromFile(sOutTimeThumbnail))
                                                    using (Image imgNew = ResizeImage(img, 150, 150, true))
                                                        SavePNG(sThumbnailPath, imgNew, Convert.ToString(oDataRow["OutTime"]));
                                                }

                                                sThumbnailPath = sThumbnailPath.Replace(@"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\", @"http://mfs.brightmark.example/webservice_khichdi/Thumbnail/");
                                                sOutTimeThumbnail = sThumbnailPath;
                                            }
                                        }
                                        catch { sOutTimeThumbnail = string.Empty; }
                                        #endregion

                                        // Each image is displayed at a fixed 150 by 150 pixels,
                                        // the same bound passed to ResizeImage when the thumbnail
                                        // file was made.
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += "<img src='" + sInTimeThumbnail + "' width='150px' height='150px' alt=''>";
                                        sEMailBody_EveryDay_Agency += "</td>";

                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += "<img src='" + sMidTimeThumbnail + "' width='150px' height='150px' alt=''>";
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += "<img src='" + sOutTimeThumbnail + "' width='150px' height='150px' alt=''>";
                                        sEMailBody_EveryDay_Agency += "</td>";

                                        sEMailBody_EveryDay_Agency += "</tr>";
                                    }

                                    // The table is closed only in the branch that opened it. An
                                    // empty result never opens a table and leaves the body as an
                                    // empty string.
                                    sEMailBody_EveryDay_Agency += "</Table>";
                                }

                                // A non-empty body means the procedure returned rows for this
                                // agency and day, so a mail is attempted. Otherwise the else
                                // branch records the agency as done without sending anything.
                                if (!String.IsNullOrEmpty(sEMailBody_EveryDay_Agency))
                                {
                                    try
                                    {
                                        // SendMail reports details back through this ref string;
                                        // nothing reads it after the call, so the outcome is
                                        // judged only by the returned bool.
                                        string sMessage_EveryDay_Agency = string.Empty;

                                        // The recipient comes from the agency's own row, so each
                                        // agency receives only its own report. A NULL address
                                        // becomes an empty string before it reaches SendMail.
                                        string sToAddress_EveryDay_Agency = Convert.ToString(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyEmailId"]);

                                        // Fixed semicolon-separated list of eight copy recipients.
                                        // The absent section uses an identical list, so a change
                                        // to one should be repeated in the other to keep both
                                        // mails going to the same copies.
                                        string sCCEmails_EveryDay_Agency = "report.cc1@brightmark.example;report.cc2@brightmark.example;report.cc3@brightmark.example;report.cc4@brightmark.example;report.cc5@brightmark.example;report.cc6@brightmark.example;report.cc7@brightmark.example;report.cc8@brightmark.example";
                                        // The subject holds the agency name and the report day in
                                        // dd-MMM-yyyy form. Several due days can be mailed in one
                                        // pass, and this lets recipients tell them apart.
                                        string sSubject_EveryDay_Agency = "Brightmark Promo - Khichdi - MFS - Attendance Report - " + Convert.ToString(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyName"]) + " - " + Convert.ToDateTime(oDatatable.Rows[iCount_Everyday]["ForDate"]).ToString("dd-MMM-yyyy");

                                        // The attendance mail carries no file; the empty string
                                        // fills the attachment argument. The SMTP server, port,
                                        // credentials and SSL switch are the same form fields used
                                        // by every SendMail call in this method.
                                        if (SendMail(sToAddress_EveryDay_Agency, sCCEmails_EveryDay_Agency,
                                                    sSubject_EveryDay_Agency, sEMailBody_EveryDay_Agency,
                                                    sSMTPServer_IxvoTix, iSMTPPort_IxvoTix,
                                                    sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix,
                                                    string.Empty,
                                                    ref sMessage_EveryDay_Agency))
                                        {
                                            // IsSent is set to 1 on a success unless an earlier
                                            // agency of this day failed in this pass. An agency
                                            // that failed keeps coming back only while this day
                                            // row is still selected with IsSent = 0.
                                            sSQL = "Update tblEmail_EveryDay_Khichdi Set IsSent = " + (blnAgencyFailed ? 0 : 1) + " Where EveryDayId = " + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]);
                                            // The day flag is written before the agency is
                                            // recorded in tblEmail_Sent. If either statement
                                            // throws after a successful send, the catch just below
                                            // swallows it and the loop moves on to the next
                                            // agency.
                                            DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);

                                            // This row removes the agency from the agency query's
                                            // pending list for this day. Without it, the agency
                                            // would be mailed the same report again on every pass.
                                            sSQL = "Insert Into tblEmail_Sent (EveryDayId, AgencyId) Values (" + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]) + ", " + Convert.ToInt32(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyId"]) + ")";
                                            DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                        }
                                        else
                                        {
                                            // On failure, no tblEmail_Sent row is added, so the
                                            // agency stays pending. The day is also forced back to
                                            // IsSent = 0, so the day row is selected again on the
                                            // next pass.
                                            sSQL = "Update tblEmail_EveryDay_Khichdi Set IsSent = 0 Where EveryDayId = " + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]);
                                            DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                            // The flag is declared inside the day loop. It stays
                                            // set for the remaining agencies of this day and
                                            // clears when the next day row begins.
                                            blnAgencyFailed = true;
                                        }
                                    }
                                    catch { }
                                }
                                else
                                {
                                    // An agency with no attendance rows is recorded as done
                                    // without a mail, so it is not queried again for this day.
                                    // This statement is outside any inner try, so an exception
                                    // here reaches the outer catch and ends the whole pass.
                                    sSQL = "Insert Into tblEmail_Sent (EveryDayId, AgencyId) Values (" + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]) + ", " + Convert.ToInt32(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyId"]) + ")";
                                    DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                }
                            }
                        }
                        #endregion
                    }
                }

                //Email to Agencies : After Attendance Shut Down....
                sSQL = "Select * From tblEmail_EveryDay_Khichdi Where ForDate <= GetDate() And IsAbsentSent = 0";
                // The absent section repeats the attendance flow with its own flag, IsAbsentSent,
                // and its own record table, tblEmail_Absent. A day can therefore be finished for
                // attendance and still pending for absences, or the other way round.
                oDatatable = DBHelper.FillTable(sProvider, sDBConnection, sSQL);
                if (oDatatable != null && oDatatable.Rows.Count > 0)
                {
                    for (int iCount_Everyday = 0; iCount_Everyday < oDatatable.Rows.Count; iCount_Everyday++)
                    {
                        #region Absent Email

                        // Same agency filter as the attendance section, checked against
                        // tblEmail_Absent instead. An agency that already got its attendance mail
                        // for this day can still be pending here.
                        string sSQL_EveryDay_Agency = @"Select AM.AgencyId, AM.AgencyName, AM.AgencyEmailId
                                                From tblAgency AM
	                                                Left Outer Join (Select * From tblEmail_Absent Where EveryDayId = " + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]) + @") SM On AM.AgencyId = SM.AgencyId
                                                Where AM.AgencyId <> 6 And AM.EndDate Is Null And SM.AgencyId Is Null";

                        DataTable oDatatable_EveryDay_Agency = DBHelper.FillTable(sProvider, sDBConnection, sSQL_EveryDay_Agency);
                        if (oDatatable_EveryDay_Agency != null && oDatatable_EveryDay_Agency.Rows.Count > 0)
                        {
                            // Separate failure flag for the absent mails, starting false for each
                            // day row whatever happened in the attendance section.
                            bool blnAgencyFailed = false;
                            for (int iCount_EveryDay_Agency = 0; iCount_EveryDay_Agency < oDatatable_EveryDay_Agency.Rows.Count; iCount_EveryDay_Agency++)
                            {
                                string sEMailBody_EveryDay_Agency = string.Empty;
                                int iCount_Atten_Agency = 0;

                                // Calls the absent procedure with the same agency id and
                                // dd-MMM-yyyy day arguments as the attendance call.
                                string sSQL_Attendance_Agency = "Exec [uspPostInfo_Absent_Khichdi] @AgencyId = " + Convert.ToInt32(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyId"]) + ", @ForDate = '" + Convert.ToDateTime(oDatatable.Rows[iCount_Everyday]["ForDate"]).ToString("dd-MMM-yyyy") + "'";
                                DataTable oDatatable_Attendance_Agency = DBHelper.FillTable(sProvider, sDBConnection, sSQL_Attendance_Agency);
                                if (oDatatable_Attendance_Agency != null && oDatatable_Attendance_Agency.Rows.Count > 0)
                                {
                                    sEMailBody_EveryDay_Agency = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    sEMailBody_EveryDay_Agency += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    sEMailBody_EveryDay_Agency += "<BR><BR><BR>";
                                    sEMailBody_EveryDay_Agency += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    sEMailBody_EveryDay_Agency += "<tr>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "SR#";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Agency";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Supervisor";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "City";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Promoter";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Store";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Store Code";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    sEMailBody_EveryDay_Agency += "Store Address";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    sEMailBody_EveryDay_Agency += "<td>";
                                    sEMailBody_EveryDay_Agency += "<B>";
                                    // The absent table has nine columns: the counter, seven
                                    // procedure columns and a Status cell. There are no time,
                                    // sales or photo columns.
                                    sEMailBody_EveryDay_Agency += "Status";
                                    sEMailBody_EveryDay_Agency += "</B>";
                                    sEMailBody_EveryDay_Agency += "</td>";
                                    
                                    sEMailBody_EveryDay_Agency += "</tr>";

                                    // Every row the procedure returns is listed. Which promoters
                                    // count as absent is decided entirely by the procedure; this
                                    // loop only formats them.
                                    foreach (DataRow oDataRow in oDatatable_Attendance_Agency.Rows)
                                    {
                                        iCount_Atten_Agency = iCount_Atten_Agency + 1;

                                        sEMailBody_EveryDay_Agency += "<tr>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += iCount_Atten_Agency.ToString();
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["AgencyName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["SupervisorName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["CityName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["PromoterName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["StoreName"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["StoreCode"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        sEMailBody_EveryDay_Agency += Convert.ToString(oDataRow["StoreAddress"]);
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "<td>";
                                        // Status is the fixed text Absent on every row; it is not
                                        // read from the result.
                                        sEMailBody_EveryDay_Agency += "Absent";
                                        sEMailBody_EveryDay_Agency += "</td>";
                                        sEMailBody_EveryDay_Agency += "</tr>";
                                    }

                                    sEMailBody_EveryDay_Agency += "</Table>";
                                }

                                // As in the attendance section, an empty result sends no mail, and
                                // the else branch records the agency in tblEmail_Absent.
                                if (!String.IsNullOrEmpty(sEMailBody_EveryDay_Agency))
                                {
                                    try
                                    {
                                        string sMessage_EveryDay_Agency = string.Empty;

                                        string sToAddress_EveryDay_Agency = Convert.ToString(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyEmailId"]);

                                        string sCCEmails_EveryDay_Agency = "report.cc1@brightmark.example;report.cc2@brightmark.example;report.cc3@brightmark.example;report.cc4@brightmark.example;report.cc5@brightmark.example;report.cc6@brightmark.example;report.cc7@brightmark.example;report.cc8@brightmark.example";
                                        // Same subject pattern as the attendance mail, with Absent
                                        // Report in place of Attendance Report, so the two mails
                                        // for a day can be told apart.
                                        string sSubject_EveryDay_Agency = "Brightmark Promo - Khichdi - MFS - Absent Report - " + Convert.ToString(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyName"]) + " - " + Convert.ToDateTime(oDatatable.Rows[iCount_Everyday]["ForDate"]).ToString("dd-MMM-yyyy");

                                        if (SendMail(sToAddress_EveryDay_Agency, sCCEmails_EveryDay_Agency,
                                                    sSubject_EveryDay_Agency, sEMailBody_EveryDay_Agency,
                                                    sSMTPServer_IxvoTix, iSMTPPort_IxvoTix,
                                                    sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix,
                                                    string.Empty,
                                                    ref sMessage_EveryDay_Agency))
                                        {
                                            // IsAbsentSent works like IsSent in the attendance
                                            // section. The flag is raised on a success unless an
                                            // earlier agency failed, while tblEmail_Absent decides
                                            // which agencies are still pending.
                                            sSQL = "Update tblEmail_EveryDay_Khichdi Set IsAbsentSent = " + (blnAgencyFailed ? 0 : 1) + " Where EveryDayId = " + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]);
                                            DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);

                                            sSQL = "Insert Into tblEmail_Absent (EveryDayId, AgencyId) Values (" + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]) + ", " + Convert.ToInt32(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyId"]) + ")";
                                            DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                        }
                                        else
                                        {
                                            // A failed send leaves the agency without a
                                            // tblEmail_Absent row and resets IsAbsentSent to 0, so
                                            // this day and this agency are both retried on the
                                            // next pass.
                                            sSQL = "Update tblEmail_EveryDay_Khichdi Set IsAbsentSent = 0 Where EveryDayId = " + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]);
                                            DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                            blnAgencyFailed = true;
                                        }
                                    }
                                    catch { }
                                }
                                else
                                {
                                    // Records an agency with no absent rows as done for this day.
                                    // Like its attendance counterpart, it sits outside any inner
                                    // try.
                                    sSQL = "Insert Into tblEmail_Absent (EveryDayId, AgencyId) Values (" + Convert.ToInt32(oDatatable.Rows[iCount_Everyday]["EveryDayId"]) + ", " + Convert.ToInt32(oDatatable_EveryDay_Agency.Rows[iCount_EveryDay_Agency]["AgencyId"]) + ")";
                                    DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                }
                            }
                        }
                        #endregion
                    }
                }

                // Loads every queued request with Status = 0 together with its recipient lists.
                // With the inner join, a request whose EmailDataId has no EmailData row is never
                // picked up. A NULL Level counts as 3 and chooses the report type. PostTypeName is
                // the matching subject label and is NULL for a Level outside 1 to 3. A NULL
                // AttchType or IsSummary counts as 0.
                sSQL = @"Select Email.EmailStatusId, Email.EmailDataId, Email.From_Date, Email.To_Date, Email.PostType, Email.State, Email.City, Email.AgencyId, Email.SupervisorId, Email.PromoterId, 
	                        Email.ProductId, Email.Status, Email.CreatedOn, Email.EndDate, Email.Description, EmailGrp.ToEmails, EmailGrp.CCEmails, 
                            Case Isnull(Email.Level, 3)
                                When 1 Then 'Khichdi Sampling - Agency Wise' 
                                When 2 Then 'Khichdi Sampling - Promoter Wise' 
                                When 3 Then 'Khichdi Sampling - Promoter Wise Detail' 
                            End As PostTypeName, 
                            Isnull(Email.AttchType, 0) As AttchType, Isnull(Email.IsSummary, 0) As IsSummary, Isnull(Email.Level, 3) As Level
                        From EmailStatus Email 
	                        Inner Join EmailData EmailGrp On Email.EmailDataId = EmailGrp.EmailDataId
                        Where Email.Status = 0";
                // Only this section tests the connection string before querying; an empty string
                // skips the whole queue for this pass.
                if (!String.IsNullOrEmpty(sDBConnection))
                {
                    // Requests are handled in the order returned, and Status is written back per
                    // request, so a failure on one request does not hold back the others.
                    DataTable oDatatable_Email = DBHelper.FillTable(sProvider, sDBConnection, sSQL);
                    if (oDatatable_Email != null && oDatatable_Email.Rows.Count > 0)
                    {
                        foreach (DataRow drEmail in oDatatable_Email.Rows)
                        {
                            // True once this request counts as finished, either because its report
                            // procedure returned nothing or because the main mail was sent. The
                            // summary step reads it to decide whether to set Status to 1 or keep
                            // it at 0.
                            bool blnMainSent = false;
                            // PromoterId of the previous detail row, starting at 0 for each
                            // request. The Level 3 tables use it to insert a spacer row whenever
                            // the promoter changes.
                            int iCount_Atten = 0;
                            string sEMailBody_Campaign = string.Empty;
                            string sEMailBody_Campaign_Promoter = string.Empty;
                            // Path of the attachment file written for a Level 3 request with
                            // AttchType 1. It stays empty for every other request.
                            string sHTMLAttachment = string.Empty;

                            #region Post Email

                            // Any exception while building the report, such as a column the
                            // procedure did not return, lands in the catch after the Level
                            // branches. That catch empties both bodies, so no mail is sent and
                            // Status keeps its value.
                            try
                            {
                                // Level 1 is the agency-wise report. A Level outside 1 to 3
                                // matches no branch, so nothing is built or sent and the request
                                // stays queued.
                                if (Convert.ToInt32(drEmail["Level"]) == 1)
                                {
                                    string sMessageErr = string.Empty;
                                    // Every filter from the request is passed as a quoted string
                                    // with single quotes doubled, so a value such as a'b reaches
                                    // the server as 'a''b'. Dates go through Convert.ToString of
                                    // the stored value, so their text follows this machine's
                                    // culture and the server must parse it.
                                    string strSQL1 = @"Exec [uspPostInfo_KhichdiSummary] 
                                                            @PromoterId = '" + Convert.ToString(drEmail["PromoterId"]).Replace("'", "''") + @"', 
                                                            @CityId = '" + Convert.ToString(drEmail["City"]).Replace("'", "''") + @"', 
                                                            @StateId = '" + Convert.ToString(drEmail["State"]).Replace("'", "''") + @"', 
                                                            @AgencyId = '" + Convert.ToString(drEmail["AgencyId"]).Replace("'", "''") + @"', 
                                                            @SupervisorId = '" + Convert.ToString(drEmail["SupervisorId"]).Replace("'", "''") + @"', 
                                                            @ProductId = '" + Convert.ToString(drEmail["ProductId"]).Replace("'", "''") + @"', 
                                                            @FromDate = '" + Convert.ToString(drEmail["From_Date"]).Replace("'", "''") + @"', 
                                                            @ToDate = '" + Convert.ToString(drEmail["To_Date"]).Replace("'", "''") + @"'";

                                    // This FillTable overload reports error text through
                                    // sMessageErr, which is not read afterwards.
                                    DataTable oDatatable_Data1 = DBHelper.FillTable(sProvider, sDBConnection, strSQL1, ref sMessageErr);
                                    if (oDatatable_Data1 != null && oDatatable_Data1.Rows.Count > 0)
                                    {
                                        // The Level 1 body uses a different font stack and
                                        // five-pixel cell spacing, unlike the 10-point Calibri
                                        // used by the other reports.
                                        sEMailBody_Campaign = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                        sEMailBody_Campaign += "<font style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif;'>";
                                        sEMailBody_Campaign += "<BR><BR><BR>";
                                        // Only the first result row's Criteria text is used, and
                                        // it is placed above the table. Any different Criteria on
                                        // later rows is ignored.
                                        sEMailBody_Campaign += Convert.ToString(oDatatable_Data1.Rows[0]["Criteria"]);
                                        sEMailBody_Campaign += "<BR><BR><BR>";
                                        // The request's Description is inserted between the
                                        // criteria and the table exactly as stored, so any markup
                                        // it holds becomes part of the mail.
                                        sEMailBody_Campaign += Convert.ToString(drEmail["Description"]);
                                        sEMailBody_Campaign += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='5' cellPadding='0' style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif; background:white;'>";
                                        // Nine headings, matched one for one by the nine cells
                                        // written for each row below.
                                        sEMailBody_Campaign += "<tr>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "SR#";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Agency";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Total Days";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Total Promoter";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Total Man Days";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Man Days Working";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Sales Qty. (Pcs)";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Avg. Sales Qty. (Pcs)";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Sample Qty. (Pcs)";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";

                                        sEMailBody_Campaign += "</tr>";

                                        foreach (DataRow drCamp in oDatatable_Data1.Rows)
                                        {
                                            sEMailBody_Campaign += "<tr>";
                                            sEMailBody_Campaign += "<td>";
                                            // SR# comes from the procedure's SrNo column here,
                                            // while the daily mails count rows in code.
                                            sEMailBody_Campaign += Convert.ToString(drCamp["SrNo"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["AgencyName"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["TotalDays"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["TotalPromoter"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["TotalManDays"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["ManDaysWorking"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            // Sales Qty. (Pcs) is filled from StockValue and
                                            // printed as returned.
                                            sEMailBody_Campaign += Convert.ToString(drCamp["StockValue"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["AvgSalesQty"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["SampleQty"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "</tr>";
                                        }
                                        sEMailBody_Campaign += "</Table>";
                                    }
                                    else
                                    {
                                        // An empty result counts as done: Status becomes 1 and
                                        // blnMainSent is set, so an empty report is never retried
                                        // and the summary step treats the main report as sent.
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToInt32(drEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                        blnMainSent = true;
                                    }
                                }
                                else if (Convert.ToInt32(drEmail["Level"]) == 2)
                                {
                                    string sMessageErr = string.Empty;
                                    // Level 2 calls the promoter-wise procedure with the same
                                    // eight filters, quoted and escaped the same way as Level 1.
                                    string strSQL1 = @"Exec [uspPostInfo_KhichdiSummary_Promoter] 
                                                            @PromoterId = '" + Convert.ToString(drEmail["PromoterId"]).Replace("'", "''") + @"', 
                                                            @CityId = '" + Convert.ToString(drEmail["City"]).Replace("'", "''") + @"', 
                                                            @StateId = '" + Convert.ToString(drEmail["State"]).Replace("'", "''") + @"', 
                                                            @AgencyId = '" + Convert.ToString(drEmail["AgencyId"]).Replace("'", "''") + @"', 
                                                            @SupervisorId = '" + Convert.ToString(drEmail["SupervisorId"]).Replace("'", "''") + @"', 
                                                            @ProductId = '" + Convert.ToString(drEmail["ProductId"]).Replace("'", "''") + @"', 
                                                            @FromDate = '" + Convert.ToString(drEmail["From_Date"]).Replace("'", "''") + @"', 
                                                            @ToDate = '" + Convert.ToString(drEmail["To_Date"]).Replace("'", "''") + @"'";

                                    DataTable oDatatable_Data1 = DBHelper.FillTable(sProvider, sDBConnection, strSQL1, ref sMessageErr);
                                    if (oDatatable_Data1 != null && oDatatable_Data1.Rows.Count > 0)
                                    {
                                        sEMailBody_Campaign = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                        sEMailBody_Campaign += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                        sEMailBody_Campaign += "<BR><BR><BR>";
                                        sEMailBody_Campaign += Convert.ToString(oDatatable_Data1.Rows[0]["Criteria"]);
                                        sEMailBody_Campaign += "<BR><BR><BR>";
                                        sEMailBody_Campaign += Convert.ToString(drEmail["Description"]);
                                        sEMailBody_Campaign += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                        // Ten headings; each row below writes ten cells in the
                                        // same order.
                                        sEMailBody_Campaign += "<tr>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "SR#";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Promoter";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Agency";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Supervisor";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "City Name";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Total Man Days";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Man Days Working";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Sales Qty. (Pcs)";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Avg. Sales Qty. (Pcs)";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";
                                        sEMailBody_Campaign += "<td>";
                                        sEMailBody_Campaign += "<B>";
                                        sEMailBody_Campaign += "Sample Qty. (Pcs)";
                                        sEMailBody_Campaign += "</B>";
                                        sEMailBody_Campaign += "</td>";

                                        sEMailBody_Campaign += "</tr>";

                                        foreach (DataRow drCamp in oDatatable_Data1.Rows)
                                        {
                                            sEMailBody_Campaign += "<tr>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["SrNo"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["PromoterName"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["AgencyName"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["SupervisorName"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            // This report reads a column named City Name, with a
                                            // space, where the other reports read CityName. If the
                                            // result lacks that exact name, the lookup throws, and
                                            // the catch after the Level branches discards the
                                            // whole body.
                                            sEMailBody_Campaign += Convert.ToString(drCamp["City Name"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["TotalManDays"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["ManDaysWorking"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["StockValue"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["AvgSalesQty"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += Convert.ToString(drCamp["SampleQty"]);
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "</tr>";
                                        }
                                        sEMailBody_Campaign += "</Table>";
                                    }
                                    else
                                    {
                                        // Same empty-result handling as Level 1: Status 1 and
                                        // blnMainSent set, with no mail.
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToInt32(drEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                        blnMainSent = true;
                                    }
                                }
                                else if (Convert.ToInt32(drEmail["Level"]) == 3)
                                {
                                    string sMessageErr = string.Empty;
                                    // Level 3 is the detail report, one row per post with its
                                    // photo, using the same eight filters.
                                    string strSQL1 = @"Exec [uspPostInfo_AllPost_Khichdi] 
                                                    @PromoterId = '" + Convert.ToString(drEmail["PromoterId"]).Replace("'", "''") + @"', 
                                                    @CityId = '" + Convert.ToString(drEmail["City"]).Replace("'", "''") + @"', 
                                                    @StateId = '" + Convert.ToString(drEmail["State"]).Replace("'", "''") + @"', 
                                                    @AgencyId = '" + Convert.ToString(drEmail["AgencyId"]).Replace("'", "''") + @"', 
                                                    @SupervisorId = '" + Convert.ToString(drEmail["SupervisorId"]).Replace("'", "''") + @"', 
                                                    @ProductId = '" + Convert.ToString(drEmail["ProductId"]).Replace("'", "''") + @"', 
                                                    @FromDate = '" + Convert.ToString(drEmail["From_Date"]).Replace("'", "''") + @"', 
                                                    @ToDate = '" + Convert.ToString(drEmail["To_Date"]).Replace("'", "''") + @"'";

                                    DataTable oDatatable_Data1 = DBHelper.FillTable(sProvider, sDBConnection, strSQL1, ref sMessageErr);
                                    if (oDatatable_Data1 != null && oDatatable_Data1.Rows.Count > 0)
                                    {
                                        // AttchType 1 splits the output. The mail body gets only
                                        // the criteria and the description, while the full table
                                        // goes into an HTML file sent as an attachment. Any other
                                        // value puts the table directly in the body.
                                        if (Convert.ToInt32(drEmail["AttchType"]) == 1)
                                        {
                                            sEMailBody_Campaign = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sEMailBody_Campaign += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            sEMailBody_Campaign += "<BR><BR><BR>";
                                            sEMailBody_Campaign += Convert.ToString(oDatatable_Data1.Rows[0]["Criteria"]);
                                            sEMailBody_Campaign += "<BR><BR><BR>";
                                            sEMailBody_Campaign += Convert.ToString(drEmail["Description"]);
                                            // The attachment body is a separate document with its
                                            // own DOCTYPE and font, so the file displays on its
                                            // own without the mail text around it.
                                            sEMailBody_Campaign_Promoter = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sEMailBody_Campaign_Promoter += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            sEMailBody_Campaign_Promoter += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            // Fourteen headings, and fourteen cells per row below,
                                            // the last being the Photo cell.
                                            sEMailBody_Campaign_Promoter += "<tr>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "SR#";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Date";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Agency";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Supervisor";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "City";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Promoter";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Store";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Store Code";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Store Address";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Product Name";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Post Time";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Sales(Kgs)";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Sample Qty(Nos)";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "<td>";
                                            sEMailBody_Campaign_Promoter += "<B>";
                                            sEMailBody_Campaign_Promoter += "Photo";
                                            sEMailBody_Campaign_Promoter += "</B>";
                                            sEMailBody_Campaign_Promoter += "</td>";
                                            sEMailBody_Campaign_Promoter += "</tr>";

                                            // Rows are grouped visually by promoter, in the order
                                            // the procedure returns them.
                                            foreach (DataRow drCamp in oDatatable_Data1.Rows)
                                            {
                                                // A spacer row is added whenever PromoterId differs
                                                // from the previous row's, except before the first
                                                // row, where iCount_Atten is still 0. Example:
                                                // PromoterIds 4, 4, 7, 4 give spacers before the 7
                                                // and before the last 4, since only adjacent rows
                                                // are compared.
                                                if (iCount_Atten != Convert.ToInt32(drCamp["PromoterId"]))
                                                {
                                                    if (iCount_Atten != 0)
                                                    {
                                                        // The spacer row holds a non-breaking space without
                                                        // a cell and shows as a visible gap between promoter
                                                        // groups.
                                                        sEMailBody_Campaign_Promoter += "<tr>&nbsp;</tr>";
                                                    }

                                                    iCount_Atten = Convert.ToInt32(drCamp["PromoterId"]);
                                                }

                                                sEMailBody_Campaign_Promoter += "<tr>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["SrNo"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["ForDate"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["AgencyName"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["SupervisorName"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["CityName"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["PromoterName"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["StoreName"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["StoreCode"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["StoreAddress"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["ProductName"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["PostTime"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["StockValue"]);
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "<td>";
                                                sEMailBody_Campaign_Promoter += Convert.ToString(drCamp["SampleQty"]);
                                                sEMailBody_Campaign_Promoter += "</td>";

                                                // sThumbnailPath_AllPost holds the local photo path,
                                                // and tThumbnailPath_AllPost holds the thumbnail
                                                // path, later rewritten to its web address. Only the
                                                // second ends up in the img tag.
                                                string sThumbnailPath_AllPost = string.Empty;
                                                string tThumbnailPath_AllPost = string.Empty;

                                                try
                                                {
                                                    // Same photo-to-thumbnail steps as the daily
                                                    // attendance mail, using PostPhoto and writing the
                                                    // row's PostTime text onto a new thumbnail.
                                                    if (!string.IsNullOrEmpty(Convert.ToString(drCamp["PostPhoto"])))
                                                    {
                                                        sThumbnailPath_AllPost = Convert.ToString(drCamp["PostPhoto"]);
                                                        sThumbnailPath_AllPost = sThumbnailPath_AllPost.Replace("http://mfs.brightmark.example/webservice/PostPics", @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\PostPics");

                                                        tThumbnailPath_AllPost = @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\" + Path.GetFileName(sThumbnailPath_AllPost);

                                                        if (!File.Exists(tThumbnailPath_AllPost))
                                                        {
                                                            using (Image img = Image.FromFile(sThumbnailPath_AllPost))
                                                            using (Image imgNew = ResizeImage(img, 150, 150, true))
                                                                SavePNG(tThumbnailPath_AllPost, imgNew, Convert.ToString(drCamp["PostTime"]));
                                                        }

                                                        tThumbnailPath_AllPost = tThumbnailPath_AllPost.Replace(@"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\", @"http://mfs.brightmark.example/webservice_khichdi/Thumbnail/");
                                                    }
                                                }
                                                catch { tThumbnailPath_AllPost = string.Empty; }

                                                sEMailBody_Campaign_Promoter += "<td>";
                                                // A failed or missing photo still writes an img cell
                                                // with an empty src, keeping the row at fourteen
                                                // cells.
                                                sEMailBody_Campaign_Promoter += "<img src='" + tThumbnailPath_AllPost + "' width='150px' height='150px' alt=''>";
                                                sEMailBody_Campaign_Promoter += "</td>";
                                                sEMailBody_Campaign_Promoter += "</tr>";
                                            }
                                            // Closing the table completes the attachment text
                                            // before it is written to disk.
                                            sEMailBody_Campaign_Promoter += "</Table>";

                                            try
                                            {
                                                // The file is named with this machine's local date
                                                // and time down to the second, in ddMMyyyy_HHmmss
                                                // form. It goes into the folder emptied at the start
                                                // of the next pass. Example: 21:05:07 gives a name
                                                // ending in _210507.html.
                                                sHTMLAttachment = @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\HTML\BrightmarkMFS_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".html";
                                                // FileMode.Create replaces any file of the same
                                                // name. The nested using blocks flush and close the
                                                // writer and the stream before SendMail attaches the
                                                // file later.
                                                using (FileStream stream = new FileStream(sHTMLAttachment, FileMode.Create))
                                                {
                                                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                                                    {
                                                        // A StreamWriter given Encoding.UTF8 writes the
                                                        // UTF-8 byte-order mark before the HTML text.
                                                        writer.WriteLine(sEMailBody_Campaign_Promoter);
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                        else
                                        {
                                            // The in-body variant builds the same fourteen columns
                                            // directly into the mail body, after the criteria and
                                            // the description.
                                            sEMailBody_Campaign = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sEMailBody_Campaign += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            sEMailBody_Campaign += "<BR><BR><BR>";
                                            sEMailBody_Campaign += Convert.ToString(oDatatable_Data1.Rows[0]["Criteria"]);
                                            sEMailBody_Campaign += "<BR><BR><BR>";
                                            sEMailBody_Campaign += Convert.ToString(drEmail["Description"]);
                                            sEMailBody_Campaign += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            sEMailBody_Campaign += "<tr>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "SR#";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Date";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Agency";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Supervisor";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "City";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Promoter";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Store";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Store Code";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Store Address";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Product Name";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Post Time";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Sales(LTR)";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Sample Qty(NOS)";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "<td>";
                                            sEMailBody_Campaign += "<B>";
                                            sEMailBody_Campaign += "Photo";
                                            sEMailBody_Campaign += "</B>";
                                            sEMailBody_Campaign += "</td>";
                                            sEMailBody_Campaign += "</tr>";

                                            // Grouping and spacer rows work exactly as in the
                                            // attachment variant, driven by the same iCount_Atten
                                            // value.
                                            foreach (DataRow drCamp in oDatatable_Data1.Rows)
                                            {
                                                if (iCount_Atten != Convert.ToInt32(drCamp["PromoterId"]))
                                                {
                                                    if (iCount_Atten != 0)
                                                    {
                                                        sEMailBody_Campaign += "<tr>&nbsp;</tr>";
                                                    }

                                                    iCount_Atten = Convert.ToInt32(drCamp["PromoterId"]);
                                                }

                                                sEMailBody_Campaign += "<tr>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["SrNo"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["ForDate"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["AgencyName"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["SupervisorName"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["CityName"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["PromoterName"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["StoreName"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["StoreCode"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["StoreAddress"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["ProductName"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["PostTime"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["StockValue"]);
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += Convert.ToString(drCamp["SampleQty"]);
                                                sEMailBody_Campaign += "</td>";

                                                // Both paths are reset on every row, so a previous
                                                // row's thumbnail is never reused when this row has
                                                // no photo.
                                                string sThumbnailPath_AllPost = string.Empty;
                                                string tThumbnailPath_AllPost = string.Empty;

                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(drCamp["PostPhoto"])))
                                                    {
                                                        sThumbnailPath_AllPost = Convert.ToString(drCamp["PostPhoto"]);
                                                        sThumbnailPath_AllPost = sThumbnailPath_AllPost.Replace("http://mfs.brightmark.example/webservice/PostPics", @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\PostPics");

                                                        tThumbnailPath_AllPost = @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\" + Path.GetFileName(sThumbnailPath_AllPost);

                                                        if (!File.Exists(tThumbnailPath_AllPost))
                                                        {
                                                            using (Image img = Image.FromFile(sThumbnailPath_AllPost))
                                                            using (Image imgNew = ResizeImage(img, 150, 150, true))
                                                                SavePNG(tThumbnailPath_AllPost, imgNew, Convert.ToString(drCamp["PostTime"]));
                                                        }

                                                        // Rewritten to the web address only after the
                                                        // thumbnail exists or was just saved. A failure
                                                        // above skips this step, and the catch blanks the
                                                        // path.
                                                        tThumbnailPath_AllPost = tThumbnailPath_AllPost.Replace(@"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\Thumbnail\", @"http://mfs.brightmark.example/webservice_khichdi/Thumbnail/");
                                                    }
                                                }
                                                catch { tThumbnailPath_AllPost = string.Empty; }

                                                sEMailBody_Campaign += "<td>";
                                                sEMailBody_Campaign += "<img src='" + tThumbnailPath_AllPost + "' width='150px' height='150px' alt=''>";
                                                sEMailBody_Campaign += "</td>";
                                                sEMailBody_Campaign += "</tr>";
                                            }
                                            sEMailBody_Campaign += "</Table>";
                                        }
                                    }
                                    else
                                    {
                                        // Same empty-result handling as the other levels.
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToInt32(drEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                        blnMainSent = true;
                                    }
                                }
                            }
                            catch { sEMailBody_Campaign = string.Empty; sEMailBody_Campaign_Promoter = string.Empty; }

                            // A mail is attempted when either body has content. For the attachment
                            // variant, the main body holds the criteria and the description, so
                            // the test passes whenever the procedure returned rows.
                            if (!String.IsNullOrEmpty(sEMailBody_Campaign) || !String.IsNullOrEmpty(sEMailBody_Campaign_Promoter))
                            {
                                try
                                {
                                    string sMessage = string.Empty;

                                    // The timestamp starts from UTC, so the subject does not
                                    // depend on this machine's time zone setting.
                                    DateTime dtmNow = DateTime.UtcNow;
                                    // Adds 330 minutes, five and a half hours, to UTC. Example:
                                    // 10:00 UTC gives 15:30, and 20:00 UTC gives 01:30 of the
                                    // following day, so the date part can move forward as well.
                                    dtmNow = dtmNow.AddMinutes(330);
                                    // HH gives a 24-hour clock, and the month abbreviation follows
                                    // the current culture.
                                    string sCurDateTime = dtmNow.ToString("dd-MMM-yyyy HH:mm");

                                    bool blnStatus = false; //SendMail
                                    // Only AttchType 1 passes the attachment path. For Level 1 and
                                    // Level 2 requests, sHTMLAttachment is still empty at this
                                    // point, so they behave like the other branch.
                                    if (Convert.ToInt32(drEmail["AttchType"]) == 1)
                                    {
                                        // Subject of the main report: a fixed prefix, the
                                        // PostTypeName label from the queue query, and the
                                        // timestamp above.
                                        blnStatus = SendMail(Convert.ToString(drEmail["ToEmails"]), Convert.ToString(drEmail["CCEmails"]),
                                                    "Brightmark Promo - MFS - " + Convert.ToString(drEmail["PostTypeName"]) + " - " + sCurDateTime, sEMailBody_Campaign,
                                                    sSMTPServer_IxvoTix, iSMTPPort_IxvoTix,
                                                    sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix,
                                                    sHTMLAttachment,
                                                    ref sMessage);
                                    }
                                    else
                                    {
                                        blnStatus = SendMail(Convert.ToString(drEmail["ToEmails"]), Convert.ToString(drEmail["CCEmails"]),
                                                    "Brightmark Promo - MFS - " + Convert.ToString(drEmail["PostTypeName"]) + " - " + sCurDateTime, sEMailBody_Campaign,
                                                    sSMTPServer_IxvoTix, iSMTPPort_IxvoTix,
                                                    sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix,
                                                    string.Empty,
                                                    ref sMessage);
                                    }

                                    // Status 1 closes the request, and 0 keeps it queued for the
                                    // next pass. An exception inside this try is swallowed,
                                    // leaving Status and blnMainSent unchanged.
                                    if (blnStatus)
                                    {
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToInt32(drEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                        blnMainSent = true;
                                    }
                                    else
                                    {
                                        // Writes back the value the request already had, since
                                        // only Status = 0 rows were selected.
                                        sSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToInt32(drEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                    }
                                }
                                catch { }
                            }
                            #endregion

                            #region Post Summary Email
                            // The summary runs for every queued row with IsSummary = 1, whether or
                            // not the main report was sent; Status follows the main report.
                            if (Convert.ToInt32(drEmail["IsSummary"]) == 1)
                            {
                                // The summary has its own bodies and its own attachment path.
                                // Nothing from the main report carries over except blnMainSent.
                                string sEMailBody_Summary = string.Empty;
                                string sEMailBody_Summary_Promoter = string.Empty;
                                string sHTMLAttachment_Summary = string.Empty;

                                try
                                {
                                    // Calls the summary procedure with the same eight filters as
                                    // the main report, escaped the same way.
                                    string strSQL1 = @"Exec [uspPostInfo_AllPost_Summary_Khichdi] 
                                                            @PromoterId = '" + Convert.ToString(drEmail["PromoterId"]).Replace("'", "''") + @"', 
                                                            @CityId = '" + Convert.ToString(drEmail["City"]).Replace("'", "''") + @"', 
                                                            @StateId = '" + Convert.ToString(drEmail["State"]).Replace("'", "''") + @"', 
                                                            @AgencyId = '" + Convert.ToString(drEmail["AgencyId"]).Replace("'", "''") + @"', 
                                                            @SupervisorId = '" + Convert.ToString(drEmail["SupervisorId"]).Replace("'", "''") + @"', 
                                                            @ProductId = '" + Convert.ToString(drEmail["ProductId"]).Replace("'", "''") + @"', 
                                                            @FromDate = '" + Convert.ToString(drEmail["From_Date"]).Replace("'", "''") + @"', 
                                                            @ToDate = '" + Convert.ToString(drEmail["To_Date"]).Replace("'", "''") + @"'";

                                    string sMessageErr_Summary = string.Empty;
                                    // As in the main report, only the first row's Criteria text
                                    // heads the body.
                                    DataTable oDatatable_Data_Summary = DBHelper.FillTable(sProvider, sDBConnection, strSQL1, ref sMessageErr_Summary);
                                    if (oDatatable_Data_Summary != null && oDatatable_Data_Summary.Rows.Count > 0)
                                    {
                                        // AttchType splits the summary the same way it splits the
                                        // Level 3 report: with 1 the table goes to a separate
                                        // file, otherwise into the body. For the summary, this
                                        // split applies at every Level.
                                        if (Convert.ToInt32(drEmail["AttchType"]) == 1)
                                        {
                                            sEMailBody_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sEMailBody_Summary += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            sEMailBody_Summary += "<BR><BR><BR>";
                                            sEMailBody_Summary += Convert.ToString(oDatatable_Data_Summary.Rows[0]["Criteria"]);
                                            sEMailBody_Summary += "<BR><BR><BR>";
                                            sEMailBody_Summary += Convert.ToString(drEmail["Description"]);
                                            sEMailBody_Summary_Promoter = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sEMailBody_Summary_Promoter += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            // Twelve headings, and twelve cells per row, in both
                                            // summary variants.
                                            sEMailBody_Summary_Promoter += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            sEMailBody_Summary_Promoter += "<tr>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "SR#";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Promoter Name";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "City Name";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Store Code";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Store Name";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Store Address";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Agency Name";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Supervisor Name";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Agency Person Name";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Stock Value";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "Total Days";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "<td>";
                                            sEMailBody_Summary_Promoter += "<B>";
                                            sEMailBody_Summary_Promoter += "MTD";
                                            sEMailBody_Summary_Promoter += "</B>";
                                            sEMailBody_Summary_Promoter += "</td>";
                                            sEMailBody_Summary_Promoter += "</tr>";

                                            // Rows carry their own SrNo and appear in procedure
                                            // order; the summary has no promoter grouping or
                                            // photos.
                                            foreach (DataRow drCampaign in oDatatable_Data_Summary.Rows)
                                            {
                                                sEMailBody_Summary_Promoter += "<tr>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["SrNo"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["PromoterName"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["CityName"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["StoreCode"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["StoreName"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["StoreAddress"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["AgencyName"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["SupervisorName"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["AgencyPersonName"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["StockValue"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["TotalDays"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "<td>";
                                                sEMailBody_Summary_Promoter += Convert.ToString(drCampaign["MTD"]);
                                                sEMailBody_Summary_Promoter += "</td>";
                                                sEMailBody_Summary_Promoter += "</tr>";
                                            }
                                            sEMailBody_Summary_Promoter += "</Table>";

                                            try
                                            {
                                                // The _Summary suffix keeps this file apart from a
                                                // detail attachment written in the same second of
                                                // the same pass.
                                                sHTMLAttachment_Summary = @"C:\HostingSpaces\brightmark\mfs.brightmark.example\wwwroot\WebService_Khichdi\HTML\BrightmarkMFS_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + "_Summary.html";
                                                // As with the detail file, FileMode.Create replaces
                                                // a same-named file, and the using blocks close it
                                                // before it is attached.
                                                using (FileStream stream = new FileStream(sHTMLAttachment_Summary, FileMode.Create))
                                                {
                                                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                                                    {
                                                        writer.WriteLine(sEMailBody_Summary_Promoter);
                                                    }
                                                }
                                            }
                                            catch { }
                                        }
                                        else
                                        {
                                            // The in-body summary uses the same twelve columns as
                                            // the attachment file.
                                            sEMailBody_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sEMailBody_Summary += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            sEMailBody_Summary += "<BR><BR><BR>";
                                            sEMailBody_Summary += Convert.ToString(oDatatable_Data_Summary.Rows[0]["Criteria"]);
                                            sEMailBody_Summary += "<BR><BR><BR>";
                                            sEMailBody_Summary += Convert.ToString(drEmail["Description"]);
                                            sEMailBody_Summary += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            sEMailBody_Summary += "<tr>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "SR#";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Promoter Name";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "City Name";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Store Code";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Store Name";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Store Address";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Agency Name";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Supervisor Name";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Agency Person Name";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Stock Value";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "Total Days";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "<td>";
                                            sEMailBody_Summary += "<B>";
                                            sEMailBody_Summary += "MTD";
                                            sEMailBody_Summary += "</B>";
                                            sEMailBody_Summary += "</td>";
                                            sEMailBody_Summary += "</tr>";

                                            foreach (DataRow drCampaign in oDatatable_Data_Summary.Rows)
                                            {
                                                sEMailBody_Summary += "<tr>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["SrNo"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["PromoterName"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["CityName"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["StoreCode"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["StoreName"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["StoreAddress"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["AgencyName"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["SupervisorName"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["AgencyPersonName"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["StockValue"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["TotalDays"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "<td>";
                                                sEMailBody_Summary += Convert.ToString(drCampaign["MTD"]);
                                                sEMailBody_Summary += "</td>";
                                                sEMailBody_Summary += "</tr>";
                                            }
                                            sEMailBody_Summary += "</Table>";
                                        }
                                    }
                                    else if (blnMainSent)
                                    {
                                        // With no summary data, the row is marked done here when
                                        // the main report went.
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToInt32(drEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                    }
                                }
                                catch { sEMailBody_Summary = string.Empty; sEMailBody_Summary_Promoter = string.Empty; }

                                // Sent when either summary body has content. A request whose
                                // summary procedure returned nothing never reaches SendMail here.
                                if (!String.IsNullOrEmpty(sEMailBody_Summary) || !String.IsNullOrEmpty(sEMailBody_Summary_Promoter))
                                {
                                    try
                                    {
                                        string sMessage_Summary = string.Empty;

                                        DateTime dtmNow_Summary = DateTime.UtcNow;
                                        // Same UTC plus 330 minutes rule as the main subject. It
                                        // is read from the clock again, so the two subjects can
                                        // show different minutes.
                                        dtmNow_Summary = dtmNow_Summary.AddMinutes(330);
                                        string sCurDateTime_Summary = dtmNow_Summary.ToString("dd-MMM-yyyy HH:mm");

                                        bool blnStatus_Summary = false;
                                        // The attachment path is passed only for AttchType 1. It
                                        // was set, at any Level, when the summary file path was
                                        // assigned.
                                        if (Convert.ToInt32(drEmail["AttchType"]) == 1)
                                        {
                                            // The summary subject differs from the main one, so
                                            // recipients can tell the two mails apart.
                                            blnStatus_Summary = SendMail(Convert.ToString(drEmail["ToEmails"]), Convert.ToString(drEmail["CCEmails"]),
                                                        "Brightmark Promo - Khichdi - MFS - Status Report - Summary - " + Convert.ToString(drEmail["PostTypeName"]) + " - " + sCurDateTime_Summary, sEMailBody_Summary,
                                                        sSMTPServer_IxvoTix, iSMTPPort_IxvoTix,
                                                        sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix,
                                                        sHTMLAttachment_Summary,
                                                        ref sMessage_Summary);
                                        }
                                        else
                                        {
                                            blnStatus_Summary = SendMail(Convert.ToString(drEmail["ToEmails"]), Convert.ToString(drEmail["CCEmails"]),
                                                        "Brightmark Promo - Khichdi - MFS - Status Report - Summary - " + Convert.ToString(drEmail["PostTypeName"]) + " - " + sCurDateTime_Summary, sEMailBody_Summary,
                                                        sSMTPServer_IxvoTix, iSMTPPort_IxvoTix,
                                                        sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix,
                                                        string.Empty,
                                                        ref sMessage_Summary);
                                        }

                                        if (blnStatus_Summary && blnMainSent)
                                        {
                                            // The summary result neither closes a row whose main
                                            // report failed nor reopens one whose main report went.
                                            sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToInt32(drEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                        }
                                        else if (!blnMainSent)
                                        {
                                            // When the main report was not sent, Status stays 0
                                            // whatever the summary's result, so both mails are
                                            // built and sent again on the next pass.
                                            sSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToInt32(drEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sSQL, sDBConnection, sProvider);
                                        }
                                    }
                                    catch { }
                                }
                            }
                            #endregion
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Shows only the exception message in a modal box. The rest of the pass is
                // abandoned, and whatever was already written to the database stays.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
