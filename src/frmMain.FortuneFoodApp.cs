/*
 * Sends the app's emailed reports in one pass. It clears the report-file folder, runs two image
 * dump steps, and mails each active agency its daily attendance and absent tables. It then works
 * through pending on-demand requests: first those for one post type, then the grouped city-wise,
 * promoter-wise and fetch-all reports with optional summaries. Each report is an HTML string built
 * from stored-procedure results whose text columns HtmlEncodeColumns encodes in place first, and
 * photo cells point at cached 150 by 150 thumbnails. Each send is recorded in the database
 * straight after it happens, so the next pass picks up only what is still unsent.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.IO;
using System.Drawing;
using System.Net;
using QuickSMS.BusinessAccess.BeanHelper;

namespace QuickSMSSync
{
    public partial class frmMain : Form
    {        
        #region Private Method

        /// <summary>
        /// Runs every report queue once, in a fixed order: folder cleanup, image dumps, daily
        /// attendance, daily absent, per-post-type requests, then the PostType 0 group requests.
        /// The sections share only the connection string, the provider, the dt and dtEmail tables
        /// and the sQuery buffer, and each section reassigns them before use, so no section depends
        /// on values left by the one before. Each database write is a separate ExecuteNonQuery call
        /// with no surrounding transaction in this method. A stop partway through therefore leaves
        /// earlier status changes in place.
        /// </summary>
        private void EmailSync_NordeLix()
        {
            // An exception that no inner block catches skips every later section and ends at the
            // message box below. For example, Convert.ToInt32 on a null AgencyId in the attendance
            // loop is not inside an inner try, so it would stop the absent and on-demand sections
            // for this pass as well.
            try
            {
                #region Variable Declaration
                // sConnectionString and sProvider are set once and passed to every DBHelper call.
                // sQuery and sHTMLData are scratch buffers that each step overwrites, so their
                // content only means something straight after it is assigned.
                string sConnectionString = string.Empty, sProvider = string.Empty, sQuery = string.Empty, sHTMLData = string.Empty;
                DataTable dt = new DataTable();
                DataTable dtEmail = new DataTable();
                #endregion Variable Declaration

                #region Delete Files From Folder

                // Empties the folder where the report-file writers further down save their
                // NordeLix HTML files. A file written in one pass therefore survives only until
                // the start of the next. Failures here are swallowed and the pass carries on with
                // the report sections.
                try
                {
                    string path = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\HTML";

                    // Checking for the folder first keeps GetFiles from throwing when it does not
                    // exist. A missing folder is not created here, so the later file writes into
                    // it fail and their own catch blocks swallow that.
                    if (Directory.Exists(path))
                    {
                        // GetFiles lists only the files directly in the folder. Subfolders and
                        // their contents are left alone.
                        foreach (string file in Directory.GetFiles(path))
                        {
                            // The catch sits outside the loop, so one file that cannot be deleted,
                            // for example because it is open, ends the loop. Files listed after it
                            // stay until a later pass.
                            File.Delete(file);
                        }
                    }
                }
                catch
                {

                }

                #endregion Delete Files From Folder

                // The connection string comes from shared application settings. The two on-demand
                // sections check it for empty before querying, but the daily sections pass it
                // straight to FillTable.
                sConnectionString = ApplicationHelper.DatabaseHelper.QuickSMSConnectionString;
                // Every FillTable, FillDataset and ExecuteNonQuery call in this method receives
                // this provider name. All SQL here uses SQL Server syntax such as GetDate, Isnull
                // and Exec.
                sProvider = "System.Data.SqlClient";
                sHTMLData = string.Empty;

                #region Download Image

                // Both steps run before any report is built and get the same connection string and
                // provider. An exception thrown out of either call is not caught here, so it would
                // skip every report section and end at the outer message box.
                DumpImagestoHarddisk_FoodApp(sConnectionString, sProvider);
                DumpImagestoHarddisk_Promoter_FoodApp(sConnectionString, sProvider);

                #endregion Download Image

                #region Send Email

                // Selects every daily schedule row whose ForDate is at or before the database
                // server's current time and whose attendance mail is not yet marked sent. A row
                // stays in this result on every later pass until IsSent becomes 1.
                sQuery = "Select * From tblEmail_EveryDay Where ForDate <= GetDate() And IsSent = 0";
                // The check below treats a null result and an empty table alike, and in both cases
                // the attendance section is skipped.
                dt = DBHelper.FillTable(sProvider, sConnectionString, sQuery);
                if (dt != null && dt.Rows.Count > 0)
                {
                    #region Send Email One By One

                    // One iteration per pending day. All of that day's agencies are handled before
                    // the next day starts.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Selects active agencies (EndDate null), except the one whose id is 6,
                        // that have no tblEmail_Sent row for this day. The left join combined with
                        // the SM.AgencyId Is Null filter keeps only agencies without a match. An
                        // agency already recorded for this EveryDayId therefore drops out, and a
                        // retried day reaches only the agencies still missing. The EveryDayId
                        // value is written into the SQL text as it was read.
                        sQuery = "Select AM.AgencyId, AM.AgencyName, AM.AgencyEmailId\r\n" +
                                                "From tblAgency AM\r\n\t" +
                                                "Left Outer Join (Select * From tblEmail_Sent Where EveryDayId = " + Convert.ToString(dt.Rows[i]["EveryDayId"]) + ") SM On AM.AgencyId = SM.AgencyId\r\n" +
                                                "Where AM.AgencyId <> 6 And AM.EndDate Is Null And SM.AgencyId Is Null";
                        // When no agency is left for a day, IsSent is never written. The day keeps
                        // IsSent 0 and is selected again on each later pass, finding no agencies
                        // each time.
                        dtEmail = DBHelper.FillTable(sProvider, sConnectionString, sQuery);
                        if (dtEmail != null && dtEmail.Rows.Count > 0)
                        {
                            // Holds whether any agency of this day has failed so far. It is reset
                            // for each day, and once true it stays true for the rest of that day.
                            bool blnAgencyFailed = false;
                            // Each agency gets its own email with its own table. Agencies share
                            // nothing except blnAgencyFailed and the day row they belong to.
                            for (int x = 0; x < dtEmail.Rows.Count; x++)
                            {
                                #region Get HTML From DB

                                // Cleared for each agency so a table built for the previous agency
                                // can never go to this one.
                                sHTMLData = string.Empty;

                                // The serial number restarts for each agency and counts rendered
                                // rows only. Three result rows show SR# 1, 2 and 3.
                                int iSrNo = 0;
                                // Builds the procedure call with the agency id as an integer and
                                // the day as two-digit day, month abbreviation and four-digit
                                // year. The abbreviation comes from the current culture.
                                // Convert.ToInt32 throws on a null AgencyId and Convert.ToDateTime
                                // on a null ForDate. Neither call is inside an inner try, so
                                // either would end the whole pass.
                                string sSpParam = "Exec [uspPostInfo_Attendance] @AgencyId = " + Convert.ToInt32(dtEmail.Rows[x]["AgencyId"]) + ", @ForDate = '" + Convert.ToDateTime(dt.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy") + "'";
                                // The row loop below reads columns of this result by name. If a
                                // column is renamed in the procedure, the DataRow indexer throws
                                // and the pass ends at the outer catch.
                                DataTable dtChk = DBHelper.FillTable(sProvider, sConnectionString, sSpParam);
                                // Encodes the free-text columns in place before they are put into
                                // the HTML, so a < or & in a name appears as text rather than
                                // markup. The time, duration and sales columns are not listed and
                                // are inserted exactly as the procedure returns them. A null table
                                // is ignored inside HtmlEncodeColumns.
                                HtmlEncodeColumns(dtChk, "AgencyName", "SupervisorName", "CityName", "PromoterName", "StoreName", "StoreCode", "StoreAddress");
                                // An agency with no attendance rows gets no email. The else branch
                                // further down only records it as done for the day.
                                if (dtChk != null && dtChk.Rows.Count > 0)
                                {
                                    // Starts the body with an HTML 4.0 Transitional doctype and a
                                    // font element that sets 10pt Calibri for everything after it.
                                    sHTMLData = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    sHTMLData = sHTMLData + "<font style='font-size:10.0pt; font-family:Calibri;'>";

                                    // Three line breaks put empty space above the table.
                                    sHTMLData = sHTMLData + "<BR><BR><BR>";

                                    // Bordered table without cell spacing or padding. The header
                                    // row that follows has 17 cells, and each data row below must
                                    // append its cells in the same order.
                                    sHTMLData = sHTMLData + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    sHTMLData = sHTMLData + "<tr>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "SR#";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Agency";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Supervisor";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "City";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Promoter";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Store";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Store Code";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Store Address";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    // The In Time, MidDay and Out Time columns show the three time
                                    // values. Photo 1, 2 and 3 further on show the photos for the
                                    // same three points, in the same order.
                                    sHTMLData = sHTMLData + "In Time";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "MidDay";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Out Time";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Duration";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    // Sales(LTR) is filled from StockValue and MTD(LTR) from MTD.
                                    // The labels are fixed text and are not read from the result.
                                    sHTMLData = sHTMLData + "Sales(LTR)";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "MTD(LTR)";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";

                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    // Photo 1 to 3 are filled from InTime_PostPhoto,
                                    // MidDay_PostPhoto and OutTime_PostPhoto, in that order.
                                    sHTMLData = sHTMLData + "Photo 1";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Photo 2";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Photo 3";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";

                                    // Ends the header. From here each result row adds one table
                                    // row.
                                    sHTMLData = sHTMLData + "</tr>";

                                    // Rows are rendered in the order the procedure returns them.
                                    // Nothing is sorted in this method.
                                    foreach (DataRow dr in dtChk.Rows)
                                    {
                                        // Incremented before it is written, so the first row shows
                                        // 1.
                                        iSrNo = iSrNo + 1;

                                        // EmpStatus sets the row background: 0 gives a plain row,
                                        // 1 light yellow, 2 light coral, and any other number a
                                        // plain row again. Convert.ToInt32 throws on a null
                                        // EmpStatus, and nothing here catches it, so the pass
                                        // would end at the outer message box.
                                        if (Convert.ToInt32(dr["EmpStatus"]) == 0)
                                            sHTMLData = sHTMLData + "<tr>";
                                        else if (Convert.ToInt32(dr["EmpStatus"]) == 1)
                                            sHTMLData = sHTMLData + "<TR style='background: lightyellow;'>";
                                        else if (Convert.ToInt32(dr["EmpStatus"]) == 2)
                                            sHTMLData = sHTMLData + "<TR style='background: lightcoral;'>";
                                        else
                                            sHTMLData = sHTMLData + "<tr>";


                                        // The cells below follow the header order. Each value goes
                                        // through Convert.ToString, so a DBNull column gives an
                                        // empty cell rather than an error.
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + iSrNo.ToString();
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        // AgencyName and the other listed text columns are already
                                        // encoded in the table itself. Encoding them again at this
                                        // point would turn each &amp; into &amp;amp;.
                                        sHTMLData = sHTMLData + Convert.ToString(dr["AgencyName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["SupervisorName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["CityName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["PromoterName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["StoreName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["StoreCode"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["StoreAddress"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        // The three time values are written exactly as returned.
                                        // If the procedure returns them as DateTime rather than
                                        // text, Convert.ToString formats them in the current
                                        // culture.
                                        sHTMLData = sHTMLData + Convert.ToString(dr["InTime"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["MidDay"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["OutTime"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        // Duration is the TimeDiffDisp display value from the
                                        // procedure. No time arithmetic happens in this method.
                                        sHTMLData = sHTMLData + Convert.ToString(dr["TimeDiffDisp"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        // StockValue and MTD are written as returned. Numeric
                                        // values are formatted by Convert.ToString in the current
                                        // culture.
                                        sHTMLData = sHTMLData + Convert.ToString(dr["StockValue"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["MTD"]);
                                        sHTMLData = sHTMLData + "</td>";

                                        // Local disk paths of the three source photos, derived
                                        // below from the stored photo addresses.
                                        string sInTime_AttchmentPath = string.Empty;
                                        string sMidDay_AttchmentPath = string.Empty;
                                        string sOutTime_AttchmentPath = string.Empty;

                                        // Each of these ends up as either a public thumbnail
                                        // address or an empty string. The image cells are always
                                        // written, so an empty value gives an img tag with an
                                        // empty src.
                                        string sInTime_Thumbnail = string.Empty;
                                        string sMidDay_Thumbnail = string.Empty;
                                        string sOutTime_Thumbnail = string.Empty;

                                        #region In Time Image

                                        // Each photo has its own try, so one missing or unreadable
                                        // photo does not stop the other two photos or the row.
                                        try
                                        {
                                            // A DBNull or empty photo column skips the photo
                                            // entirely and leaves the thumbnail string empty.
                                            if (!string.IsNullOrEmpty(Convert.ToString(dr["InTime_PostPhoto"])))
                                            {
                                                sInTime_AttchmentPath = Convert.ToString(dr["InTime_PostPhoto"]);
                                                // The stored value is a web address. Replacing the
                                                // known web prefix with the matching folder on this
                                                // machine gives a path Image.FromFile can open. If
                                                // the value does not contain that prefix it stays a
                                                // web address, FromFile cannot open it, and the
                                                // catch leaves the cell empty.
                                                sInTime_AttchmentPath = sInTime_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                // The thumbnail reuses only the photo's file name in
                                                // one flat Thumbnail folder, so PostPics\a\x.jpg and
                                                // PostPics\b\x.jpg both map to Thumbnail\x.jpg. Two
                                                // photos with the same file name in different
                                                // subfolders therefore share one thumbnail file.
                                                sInTime_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sInTime_AttchmentPath);

                                                // Thumbnails are cached on disk across runs and
                                                // across reports, and an existing file is reused
                                                // without comparing it to the photo. If loading,
                                                // resizing or saving below throws, the catch empties
                                                // this variable, so the img tag gets an empty src
                                                // rather than the local disk path assigned above.
                                                if (!File.Exists(sInTime_Thumbnail))
                                                {
                                                    // FromFile opens the full photo, ResizeImage builds
                                                    // the 150 by 150 thumbnail, and SavePNG writes it to
                                                    // the thumbnail path along with the row's InTime
                                                    // text. The nested using blocks dispose the
                                                    // thumbnail first and then the source image. That
                                                    // releases the lock FromFile holds on the photo file
                                                    // even when saving throws.
                                                    using (Image objImage = Image.FromFile(sInTime_AttchmentPath))
                                                    using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                        SavePNG(sInTime_Thumbnail, objThumbnail, Convert.ToString(dr["InTime"]));
                                                }

                                                // Turns the local thumbnail path back into a public
                                                // address by swapping the folder prefix, including
                                                // its trailing backslash, for the web prefix with a
                                                // trailing slash. A file name such as x.jpg then
                                                // ends up as a Thumbnail/x.jpg address the
                                                // recipient's mail client can fetch.
                                                sInTime_Thumbnail = sInTime_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch
                                        {
                                            sInTime_Thumbnail = string.Empty;
                                        }

                                        #endregion In Time Image

                                        #region MidDay Image

                                        // Same steps as the in-time photo, applied to
                                        // MidDay_PostPhoto, with the MidDay text passed to
                                        // SavePNG.
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(Convert.ToString(dr["MidDay_PostPhoto"])))
                                            {
                                                sMidDay_AttchmentPath = Convert.ToString(dr["MidDay_PostPhoto"]);
                                                sMidDay_AttchmentPath = sMidDay_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                sMidDay_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sMidDay_AttchmentPath);

                                                if (!File.Exists(sMidDay_Thumbnail))
                                                {
                                                    using (Image objImage = Image.FromFile(sMidDay_AttchmentPath))
                                                    using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                        SavePNG(sMidDay_Thumbnail, objThumbnail, Convert.ToString(dr["MidDay"]));
                                                }

                                                sMidDay_Thumbnail = sMidDay_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch
                                        {
                                            sMidDay_Thumbnail = string.Empty;
                                        }

                                        #endregion MidDay Image

                                        #region Out Time Image

                                        // Same steps again for OutTime_PostPhoto, with the OutTime
                                        // text passed to SavePNG.
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(Convert.ToString(dr["OutTime_PostPhoto"])))
                                            {
                                                sOutTime_AttchmentPath = Convert.ToString(dr["OutTime_PostPhoto"]);
                                                sOutTime_AttchmentPath = sOutTime_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                sOutTime_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sOutTime_AttchmentPath);

                                                if (!File.Exists(sOutTime_Thumbnail))
                                                {
                                                    using (Image objImage = Image.FromFile(sOutTime_AttchmentPath))
                                                    using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                        SavePNG(sOutTime_Thumbnail, objThumbnail, Convert.ToString(dr["OutTime"]));
                                                }

                                                sOutTime_Thumbnail = sOutTime_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch
                                        {
                                            sOutTime_Thumbnail = string.Empty;
                                        }

                                        #endregion Out Time Image

                                        sHTMLData = sHTMLData + "<td>";
                                        // All three photo cells are always written, and the markup
                                        // sets each image to 150 by 150 pixels whatever size the
                                        // thumbnail file really has.
                                        sHTMLData = sHTMLData + "<img src='" + sInTime_Thumbnail + "' width='150px' height='150px' alt=''>";
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + "<img src='" + sMidDay_Thumbnail + "' width='150px' height='150px' alt=''>";
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + "<img src='" + sOutTime_Thumbnail + "' width='150px' height='150px' alt=''>";
                                        sHTMLData = sHTMLData + "</td>";
                                        // Closes the data row, which now has 17 cells matching the
                                        // header.
                                        sHTMLData = sHTMLData + "</tr>";
                                    }

                                    // Closes the table after the last row. No totals or footer are
                                    // added.
                                    sHTMLData = sHTMLData + "</Table>";



                                    if (!string.IsNullOrEmpty(sHTMLData))
                                    {
                                        // Any exception from SendMail or from the status writes is
                                        // swallowed here. The agency is then neither recorded in
                                        // tblEmail_Sent nor counted in blnAgencyFailed. If an
                                        // earlier agency has already set IsSent to 1 and no later
                                        // one clears it, the day is not selected again and this
                                        // agency gets no further attempt.
                                        try
                                        {
                                            string sErrorDescription = string.Empty;

                                            // The timestamp is UTC moved forward by 330 minutes,
                                            // which is 5 hours 30 minutes. For example, 18:45 UTC
                                            // formats as 00:15 on the following day.
                                            DateTime dServerDateTime = DateTime.UtcNow;
                                            dServerDateTime = dServerDateTime.AddMinutes(330);
                                            string sEmailSubject = dServerDateTime.ToString("dd-MMM-yyyy HH:mm");

                                            // Arguments in order: the agency's address, a fixed
                                            // list of four report addresses, a subject built from
                                            // the agency name and ForDate, the table as body, the
                                            // SMTP settings held in this form's fields, an empty
                                            // string because there is no attachment, and a ref
                                            // error string. Only the boolean result decides what
                                            // happens next.
                                            bool bEmailSent = SendMail(Convert.ToString(dtEmail.Rows[x]["AgencyEmailId"]),
                                                                        "reports1@contoso-foods.example;reports2@contoso-foods.example;reports3@contoso-foods.example;reports4@contoso-foods.example",
                                                                        "Contoso Merch - Food App - Attendance Report - " + Convert.ToString(dtEmail.Rows[x]["AgencyName"]) + " - " + Convert.ToDateTime(dt.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy"),
                                                                        sHTMLData,
                                                                        sSMTPServer_IxvoTix,
                                                                        iSMTPPort_IxvoTix,
                                                                        sSMTPUserName_IxvoTix,
                                                                        sSMTPPassword_IxvoTix,
                                                                        blnEnableSSL_IxvoTix,
                                                                        string.Empty,
                                                                        ref sErrorDescription
                                                                        );
                                            // Example for one day with agencies A, B and C where
                                            // only B fails. A writes IsSent 1. B writes 0 and sets
                                            // the flag. C then writes 0 because the flag is set.
                                            // On the next pass only B passes the anti-join, the
                                            // flag starts false again, and B's success writes 1.
                                            if (bEmailSent)
                                            {
                                                // IsSent is set after each successful agency unless
                                                // an earlier one of this day failed, and cleared
                                                // after each failed one, so after the loop it is 1
                                                // only when no agency failed. Otherwise the day is
                                                // selected again on the next run. Agencies already
                                                // recorded in tblEmail_Sent are then skipped, and
                                                // only the rest are retried.
                                                sQuery = "Update tblEmail_EveryDay Set IsSent = " + (blnAgencyFailed ? 0 : 1) + " Where EveryDayId = " + Convert.ToString(dt.Rows[i]["EveryDayId"]) + "";
                                                // IsSent is written before the tblEmail_Sent insert.
                                                // If the insert then throws, the catch swallows it,
                                                // and the agency can be mailed again on a later pass
                                                // while the day is still pending.
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);

                                                // Records this agency as done for the day. The
                                                // anti-join at the top of the day loop reads this
                                                // row to skip the agency on later passes. Both ids
                                                // are written into the SQL as their string forms.
                                                sQuery = "Insert Into tblEmail_Sent (EveryDayId, AgencyId) Values (" + Convert.ToString(dt.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtEmail.Rows[x]["AgencyId"]) + ")";
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                            }
                                            else
                                            {
                                                // A failed send clears IsSent even when earlier
                                                // agencies set it to 1. No tblEmail_Sent row is
                                                // written, so the agency stays in the pending list
                                                // for the next pass.
                                                sQuery = "Update tblEmail_EveryDay Set IsSent = 0 Where EveryDayId = " + Convert.ToString(dt.Rows[i]["EveryDayId"]) + "";
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                                // Set after the write, so from here every later
                                                // success for this day writes IsSent 0.
                                                blnAgencyFailed = true;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    #endregion Get HTML From DB
                                }
                                else
                                {
                                    // An agency with no attendance rows is recorded as done
                                    // without an email, and IsSent is not touched. If every
                                    // remaining agency of a day is like this, the day keeps IsSent
                                    // 0, is selected again next pass, and finds no agencies left.
                                    sQuery = "Insert Into tblEmail_Sent (EveryDayId, AgencyId) Values (" + Convert.ToString(dt.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtEmail.Rows[x]["AgencyId"]) + ")";
                                    DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                }

                                
                            }
                        }
                    }

                    #endregion Send Email One By One
                }

                #endregion Send Email

                #region Absent Email

                // Uses the same schedule rows as the attendance section but is driven by the
                // separate IsAbsentSent flag and the tblEmail_Absent table. The two reports for a
                // day are therefore tracked and retried independently.
                sQuery = "Select * From tblEmail_EveryDay Where ForDate <= GetDate() And IsAbsentSent = 0";
                // Replaces dt. The attendance day list is not used after this point.
                dt = DBHelper.FillTable(sProvider, sConnectionString, sQuery);
                if (dt != null && dt.Rows.Count > 0)
                {
                    #region Send Email One By One

                    // Each pending day is processed whether or not its attendance mail above
                    // succeeded, because the two flags are independent.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Same anti-join as for attendance, against tblEmail_Absent: active
                        // agencies other than id 6 with no absent row recorded for this day.
                        sQuery = "Select AM.AgencyId, AM.AgencyName, AM.AgencyEmailId\r\n" +
                                                "From tblAgency AM\r\n\t" +
                                                "Left Outer Join (Select * From tblEmail_Absent Where EveryDayId = " + Convert.ToString(dt.Rows[i]["EveryDayId"]) + ") SM On AM.AgencyId = SM.AgencyId\r\n" +
                                                "Where AM.AgencyId <> 6 And AM.EndDate Is Null And SM.AgencyId Is Null";
                        // As with attendance, a day with no remaining agencies keeps IsAbsentSent
                        // 0 and is selected again on each later pass.
                        dtEmail = DBHelper.FillTable(sProvider, sConnectionString, sQuery);
                        if (dtEmail != null && dtEmail.Rows.Count > 0)
                        {
                            // Failure flag for this day's absent mails. It has the same lifetime
                            // and effect as the one in the attendance loop.
                            bool blnAgencyFailed = false;
                            for (int x = 0; x < dtEmail.Rows.Count; x++)
                            {
                                #region Get HTML From DB

                                sHTMLData = string.Empty;
                                
                                // SR# counter, restarting at 0 for each agency and incremented
                                // before each row is written.
                                int iSrNo = 0;
                                // Calls the absent-report procedure with the same agency id and
                                // date format as the attendance call. Conversion errors here are
                                // not caught locally either and would end the pass.
                                string sSpParam = "Exec [uspPostInfo_Absent] @AgencyId = " + Convert.ToInt32(dtEmail.Rows[x]["AgencyId"]) + ", @ForDate = '" + Convert.ToDateTime(dt.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy") + "'";
                                DataTable dtChk = DBHelper.FillTable(sProvider, sConnectionString, sSpParam);
                                // Encodes the same text columns as the attendance report before
                                // the table is built.
                                HtmlEncodeColumns(dtChk, "AgencyName", "SupervisorName", "CityName", "PromoterName", "StoreName", "StoreCode", "StoreAddress");
                                // No rows means no absentees for this agency. It is then recorded
                                // in tblEmail_Absent without an email.
                                if (dtChk != null && dtChk.Rows.Count > 0)
                                {
                                    // Same doctype, font and spacing as the attendance mail.
                                    sHTMLData = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    sHTMLData = sHTMLData + "<font style='font-size:10.0pt; font-family:Calibri;'>";

                                    sHTMLData = sHTMLData + "<BR><BR><BR>";

                                    // The absent table has 9 columns: the eight identity columns
                                    // shared with the attendance report, plus Status.
                                    sHTMLData = sHTMLData + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    sHTMLData = sHTMLData + "<tr>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "SR#";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Agency";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Supervisor";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "City";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Promoter";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Store";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Store Code";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";
                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Store Address";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";

                                    sHTMLData = sHTMLData + "<td>";
                                    sHTMLData = sHTMLData + "<B>";
                                    sHTMLData = sHTMLData + "Status";
                                    sHTMLData = sHTMLData + "</B>";
                                    sHTMLData = sHTMLData + "</td>";

                                    sHTMLData = sHTMLData + "</tr>";


                                    // Every row gets the same plain background. This report has no
                                    // EmpStatus colouring.
                                    foreach (DataRow dr in dtChk.Rows)
                                    {
                                        iSrNo = iSrNo + 1;

                                        sHTMLData = sHTMLData + "<tr>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + iSrNo.ToString();
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["AgencyName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["SupervisorName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["CityName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["PromoterName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["StoreName"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["StoreCode"]);
                                        sHTMLData = sHTMLData + "</td>";
                                        sHTMLData = sHTMLData + "<td>";
                                        sHTMLData = sHTMLData + Convert.ToString(dr["StoreAddress"]);
                                        sHTMLData = sHTMLData + "</td>";

                                        sHTMLData = sHTMLData + "<td>";
                                        // The Status cell is the fixed text Absent on every row.
                                        // No status column is read from the result.
                                        sHTMLData = sHTMLData + "Absent";
                                        sHTMLData = sHTMLData + "</td>";

                                        sHTMLData = sHTMLData + "</tr>";
                                    }

                                    // The absent table has no photo cells, so no thumbnails are
                                    // made in this section.
                                    sHTMLData = sHTMLData + "</Table>";



                                    if (!string.IsNullOrEmpty(sHTMLData))
                                    {
                                        // Same send-and-record pattern as the attendance mail. An
                                        // exception is swallowed and leaves the agency unrecorded.
                                        try
                                        {
                                            string sErrorDescription = string.Empty;

                                            DateTime dServerDateTime = DateTime.UtcNow;
                                            dServerDateTime = dServerDateTime.AddMinutes(330);
                                            string sEmailSubject = dServerDateTime.ToString("dd-MMM-yyyy HH:mm");

                                            // Same recipients, SMTP settings and empty attachment
                                            // as the attendance mail. Only the subject wording and
                                            // the table differ.
                                            bool bEmailSent = SendMail(Convert.ToString(dtEmail.Rows[x]["AgencyEmailId"]),
                                                                        "reports1@contoso-foods.example;reports2@contoso-foods.example;reports3@contoso-foods.example;reports4@contoso-foods.example",
                                                                        "Contoso Merch - Food App - Absent Report - " + Convert.ToString(dtEmail.Rows[x]["AgencyName"]) + " - " + Convert.ToDateTime(dt.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy"),
                                                                        sHTMLData,
                                                                        sSMTPServer_IxvoTix,
                                                                        iSMTPPort_IxvoTix,
                                                                        sSMTPUserName_IxvoTix,
                                                                        sSMTPPassword_IxvoTix,
                                                                        blnEnableSSL_IxvoTix,
                                                                        string.Empty,
                                                                        ref sErrorDescription
                                                                        );
                                            if (bEmailSent)
                                            {
                                                // As with IsSent, IsAbsentSent ends up 1 only when no
                                                // agency that reached SendMail in this loop failed.
                                                sQuery = "Update tblEmail_EveryDay Set IsAbsentSent = " + (blnAgencyFailed ? 0 : 1) + " Where EveryDayId = " + Convert.ToString(dt.Rows[i]["EveryDayId"]) + "";
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);

                                                // Records the agency in tblEmail_Absent, which the
                                                // anti-join above reads to skip it on later passes.
                                                sQuery = "Insert Into tblEmail_Absent (EveryDayId, AgencyId) Values (" + Convert.ToString(dt.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtEmail.Rows[x]["AgencyId"]) + ")";
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                            }
                                            else
                                            {
                                                // A failure clears IsAbsentSent for the day and
                                                // leaves the agency unrecorded, so it is mailed
                                                // again on the next pass.
                                                sQuery = "Update tblEmail_EveryDay Set IsAbsentSent = 0 Where EveryDayId = " + Convert.ToString(dt.Rows[i]["EveryDayId"]) + "";
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                                // From here, each later success for this day writes
                                                // IsAbsentSent 0.
                                                blnAgencyFailed = true;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    #endregion Get HTML From DB
                                }
                                else
                                {
                                    // No absent rows: the agency is marked done without an email,
                                    // and IsAbsentSent is left unchanged.
                                    sQuery = "Insert Into tblEmail_Absent (EveryDayId, AgencyId) Values (" + Convert.ToString(dt.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtEmail.Rows[x]["AgencyId"]) + ")";
                                    DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                }
                            }
                        }
                    }

                    #endregion Send Email One By One
                }

                #endregion Absent Email

                #region Email On Demand

                #region Post Wise

                // Loads pending on-demand requests (Status '0') for one post type, joined to their
                // recipient group to get To and CC addresses. PostType 1, 2 and 3 get a display
                // name for the subject. Any other non-zero type gets a null name and shows as
                // empty text. PostType 0 requests are excluded here and handled by the group
                // section. The inner join drops any request whose EmailDataId has no group row, so
                // this section never sends such a request.
                sQuery = "Select Email.EmailStatusId, Email.EmailDataId, Email.From_Date, Email.To_Date, Email.PostType, Email.State, Email.City, Email.AgencyId, Email.SupervisorId, Email.PromoterId, \r\n" +
                        "\t" + "Email.ProductId, Email.Status, Email.CreatedOn, Email.EndDate, Email.Description,\r\n" +
                        "\t" + "EmailGrp.ToEmails, EmailGrp.CCEmails, \r\n" +
                        "\t" + "Case Isnull(Email.PostType, 0)\r\n" +
                        "\t\t" + "When 0 Then 'Total Posts'\r\n" +
                        "\t\t" + "When 1 Then 'In-Time Selfie'\r\n" +
                        "\t\t" + "When 2 Then 'Mid-Day Selfie'\r\n" +
                        "\t\t" + "When 3 Then 'Out-Time Selfie'\r\n" +
                        "\t" + "End As PostTypeName, Isnull(Email.AttchType, 0) As AttchType\r\n" +
                        "From EmailStatus Email \r\n" +
                        "\t" + "Inner Join EmailData EmailGrp On Email.EmailDataId = EmailGrp.EmailDataId\r\n" +
                        "Where Email.status = '0' And Email.PostType <> 0";
                // Both on-demand sections skip entirely when the connection string is empty.
                if (!string.IsNullOrEmpty(sConnectionString))
                {
                    // dt is reused again and now holds the request list instead of the absent day
                    // list.
                    dt = DBHelper.FillTable(sProvider, sConnectionString, sQuery);
                    // Only Description is encoded, because it is placed into the HTML body.
                    // ToEmails and CCEmails stay as stored because they go to SendMail as
                    // addresses.
                    HtmlEncodeColumns(dt, "Description");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Each request is independent, with its own query, HTML, send and Status
                        // update.
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Each filter value is copied from the request row into a quoted
                            // parameter with its single quotes doubled, so ab'c is sent as 'ab''c'
                            // and stays inside the literal. PostType is written unquoted.
                            // From_Date and To_Date go through Convert.ToString, so a date column
                            // is sent in the current culture's default format for SQL Server to
                            // parse. OpType 'Detail' selects the row-level result read below.
                            string sSpQuery = "Exec [uspPostInfo] @PromoterId = '" + Convert.ToString(dr["PromoterId"]).Replace("'", "''") + "', \r\n" +
                                                                    "@CityId = '" + Convert.ToString(dr["City"]).Replace("'", "''") + "', \r\n" +
                                                                    "@StateId = '" + Convert.ToString(dr["State"]).Replace("'", "''") + "', \r\n" +
                                                                    "@AgencyId = '" + Convert.ToString(dr["AgencyId"]).Replace("'", "''") + "', \r\n" +
                                                                    "@SupervisorId = '" + Convert.ToString(dr["SupervisorId"]).Replace("'", "''") + "', \r\n" +
                                                                    "@ProductId = '" + Convert.ToString(dr["ProductId"]).Replace("'", "''") + "', \r\n" +
                                                                    "@FromDate = '" + Convert.ToString(dr["From_Date"]).Replace("'", "''") + "', \r\n" +
                                                                    "@PostType = " + Convert.ToString(dr["PostType"]) + ",\r\n" +
                                                                    "@ToDate = '" + Convert.ToString(dr["To_Date"]).Replace("'", "''") + "', \r\n" +
                                                                    "@OpType = 'Detail'";
                            // Both layouts below read this table's columns by name, including
                            // Criteria from its first row.
                            DataTable dtPost = DBHelper.FillTable(sProvider, sConnectionString, sSpQuery);
                            // Encodes the text columns that the rows display. Criteria is not in
                            // the list and goes into the body as returned.
                            HtmlEncodeColumns(dtPost, "CityName", "StoreName", "StoreCode", "AgencyName", "SupervisorName", "PromoterName", "PostTypeName", "ProductName");

                            // sHTMLReport becomes the full table, sHTMLReport_Attach the short
                            // body used with an attachment, and sReportFile that attachment's
                            // path. All three stay empty when the query returns nothing, and that
                            // keeps the send block below from running.
                            string sHTMLReport = string.Empty;
                            string sHTMLReport_Attach = string.Empty;
                            string sReportFile = string.Empty;
                            // When there are rows, AttchType picks between the attachment layout
                            // (1) and the body-only layout (any other value).
                            if (dtPost != null && dtPost.Rows.Count > 0)
                            {
                                // The query wraps AttchType in Isnull(..., 0), so this conversion
                                // never sees a null.
                                if (Convert.ToInt32(dr["AttchType"]) == 1)
                                {
                                    #region HTML HTML To File

                                    // The short body holds only the Criteria text from the first
                                    // result row and the request's Description, separated by blank
                                    // lines.
                                    sHTMLReport_Attach = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    sHTMLReport_Attach = sHTMLReport_Attach + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    sHTMLReport_Attach = sHTMLReport_Attach + "<BR><BR><BR>";
                                    // Criteria is read from row 0 only. If rows carry different
                                    // values, only the first one appears.
                                    sHTMLReport_Attach = sHTMLReport_Attach + Convert.ToString(dtPost.Rows[0]["Criteria"]);
                                    sHTMLReport_Attach = sHTMLReport_Attach + "<BR><BR><BR>";
                                    // Description was encoded when the request list was loaded, so
                                    // it is inserted here without further handling.
                                    sHTMLReport_Attach = sHTMLReport_Attach + Convert.ToString(dr["Description"]);
                                    #endregion HTML HTML To File

                                    #region Create HTML For Email Body

                                    // The full table destined for the attachment file. Unlike the
                                    // body-only layout, it has no Criteria or Description above
                                    // it.
                                    sHTMLReport = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    sHTMLReport = sHTMLReport + "<font style='font-size:10.0pt; font-family:Calibri;'>";

                                    

                                    // 13 columns, in the order the row loop writes them: SR#,
                                    // City, Store, Store Code, Agency, Supervisor, Promoter, Post
                                    // Title, Post Date, Photo 1, Product Name, Sales(LTR) and
                                    // MTD(LTR).
                                    sHTMLReport = sHTMLReport + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    sHTMLReport = sHTMLReport + "<tr>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "SR#";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "City";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Store";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Store Code";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Agency";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Supervisor";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Promoter";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Post Title";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Post Date";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Photo 1";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Product Name";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Sales(LTR)";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "MTD(LTR)";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";

                                    sHTMLReport = sHTMLReport + "</tr>";

                                    // Rows are written in result order. SR# comes from the
                                    // procedure's SrNo column, not from a local counter as in the
                                    // daily reports.
                                    foreach (DataRow dri in dtPost.Rows)
                                    {
                                        sHTMLReport = sHTMLReport + "<tr>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["SrNo"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["CityName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreCode"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["AgencyName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["SupervisorName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["PromoterName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        // The Post Title column shows PostTypeName from the
                                        // result, which was encoded above.
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["PostTypeName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        // Post Date is CreatedOn as returned. The same value is
                                        // passed to SavePNG below when the photo's thumbnail is
                                        // made.
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["CreatedOn"]);
                                        sHTMLReport = sHTMLReport + "</td>";

                                        // This report has one photo per post, taken from
                                        // PostPhoto1.
                                        string sAttchmentPath = string.Empty;
                                        string sThubmnailPath = string.Empty;

                                        #region Image

                                        try
                                        {
                                            // Same path mapping and cache as the attendance
                                            // photos. A failure after the thumbnail path is
                                            // assigned leaves the img tag with an empty src.
                                            if (!string.IsNullOrEmpty(Convert.ToString(dri["PostPhoto1"])))
                                            {
                                                sAttchmentPath = Convert.ToString(dri["PostPhoto1"]);
                                                sAttchmentPath = sAttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                sThubmnailPath = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sAttchmentPath);

                                                if (!File.Exists(sThubmnailPath))
                                                {
                                                    // Thumbnail creation works as in the attendance
                                                    // report, with the post's CreatedOn text as
                                                    // SavePNG's third argument.
                                                    using (Image objImage = Image.FromFile(sAttchmentPath))
                                                    using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                        SavePNG(sThubmnailPath, objThumbnail, Convert.ToString(dri["CreatedOn"]));
                                                }

                                                sThubmnailPath = sThubmnailPath.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch
                                        {
                                            sThubmnailPath = string.Empty;
                                        }

                                        sHTMLReport = sHTMLReport + "<td>";
                                        // The single photo cell sits between Post Date and Product
                                        // Name, the same position as the Photo 1 header.
                                        sHTMLReport = sHTMLReport + "<img src='" + sThubmnailPath + "' width='150px' height='150px' alt=''>";
                                        sHTMLReport = sHTMLReport + "</td>";
                                        #endregion Image

                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["ProductName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        // Sales(LTR) shows StockValue and MTD(LTR) shows MTD, both
                                        // as returned.
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["StockValue"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["MTD"]);
                                        sHTMLReport = sHTMLReport + "</td>";

                                        sHTMLReport = sHTMLReport + "</tr>";
                                    }

                                    // From here the full table goes only into the file. For
                                    // AttchType 1 the email body is sHTMLReport_Attach.
                                    sHTMLReport = sHTMLReport + "</Table>";

                                    #region Write HTML Data To File

                                    try
                                    {
                                        // File names are unique only to the second. A second
                                        // report in the same second reuses the name, and
                                        // FileMode.Create overwrites the file after the first
                                        // email has gone. sReportFile is set before the write, so a
                                        // failed write still passes the path to SendMail.
                                        sReportFile = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\HTML\\NordeLix_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".html";

                                        // FileMode.Create makes a new file or truncates an
                                        // existing one. The StreamWriter using Encoding.UTF8
                                        // writes a byte-order mark first. Disposing the writer
                                        // flushes and closes the stream before SendMail reads the
                                        // file.
                                        using (FileStream fs = new FileStream(sReportFile, FileMode.Create))
                                        {
                                            using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                            {
                                                // WriteLine adds a line terminator after the markup.
                                                // The file holds only this HTML.
                                                w.WriteLine(sHTMLReport);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }

                                    #endregion Write HTML Data To File

                                    #endregion Create HTML For Email Body
                                }
                                else
                                {
                                    // Body-only layout: Criteria, Description and the full table
                                    // all go in the email body. No file is written, so sReportFile
                                    // stays empty.
                                    sHTMLReport = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    sHTMLReport = sHTMLReport + "<font style='font-size:10.0pt; font-family:Calibri;'>";

                                    sHTMLReport = sHTMLReport + "<BR><BR><BR>";
                                    // Criteria again comes only from the first row. It is not
                                    // encoded.
                                    sHTMLReport = sHTMLReport + Convert.ToString(dtPost.Rows[0]["Criteria"]);
                                    sHTMLReport = sHTMLReport + "<BR><BR><BR>";
                                    sHTMLReport = sHTMLReport + Convert.ToString(dr["Description"]);
                                    // Same 13 columns and cell order as the attachment layout
                                    // above.
                                    sHTMLReport = sHTMLReport + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    sHTMLReport = sHTMLReport + "<tr>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "SR#";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "City";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Store";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Store Code";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Agency";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Supervisor";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Promoter";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Post Title";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Post Date";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Photo 1";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Product Name";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "Sales(LTR)";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";
                                    sHTMLReport = sHTMLReport + "<td>";
                                    sHTMLReport = sHTMLReport + "<B>";
                                    sHTMLReport = sHTMLReport + "MTD(LTR)";
                                    sHTMLReport = sHTMLReport + "</B>";
                                    sHTMLReport = sHTMLReport + "</td>";

                                    sHTMLReport = sHTMLReport + "</tr>";

                                    // Same row rendering as the attachment layout, thumbnails
                                    // included.
                                    foreach (DataRow dri in dtPost.Rows)
                                    {
                                        sHTMLReport = sHTMLReport + "<tr>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["SrNo"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["CityName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreCode"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["AgencyName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["SupervisorName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["PromoterName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["PostTypeName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["CreatedOn"]);
                                        sHTMLReport = sHTMLReport + "</td>";

                                        string sAttchmentPath = string.Empty;
                                        string sThubmnailPath = string.Empty;

                                        #region Image

                                        try
                                        {
                                            // Same path mapping and cache as the attendance
                                            // photos. A failure after the thumbnail path is
                                            // assigned leaves the img tag with an empty src.
                                            if (!string.IsNullOrEmpty(Convert.ToString(dri["PostPhoto1"])))
                                            {
                                                sAttchmentPath = Convert.ToString(dri["PostPhoto1"]);
                                                sAttchmentPath = sAttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                sThubmnailPath = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sAttchmentPath);

                                                if (!File.Exists(sThubmnailPath))
                                                {
                                                    using (Image objImage = Image.FromFile(sAttchmentPath))
                                                    using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                        SavePNG(sThubmnailPath, objThumbnail, Convert.ToString(dri["CreatedOn"]));
                                                }

                                                sThubmnailPath = sThubmnailPath.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch
                                        {
                                            sThubmnailPath = string.Empty;
                                        }

                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + "<img src='" + sThubmnailPath + "' width='150px' height='150px' alt=''>";
                                        sHTMLReport = sHTMLReport + "</td>";
                                        #endregion Image

                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["ProductName"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["StockValue"]);
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<td>";
                                        sHTMLReport = sHTMLReport + Convert.ToString(dri["MTD"]);
                                        sHTMLReport = sHTMLReport + "</td>";

                                        sHTMLReport = sHTMLReport + "</tr>";
                                    }

                                    // Closes the table. The body-only layout ends here with no
                                    // file write.
                                    sHTMLReport = sHTMLReport + "</Table>";
                                }
                            }
                            else
                            {
                                // A request whose query returns no rows is closed with Status '1'
                                // and no email, so an empty request is not retried.
                                sSpQuery = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                DBHelper.ExecuteNonQuery(sSpQuery, sConnectionString, sProvider);
                            }

                            // True only when one of the two layouts was built. The no-rows branch
                            // leaves both strings empty and skips sending.
                            if (!string.IsNullOrEmpty(sHTMLReport) || !string.IsNullOrEmpty(sHTMLReport_Attach))
                            {
                                // An exception in sending or in the Status update is swallowed.
                                // Status then stays '0', and the request is selected again on the
                                // next pass.
                                try
                                {
                                    string sErrorDescription = string.Empty;
                                    bool isMsgSent = false;

                                    #region Subject
                                    // The subject carries the send time: UTC plus 330 minutes,
                                    // formatted as day-month-year with 24-hour hours and minutes.
                                    // For example, 09:10 UTC gives 14:40 the same day.
                                    DateTime dServerDateTime = DateTime.UtcNow;
                                    dServerDateTime = dServerDateTime.AddMinutes(330);
                                    string sEmailSubject = dServerDateTime.ToString("dd-MMM-yyyy HH:mm");
                                    #endregion Subject

                                    // With AttchType 1 the short header is the body and sReportFile
                                    // is the attachment; otherwise the full table is the body and
                                    // nothing is attached.
                                    if (Convert.ToInt32(dr["AttchType"]) == 1)
                                    {
                                        isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                        Convert.ToString(dr["CCEmails"]),
                                                                        "Contoso Merch - Food App - Status Report - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                        sHTMLReport_Attach,
                                                                        sSMTPServer_IxvoTix,
                                                                        iSMTPPort_IxvoTix,
                                                                        sSMTPUserName_IxvoTix,
                                                                        sSMTPPassword_IxvoTix,
                                                                        blnEnableSSL_IxvoTix,
                                                                        sReportFile,
                                                                        ref sErrorDescription
                                                                        );
                                    }
                                    else
                                    {
                                        // Body-only send: the full table as body and an empty
                                        // attachment path.
                                        isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                        Convert.ToString(dr["CCEmails"]),
                                                                        "Contoso Merch - Food App - Status Report - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                        sHTMLReport,
                                                                        sSMTPServer_IxvoTix,
                                                                        iSMTPPort_IxvoTix,
                                                                        sSMTPUserName_IxvoTix,
                                                                        sSMTPPassword_IxvoTix,
                                                                        blnEnableSSL_IxvoTix,
                                                                        string.Empty,
                                                                        ref sErrorDescription
                                                                        );
                                    }
                                    // Status '1' removes the request from the pending query. '0'
                                    // leaves it pending, so every later pass tries again with no
                                    // cap on attempts.
                                    if (isMsgSent)
                                    {
                                        sSpQuery = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSpQuery, sConnectionString, sProvider);
                                    }
                                    else
                                    {
                                        // Writing '0' keeps the request pending; it was already
                                        // '0' when it was selected.
                                        sSpQuery = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSpQuery, sConnectionString, sProvider);
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
                #endregion Post Wise

                #region MultiProduct

                #region Status For All Grp Report

                // Loads pending PostType 0 requests. PromoterType 11 with Level 1 goes to the
                // city-wise report, PromoterType 11 with Level 2 to the promoter-wise report, and
                // any other combination to the fetch-all report. PostTypeName becomes the subject
                // label and is 'Total Posts' outside the two PromoterType 11 levels. PromoterType,
                // AttchType, IsSummary and Level become 0 when null, and ChannelId becomes an
                // empty string.
                sQuery = "Select Email.EmailStatusId, Email.EmailDataId, Email.From_Date, Email.To_Date, Email.PostType, Email.State, Email.City, Email.AgencyId, Email.SupervisorId, Email.PromoterId, \r\n" +
                        "\t" + "Email.ProductId, Email.Status, Email.CreatedOn, Email.EndDate, Email.Description, EmailGrp.ToEmails, EmailGrp.CCEmails, Isnull(Email.PromoterType, 0) As PromoterType, \r\n" +
                        "\t" + "Case Email.PromoterType \r\n" +
                        "\t\t" + "When 11 Then (Case Isnull(Email.Level, 0) When 1 Then 'Selvabex - City Wise' When 2 Then 'Selvabex - Promoter Wise' Else 'Total Posts' End)\r\n" +
                        "\t\t" + "Else 'Total Posts' \r\n" +
                        "\t" + "End As PostTypeName, Isnull(Email.AttchType, 0) As AttchType, Isnull(Email.IsSummary, 0) As IsSummary, Isnull(Email.Level, 0) As Level, Isnull(Email.ChannelId, '') As ChannelId\r\n" +
                        "From EmailStatus Email \r\n" +
                        "\t" + "Inner Join EmailData EmailGrp On Email.EmailDataId = EmailGrp.EmailDataId\r\n" +
                        "Where Email.status = '0' And Email.PostType = 0";
                // Same empty connection string guard as in the post-wise section.
                if (!string.IsNullOrEmpty(sConnectionString))
                {
                    // dt now holds the group requests, replacing the post-wise list.
                    dt = DBHelper.FillTable(sProvider, sConnectionString, sQuery);
                    // As in the post-wise section, only Description is encoded.
                    HtmlEncodeColumns(dt, "Description");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Each request goes to exactly one of the three branches below.
                        foreach (DataRow dr in dt.Rows)
                        {
                            // Reset for each request. It records whether the main report was sent,
                            // or closed because there was no data. The summary step of the
                            // promoter-wise and fetch-all branches uses it to decide the final
                            // Status. The city-wise branch neither sets nor reads it.
                            bool blnMainSent = false;
                            // The query wraps both columns in Isnull(..., 0), so the conversions
                            // never see a null.
                            if(Convert.ToInt32(dr["PromoterType"]) == 11 && Convert.ToInt32(dr["Level"]) == 1)
                            {
                                #region City Wise

                                // The city-wise branch builds only a body. sHTMLReport_Attach
                                // stays empty and no file is written.
                                string sHTMLReport = string.Empty;
                                string sHTMLReport_Attach = string.Empty;

                                // Any error while querying or building the table clears both
                                // strings in the catch. Nothing is sent and Status stays '0', so
                                // the request is retried next pass.
                                try
                                {
                                    #region Data From DB

                                    string sError = string.Empty;
                                    // OpType 'CityWise' with the same quoted filters as the other
                                    // calls, plus ChannelId.
                                    string sSpEmail = "Exec [uspPost_MultiProduct] @OpType = 'CityWise', \r\n" +
                                                                        "@PromoterId = '" + Convert.ToString(dr["PromoterId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@CityId = '" + Convert.ToString(dr["City"]).Replace("'", "''") + "', \r\n" +
                                                                        "@StateId = '" + Convert.ToString(dr["State"]).Replace("'", "''") + "', \r\n" +
                                                                        "@AgencyId = '" + Convert.ToString(dr["AgencyId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@SupervisorId = '" + Convert.ToString(dr["SupervisorId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@ProductId = '" + Convert.ToString(dr["ProductId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@FromDate = '" + Convert.ToString(dr["From_Date"]).Replace("'", "''") + "', \r\n" +
                                                                        "@ToDate = '" + Convert.ToString(dr["To_Date"]).Replace("'", "''") + "',\r\n" +
                                                                        "@ChannelId = '" + Convert.ToString(dr["ChannelId"]).Replace("'", "''") + "'";
                                    // The code below reads the result by position. Tables[0] has
                                    // one row per city, agency and channel with SrNo, names and
                                    // man-day counts. Tables[1] has TotalSales per city, agency,
                                    // channel and product. Tables[2] lists the products that
                                    // define the column groups.
                                    DataSet dsData = DBHelper.FillDataset(sProvider, sConnectionString, sSpEmail, ref sError);
                                    // With fewer than three tables, the loops below throw on
                                    // Tables[2]. The catch then empties the report and the request
                                    // stays pending.
                                    if (dsData != null && dsData.Tables.Count > 2)
                                    {
                                        HtmlEncodeColumns(dsData.Tables[0], "CityName", "AgencyName", "ChannelName");
                                        HtmlEncodeColumns(dsData.Tables[2], "ProductName");
                                    }

                                    #endregion Data From DB

                                    // A null data set closes the request in the else branch. A set
                                    // with at least one table goes on to build the body.
                                    if (dsData != null && dsData.Tables.Count > 0)
                                    {
                                        #region Create HTML For Email Body

                                        // This layout uses a sans-serif font stack and cell
                                        // spacing 2 instead of the Calibri tables above.
                                        sHTMLReport = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                        sHTMLReport = sHTMLReport + "<font style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif;'>";

                                        sHTMLReport = sHTMLReport + "<BR><BR><BR>";

                                        // The encoded Description sits above the table. This
                                        // report has no Criteria line.
                                        sHTMLReport = sHTMLReport + Convert.ToString(dr["Description"]);

                                        sHTMLReport = sHTMLReport + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='2' cellPadding='0' style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif; background:white;'>";

                                        #region First Header Row

                                        // First header row: six fixed columns spanning both header
                                        // rows, then one two-column group per product.
                                        sHTMLReport = sHTMLReport + "<tr>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "SR#";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "City";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Agency";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Channel";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2' style='text-align: center;'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Total Man Days";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</td>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2' style='text-align: center;'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Man Days Working";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</td>";

                                        // Tables[2] is walked for both header rows and again for
                                        // every body row. Product order therefore comes only from
                                        // its row order, and each body row lines up with the
                                        // headers. Products P and Q give the groups P: Total
                                        // Sales, MTD and then Q: Total Sales, MTD.
                                        foreach (DataRow drProduct in dsData.Tables[2].Rows)
                                        {
                                            sHTMLReport = sHTMLReport + "<th colspan='2' style='text-align: center;'>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drProduct["ProductName"]);
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                        }

                                        sHTMLReport = sHTMLReport + "</tr>";

                                        #endregion First Header Row

                                        #region Second Header Row

                                        // The second header row holds only the Total Sales and MTD
                                        // labels under each product, because the fixed columns
                                        // already span two rows.
                                        sHTMLReport = sHTMLReport + "<tr>";
                                        foreach (DataRow drProduct in dsData.Tables[2].Rows)
                                        {
                                            sHTMLReport = sHTMLReport + "<th style='text-align: center;'>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Total Sales";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</th>";
                                            sHTMLReport = sHTMLReport + "<th style='text-align: center;'>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "MTD";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</th>";
                                        }
                                        sHTMLReport = sHTMLReport + "</tr>";

                                        #endregion Second Header Row

                                        // One body row per Tables[0] row, with SR# from its SrNo
                                        // column.
                                        foreach (DataRow drSummary in dsData.Tables[0].Rows)
                                        {
                                            sHTMLReport = sHTMLReport + "<tr>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["SrNo"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["CityName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["AgencyName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["ChannelName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td style='text-align: center;'>";
                                            // Total Man Days shows TotalPromoter and Man Days
                                            // Working shows PresentPromoter. PresentPromoter is
                                            // also the divisor for MTD below.
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["TotalPromoter"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td style='text-align: center;'>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["PresentPromoter"]);
                                            sHTMLReport = sHTMLReport + "</td>";

                                            // For each product, looks up the Tables[1] sales row
                                            // for this city, agency, channel and product.
                                            foreach (DataRow drProduct in dsData.Tables[2].Rows)
                                            {
                                                // The filter is built from the ids as bare numbers.
                                                // A DBNull id becomes an empty string and gives an
                                                // expression such as 'CityId =  And ...'. Setting
                                                // RowFilter with that expression throws, and the
                                                // request falls into the catch.
                                                dsData.Tables[1].DefaultView.RowFilter = "CityId = " + Convert.ToString(drSummary["CityId"]) + " And \r\n" +
                                                                                                                "AgencyId = " + Convert.ToString(drSummary["AgencyId"]) + " And \r\n" +
                                                                                                                "ChannelId = " + Convert.ToString(drSummary["ChannelId"]) + " And \r\n" +
                                                                                                                "ProductId = " + Convert.ToString(drProduct["ProductId"]);
                                                // Each ToTable call copies the filtered rows into a
                                                // new table. The first match supplies TotalSales and
                                                // any further matches are ignored.
                                                if (dsData.Tables[1].DefaultView.ToTable().Rows.Count > 0)
                                                {
                                                    sHTMLReport = sHTMLReport + "<td style='text-align: center;'>";
                                                    sHTMLReport = sHTMLReport + Convert.ToString(dsData.Tables[1].DefaultView.ToTable().Rows[0]["TotalSales"]);
                                                    sHTMLReport = sHTMLReport + "</td>";

                                                    #region MTD

                                                    // MTD is TotalSales divided by PresentPromoter,
                                                    // rounded to 2 decimals, and stays 0 when
                                                    // PresentPromoter is 0. For example, 125 over 4
                                                    // gives 31.25 and 100 over 3 gives 33.33.
                                                    decimal dMTD = new decimal();
                                                    if (Convert.ToDecimal(drSummary["PresentPromoter"]) > 0)
                                                        dMTD = Math.Round(Convert.ToDecimal(dsData.Tables[1].DefaultView.ToTable().Rows[0]["TotalSales"]) / Convert.ToDecimal(drSummary["PresentPromoter"]), 2);

                                                    sHTMLReport = sHTMLReport + "<td style='text-align: center;'>";
                                                    sHTMLReport = sHTMLReport + Convert.ToString(dMTD);
                                                    sHTMLReport = sHTMLReport + "</td>";

                                                    #endregion MTD
                                                }
                                                else
                                                {
                                                    // No sales row for this product: both cells show 0,
                                                    // which keeps the two-column group aligned.
                                                    sHTMLReport = sHTMLReport + "<td style='text-align: center;'>0</td>";
                                                    sHTMLReport = sHTMLReport + "<td style='text-align: center;'>0</td>";
                                                }
                                                // Clearing the filter after each lookup leaves
                                                // Tables[1] unfiltered for the next product and row.
                                                dsData.Tables[1].DefaultView.RowFilter = string.Empty;
                                            }

                                            sHTMLReport = sHTMLReport + "</tr>";
                                        }

                                        // Closing the table ends the body. Nothing follows it.
                                        sHTMLReport = sHTMLReport + "</Table>";

                                        #endregion Create HTML For Email Body
                                    }
                                    else
                                    {
                                        // With no data set, the request is closed without an
                                        // email.
                                        sSpEmail = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSpEmail, sConnectionString, sProvider);
                                    }
                                }
                                catch
                                {
                                    sHTMLReport = string.Empty; sHTMLReport_Attach = string.Empty;
                                }

                                // A send happens only when the body was built. A caught failure or
                                // a null data set leaves both strings empty.
                                if (!string.IsNullOrEmpty(sHTMLReport) || !string.IsNullOrEmpty(sHTMLReport_Attach))
                                {
                                    try
                                    {
                                        string sErrorDescription = string.Empty;

                                        #region Subject
                                        DateTime dServerDateTime = DateTime.UtcNow;
                                        dServerDateTime = dServerDateTime.AddMinutes(330);
                                        string sEmailSubject = dServerDateTime.ToString("dd-MMM-yyyy HH:mm");
                                        #endregion Subject

                                        bool isMsgSent = false;
                                        // Sent without an attachment. The subject is the group
                                        // label plus the shifted timestamp, without the Status
                                        // Report wording used elsewhere.
                                        isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                        Convert.ToString(dr["CCEmails"]),
                                                                        "Contoso Merch - Food App - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                        sHTMLReport,
                                                                        sSMTPServer_IxvoTix,
                                                                        iSMTPPort_IxvoTix,
                                                                        sSMTPUserName_IxvoTix,
                                                                        sSMTPPassword_IxvoTix,
                                                                        blnEnableSSL_IxvoTix,
                                                                        string.Empty,
                                                                        ref sErrorDescription
                                                                        );
                                        // This branch has no summary step, so Status follows the
                                        // send result alone.
                                        if (isMsgSent)
                                        {
                                            sQuery = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                        }
                                        else
                                        {
                                            sQuery = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                #endregion City Wise
                            }
                            else if (Convert.ToInt32(dr["PromoterType"]) == 11 && Convert.ToInt32(dr["Level"]) == 2)
                            {
                                #region Promoter Wise

                                // Promoter-wise branch: one table with per-product totals and a
                                // per-day breakdown, sent as the body and also attached as a file,
                                // followed by an optional summary email.
                                string sHTMLReport = string.Empty;
                                string sHTMLReport_Attach = string.Empty;

                                try
                                {
                                    #region Validate All Date Request

                                    // Both dates bound the per-day columns below.
                                    // Convert.ToDateTime throws on a null or unparsable value, and
                                    // the catch then leaves the request pending. The time of day
                                    // is kept, so the day loop steps from From_Date's time. With
                                    // From at 08:00 on day 1 and To at 00:00 on day 3 there are
                                    // two day columns; with both at 00:00 there are three.
                                    DateTime dFromDate = Convert.ToDateTime(dr["From_Date"]);
                                    DateTime dToDate = Convert.ToDateTime(dr["To_Date"]);

                                    #endregion Validate All Date Request

                                    #region Data From DB

                                    string sError = string.Empty;
                                    // OpType 'PromoterWise_Email' with the same filters as the
                                    // city-wise call.
                                    string sSpEmail = "Exec [uspPost_MultiProduct] @OpType = 'PromoterWise_Email', \r\n" +
                                                                        "@PromoterId = '" + Convert.ToString(dr["PromoterId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@CityId = '" + Convert.ToString(dr["City"]).Replace("'", "''") + "', \r\n" +
                                                                        "@StateId = '" + Convert.ToString(dr["State"]).Replace("'", "''") + "', \r\n" +
                                                                        "@AgencyId = '" + Convert.ToString(dr["AgencyId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@SupervisorId = '" + Convert.ToString(dr["SupervisorId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@ProductId = '" + Convert.ToString(dr["ProductId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@FromDate = '" + Convert.ToString(dr["From_Date"]).Replace("'", "''") + "', \r\n" +
                                                                        "@ToDate = '" + Convert.ToString(dr["To_Date"]).Replace("'", "''") + "',\r\n" +
                                                                        "@ChannelId = '" + Convert.ToString(dr["ChannelId"]).Replace("'", "''") + "'";
                                    // Reads four tables by position. Tables[0] has one row per
                                    // promoter with identity, man-day and availability columns.
                                    // Tables[1] has sales per promoter and product. Tables[2]
                                    // lists the products. Tables[3] has per-day stock values per
                                    // promoter, product and PostFilterDate.
                                    DataSet dsData = DBHelper.FillDataset(sProvider, sConnectionString, sSpEmail, ref sError);
                                    // If Tables[3] is absent, the per-day lookups below throw and
                                    // the catch leaves the request pending.
                                    if (dsData != null && dsData.Tables.Count > 2)
                                    {
                                        HtmlEncodeColumns(dsData.Tables[0], "CityName", "AgencyName", "PromoterName", "ChannelName", "ASMName", "ASEName", "StoreName", "StoreCode");
                                        HtmlEncodeColumns(dsData.Tables[2], "ProductName");
                                    }

                                    #endregion Data From DB

                                    if (dsData != null && dsData.Tables.Count > 0)
                                    {
                                        #region Create HTML For Email Body

                                        sHTMLReport = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                        sHTMLReport = sHTMLReport + "<font style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif;'>";

                                        sHTMLReport = sHTMLReport + "<BR><BR><BR>";

                                        sHTMLReport = sHTMLReport + Convert.ToString(dr["Description"]);

                                        sHTMLReport = sHTMLReport + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='2' cellPadding='0' style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif; background:white;'>";

                                        #region First Header Row

                                        // First header row: 15 fixed columns spanning both header
                                        // rows, one two-column group per product, then one group
                                        // per day spanning one column per product.
                                        sHTMLReport = sHTMLReport + "<tr>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "SR#";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "City";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Agency";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Promoter";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Channel";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "ASM Name";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "ASE Name";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Store Name";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Store Code";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Man Days Working";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        // The five availability headers are fixed labels. Their
                                        // values come from Is1LtrAvailable through
                                        // IsBengaliKhichdiAvailable, in the same order, in each
                                        // body row.
                                        sHTMLReport = sHTMLReport + "1 Ltr Not Available (Days)";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "5 Ltr Not Available (Days)";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Gujarati Khichdi Not Available (Days)";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Punjabi Khichdi Not Available (Days)";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";
                                        sHTMLReport = sHTMLReport + "<th rowspan='2'>";
                                        sHTMLReport = sHTMLReport + "<B>";
                                        sHTMLReport = sHTMLReport + "Bengali Khichdi Not Available (Days)";
                                        sHTMLReport = sHTMLReport + "</B>";
                                        sHTMLReport = sHTMLReport + "</th>";

                                        // Counts the products while their headers are written. The
                                        // count becomes the colspan of each day header, so 3
                                        // products give colspan='3' per day.
                                        int iFirstTotalCol = 0;

                                        foreach (DataRow drProduct in dsData.Tables[2].Rows)
                                        {
                                            sHTMLReport = sHTMLReport + "<th colspan='2' style='text-align: center;'>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drProduct["ProductName"]);
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</th>";

                                            iFirstTotalCol = iFirstTotalCol + 1;
                                        }

                                        // One header cell per day from From_Date to To_Date
                                        // inclusive, formatted as day, month abbreviation and
                                        // year.
                                        for (DateTime dDate = dFromDate; dDate <= dToDate; dDate = dDate.AddDays(1))
                                        {
                                            sHTMLReport = sHTMLReport + "<th colspan='" + iFirstTotalCol + "' style='text-align: center;'>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + dDate.ToString("dd-MMM-yyyy");
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</th>";
                                        }


                                        sHTMLReport = sHTMLReport + "</tr>";

                                        #endregion First Header Row

                                        #region Second Header Row

                                        // Second header row: Total Sales and MTD under each
                                        // product, then the product names again under each day.
                                        sHTMLReport = sHTMLReport + "<tr>";
                                        foreach (DataRow drProduct in dsData.Tables[2].Rows)
                                        {
                                            sHTMLReport = sHTMLReport + "<th style='text-align: center;'>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Total Sales";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</th>";
                                            sHTMLReport = sHTMLReport + "<th style='text-align: center;'>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "MTD";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</th>";
                                        }


                                        // Repeats the product names under every day. With 3
                                        // products and 7 days this adds 21 header cells.
                                        for (DateTime dDate = dFromDate; dDate <= dToDate; dDate = dDate.AddDays(1))
                                        {
                                            foreach (DataRow drProduct in dsData.Tables[2].Rows)
                                            {
                                                sHTMLReport = sHTMLReport + "<th style='text-align: center;'>";
                                                sHTMLReport = sHTMLReport + "<B>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(drProduct["ProductName"]);
                                                sHTMLReport = sHTMLReport + "</B>";
                                                sHTMLReport = sHTMLReport + "</th>";
                                            }
                                        }

                                        sHTMLReport = sHTMLReport + "</tr>";

                                        #endregion Second Header Row

                                        // One body row per Tables[0] row: 15 fixed cells, 2 per
                                        // product, then one per product per day, matching both
                                        // header rows.
                                        foreach (DataRow drSummary in dsData.Tables[0].Rows)
                                        {
                                            sHTMLReport = sHTMLReport + "<tr>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["SrNo"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["CityName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["AgencyName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["PromoterName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["ChannelName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["ASMName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["ASEName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["StoreName"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["StoreCode"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            // ManDaysWorking is shown here and used below as the
                                            // MTD divisor.
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["ManDaysWorking"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            // Each availability value is written as returned,
                                            // under its Not Available (Days) header.
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["Is1LtrAvailable"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["Is5LtrAvailable"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["IsGujaratiKhichdiAvailable"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["IsPunjabiKhichdiAvailable"]);
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(drSummary["IsBengaliKhichdiAvailable"]);
                                            sHTMLReport = sHTMLReport + "</td>";

                                            // Per-product totals, two cells each, in the Tables[2]
                                            // order the headers use.
                                            foreach (DataRow drProduct in dsData.Tables[2].Rows)
                                            {
                                                // Matches sales by promoter and product only. If a
                                                // promoter appears in several Tables[0] rows, each
                                                // of those rows shows the same totals.
                                                dsData.Tables[1].DefaultView.RowFilter = "PromoterId = " + Convert.ToString(drSummary["PromoterId"]) + " And \r\n" +
                                                                                                                "ProductId = " + Convert.ToString(drProduct["ProductId"]);
                                                if (dsData.Tables[1].DefaultView.ToTable().Rows.Count > 0)
                                                {
                                                    sHTMLReport = sHTMLReport + "<td style='text-align: center;'>";
                                                    sHTMLReport = sHTMLReport + Convert.ToString(dsData.Tables[1].DefaultView.ToTable().Rows[0]["TotalSales"]);
                                                    sHTMLReport = sHTMLReport + "</td>";

                                                    #region MTD

                                                    // MTD is TotalSales over working man-days, rounded
                                                    // to 2 decimals, and 0 when there are none. For
                                                    // example, 90 over 4 gives 22.5.
                                                    decimal dMTD = new decimal();
                                                    if (Convert.ToDecimal(drSummary["MandaysWorking"]) > 0)
                                                        dMTD = Math.Round(Convert.ToDecimal(dsData.Tables[1].DefaultView.ToTable().Rows[0]["TotalSales"]) / Convert.ToDecimal(drSummary["MandaysWorking"]), 2);

                                                    sHTMLReport = sHTMLReport + "<td style='text-align: center;'>";
                                                    sHTMLReport = sHTMLReport + Convert.ToString(dMTD);
                                                    sHTMLReport = sHTMLReport + "</td>";

                                                    #endregion MTD
                                                }
                                                else
                                                {
                                                    sHTMLReport = sHTMLReport + "<td style='text-align: center;'>0</td>";
                                                    sHTMLReport = sHTMLReport + "<td style='text-align: center;'>0</td>";
                                                }
                                                dsData.Tables[1].DefaultView.RowFilter = string.Empty;
                                            }

                                            // For each day and product, writes the StockValue of
                                            // the first Tables[3] row for this promoter whose
                                            // PostFilterDate matches the day, or 0 when there is
                                            // none.
                                            for (DateTime dDate = dFromDate; dDate <= dToDate; dDate = dDate.AddDays(1))
                                            {
                                                foreach (DataRow drProduct in dsData.Tables[2].Rows)
                                                {
                                                    // PostFilterDate is compared as quoted text, so it
                                                    // must come back in the same dd/MM/yyyy form. In
                                                    // this format, ToString replaces each slash with the
                                                    // current culture's date separator, so on a culture
                                                    // using dots the filter looks for dots.
                                                    dsData.Tables[3].DefaultView.RowFilter = "PromoterId = " + Convert.ToString(drSummary["PromoterId"]) + " \r\n" +
                                                                                                                    "And ProductId = " + Convert.ToString(drProduct["ProductId"]) + " \r\n" +
                                                                                                                    "And PostFilterDate = '" + dDate.ToString("dd/MM/yyyy") + "'";
                                                    if (dsData.Tables[3].DefaultView.ToTable().Rows.Count > 0)
                                                    {
                                                        sHTMLReport = sHTMLReport + "<td style=\"text-align: center;\">";
                                                        sHTMLReport = sHTMLReport + Convert.ToString(dsData.Tables[3].DefaultView.ToTable().Rows[0]["StockValue"]);
                                                        sHTMLReport = sHTMLReport + "</td>";
                                                    }
                                                    else
                                                    {
                                                        sHTMLReport = sHTMLReport + "<td style=\"text-align: center;\">";
                                                        sHTMLReport = sHTMLReport + "0";
                                                        sHTMLReport = sHTMLReport + "</td>";
                                                    }
                                                }
                                                // The filter is cleared once per day. Within the
                                                // day, each product's lookup replaces it.
                                                dsData.Tables[3].DefaultView.RowFilter = string.Empty;
                                            }

                                            // Closes the row after the last day's cells.
                                            sHTMLReport = sHTMLReport + "</tr>";
                                        }

                                        sHTMLReport = sHTMLReport + "</Table>";

                                        #endregion Create HTML For Email Body
                                    }
                                    else
                                    {
                                        // With no data set, the request is closed and blnMainSent
                                        // is set. A summary sent below then cannot reopen it, and
                                        // an empty summary leaves Status at '1'.
                                        sSpEmail = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSpEmail, sConnectionString, sProvider);
                                        blnMainSent = true;
                                    }
                                }
                                catch
                                {
                                    sHTMLReport = string.Empty; sHTMLReport_Attach = string.Empty;
                                }

                                // The send block runs only when the body was built.
                                if (!string.IsNullOrEmpty(sHTMLReport) || !string.IsNullOrEmpty(sHTMLReport_Attach))
                                {
                                    try
                                    {
                                        #region Write To File If Summary First

                                        // The full body is also saved to a file ending in
                                        // _Summary.html, and that file is attached to the same
                                        // email. Body and attachment carry the same table.
                                        string sAttchPath = string.Empty;

                                        try
                                        {
                                            // Named from the current local time down to the
                                            // second. A second request in the same second reuses
                                            // the name, and FileMode.Create replaces the file.
                                            sAttchPath = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\HTML\\NordeLix_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + "_Summary.html";

                                            using (FileStream fs = new FileStream(sAttchPath, FileMode.Create))
                                            {
                                                using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                                {
                                                    w.WriteLine(sHTMLReport);
                                                }
                                            }
                                        }
                                        catch
                                        {
                                        }

                                        #endregion Write To File If Summary First

                                        string sErrorDescription = string.Empty;

                                        #region Subject
                                        DateTime dServerDateTime = DateTime.UtcNow;
                                        dServerDateTime = dServerDateTime.AddMinutes(330);
                                        string sEmailSubject = dServerDateTime.ToString("dd-MMM-yyyy HH:mm");
                                        #endregion Subject

                                        bool isMsgSent = false;

                                        // Main email: the table as body plus the saved copy at
                                        // sAttchPath as attachment. The path is passed even if the
                                        // write above failed.
                                        isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                        Convert.ToString(dr["CCEmails"]),
                                                                        "Contoso Merch - Food App - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                        sHTMLReport,
                                                                        sSMTPServer_IxvoTix,
                                                                        iSMTPPort_IxvoTix,
                                                                        sSMTPUserName_IxvoTix,
                                                                        sSMTPPassword_IxvoTix,
                                                                        blnEnableSSL_IxvoTix,
                                                                        sAttchPath,
                                                                        ref sErrorDescription
                                                                        );
                                        // The summary send below, when IsSummary is 1, keeps
                                        // this Status.
                                        if (isMsgSent)
                                        {
                                            sQuery = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                            blnMainSent = true;
                                        }
                                        else
                                        {
                                            sQuery = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Runs whether or not the main email above succeeded, and as a
                                // separate email; Status follows the main email.
                                if (Convert.ToInt32(dr["IsSummary"]) == 1)
                                {
                                    #region Summary

                                    // sHTMLReport_Plain is the summary body for AttchType other
                                    // than 1. sHTMLReport_Attach_Plain is the short body for
                                    // AttchType 1. sHTMLReport_Attach_Summary is the table written
                                    // to sSummaryFile.
                                    string sHTMLReport_Plain = string.Empty;
                                    string sSummaryFile = string.Empty;
                                    string sHTMLReport_Attach_Plain = string.Empty;
                                    string sHTMLReport_Attach_Summary = string.Empty;

                                    #region HTML Generator

                                    try
                                    {
                                        #region Data From DB

                                        string sError = string.Empty;
                                        // The summary procedure takes the same filters as the main
                                        // call, without ChannelId or OpType.
                                        string sSpEmail = "Exec [uspPostInfo_AllPost_Summary] \r\n" +
                                                                            "@PromoterId = '" + Convert.ToString(dr["PromoterId"]).Replace("'", "''") + "', \r\n" +
                                                                            "@CityId = '" + Convert.ToString(dr["City"]).Replace("'", "''") + "', \r\n" +
                                                                            "@StateId = '" + Convert.ToString(dr["State"]).Replace("'", "''") + "', \r\n" +
                                                                            "@AgencyId = '" + Convert.ToString(dr["AgencyId"]).Replace("'", "''") + "', \r\n" +
                                                                            "@SupervisorId = '" + Convert.ToString(dr["SupervisorId"]).Replace("'", "''") + "', \r\n" +
                                                                            "@ProductId = '" + Convert.ToString(dr["ProductId"]).Replace("'", "''") + "', \r\n" +
                                                                            "@FromDate = '" + Convert.ToString(dr["From_Date"]).Replace("'", "''") + "', \r\n" +
                                                                            "@ToDate = '" + Convert.ToString(dr["To_Date"]).Replace("'", "''") + "'";
                                        // Reads Criteria from the first row, plus per-row
                                        // promoter, store, agency, stock, day-count and MTD
                                        // columns.
                                        DataTable dtSummary = DBHelper.FillTable(sProvider, sConnectionString, sSpEmail, ref sError);
                                        // Encodes the summary's text columns. Criteria is not
                                        // among them.
                                        HtmlEncodeColumns(dtSummary, "PromoterName", "CityName", "StoreCode", "StoreName", "StoreAddress", "AgencyName", "SupervisorName", "AgencyPersonName");

                                        #endregion Data From DB

                                        // Without summary rows nothing is sent. Status is set to
                                        // '1' only when the main email went.
                                        if (dtSummary != null && dtSummary.Rows.Count > 0)
                                        {
                                            // AttchType 1 sends a short body with the summary
                                            // table as a file. Any other value puts the table in
                                            // the body.
                                            if (Convert.ToInt32(dr["AttchType"]) == 1)
                                            {
                                                #region Create HTML For Email Body

                                                // Short body for the attachment layout: Criteria
                                                // from the first row, then the Description.
                                                sHTMLReport_Attach_Plain = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + "<BR><BR><BR>";
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + Convert.ToString(dtSummary.Rows[0]["Criteria"]);
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + "<BR><BR><BR>";
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + Convert.ToString(dr["Description"]);

                                                sHTMLReport_Attach_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                // 12-column summary table: SR#, Promoter, City,
                                                // Store Code, Store Name, Store Address, Agency,
                                                // Supervisor, Agency Person, Stock Value, Total Days
                                                // and MTD.
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<tr>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "SR#";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Promoter Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "City Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Store Code";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Store Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Store Address";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Agency Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Supervisor Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Agency Person Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Stock Value";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Total Days";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "MTD";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</tr>";

                                                // Summary rows take SR# from SrNo and show stock,
                                                // total days and MTD as returned. No arithmetic
                                                // happens here.
                                                foreach (DataRow drSummary in dtSummary.Rows)
                                                {
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<tr>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["SrNo"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["PromoterName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["CityName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["StoreCode"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["StoreName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["StoreAddress"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["AgencyName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["SupervisorName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["AgencyPersonName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["StockValue"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["TotalDays"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["MTD"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";

                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</tr>";
                                                }

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</Table>";

                                                #region Write HTML Data To File

                                                try
                                                {
                                                    // Uses the same naming pattern as the main report
                                                    // file above. When both are written in the same
                                                    // second they share one name, and this write
                                                    // replaces the file the main email has already sent.
                                                    sSummaryFile = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\HTML\\NordeLix_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + "_Summary.html";

                                                    using (FileStream fs = new FileStream(sSummaryFile, FileMode.Create))
                                                    {
                                                        using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                                        {
                                                            w.WriteLine(sHTMLReport_Attach_Summary);
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }

                                                #endregion Write HTML Data To File

                                                #endregion Create HTML For Email Body
                                            }
                                            else
                                            {
                                                #region Create HTML For Email Body

                                                // Body-only summary: Criteria, Description and the
                                                // same 12 columns as the attached version.
                                                sHTMLReport_Plain = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<BR><BR><BR>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(dtSummary.Rows[0]["Criteria"]);
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<BR><BR><BR>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(dr["Description"]);
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "<tr>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "SR#";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Promoter Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "City Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Store Code";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Store Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Store Address";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Agency Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Supervisor Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Agency Person Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Stock Value";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Total Days";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "MTD";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "</tr>";

                                                foreach (DataRow drSummary in dtSummary.Rows)
                                                {
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<tr>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["SrNo"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["PromoterName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["CityName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["StoreCode"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["StoreName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["StoreAddress"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["AgencyName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["SupervisorName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["AgencyPersonName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["StockValue"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["TotalDays"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["MTD"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</tr>";
                                                }

                                                sHTMLReport_Plain = sHTMLReport_Plain + "</Table>";

                                                #endregion Create HTML For Email Body
                                            }
                                        }
                                        else if (blnMainSent)
                                        {
                                            // With no summary rows the request is closed here
                                            // when the main email above went.
                                            sSpEmail = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sSpEmail, sConnectionString, sProvider);
                                        }
                                    }
                                    catch
                                    {
                                        // A failure clears both summary bodies. No summary is
                                        // sent, and Status keeps whatever the main email left.
                                        sHTMLReport_Plain = string.Empty; sHTMLReport_Attach_Plain = string.Empty;
                                    }

                                    // A summary email goes out only when one of the two summary
                                    // bodies was built.
                                    if (!string.IsNullOrEmpty(sHTMLReport_Plain) || !string.IsNullOrEmpty(sHTMLReport_Attach_Plain))
                                    {
                                        try
                                        {
                                            string sErrorDescription = string.Empty;

                                            #region Subject
                                            DateTime dServerDateTime = DateTime.UtcNow;
                                            dServerDateTime = dServerDateTime.AddMinutes(330);
                                            string sEmailSubject = dServerDateTime.ToString("dd-MMM-yyyy HH:mm");
                                            #endregion Subject

                                            bool isMsgSent = false;
                                            // With AttchType 1 the short header is the body and
                                            // sSummaryFile is the attachment.
                                            if (Convert.ToInt32(dr["AttchType"]) == 1)
                                            {
                                                isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                                Convert.ToString(dr["CCEmails"]),
                                                                                "Contoso Merch - Food App - Status Report - Summary - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                                sHTMLReport_Attach_Plain,
                                                                                sSMTPServer_IxvoTix,
                                                                                iSMTPPort_IxvoTix,
                                                                                sSMTPUserName_IxvoTix,
                                                                                sSMTPPassword_IxvoTix,
                                                                                blnEnableSSL_IxvoTix,
                                                                                sSummaryFile,
                                                                                ref sErrorDescription
                                                                                );
                                            }
                                            else
                                            {
                                                isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                                Convert.ToString(dr["CCEmails"]),
                                                                                "Contoso Merch - Food App - Status Report - Summary - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                                sHTMLReport_Plain,
                                                                                sSMTPServer_IxvoTix,
                                                                                iSMTPPort_IxvoTix,
                                                                                sSMTPUserName_IxvoTix,
                                                                                sSMTPPassword_IxvoTix,
                                                                                blnEnableSSL_IxvoTix,
                                                                                string.Empty,
                                                                                ref sErrorDescription
                                                                                );
                                            }
                                            // Outcomes: summary and main both sent writes '1'.
                                            // Main not sent writes '0' whatever the summary did.
                                            // Summary failed after the main was sent writes
                                            // nothing, so the '1' stays.
                                            if (isMsgSent && blnMainSent)
                                            {
                                                // Success closes the request when the main report
                                                // above went too.
                                                sQuery = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                            }
                                            else if (!blnMainSent)
                                            {
                                                // Status is shared with the main email sent above. A
                                                // summary failure leaves it at '1' when the main
                                                // email already went out, so that one is not sent
                                                // again.
                                                sQuery = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    #endregion HTML Generator

                                    #endregion Summary
                                }

                                #endregion Promoter Wise
                            }
                            else
                            {
                                #region Fetch All

                                // Holds the promoter of the previous row so that a spacer row can
                                // separate promoters. 0 means no row has been written yet.
                                int iPromoterId = 0;

                                // sHTMLReport is the table, sHTMLReport_Attach the short body for
                                // AttchType 1, and sReportFile the attachment path. sReportFile is
                                // later reused for the summary file.
                                string sHTMLReport = string.Empty;
                                string sHTMLReport_Attach = string.Empty;
                                string sReportFile = string.Empty;

                                try
                                {
                                    #region Data From DB

                                    string sError = string.Empty;
                                    // Same filters as the summary call, without ChannelId.
                                    string sSpEmail = "Exec [uspPostInfo_AllPost] \r\n" +
                                                                        "@PromoterId = '" + Convert.ToString(dr["PromoterId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@CityId = '" + Convert.ToString(dr["City"]).Replace("'", "''") + "', \r\n" +
                                                                        "@StateId = '" + Convert.ToString(dr["State"]).Replace("'", "''") + "', \r\n" +
                                                                        "@AgencyId = '" + Convert.ToString(dr["AgencyId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@SupervisorId = '" + Convert.ToString(dr["SupervisorId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@ProductId = '" + Convert.ToString(dr["ProductId"]).Replace("'", "''") + "', \r\n" +
                                                                        "@FromDate = '" + Convert.ToString(dr["From_Date"]).Replace("'", "''") + "', \r\n" +
                                                                        "@ToDate = '" + Convert.ToString(dr["To_Date"]).Replace("'", "''") + "'";
                                    // Each row carries date, times, duration, sales and three
                                    // photo columns, read by name below.
                                    DataTable dtPost = DBHelper.FillTable(sProvider, sConnectionString, sSpEmail, ref sError);
                                    // Encodes the text columns shown in the table. ForDate, the
                                    // times and Criteria are inserted as returned.
                                    HtmlEncodeColumns(dtPost, "AgencyName", "SupervisorName", "CityName", "PromoterName", "StoreName", "StoreCode", "StoreAddress");

                                    #endregion Data From DB

                                    if (dtPost != null && dtPost.Rows.Count > 0)
                                    {
                                        // AttchType 1 gives the short body plus the table as a
                                        // file. Any other value puts Criteria, Description and the
                                        // table in the body.
                                        if (Convert.ToInt32(dr["AttchType"]) == 1)
                                        {
                                            #region HTML HTML To File

                                            // Short body: Criteria from the first row and the
                                            // Description.
                                            sHTMLReport_Attach = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sHTMLReport_Attach = sHTMLReport_Attach + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            sHTMLReport_Attach = sHTMLReport_Attach + "<BR><BR><BR>";
                                            sHTMLReport_Attach = sHTMLReport_Attach + Convert.ToString(dtPost.Rows[0]["Criteria"]);
                                            sHTMLReport_Attach = sHTMLReport_Attach + "<BR><BR><BR>";
                                            sHTMLReport_Attach = sHTMLReport_Attach + Convert.ToString(dr["Description"]);
                                            #endregion HTML HTML To File

                                            #region Create HTML For Email Body

                                            sHTMLReport = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sHTMLReport = sHTMLReport + "<font style='font-size:10.0pt; font-family:Calibri;'>";

                                            // 18 columns: SR#, Date, Agency, Supervisor, City,
                                            // Promoter, Store, Store Code, Store Address, the
                                            // three times, Duration, Sales(LTR), MTD(LTR) and
                                            // three photos.
                                            sHTMLReport = sHTMLReport + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            sHTMLReport = sHTMLReport + "<tr>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "SR#";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Date";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Agency";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Supervisor";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "City";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Promoter";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Store";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Store Code";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Store Address";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "In Time";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "MidDay";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Out Time";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Duration";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Sales(LTR)";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "MTD(LTR)";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";

                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Photo 1";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Photo 2";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Photo 3";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";

                                            sHTMLReport = sHTMLReport + "</tr>";

                                            foreach (DataRow dri in dtPost.Rows)
                                            {
                                                // When the promoter changes from the previous row, a
                                                // spacer row is written first, except before the
                                                // first promoter. Rows of one promoter must
                                                // therefore arrive together, or a spacer appears at
                                                // every switch. Convert.ToInt32 throws on a null
                                                // PromoterId, and the catch then drops the email.
                                                if (iPromoterId != Convert.ToInt32(dri["PromoterId"]))
                                                {
                                                    if (iPromoterId != 0)
                                                    {
                                                        sHTMLReport = sHTMLReport + "<tr>&nbsp;</tr>";
                                                    }

                                                    iPromoterId = Convert.ToInt32(dri["PromoterId"]);
                                                }

                                                sHTMLReport = sHTMLReport + "<tr>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["SrNo"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                // The Date column shows ForDate as returned.
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["ForDate"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["AgencyName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["SupervisorName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["CityName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["PromoterName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreCode"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreAddress"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                // The three time cells are written as returned.
                                                // Their photos go in the last three cells of the
                                                // row.
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["InTime"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["MidDay"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["OutTime"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["TimeDiffDisp"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["StockValue"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["MTD"]);
                                                sHTMLReport = sHTMLReport + "</td>";

                                                string sInTime_AttchmentPath = string.Empty;
                                                string sMidDay_AttchmentPath = string.Empty;
                                                string sOutTime_AttchmentPath = string.Empty;

                                                string sInTime_Thumbnail = string.Empty;
                                                string sMidDay_Thumbnail = string.Empty;
                                                string sOutTime_Thumbnail = string.Empty;

                                                #region In Time Image

                                                try
                                                {
                                                    // Same path mapping and cache as in the daily
                                                    // attendance report, including the empty src left
                                                    // in the cell when a later step throws.
                                                    if (!string.IsNullOrEmpty(Convert.ToString(dri["InTime_PostPhoto"])))
                                                    {
                                                        sInTime_AttchmentPath = Convert.ToString(dri["InTime_PostPhoto"]);
                                                        sInTime_AttchmentPath = sInTime_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                        sInTime_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sInTime_AttchmentPath);

                                                        if (!File.Exists(sInTime_Thumbnail))
                                                        {
                                                            using (Image objImage = Image.FromFile(sInTime_AttchmentPath))
                                                            using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                                SavePNG(sInTime_Thumbnail, objThumbnail, Convert.ToString(dri["InTime"]));
                                                        }

                                                        sInTime_Thumbnail = sInTime_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch
                                                {
                                                    sInTime_Thumbnail = string.Empty;
                                                }

                                                #endregion In Time Image

                                                #region MidDay Image

                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(dri["MidDay_PostPhoto"])))
                                                    {
                                                        sMidDay_AttchmentPath = Convert.ToString(dri["MidDay_PostPhoto"]);
                                                        sMidDay_AttchmentPath = sMidDay_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                        sMidDay_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sMidDay_AttchmentPath);

                                                        if (!File.Exists(sMidDay_Thumbnail))
                                                        {
                                                            using (Image objImage = Image.FromFile(sMidDay_AttchmentPath))
                                                            using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                                SavePNG(sMidDay_Thumbnail, objThumbnail, Convert.ToString(dri["MidDay"]));
                                                        }

                                                        sMidDay_Thumbnail = sMidDay_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch
                                                {
                                                    sMidDay_Thumbnail = string.Empty;
                                                }

                                                #endregion MidDay Image

                                                #region Out Time Image

                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(dri["OutTime_PostPhoto"])))
                                                    {
                                                        sOutTime_AttchmentPath = Convert.ToString(dri["OutTime_PostPhoto"]);
                                                        sOutTime_AttchmentPath = sOutTime_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                        sOutTime_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sOutTime_AttchmentPath);

                                                        if (!File.Exists(sOutTime_Thumbnail))
                                                        {
                                                            using (Image objImage = Image.FromFile(sOutTime_AttchmentPath))
                                                            using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                                SavePNG(sOutTime_Thumbnail, objThumbnail, Convert.ToString(dri["OutTime"]));
                                                        }

                                                        sOutTime_Thumbnail = sOutTime_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch
                                                {
                                                    sOutTime_Thumbnail = string.Empty;
                                                }

                                                #endregion Out Time Image

                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + "<img src='" + sInTime_Thumbnail + "' width='150px' height='150px' alt=''>";
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + "<img src='" + sMidDay_Thumbnail + "' width='150px' height='150px' alt=''>";
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + "<img src='" + sOutTime_Thumbnail + "' width='150px' height='150px' alt=''>";
                                                sHTMLReport = sHTMLReport + "</td>";

                                                sHTMLReport = sHTMLReport + "</tr>";
                                            }

                                            // Closes the table that is written to the file below.
                                            sHTMLReport = sHTMLReport + "</Table>";

                                            #region Write HTML Data To File

                                            try
                                            {
                                                // Attachment file for the main email, named to the
                                                // second as in the post-wise section.
                                                sReportFile = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\HTML\\NordeLix_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".html";

                                                using (FileStream fs = new FileStream(sReportFile, FileMode.Create))
                                                {
                                                    using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                                    {
                                                        w.WriteLine(sHTMLReport);
                                                    }
                                                }
                                            }
                                            catch
                                            {
                                            }

                                            #endregion Write HTML Data To File

                                            #endregion Create HTML For Email Body
                                        }
                                        else
                                        {
                                            #region Create Data Only HTML For Email Body

                                            // Body-only layout: Criteria, Description and the
                                            // 18-column table with thumbnails. No file is written.
                                            sHTMLReport = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            sHTMLReport = sHTMLReport + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            sHTMLReport = sHTMLReport + "<BR><BR><BR>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(dtPost.Rows[0]["Criteria"]);
                                            sHTMLReport = sHTMLReport + "<BR><BR><BR>";
                                            sHTMLReport = sHTMLReport + Convert.ToString(dr["Description"]);
                                            sHTMLReport = sHTMLReport + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            sHTMLReport = sHTMLReport + "<tr>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "SR#";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Date";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Agency";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Supervisor";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "City";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Promoter";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Store";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Store Code";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Store Address";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "In Time";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "MidDay";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Out Time";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Duration";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Sales(LTR)";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "MTD(LTR)";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";

                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Photo 1";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Photo 2";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";
                                            sHTMLReport = sHTMLReport + "<td>";
                                            sHTMLReport = sHTMLReport + "<B>";
                                            sHTMLReport = sHTMLReport + "Photo 3";
                                            sHTMLReport = sHTMLReport + "</B>";
                                            sHTMLReport = sHTMLReport + "</td>";

                                            sHTMLReport = sHTMLReport + "</tr>";

                                            // iPromoterId is still 0 here, because only one of the
                                            // two layouts runs for each request.
                                            foreach (DataRow dri in dtPost.Rows)
                                            {
                                                if (iPromoterId != Convert.ToInt32(dri["PromoterId"]))
                                                {
                                                    if (iPromoterId != 0)
                                                    {
                                                        sHTMLReport = sHTMLReport + "<tr>&nbsp;</tr>";
                                                    }

                                                    iPromoterId = Convert.ToInt32(dri["PromoterId"]);
                                                }

                                                sHTMLReport = sHTMLReport + "<tr>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["SrNo"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["ForDate"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["AgencyName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["SupervisorName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["CityName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["PromoterName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreName"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreCode"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["StoreAddress"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["InTime"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["MidDay"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["OutTime"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["TimeDiffDisp"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["StockValue"]);
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + Convert.ToString(dri["MTD"]);
                                                sHTMLReport = sHTMLReport + "</td>";

                                                string sInTime_AttchmentPath = string.Empty;
                                                string sMidDay_AttchmentPath = string.Empty;
                                                string sOutTime_AttchmentPath = string.Empty;

                                                string sInTime_Thumbnail = string.Empty;
                                                string sMidDay_Thumbnail = string.Empty;
                                                string sOutTime_Thumbnail = string.Empty;

                                                #region In Time Image

                                                try
                                                {
                                                    // Same path mapping and cache as in the daily
                                                    // attendance report, including the empty src left
                                                    // in the cell when a later step throws.
                                                    if (!string.IsNullOrEmpty(Convert.ToString(dri["InTime_PostPhoto"])))
                                                    {
                                                        sInTime_AttchmentPath = Convert.ToString(dri["InTime_PostPhoto"]);
                                                        sInTime_AttchmentPath = sInTime_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                        sInTime_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sInTime_AttchmentPath);

                                                        if (!File.Exists(sInTime_Thumbnail))
                                                        {
                                                            using (Image objImage = Image.FromFile(sInTime_AttchmentPath))
                                                            using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                                SavePNG(sInTime_Thumbnail, objThumbnail, Convert.ToString(dri["InTime"]));
                                                        }

                                                        sInTime_Thumbnail = sInTime_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch
                                                {
                                                    sInTime_Thumbnail = string.Empty;
                                                }

                                                #endregion In Time Image

                                                #region MidDay Image

                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(dri["MidDay_PostPhoto"])))
                                                    {
                                                        sMidDay_AttchmentPath = Convert.ToString(dri["MidDay_PostPhoto"]);
                                                        sMidDay_AttchmentPath = sMidDay_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                        sMidDay_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sMidDay_AttchmentPath);

                                                        if (!File.Exists(sMidDay_Thumbnail))
                                                        {
                                                            using (Image objImage = Image.FromFile(sMidDay_AttchmentPath))
                                                            using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                                SavePNG(sMidDay_Thumbnail, objThumbnail, Convert.ToString(dri["MidDay"]));
                                                        }

                                                        sMidDay_Thumbnail = sMidDay_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch
                                                {
                                                    sMidDay_Thumbnail = string.Empty;
                                                }

                                                #endregion MidDay Image

                                                #region Out Time Image

                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(dri["OutTime_PostPhoto"])))
                                                    {
                                                        sOutTime_AttchmentPath = Convert.ToString(dri["OutTime_PostPhoto"]);
                                                        sOutTime_AttchmentPath = sOutTime_AttchmentPath.Replace("http://foodapp.contoso-merch.example/webservice/PostPics", "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\PostPics");

                                                        sOutTime_Thumbnail = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\" + Path.GetFileName(sOutTime_AttchmentPath);

                                                        if (!File.Exists(sOutTime_Thumbnail))
                                                        {
                                                            using (Image objImage = Image.FromFile(sOutTime_AttchmentPath))
                                                            using (Image objThumbnail = ResizeImage(objImage, 150, 150, true))
                                                                SavePNG(sOutTime_Thumbnail, objThumbnail, Convert.ToString(dri["OutTime"]));
                                                        }

                                                        sOutTime_Thumbnail = sOutTime_Thumbnail.Replace("C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\Thumbnail\\", "http://foodapp.contoso-merch.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch
                                                {
                                                    sOutTime_Thumbnail = string.Empty;
                                                }

                                                #endregion Out Time Image

                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + "<img src='" + sInTime_Thumbnail + "' width='150px' height='150px' alt=''>";
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + "<img src='" + sMidDay_Thumbnail + "' width='150px' height='150px' alt=''>";
                                                sHTMLReport = sHTMLReport + "</td>";
                                                sHTMLReport = sHTMLReport + "<td>";
                                                sHTMLReport = sHTMLReport + "<img src='" + sOutTime_Thumbnail + "' width='150px' height='150px' alt=''>";
                                                sHTMLReport = sHTMLReport + "</td>";

                                                sHTMLReport = sHTMLReport + "</tr>";
                                            }

                                            // End of the body-only table. sReportFile stays empty,
                                            // so the main email has no attachment.
                                            sHTMLReport = sHTMLReport + "</Table>";

                                            #endregion Create Data Only HTML For Email Body
                                        }
                                    }
                                    else
                                    {
                                        // With no rows, the request is closed without an email and
                                        // blnMainSent is set, as in the promoter-wise branch.
                                        sSpEmail = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSpEmail, sConnectionString, sProvider);
                                        blnMainSent = true;
                                    }
                                }
                                catch
                                {
                                    sHTMLReport = string.Empty; sHTMLReport_Attach = string.Empty;
                                }

                                // The send block runs only when one of the two bodies was built.
                                if (!string.IsNullOrEmpty(sHTMLReport) || !string.IsNullOrEmpty(sHTMLReport_Attach))
                                {
                                    try
                                    {
                                        string sErrorDescription = string.Empty;

                                        #region Subject
                                        DateTime dServerDateTime = DateTime.UtcNow;
                                        dServerDateTime = dServerDateTime.AddMinutes(330);
                                        string sEmailSubject = dServerDateTime.ToString("dd-MMM-yyyy HH:mm");
                                        #endregion Subject

                                        bool isMsgSent = false;
                                        // With AttchType 1 the short header is the body and
                                        // sReportFile is the attachment; otherwise the full table is
                                        // the body.
                                        if (Convert.ToInt32(dr["AttchType"]) == 1)
                                        {
                                            // Attachment layout: the short Criteria and
                                            // Description body, with the 18-column table in the
                                            // attached file.
                                            isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                            Convert.ToString(dr["CCEmails"]),
                                                                            "Contoso Merch - Food App - Status Report - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                            sHTMLReport_Attach,
                                                                            sSMTPServer_IxvoTix,
                                                                            iSMTPPort_IxvoTix,
                                                                            sSMTPUserName_IxvoTix,
                                                                            sSMTPPassword_IxvoTix,
                                                                            blnEnableSSL_IxvoTix,
                                                                            sReportFile,
                                                                            ref sErrorDescription
                                                                            );
                                        }
                                        else
                                        {
                                            isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                            Convert.ToString(dr["CCEmails"]),
                                                                            "Contoso Merch - Food App - Status Report - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                            sHTMLReport,
                                                                            sSMTPServer_IxvoTix,
                                                                            iSMTPPort_IxvoTix,
                                                                            sSMTPUserName_IxvoTix,
                                                                            sSMTPPassword_IxvoTix,
                                                                            blnEnableSSL_IxvoTix,
                                                                            string.Empty,
                                                                            ref sErrorDescription
                                                                            );
                                        }
                                        if (isMsgSent)
                                        {
                                            // The summary send below, when IsSummary is 1, keeps
                                            // this Status.
                                            sQuery = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                            // Lets the summary step below decide between closing
                                            // the request and leaving its '1' alone.
                                            blnMainSent = true;
                                        }
                                        else
                                        {
                                            sQuery = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }

                                // Runs whether or not the main email above succeeded, and as a
                                // separate email; Status follows the main email.
                                if (Convert.ToInt32(dr["IsSummary"]) == 1)
                                {
                                    #region Summary

                                    // Same three roles as in the promoter-wise summary. The
                                    // attachment path here goes through sReportFile.
                                    string sHTMLReport_Plain = string.Empty;
                                    string sHTMLReport_Attach_Plain = string.Empty;
                                    string sHTMLReport_Attach_Summary = string.Empty;

                                    #region HTML Generator

                                    try
                                    {
                                        #region Data From DB

                                        string sError = string.Empty;
                                        // Same summary procedure and filters as in the
                                        // promoter-wise branch.
                                        string sSpEmail = "Exec [uspPostInfo_AllPost_Summary] \r\n" +
                                                                            "@PromoterId = '" + Convert.ToString(dr["PromoterId"]).Replace("'", "''") + "', \r\n" +
                                                                            "@CityId = '" + Convert.ToString(dr["City"]).Replace("'", "''") + "', \r\n" +
                                                                            "@StateId = '" + Convert.ToString(dr["State"]).Replace("'", "''") + "', \r\n" +
                                                                            "@AgencyId = '" + Convert.ToString(dr["AgencyId"]).Replace("'", "''") + "', \r\n" +
                                                                            "@SupervisorId = '" + Convert.ToString(dr["SupervisorId"]).Replace("'", "''") + "', \r\n" +
                                                                            "@ProductId = '" + Convert.ToString(dr["ProductId"]).Replace("'", "''") + "', \r\n" +
                                                                            "@FromDate = '" + Convert.ToString(dr["From_Date"]).Replace("'", "''") + "', \r\n" +
                                                                            "@ToDate = '" + Convert.ToString(dr["To_Date"]).Replace("'", "''") + "'";
                                        // Reads Criteria from the first row and the same per-row
                                        // columns as the promoter-wise summary.
                                        DataTable dtSummary = DBHelper.FillTable(sProvider, sConnectionString, sSpEmail, ref sError);
                                        HtmlEncodeColumns(dtSummary, "PromoterName", "CityName", "StoreCode", "StoreName", "StoreAddress", "AgencyName", "SupervisorName", "AgencyPersonName");

                                        #endregion Data From DB

                                        // Without summary rows nothing is sent. Status becomes '1'
                                        // only if the main email went.
                                        if (dtSummary != null && dtSummary.Rows.Count > 0)
                                        {
                                            // AttchType 1 writes the summary table to a file and
                                            // sends the short body. Any other value puts the table
                                            // in the body.
                                            if (Convert.ToInt32(dr["AttchType"]) == 1)
                                            {
                                                #region Create HTML For Email Body

                                                // Short body: Criteria from the first summary row
                                                // and the Description.
                                                sHTMLReport_Attach_Plain = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + "<BR><BR><BR>";
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + Convert.ToString(dtSummary.Rows[0]["Criteria"]);
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + "<BR><BR><BR>";
                                                sHTMLReport_Attach_Plain = sHTMLReport_Attach_Plain + Convert.ToString(dr["Description"]);

                                                // Same 12-column summary table as in the
                                                // promoter-wise branch.
                                                sHTMLReport_Attach_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<tr>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "SR#";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Promoter Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "City Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Store Code";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Store Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Store Address";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Agency Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Supervisor Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Agency Person Name";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Stock Value";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "Total Days";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "MTD";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</B>";
                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</tr>";

                                                // Values are written as returned, with SR# from
                                                // SrNo.
                                                foreach (DataRow drSummary in dtSummary.Rows)
                                                {
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<tr>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["SrNo"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["PromoterName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["CityName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["StoreCode"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["StoreName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["StoreAddress"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["AgencyName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["SupervisorName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["AgencyPersonName"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["StockValue"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["TotalDays"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "<td>";
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + Convert.ToString(drSummary["MTD"]);
                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</td>";

                                                    sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</tr>";
                                                }

                                                sHTMLReport_Attach_Summary = sHTMLReport_Attach_Summary + "</Table>";

                                                #region Write HTML Data To File

                                                try
                                                {
                                                    // Replaces sReportFile. The main report's attachment
                                                    // was already sent above, so only the summary send
                                                    // below uses this path. Within the same second this
                                                    // name can match a summary file written for another
                                                    // request.
                                                    sReportFile = "C:\\HostingSpaces\\contoso\\foodapp.contoso-merch.example\\wwwroot\\WebService\\HTML\\NordeLix_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + "_Summary.html";

                                                    // FileMode.Create truncates any file already at this
                                                    // path, and Encoding.UTF8 writes a byte-order mark
                                                    // first.
                                                    using (FileStream fs = new FileStream(sReportFile, FileMode.Create))
                                                    {
                                                        using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                                        {
                                                            w.WriteLine(sHTMLReport_Attach_Summary);
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }

                                                #endregion Write HTML Data To File

                                                #endregion Create HTML For Email Body
                                            }
                                            else
                                            {
                                                #region Create HTML For Email Body

                                                // Body-only summary with Criteria, Description and
                                                // the 12-column table.
                                                sHTMLReport_Plain = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<BR><BR><BR>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(dtSummary.Rows[0]["Criteria"]);
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<BR><BR><BR>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(dr["Description"]);
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "<tr>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "SR#";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Promoter Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "City Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Store Code";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Store Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Store Address";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Agency Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Supervisor Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Agency Person Name";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Stock Value";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "Total Days";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "<B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "MTD";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</B>";
                                                sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                sHTMLReport_Plain = sHTMLReport_Plain + "</tr>";

                                                // Same row rendering as the attachment version.
                                                foreach (DataRow drSummary in dtSummary.Rows)
                                                {
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<tr>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["SrNo"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["PromoterName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["CityName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["StoreCode"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["StoreName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["StoreAddress"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["AgencyName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["SupervisorName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["AgencyPersonName"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["StockValue"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["TotalDays"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "<td>";
                                                    sHTMLReport_Plain = sHTMLReport_Plain + Convert.ToString(drSummary["MTD"]);
                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</td>";

                                                    sHTMLReport_Plain = sHTMLReport_Plain + "</tr>";
                                                }

                                                sHTMLReport_Plain = sHTMLReport_Plain + "</Table>";

                                                #endregion Create HTML For Email Body
                                            }
                                        }
                                        else if (blnMainSent)
                                        {
                                            // With no summary rows the request is closed here
                                            // when the main email above went.
                                            sSpEmail = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sSpEmail, sConnectionString, sProvider);
                                        }
                                    }
                                    catch
                                    {
                                        // A failure clears both summary bodies. No summary is
                                        // sent, and Status keeps what the main email left.
                                        sHTMLReport_Plain = string.Empty; sHTMLReport_Attach_Plain = string.Empty;
                                    }

                                    // A summary email goes out only when one of the two summary
                                    // bodies was built.
                                    if (!string.IsNullOrEmpty(sHTMLReport_Plain) || !string.IsNullOrEmpty(sHTMLReport_Attach_Plain))
                                    {
                                        try
                                        {
                                            string sErrorDescription = string.Empty;

                                            #region Subject
                                            DateTime dServerDateTime = DateTime.UtcNow;
                                            dServerDateTime = dServerDateTime.AddMinutes(330);
                                            string sEmailSubject = dServerDateTime.ToString("dd-MMM-yyyy HH:mm");
                                            #endregion Subject

                                            bool isMsgSent = false;
                                            // With AttchType 1 the short header is the body and
                                            // the summary file in sReportFile is attached.
                                            if (Convert.ToInt32(dr["AttchType"]) == 1)
                                            {
                                                // The attachment is whatever sReportFile holds now:
                                                // the summary file path assigned above.
                                                isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                                Convert.ToString(dr["CCEmails"]),
                                                                                "Contoso Merch - Food App - Status Report - Summary - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                                sHTMLReport_Attach_Plain,
                                                                                sSMTPServer_IxvoTix,
                                                                                iSMTPPort_IxvoTix,
                                                                                sSMTPUserName_IxvoTix,
                                                                                sSMTPPassword_IxvoTix,
                                                                                blnEnableSSL_IxvoTix,
                                                                                sReportFile,
                                                                                ref sErrorDescription
                                                                                );
                                            }
                                            else
                                            {
                                                isMsgSent = SendMail(Convert.ToString(dr["ToEmails"]),
                                                                                Convert.ToString(dr["CCEmails"]),
                                                                                "Contoso Merch - Food App - Status Report - Summary - " + Convert.ToString(dr["PostTypeName"]) + " - " + sEmailSubject,
                                                                                sHTMLReport_Plain,
                                                                                sSMTPServer_IxvoTix,
                                                                                iSMTPPort_IxvoTix,
                                                                                sSMTPUserName_IxvoTix,
                                                                                sSMTPPassword_IxvoTix,
                                                                                blnEnableSSL_IxvoTix,
                                                                                string.Empty,
                                                                                ref sErrorDescription
                                                                                );
                                            }
                                            // Same Status outcomes as in the promoter-wise
                                            // summary: '1' when both emails went, '0' when the
                                            // main one did not, and no write when only the summary
                                            // failed.
                                            if (isMsgSent && blnMainSent)
                                            {
                                                // Success closes the request when the main report
                                                // above went too.
                                                sQuery = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                            }
                                            else if (!blnMainSent)
                                            {
                                                // Status is shared with the main email sent above. A
                                                // summary failure leaves it at '1' when the main
                                                // email went out, so that one is not sent again.
                                                sQuery = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(dr["EmailStatusId"]);
                                                DBHelper.ExecuteNonQuery(sQuery, sConnectionString, sProvider);
                                            }
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    #endregion HTML Generator

                                    #endregion Summary
                                }

                                #endregion Fetch All
                            }
                        }
                    }
                }

                #endregion Status For All Grp Report

                #endregion MultiProduct

                #endregion Email On Demand
            }
            catch (Exception ex)
            {
                // Only exceptions that escape every inner handler reach here. MessageBox.Show is
                // modal, so this thread waits until someone closes the box.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the text in the listed string columns of a table with its HTML-encoded form, in
        /// place, so the reports can put the values straight into markup. A null table, unknown
        /// column names and columns that are not string typed are skipped, so callers can pass the
        /// same names for results with differing schemas. A value encoded twice becomes
        /// double-encoded, so each table should pass through here only once.
        /// </summary>
        private static void HtmlEncodeColumns(DataTable dtData, params string[] sColumns)
        {
            // Returning early lets callers pass a FillTable result without checking it for null
            // first.
            if (dtData == null)
                return;

            // Columns are processed one at a time, and each row is visited once per listed column.
            foreach (string sColumn in sColumns)
            {
                // The string indexer of DataColumnCollection returns null for an unknown name
                // instead of throwing, and the next line relies on that.
                DataColumn dc = dtData.Columns[sColumn];
                // Only string-typed columns are changed. Numeric and date columns keep their type
                // and values.
                if (dc == null || dc.DataType != typeof(string))
                    continue;

                // A column marked read-only would reject the assignments below, so the flag is
                // cleared first.
                dc.ReadOnly = false;
                // Encoding lengthens text: '&' becomes '&amp;', 1 character becomes 5. Any
                // MaxLength carried over from the schema is lifted so the longer value is not
                // rejected.
                dc.MaxLength = -1;
                foreach (DataRow drData in dtData.Rows)
                {
                    // DBNull values are left as they are. Everything else is replaced by
                    // WebUtility.HtmlEncode output, so it's <b> becomes it&#39;s &lt;b&gt;.
                    if (drData[dc] != DBNull.Value)
                        drData[dc] = WebUtility.HtmlEncode(Convert.ToString(drData[dc]));
                }
            }
        }

        #endregion Private Method
    }
}
