/*
 * Sends daily attendance and absence mails to each active agency, then works through queued
 * on-demand report requests, building every mail body as an HTML table from stored-procedure
 * results. EmailSync_NordeLix_Khichdi runs three passes in a fixed order: daily attendance, daily
 * absence, then the EmailStatus queue. Each pass reads pending rows, builds HTML with HtmlText
 * escaping every cell, sends through SendMail and writes progress flags back to the database.
 * EscapeSql quotes the filter values spliced into the on-demand procedure calls. Photo thumbnails
 * are created on disk on first use and linked by URL, and attachment files go into a folder that
 * each run empties first.
 */
using ApplicationHelper;
using QuickSMS.BusinessAccess;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using DBHelper = QuickSMS.BusinessAccess.BeanHelper.DBHelper;

namespace QuickSMSSync
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Runs the whole sync once, reading and writing the database through DBHelper with one
        /// connection string and provider. Progress is kept only in the database: per-agency rows
        /// in tblEmail_Sent and tblEmail_Absent, flags on tblEmail_EveryDay_Khichdi, and Status on
        /// EmailStatus. A later call therefore picks up whatever this one left pending. Most sends
        /// and file writes sit in their own empty catch blocks, so one failing mail does not stop
        /// the others. Errors outside those blocks end the run at the outer catch.
        /// </summary>
        private void EmailSync_NordeLix_Khichdi()
        {
            // Catches anything the inner blocks don't handle, such as a failed query, or a missing
            // or DBNull column read with Convert.ToInt32 or Convert.ToDateTime while a daily
            // report is being built. When that happens, the remaining daily rows and the whole
            // on-demand pass are skipped for this call.
            try
            {
                String DBConnection;
                String DBProvider;
                String sSQL;
                String strHTMLPath;

                // Reused across passes: it first holds the attendance schedule rows, then the
                // absence schedule rows.
                DataTable dtResult;

                // Empties the attachment folder before any report is written, so timestamped HTML
                // files from earlier runs don't pile up; files written later in this run are not
                // touched. If a delete throws, for example on a locked file, the loop stops at
                // that file, the error is swallowed, and the remaining files stay in place.
                try
                {
                    // The on-demand pass writes its attachment files into this same folder, so the
                    // two paths have to match or the cleanup misses those files.
                    strHTMLPath = @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\HTML";

                    if (Directory.Exists(strHTMLPath))
                    {
                        // Only files directly in the folder are deleted, because GetFiles without
                        // a search option lists the top level only; subfolders and their contents
                        // are left alone.
                        foreach (string strFile in Directory.GetFiles(strHTMLPath))
                        {
                            File.Delete(strFile);
                        }
                    }
                }
                catch { }

                // The provider name travels alongside the connection string on every DBHelper
                // call. The argument order differs between the two calls: FillTable takes
                // provider, connection, SQL, while ExecuteNonQuery takes SQL, connection,
                // provider.
                DBConnection = DatabaseHelper.QuickSMSConnectionString;
                DBProvider = "System.Data.SqlClient";

                // Both image dumps run before any report is built, using the same connection and
                // provider. An exception escaping either one reaches the outer catch, and nothing
                // else runs in this call.
                DumpImagestoHarddisk_FoodApp(DBConnection, DBProvider);
                DumpImagestoHarddisk_Promoter_FoodApp(DBConnection, DBProvider);

                // Start - Attendance Post

                sSQL = "Select * From tblEmail_EveryDay_Khichdi Where ForDate <= GetDate() And IsSent = 0";
                // Reads every daily schedule row whose ForDate has been reached by the server
                // clock (GetDate()) and whose attendance mail is not yet marked sent. A row whose
                // mail failed for some agency stays at IsSent = 0 and is read again on the next
                // run.
                dtResult = DBHelper.FillTable(DBProvider, DBConnection, sSQL);

                // A null table and an empty one are handled alike: there is nothing to send in
                // this pass.
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        // Lists the agencies still owed this day's attendance mail. The left join
                        // against tblEmail_Sent for this EveryDayId keeps only agencies with no
                        // match (SM.AgencyId Is Null), so an agency drops out once a row is
                        // inserted for it. Agencies with an EndDate, and the one with AgencyId 6,
                        // are excluded.
                        sSQL = @"Select AM.AgencyId, AM.AgencyName, AM.AgencyEmailId
                                                From tblAgency AM
	                                                Left Outer Join (Select * From tblEmail_Sent Where EveryDayId = " + Convert.ToString(dtResult.Rows[i]["EveryDayId"]) + ") SM On AM.AgencyId = SM.AgencyId" +
                                @"
                                                Where AM.AgencyId <> 6 And AM.EndDate Is Null And SM.AgencyId Is Null";

                        // When every agency is already recorded for this day, this table is empty
                        // and the schedule row is left unchanged.
                        DataTable dtLevel_2 = DBHelper.FillTable(DBProvider, DBConnection, sSQL);

                        if (dtLevel_2 != null && dtLevel_2.Rows.Count > 0)
                        {
                            // Set when any agency's send fails during this pass over one schedule
                            // row; after that, later successes can no longer set IsSent to 1.
                            // Example with agencies A, B, C: A is sent, so IsSent = 1 and A is
                            // recorded. B fails, so IsSent = 0 and the flag is set. C is sent and
                            // recorded, but IsSent stays 0. The next run finds only B, the flag
                            // starts false again, and B's success sets IsSent = 1.
                            bool blnAgencyFailed = false;
                            for (int j = 0; j < dtLevel_2.Rows.Count; j++)
                            {
                                String strMessage;
                                int iSrNo;

                                // The body is rebuilt from empty for each agency, so no rows carry
                                // over from the previous agency's mail.
                                strMessage = String.Empty;
                                iSrNo = 0;

                                // Calls the attendance procedure for one agency and the schedule
                                // row's date. AgencyId goes through Convert.ToInt32 and is spliced
                                // in as a bare number. The date is quoted in day,
                                // abbreviated-month-name, four-digit-year form, and the month name
                                // comes from the current culture, so the database has to accept
                                // that text as a date.
                                sSQL = "Exec [uspPostInfo_Attendance_Khichdi] @AgencyId = " + Convert.ToInt32(dtLevel_2.Rows[j]["AgencyId"]) +
                                                                        ", @ForDate = '" + Convert.ToDateTime(dtResult.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy") + "'";

                                // Each returned row becomes one table row in the mail. Every
                                // column read outside the photo try blocks has to be present;
                                // otherwise the read throws and the outer catch ends the run.
                                DataTable dtLevel_3 = DBHelper.FillTable(DBProvider, DBConnection, sSQL);

                                // With no rows, the agency gets no mail, but the else branch still
                                // records it in tblEmail_Sent so it is not queried again for this
                                // day.
                                if (dtLevel_3 != null && dtLevel_3.Rows.Count > 0)
                                {
                                    #region Constructing Email Body

                                    // The body opens with a DOCTYPE and a font element for text
                                    // styling, then the table with one bold header cell per
                                    // column. The header order has to match the cell order written
                                    // for each data row below: 17 columns, ending with the three
                                    // photo cells.
                                    strMessage = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                    strMessage += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    strMessage += "<BR><BR><BR>";

                                    strMessage += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    strMessage += "<tr>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "SR#";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Agency";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Supervisor";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "City";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Promoter";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Store";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Store Code";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Store Address";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "In Time";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "MidDay";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Out Time";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Duration";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Sales(LTR)";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "MTD(LTR)";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Photo 1";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Photo 2";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "<td>";
                                    strMessage += "<B>";
                                    strMessage += "Photo 3";
                                    strMessage += "</B>";
                                    strMessage += "</td>";

                                    strMessage += "</tr>";

                                    // iSrNo restarts at 0 for each agency, so the serial column
                                    // counts 1, 2, 3 within a single mail and is not taken from
                                    // the procedure.
                                    foreach (DataRow dr in dtLevel_3.Rows)
                                    {
                                        iSrNo++;

                                        // EmpStatus picks the row background: 0 is plain, 1 light
                                        // yellow, 2 light coral, and any other number plain. Each
                                        // branch calls Convert.ToInt32 on the same value again,
                                        // and a DBNull here throws and ends the run at the outer
                                        // catch.
                                        if (Convert.ToInt32(dr["EmpStatus"]) == 0)
                                        {
                                            strMessage += "<tr>";
                                        }
                                        else if (Convert.ToInt32(dr["EmpStatus"]) == 1)
                                        {
                                            strMessage += "<TR style='background: lightyellow;'>";
                                        }
                                        else if (Convert.ToInt32(dr["EmpStatus"]) == 2)
                                        {
                                            strMessage += "<TR style='background: lightcoral;'>";
                                        }
                                        else
                                        {
                                            strMessage += "<tr>";
                                        }

                                        strMessage += "<td>";
                                        strMessage += iSrNo.ToString();
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        // Every database value goes through HtmlText, so
                                        // characters such as < and & in names or addresses appear
                                        // as text instead of breaking the table, and a DBNull
                                        // shows as an empty cell.
                                        strMessage += HtmlText(dr["AgencyName"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["SupervisorName"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["CityName"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["PromoterName"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["StoreName"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["StoreCode"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["StoreAddress"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["InTime"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["MidDay"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["OutTime"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        // The Duration column shows TimeDiffDisp exactly as the
                                        // procedure formatted it; no time arithmetic happens here.
                                        strMessage += HtmlText(dr["TimeDiffDisp"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        // Sales and MTD are printed as returned; the LTR unit in
                                        // the headers is only a label.
                                        strMessage += HtmlText(dr["StockValue"]);
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += HtmlText(dr["MTD"]);
                                        strMessage += "</td>";

                                        #region In Time Photo

                                        // Each photo cell needs a thumbnail URL. These start
                                        // empty, and an empty value leaves that img src empty.
                                        string strInTime_PostPhoto = String.Empty;
                                        string strMidDay_PostPhoto = String.Empty;
                                        string strOutTime_PostPhoto = String.Empty;

                                        string strInTime_PostPhotoThumbnail = String.Empty;
                                        string strMidDay_PostPhotoThumbnail = String.Empty;
                                        string strOutTime_PostPhotoThumbnail = String.Empty;

                                        // There is one try per photo, so a missing or unreadable
                                        // image blanks only its own cell. The steps are: map the
                                        // stored URL onto the local PostPics folder, derive the
                                        // thumbnail path from the file name, create the thumbnail
                                        // if it is not already on disk, then map the thumbnail
                                        // path back to its public URL.
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(Convert.ToString(dr["InTime_PostPhoto"])))
                                            {
                                                strInTime_PostPhoto = Convert.ToString(dr["InTime_PostPhoto"]);
                                                // Replace swaps the public URL prefix for the local
                                                // folder and leaves the rest, forward slashes
                                                // included, which Windows paths accept. Example:
                                                // prefix + "/a/p1.jpg" becomes the local folder +
                                                // "/a/p1.jpg". A value that doesn't contain the
                                                // prefix stays a URL, Image.FromFile throws on it,
                                                // and the catch blanks the thumbnail, unless a
                                                // thumbnail with that file name already exists.
                                                strInTime_PostPhoto = strInTime_PostPhoto.Replace(@"http://foodapp.promo-portal.example/webservice/PostPics", @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\PostPics");
                                                // Thumbnails are keyed by file name alone, so two
                                                // photos with the same name in different folders
                                                // share one thumbnail. Path.GetFileName treats both
                                                // slash kinds as separators, so it takes p1.jpg from
                                                // the example above.
                                                strInTime_PostPhotoThumbnail = @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(strInTime_PostPhoto);

                                                // An existing thumbnail is reused as it is, and a
                                                // new one is made only when the file is missing. The
                                                // same thumbnail then serves later runs and the
                                                // on-demand reports.
                                                if (!File.Exists(strInTime_PostPhotoThumbnail))
                                                {
                                                    // The using statements dispose both images, which
                                                    // releases the lock Image.FromFile holds on the
                                                    // source file. ResizeImage receives the 150 by 150
                                                    // bound and true, and SavePNG receives the thumbnail
                                                    // path, the resized image and the row's InTime text.
                                                    using (System.Drawing.Image img_Source = System.Drawing.Image.FromFile(strInTime_PostPhoto))
                                                    using (System.Drawing.Image thumbnail = ResizeImage(img_Source, 150, 150, true))
                                                        SavePNG(strInTime_PostPhotoThumbnail, thumbnail, Convert.ToString(dr["InTime"]));
                                                }

                                                // Turns the local thumbnail path back into a URL for
                                                // the img tag. The replaced folder text ends in a
                                                // backslash, so only the file name follows the URL's
                                                // final slash.
                                                strInTime_PostPhotoThumbnail = strInTime_PostPhotoThumbnail.Replace(@"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\", @"http://foodapp.promo-portal.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch { strInTime_PostPhotoThumbnail = string.Empty; }

                                        // Same steps as the In Time photo, using MidDay_PostPhoto
                                        // and passing the MidDay text to SavePNG.
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(Convert.ToString(dr["MidDay_PostPhoto"])))
                                            {
                                                strMidDay_PostPhoto = Convert.ToString(dr["MidDay_PostPhoto"]);
                                                strMidDay_PostPhoto = strMidDay_PostPhoto.Replace(@"http://foodapp.promo-portal.example/webservice/PostPics", @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\PostPics");
                                                strMidDay_PostPhotoThumbnail = @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(strMidDay_PostPhoto);

                                                if (!File.Exists(strMidDay_PostPhotoThumbnail))
                                                {
                                                    using (System.Drawing.Image img_Source = System.Drawing.Image.FromFile(strMidDay_PostPhoto))
                                                    using (System.Drawing.Image thumbnail = ResizeImage(img_Source, 150, 150, true))
                                                        SavePNG(strMidDay_PostPhotoThumbnail, thumbnail, Convert.ToString(dr["MidDay"]));
                                                }

                                                strMidDay_PostPhotoThumbnail = strMidDay_PostPhotoThumbnail.Replace(@"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\", @"http://foodapp.promo-portal.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch { strMidDay_PostPhotoThumbnail = string.Empty; }

                                        // Same steps again for OutTime_PostPhoto, passing the
                                        // OutTime text to SavePNG.
                                        try
                                        {
                                            if (!String.IsNullOrEmpty(Convert.ToString(dr["OutTime_PostPhoto"])))
                                            {
                                                strOutTime_PostPhoto = Convert.ToString(dr["OutTime_PostPhoto"]);
                                                strOutTime_PostPhoto = strOutTime_PostPhoto.Replace(@"http://foodapp.promo-portal.example/webservice/PostPics", @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\PostPics");
                                                strOutTime_PostPhotoThumbnail = @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(strOutTime_PostPhoto);

                                                if (!File.Exists(strOutTime_PostPhotoThumbnail))
                                                {
                                                    using (System.Drawing.Image img_Source = System.Drawing.Image.FromFile(strOutTime_PostPhoto))
                                                    using (System.Drawing.Image thumbnail = ResizeImage(img_Source, 150, 150, true))
                                                        SavePNG(strOutTime_PostPhotoThumbnail, thumbnail, Convert.ToString(dr["OutTime"]));
                                                }

                                                strOutTime_PostPhotoThumbnail = strOutTime_PostPhotoThumbnail.Replace(@"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\", @"http://foodapp.promo-portal.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch { strOutTime_PostPhotoThumbnail = string.Empty; }

                                        #endregion

                                        // All three photo cells are written for every row, even
                                        // when a thumbnail is empty. The src is quoted with single
                                        // quotes and HTML-encoded, and HtmlEncode escapes single
                                        // quotes too. Width and height fix each image at 150
                                        // pixels.
                                        strMessage += "<td>";
                                        strMessage += "<img src='" + HtmlText(strInTime_PostPhotoThumbnail) + "' width='150px' height='150px' alt=''>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<img src='" + HtmlText(strMidDay_PostPhotoThumbnail) + "' width='150px' height='150px' alt=''>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<img src='" + HtmlText(strOutTime_PostPhotoThumbnail) + "' width='150px' height='150px' alt=''>";
                                        strMessage += "</td>";

                                        strMessage += "</tr>";
                                    }

                                    strMessage += "</Table>";
                                    #endregion

                                    #region Sending Email

                                    // The body always holds at least the header row here, so this
                                    // test passes whenever the procedure returned rows.
                                    if (!String.IsNullOrEmpty(strMessage))
                                    {
                                        String strToMailId;
                                        String strCCMailId;
                                        String strEmailSubject;

                                        String strResult = String.Empty;

                                        try
                                        {

                                            // The subject carries the agency name and the schedule
                                            // date in the same day-month-year form used for the
                                            // procedure call. If anything in this try throws, the
                                            // empty catch leaves the agency unrecorded and
                                            // blnAgencyFailed unset, so a later agency's success
                                            // can still set IsSent to 1.
                                            strEmailSubject = "Promo Portal - Khichdi - Food App - Attendance Report - " + Convert.ToString(dtLevel_2.Rows[j]["AgencyName"]) + " - " +
                                                                        Convert.ToDateTime(dtResult.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy");

                                            // The agency's own address is the only To recipient;
                                            // an empty AgencyEmailId is passed on as it is.
                                            strToMailId = Convert.ToString(dtLevel_2.Rows[j]["AgencyEmailId"]);

                                            // A fixed semicolon-separated CC list goes on every
                                            // attendance mail; the absence mail uses the same
                                            // list.
                                            strCCMailId = "field.lead1@client-mail.example;field.lead2@client-mail.example;field.lead3@client-mail.example;field.lead4@client-mail.example;field.lead5@client-mail.example;field.lead6@client-mail.example;field.lead7@client-mail.example;field.lead8@client-mail.example";

                                            // SendMail receives To, CC, subject, body, the shared
                                            // SMTP settings held in the class fields, an empty
                                            // attachment path, and a result string by reference.
                                            // Only its boolean return decides the database
                                            // updates; strResult is not read afterwards.
                                            if (SendMail(strToMailId, strCCMailId, strEmailSubject, strMessage, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strResult))
                                            {
                                                // IsSent becomes 1 on this success unless an earlier
                                                // agency failed in this pass. The flag is written on
                                                // every success, so with several agencies the row
                                                // can show 1 before the rest have been processed.
                                                sSQL = "Update tblEmail_EveryDay_Khichdi Set IsSent = " + (blnAgencyFailed ? 0 : 1) + " Where EveryDayId = " + Convert.ToString(dtResult.Rows[i]["EveryDayId"]);
                                                DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);

                                                // Recording the agency removes it from the agency
                                                // query for this EveryDayId, so a rerun mails only
                                                // agencies not yet recorded. The update runs before
                                                // this insert; if the insert throws, the mail has
                                                // gone out but the agency is queried and mailed
                                                // again on the next run.
                                                sSQL = "Insert Into tblEmail_Sent (EveryDayId, AgencyId) Values (" + Convert.ToString(dtResult.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtLevel_2.Rows[j]["AgencyId"]) + ")";
                                                DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                            }
                                            else
                                            {
                                                // A failed send forces IsSent back to 0 even if an
                                                // earlier agency had set it to 1, and the flag keeps
                                                // it at 0 for the rest of this pass. The agency is
                                                // not recorded, so it is retried on the next run.
                                                sSQL = "Update tblEmail_EveryDay_Khichdi Set IsSent = 0 Where EveryDayId = " + Convert.ToString(dtResult.Rows[i]["EveryDayId"]);
                                                DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                                blnAgencyFailed = true;
                                            }
                                        }
                                        catch { }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // No attendance rows for this agency: it is recorded as done,
                                    // with no mail and no change to IsSent.
                                    sSQL = "Insert Into tblEmail_Sent (EveryDayId, AgencyId) Values (" + Convert.ToString(dtResult.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtLevel_2.Rows[j]["AgencyId"]) + ")";
                                    DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                }
                            }
                        }
                    }
                }

                // Second pass, the same shape as the attendance pass but keyed on IsAbsentSent and
                // tracked in tblEmail_Absent. The two mails therefore succeed, fail and retry
                // independently for each agency and day.
                sSQL = "Select * From tblEmail_EveryDay_Khichdi Where ForDate <= GetDate() And IsAbsentSent = 0";
                dtResult = DBHelper.FillTable(DBProvider, DBConnection, sSQL);

                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    for (int i = 0; i < dtResult.Rows.Count; i++)
                    {
                        // The same anti-join as before, against tblEmail_Absent. Agencies already
                        // sent, or found empty, for this EveryDayId are left out, as are those
                        // with an EndDate and AgencyId 6.
                        sSQL = @"Select AM.AgencyId, AM.AgencyName, AM.AgencyEmailId
                                                From tblAgency AM
	                                                Left Outer Join (Select * From tblEmail_Absent Where EveryDayId = " + Convert.ToString(dtResult.Rows[i]["EveryDayId"]) + ") SM On AM.AgencyId = SM.AgencyId" +
                                @"
                                                Where AM.AgencyId <> 6 And AM.EndDate Is Null And SM.AgencyId Is Null";

                        DataTable dtLevel_2 = DBHelper.FillTable(DBProvider, DBConnection, sSQL);

                        if (dtLevel_2 != null && dtLevel_2.Rows.Count > 0)
                        {
                            // A fresh failure flag for this schedule row's absence mails. It works
                            // exactly like the attendance flag but drives IsAbsentSent.
                            bool blnAgencyFailed = false;
                            for (int j = 0; j < dtLevel_2.Rows.Count; j++)
                            {
                                String strMessageOnlyAbsent;
                                int iSrNo;

                                strMessageOnlyAbsent = String.Empty;
                                iSrNo = 0;

                                // The absence procedure takes the same agency and date arguments,
                                // in the same format, as the attendance call.
                                sSQL = "Exec [uspPostInfo_Absent_Khichdi] @AgencyId = " + Convert.ToInt32(dtLevel_2.Rows[j]["AgencyId"]) +
                                                                        ", @ForDate = '" + Convert.ToDateTime(dtResult.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy") + "'";

                                DataTable dtLevel_3 = DBHelper.FillTable(DBProvider, DBConnection, sSQL);

                                // An empty result means no absences: the else branch records the
                                // agency in tblEmail_Absent without sending a mail.
                                if (dtLevel_3 != null && dtLevel_3.Rows.Count > 0)
                                {
                                    #region Constructing Email Body

                                    // Same opening markup as the attendance mail, but with nine
                                    // columns and no photos; the last column holds a constant.
                                    strMessageOnlyAbsent = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                    strMessageOnlyAbsent += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    strMessageOnlyAbsent += "<BR><BR><BR>";

                                    strMessageOnlyAbsent += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    strMessageOnlyAbsent += "<tr>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "SR#";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "Agency";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "Supervisor";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "City";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "Promoter";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "Store";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "Store Code";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "Store Address";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "<td>";
                                    strMessageOnlyAbsent += "<B>";
                                    strMessageOnlyAbsent += "Status";
                                    strMessageOnlyAbsent += "</B>";
                                    strMessageOnlyAbsent += "</td>";

                                    strMessageOnlyAbsent += "</tr>";

                                    foreach (DataRow dr in dtLevel_3.Rows)
                                    {
                                        // Serial numbers again restart at 1 for each agency's
                                        // mail.
                                        iSrNo++;

                                        // No EmpStatus colouring here; every row uses a plain tr.
                                        strMessageOnlyAbsent += "<tr>";

                                        strMessageOnlyAbsent += "<td>";
                                        strMessageOnlyAbsent += iSrNo.ToString();
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "<td>";
                                        strMessageOnlyAbsent += HtmlText(dr["AgencyName"]);
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "<td>";
                                        strMessageOnlyAbsent += HtmlText(dr["SupervisorName"]);
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "<td>";
                                        strMessageOnlyAbsent += HtmlText(dr["CityName"]);
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "<td>";
                                        strMessageOnlyAbsent += HtmlText(dr["PromoterName"]);
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "<td>";
                                        strMessageOnlyAbsent += HtmlText(dr["StoreName"]);
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "<td>";
                                        strMessageOnlyAbsent += HtmlText(dr["StoreCode"]);
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "<td>";
                                        strMessageOnlyAbsent += HtmlText(dr["StoreAddress"]);
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "<td>";
                                        // The status text is fixed, so every row the absence
                                        // procedure returns is reported as Absent, whatever the
                                        // row holds.
                                        strMessageOnlyAbsent += "Absent";
                                        strMessageOnlyAbsent += "</td>";

                                        strMessageOnlyAbsent += "</tr>";
                                    }

                                    strMessageOnlyAbsent += "</Table>";
                                    #endregion

                                    #region Sending Email

                                    // As with attendance, this holds whenever rows were returned.
                                    if (!String.IsNullOrEmpty(strMessageOnlyAbsent))
                                    {
                                        String strToMailId;
                                        String strCCMailId_Absent;
                                        String strEmailSubject_Absent;

                                        String strResult_Absent = String.Empty;

                                        try
                                        {

                                            // The subject differs from the attendance mail only in
                                            // the report name, so each agency and date gets two
                                            // separate mails.
                                            strEmailSubject_Absent = "Promo Portal - Khichdi - Food App - Absent Report - " + Convert.ToString(dtLevel_2.Rows[j]["AgencyName"]) + " - " +
                                                                        Convert.ToDateTime(dtResult.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy");

                                            strToMailId = Convert.ToString(dtLevel_2.Rows[j]["AgencyEmailId"]);

                                            strCCMailId_Absent = "field.lead1@client-mail.example;field.lead2@client-mail.example;field.lead3@client-mail.example;field.lead4@client-mail.example;field.lead5@client-mail.example;field.lead6@client-mail.example;field.lead7@client-mail.example;field.lead8@client-mail.example";

                                            // Same SMTP settings and argument order as the
                                            // attendance send; strResult_Absent is not read after
                                            // the call.
                                            if (SendMail(strToMailId, strCCMailId_Absent, strEmailSubject_Absent, strMessageOnlyAbsent, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strResult_Absent))
                                            {
                                                // Same rule as for IsSent: a success sets 1 only if
                                                // no earlier agency failed in this pass over the
                                                // row.
                                                sSQL = "Update tblEmail_EveryDay_Khichdi Set IsAbsentSent = " + (blnAgencyFailed ? 0 : 1) + " Where EveryDayId = " + Convert.ToString(dtResult.Rows[i]["EveryDayId"]);
                                                DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);

                                                // Recording the agency in tblEmail_Absent keeps it
                                                // out of later absence runs for the same EveryDayId;
                                                // the attendance table is not affected.
                                                sSQL = "Insert Into tblEmail_Absent (EveryDayId, AgencyId) Values (" + Convert.ToString(dtResult.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtLevel_2.Rows[j]["AgencyId"]) + ")";
                                                DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                            }
                                            else
                                            {
                                                // A failure resets IsAbsentSent to 0 and sets the
                                                // flag, so later successes in this pass leave it at
                                                // 0 and the row is read again on the next run.
                                                sSQL = "Update tblEmail_EveryDay_Khichdi Set IsAbsentSent = 0 Where EveryDayId = " + Convert.ToString(dtResult.Rows[i]["EveryDayId"]);
                                                DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                                blnAgencyFailed = true;
                                            }
                                        }
                                        catch { }
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // No absences: the agency is recorded without a mail and
                                    // without touching IsAbsentSent.
                                    sSQL = "Insert Into tblEmail_Absent (EveryDayId, AgencyId) Values (" + Convert.ToString(dtResult.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtLevel_2.Rows[j]["AgencyId"]) + ")";
                                    DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                }
                            }
                        }
                    }
                }
                // End - Attendance Post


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

                // Third pass: the on-demand queue. The query reads every EmailStatus row still at
                // Status 0, with its recipient lists from EmailData. Because it is an inner join,
                // a request with no matching EmailData row is never picked up. Level, AttchType
                // and IsSummary default to 3, 0 and 0 when null. PostTypeName is chosen from Level
                // and is null for any other level value. This pass runs only when the connection
                // string is non-empty.
                if (!String.IsNullOrEmpty(DBConnection))
                {
                    DataTable dtResult_2 = DBHelper.FillTable(DBProvider, DBConnection, sSQL);

                    // Requests are handled one at a time, and each one updates only its own
                    // EmailStatusId, so one request's failure leaves the others untouched.
                    if (dtResult_2 != null && dtResult_2.Rows.Count > 0)
                    {
                        foreach (DataRow dtr_result in dtResult_2.Rows)
                        {
                            // blnMainSent means the main report needs no more work: either its
                            // procedure returned nothing and Status was set to 1 at once, or its
                            // mail was sent. The summary step below uses it to decide the final
                            // Status.
                            bool blnMainSent = false;
                            // Holds the last PromoterId written in a Level 3 table, used to insert
                            // a spacer row between promoters; 0 means no row has been written yet.
                            int iPromoterId = 0;

                            // strMessage is the report body or, for Level 3 with AttchType 1, the
                            // table written to the attachment file. In that case strMessageAtt is
                            // the short mail body and strMessageFilePath the attachment path. All
                            // three stay empty when there is nothing to send.
                            string strMessage = string.Empty;
                            string strMessageAtt = string.Empty;
                            string strMessageFilePath = string.Empty;

                            // An exception while querying or building is caught below, which
                            // clears both bodies. Nothing is then sent, and Status stays 0, so the
                            // request is retried on the next run.
                            try
                            {
                                #region On Demand Report Attachment Type // Level 1
                                // Level 1 is the agency-wise summary. Its body goes into
                                // strMessage only, so it is always sent inline.
                                if (Convert.ToInt32(dtr_result["Level"]) == 1)
                                {
                                    string strError_Level_1 = string.Empty;

                                    // Each filter is passed as a quoted string through EscapeSql,
                                    // which doubles single quotes so a quote inside a value stays
                                    // part of it; a DBNull filter becomes ''. Dates are passed as
                                    // Convert.ToString renders them in the current culture, and
                                    // the procedure has to parse that text.
                                    sSQL = @"Exec [uspPostInfo_KhichdiSummary] 
                                                            @PromoterId = '" + EscapeSql(dtr_result["PromoterId"]) + @"', 
                                                            @CityId = '" + EscapeSql(dtr_result["City"]) + @"', 
                                                            @StateId = '" + EscapeSql(dtr_result["State"]) + @"', 
                                                            @AgencyId = '" + EscapeSql(dtr_result["AgencyId"]) + @"', 
                                                            @SupervisorId = '" + EscapeSql(dtr_result["SupervisorId"]) + @"', 
                                                            @ProductId = '" + EscapeSql(dtr_result["ProductId"]) + @"', 
                                                            @FromDate = '" + EscapeSql(dtr_result["From_Date"]) + @"', 
                                                            @ToDate = '" + EscapeSql(dtr_result["To_Date"]) + @"'";

                                    // This overload also takes a string by reference, whose value
                                    // is not read afterwards. A null or empty table takes the else
                                    // branch and marks the request done.
                                    DataTable dt_Level_1 = DBHelper.FillTable(DBProvider, DBConnection, sSQL, ref strError_Level_1);

                                    if (dt_Level_1 != null && dt_Level_1.Rows.Count > 0)
                                    {
                                        #region Constructing Email Body
                                        // Level 1 uses a different font list and cellSpacing 5, so
                                        // its table looks different from the other reports.
                                        strMessage = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                        strMessage += "<font style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif;'>";
                                        strMessage += "<BR><BR><BR>";
                                        // Criteria comes from the first result row and Description
                                        // from the request. Neither goes through HtmlText, so any
                                        // markup they hold is rendered as HTML.
                                        strMessage += Convert.ToString(dt_Level_1.Rows[0]["Criteria"]);
                                        strMessage += "<BR><BR><BR>";
                                        strMessage += Convert.ToString(dtr_result["Description"]);

                                        strMessage += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='5' cellPadding='0' style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif; background:white;'>";
                                        strMessage += "<tr>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "SR#";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Agency";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Total Days";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Total Promoter";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Total Man Days";
                                        strMessage += "</B>";
                                        strMessage += "</td>";


                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Man Days Working";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Sales Qty. (Pcs)";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Avg. Sales Qty. (Pcs)";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Sample Qty. (Pcs)";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "</tr>";

                                        // Serial numbers here come from the procedure's SrNo
                                        // column, not from a counter as in the daily mails.
                                        foreach (DataRow dr in dt_Level_1.Rows)
                                        {
                                            strMessage += "<tr>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["SrNo"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["AgencyName"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["TotalDays"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["TotalPromoter"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["TotalManDays"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["ManDaysWorking"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["StockValue"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["AvgSalesQty"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["SampleQty"]);
                                            strMessage += "</td>";

                                            strMessage += "</tr>";
                                        }

                                        strMessage += "</Table>";
                                        #endregion
                                    }
                                    else
                                    {
                                        // An empty result counts as done: Status is set to 1, and
                                        // blnMainSent tells the summary step that the main report
                                        // is finished.
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dtr_result["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                        blnMainSent = true;
                                    }
                                }
                                #endregion
                                #region On Demand Report Attachment Type // Level 2
                                else if (Convert.ToInt32(dtr_result["Level"]) == 2)
                                {
                                    // Level 2 is the promoter-wise summary, built like Level 1
                                    // from its own procedure and also always sent inline. The
                                    // local variable reuses the Level 1 name but belongs to this
                                    // branch.
                                    string strError_Level_1 = string.Empty;

                                    // Same eight filters and escaping as Level 1, passed to the
                                    // promoter-wise procedure.
                                    sSQL = @"Exec [uspPostInfo_KhichdiSummary_Promoter] 
                                                            @PromoterId = '" + EscapeSql(dtr_result["PromoterId"]) + @"', 
                                                            @CityId = '" + EscapeSql(dtr_result["City"]) + @"', 
                                                            @StateId = '" + EscapeSql(dtr_result["State"]) + @"', 
                                                            @AgencyId = '" + EscapeSql(dtr_result["AgencyId"]) + @"', 
                                                            @SupervisorId = '" + EscapeSql(dtr_result["SupervisorId"]) + @"', 
                                                            @ProductId = '" + EscapeSql(dtr_result["ProductId"]) + @"', 
                                                            @FromDate = '" + EscapeSql(dtr_result["From_Date"]) + @"', 
                                                            @ToDate = '" + EscapeSql(dtr_result["To_Date"]) + @"'";

                                    DataTable dt_Level_1 = DBHelper.FillTable(DBProvider, DBConnection, sSQL, ref strError_Level_1);

                                    if (dt_Level_1 != null && dt_Level_1.Rows.Count > 0)
                                    {
                                        #region Constructing Email Body
                                        strMessage = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                        strMessage += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                        strMessage += "<BR><BR><BR>";
                                        // Criteria and Description are prepended unescaped, as in
                                        // Level 1.
                                        strMessage += Convert.ToString(dt_Level_1.Rows[0]["Criteria"]);
                                        strMessage += "<BR><BR><BR>";
                                        strMessage += Convert.ToString(dtr_result["Description"]);

                                        strMessage += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                        strMessage += "<tr>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "SR#";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Promoter";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Agency";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Supervisor";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "City Name";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Total Man Days";
                                        strMessage += "</B>";
                                        strMessage += "</td>";


                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Man Days Working";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Sales Qty. (Pcs)";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Avg. Sales Qty. (Pcs)";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "<td>";
                                        strMessage += "<B>";
                                        strMessage += "Sample Qty. (Pcs)";
                                        strMessage += "</B>";
                                        strMessage += "</td>";

                                        strMessage += "</tr>";

                                        foreach (DataRow dr in dt_Level_1.Rows)
                                        {
                                            strMessage += "<tr>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["SrNo"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["PromoterName"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["AgencyName"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["SupervisorName"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            // This column is read as "City Name" with a space,
                                            // unlike CityName elsewhere. If the procedure returns
                                            // a different name, the read throws, the catch clears
                                            // the body, and the request stays at Status 0.
                                            strMessage += HtmlText(dr["City Name"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["TotalManDays"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["ManDaysWorking"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["StockValue"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["AvgSalesQty"]);
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += HtmlText(dr["SampleQty"]);
                                            strMessage += "</td>";

                                            strMessage += "</tr>";
                                        }

                                        strMessage += "</Table>";
                                        #endregion
                                    }
                                    else
                                    {
                                        // Same empty-result handling as Level 1: Status is set to
                                        // 1 and the main report counts as done.
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dtr_result["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                        blnMainSent = true;
                                    }
                                }
                                #endregion
                                #region On Demand Report Attachment Type // Level 3
                                else if (Convert.ToInt32(dtr_result["Level"]) == 3)
                                {
                                    // Level 3 is the per-post detail report, with one photo per
                                    // row. With AttchType 1, the table goes into an HTML file
                                    // attached to a short mail; with any other AttchType, it is
                                    // sent inline.
                                    string strError_Level_1 = string.Empty;

                                    // Same filters and escaping as the summary procedures, passed
                                    // to the all-posts procedure.
                                    sSQL = @"Exec [uspPostInfo_AllPost_Khichdi] 
                                                    @PromoterId = '" + EscapeSql(dtr_result["PromoterId"]) + @"', 
                                                    @CityId = '" + EscapeSql(dtr_result["City"]) + @"', 
                                                    @StateId = '" + EscapeSql(dtr_result["State"]) + @"', 
                                                    @AgencyId = '" + EscapeSql(dtr_result["AgencyId"]) + @"', 
                                                    @SupervisorId = '" + EscapeSql(dtr_result["SupervisorId"]) + @"', 
                                                    @ProductId = '" + EscapeSql(dtr_result["ProductId"]) + @"', 
                                                    @FromDate = '" + EscapeSql(dtr_result["From_Date"]) + @"', 
                                                    @ToDate = '" + EscapeSql(dtr_result["To_Date"]) + @"'";

                                    DataTable dt_Level_2 = DBHelper.FillTable(DBProvider, DBConnection, sSQL, ref strError_Level_1);

                                    if (dt_Level_2 != null && dt_Level_2.Rows.Count > 0)
                                    {
                                        // The query's Isnull makes AttchType 0 when it is unset,
                                        // so the inline branch is the default.
                                        if (Convert.ToInt32(dtr_result["AttchType"]) == 1)
                                        {
                                            #region Constructing Email Summary Body
                                            // The short mail body carries only the criteria and
                                            // the description. The data goes into strMessage
                                            // below, which is written to the file rather than
                                            // mailed.
                                            strMessageAtt = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                            strMessageAtt += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strMessageAtt += "<BR><BR><BR>";
                                            strMessageAtt += Convert.ToString(dt_Level_2.Rows[0]["Criteria"]);
                                            strMessageAtt += "<BR><BR><BR>";
                                            strMessageAtt += Convert.ToString(dtr_result["Description"]);
                                            #endregion

                                            #region Constructing Email Body
                                            // The attachment table starts straight after the font
                                            // element, with no criteria text, and has 14 columns
                                            // ending with the photo.
                                            strMessage = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                            strMessage += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strMessage += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            strMessage += "<tr>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "SR#";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Date";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Agency";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Supervisor";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "City";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Promoter";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Store";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Store Code";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Store Address";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Product Name";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Post Time";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Sales(Kgs)";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Sample Qty(Nos)";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Photo";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "</tr>";

                                            foreach (DataRow dr in dt_Level_2.Rows)
                                            {
                                                // Rows are expected to arrive grouped by promoter.
                                                // Example: PromoterIds 7, 7, 9 give two rows for 7,
                                                // then a spacer, then the row for 9. No spacer comes
                                                // before the first group, because iPromoterId starts
                                                // at 0. If the procedure interleaves promoters, a
                                                // spacer appears at every change.
                                                if (iPromoterId != Convert.ToInt32(dr["PromoterId"]))
                                                {
                                                    if (iPromoterId != 0)
                                                    {
                                                        // The spacer is a tr holding only a non-breaking
                                                        // space, with no td.
                                                        strMessage += "<tr>&nbsp;</tr>";
                                                    }
                                                    iPromoterId = Convert.ToInt32(dr["PromoterId"]);
                                                }

                                                strMessage += "<tr>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["SrNo"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["ForDate"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["AgencyName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["SupervisorName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["CityName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["PromoterName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["StoreName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["StoreCode"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["StoreAddress"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["ProductName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["PostTime"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["StockValue"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["SampleQty"]);
                                                strMessage += "</td>";

                                                #region Post Photo

                                                // A single post photo, processed with the same
                                                // thumbnail steps as the daily report, passing
                                                // PostTime to SavePNG. The variable keeps the MidDay
                                                // name but holds this post's thumbnail.
                                                string strPostPhoto = string.Empty;
                                                string strMidDay_PostPhotoThumbnail = string.Empty;

                                                try
                                                {
                                                    if (!String.IsNullOrEmpty(Convert.ToString(dr["PostPhoto"])))
                                                    {
                                                        strPostPhoto = Convert.ToString(dr["PostPhoto"]);
                                                        // A photo URL that doesn't contain the known prefix
                                                        // is not mapped, and normally ends up as an empty
                                                        // src, as in the daily report.
                                                        strPostPhoto = strPostPhoto.Replace(@"http://foodapp.promo-portal.example/webservice/PostPics", @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\PostPics");
                                                        strMidDay_PostPhotoThumbnail = @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(strPostPhoto);

                                                        // An existing thumbnail with the same file name is
                                                        // reused, so one made for a daily report serves here
                                                        // too.
                                                        if (!File.Exists(strMidDay_PostPhotoThumbnail))
                                                        {
                                                            using (System.Drawing.Image img_Source = System.Drawing.Image.FromFile(strPostPhoto))
                                                            using (System.Drawing.Image thumbnail = ResizeImage(img_Source, 150, 150, true))
                                                                SavePNG(strMidDay_PostPhotoThumbnail, thumbnail, Convert.ToString(dr["PostTime"]));
                                                        }

                                                        strMidDay_PostPhotoThumbnail = strMidDay_PostPhotoThumbnail.Replace(@"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\", @"http://foodapp.promo-portal.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch { strMidDay_PostPhotoThumbnail = string.Empty; }

                                                #endregion

                                                strMessage += "<td>";
                                                // An empty thumbnail gives an empty src; the cell is
                                                // still written so that every row has 14 cells.
                                                strMessage += "<img src='" + HtmlText(strMidDay_PostPhotoThumbnail) + "' width='150px' height='150px' alt=''>";
                                                strMessage += "</td>";

                                                strMessage += "</tr>";
                                            }

                                            strMessage += "</Table>";

                                            #region Constructing Email Data in HTML File

                                            // Writing the file has its own try. On failure the
                                            // path is still kept, and the mail is still attempted
                                            // with it as the attachment.
                                            try
                                            {
                                                // The file name is a fixed prefix plus local time as
                                                // day, month, four-digit year, underscore and
                                                // 24-hour time to the second. Two files built in the
                                                // same second get the same name, and FileMode.Create
                                                // overwrites the earlier one. The file stays until
                                                // the next run empties the folder.
                                                strMessageFilePath = @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\HTML\NordeLix_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".html";

                                                // FileMode.Create creates or truncates the file. The
                                                // UTF-8 StreamWriter writes a byte-order mark, and
                                                // WriteLine adds a line break after the markup.
                                                // Disposing the writer also closes the FileStream.
                                                using (FileStream fsReport = new FileStream(strMessageFilePath, FileMode.Create))
                                                {
                                                    using (StreamWriter writer = new StreamWriter(fsReport, System.Text.Encoding.UTF8))
                                                    {
                                                        writer.WriteLine(strMessage);
                                                    }
                                                }
                                            }
                                            catch { }
                                            #endregion
                                            #endregion
                                        }
                                        else
                                        {
                                            #region Constructing Email Body
                                            // Inline variant: the criteria and description head
                                            // the same 14-column table, and the whole thing is
                                            // sent as the mail body.
                                            strMessage = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                            strMessage += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strMessage += "<BR><BR><BR>";
                                            strMessage += Convert.ToString(dt_Level_2.Rows[0]["Criteria"]);
                                            strMessage += "<BR><BR><BR>";
                                            strMessage += Convert.ToString(dtr_result["Description"]);

                                            strMessage += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            strMessage += "<tr>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "SR#";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Date";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Agency";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Supervisor";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "City";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Promoter";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Store";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Store Code";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Store Address";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Product Name";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Post Time";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            // The same StockValue column as in the attachment
                                            // table, labelled Sales(LTR) here and Sales(Kgs)
                                            // there; no conversion is done.
                                            strMessage += "Sales(LTR)";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Sample Qty(NOS)";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "<td>";
                                            strMessage += "<B>";
                                            strMessage += "Photo";
                                            strMessage += "</B>";
                                            strMessage += "</td>";

                                            strMessage += "</tr>";

                                            // Same grouping rule as the attachment branch.
                                            // iPromoterId belongs to this request only and starts
                                            // at 0.
                                            foreach (DataRow dr in dt_Level_2.Rows)
                                            {
                                                if (iPromoterId != Convert.ToInt32(dr["PromoterId"]))
                                                {
                                                    if (iPromoterId != 0)
                                                    {
                                                        strMessage += "<tr>&nbsp;</tr>";
                                                    }
                                                    iPromoterId = Convert.ToInt32(dr["PromoterId"]);
                                                }

                                                strMessage += "<tr>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["SrNo"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["ForDate"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["AgencyName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["SupervisorName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["CityName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["PromoterName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["StoreName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["StoreCode"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["StoreAddress"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["ProductName"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["PostTime"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["StockValue"]);
                                                strMessage += "</td>";

                                                strMessage += "<td>";
                                                strMessage += HtmlText(dr["SampleQty"]);
                                                strMessage += "</td>";

                                                #region Post Photo

                                                // Same thumbnail steps as the attachment branch,
                                                // again passing PostTime to SavePNG.
                                                string strPostPhoto = string.Empty;
                                                string strMidDay_PostPhotoThumbnail = string.Empty;

                                                try
                                                {
                                                    if (!String.IsNullOrEmpty(Convert.ToString(dr["PostPhoto"])))
                                                    {
                                                        strPostPhoto = Convert.ToString(dr["PostPhoto"]);
                                                        strPostPhoto = strPostPhoto.Replace(@"http://foodapp.promo-portal.example/webservice/PostPics", @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\PostPics");
                                                        strMidDay_PostPhotoThumbnail = @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(strPostPhoto);

                                                        if (!File.Exists(strMidDay_PostPhotoThumbnail))
                                                        {
                                                            using (System.Drawing.Image img_Source = System.Drawing.Image.FromFile(strPostPhoto))
                                                            using (System.Drawing.Image thumbnail = ResizeImage(img_Source, 150, 150, true))
                                                                SavePNG(strMidDay_PostPhotoThumbnail, thumbnail, Convert.ToString(dr["PostTime"]));
                                                        }

                                                        strMidDay_PostPhotoThumbnail = strMidDay_PostPhotoThumbnail.Replace(@"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\Thumbnail\", @"http://foodapp.promo-portal.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch { strMidDay_PostPhotoThumbnail = string.Empty; }

                                                #endregion

                                                strMessage += "<td>";
                                                strMessage += "<img src='" + HtmlText(strMidDay_PostPhotoThumbnail) + "' width='150px' height='150px' alt=''>";
                                                strMessage += "</td>";

                                                strMessage += "</tr>";
                                            }

                                            strMessage += "</Table>";
                                            #endregion
                                        }
                                    }
                                    else
                                    {
                                        // No posts in range: the request is marked done at once,
                                        // as for Levels 1 and 2.
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dtr_result["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                        blnMainSent = true;
                                    }
                                }
                                #endregion
                            }
                            catch { strMessage = string.Empty; strMessageAtt = string.Empty; }

                            #region Sending Email
                            // Sends when either body was built. After the catch above, both are
                            // empty; after an empty result, Status is already 1; and a Level
                            // outside 1 to 3 builds nothing, leaving Status at 0 so the request is
                            // read on every run.
                            if (!String.IsNullOrEmpty(strMessage) || (!String.IsNullOrEmpty(strMessageAtt)))
                            {
                                try
                                {

                                    string strResult_Att = string.Empty;
                                    string strTimeStamp = String.Empty;

                                    // The subject timestamp is UTC shifted by a fixed 330 minutes
                                    // (5 h 30 min), independent of the machine's time zone.
                                    // Example: 18:45 UTC shows as 00:15 on the next day.
                                    strTimeStamp = DateTime.UtcNow.AddMinutes(330).ToString("dd-MMM-yyyy HH:mm");

                                    bool blnResult = false;

                                    // Levels 1 and 2 build no attachment, so their report goes in
                                    // the body whatever AttchType says.
                                    if (Convert.ToInt32(dtr_result["AttchType"]) == 1 && !String.IsNullOrEmpty(strMessageAtt))
                                    {
                                        // The short body goes out with strMessageFilePath as the
                                        // attachment; the file written above holds the full table.
                                        blnResult = SendMail(Convert.ToString(dtr_result["ToEmails"]), Convert.ToString(dtr_result["CCEmails"]), "Promo Portal - Food App - " + Convert.ToString(dtr_result["PostTypeName"]) + " - " + strTimeStamp,
                                                                    strMessageAtt, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, strMessageFilePath, ref strResult_Att);
                                    }
                                    else
                                    {
                                        // Every other case sends strMessage inline with no
                                        // attachment. Both forms use the same subject: a fixed
                                        // prefix, the PostTypeName from the query, and the
                                        // timestamp.
                                        blnResult = SendMail(Convert.ToString(dtr_result["ToEmails"]), Convert.ToString(dtr_result["CCEmails"]), "Promo Portal - Food App - " + Convert.ToString(dtr_result["PostTypeName"]) + " - " + strTimeStamp,
                                                                    strMessage, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strResult_Att);
                                    }

                                    // Only the boolean decides Status; strResult_Att is not read.
                                    if (blnResult)
                                    {
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dtr_result["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                        blnMainSent = true;
                                    }
                                    else
                                    {
                                        // A failed send leaves the request at 0, so the next run
                                        // rebuilds and resends it. blnMainSent stays false, which
                                        // the summary step uses to keep Status at 0.
                                        sSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(dtr_result["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                    }
                                }
                                catch { }
                            }
                            #endregion
                            #region On Demand Report Attachment Summary
                            // The summary report does not depend on Level: it is built and sent
                            // whenever IsSummary is 1, even when the main report failed or had no
                            // rows. IsSummary is read outside the try, but the query's Isnull
                            // keeps it from being DBNull.
                            if (Convert.ToInt32(dtr_result["IsSummary"]) == 1)
                            {
                                // Summary state is kept apart from the main report's, so a cleared
                                // main body does not stop the summary from going out.
                                string strMessage_Att = string.Empty;
                                string strMessage_Att_Email = string.Empty;
                                string strMessageFilePath_Att = string.Empty;
                                try
                                {
                                    string strError_LevelAtt = string.Empty;

                                    // Same filters and escaping as the main report, passed to the
                                    // summary procedure.
                                    sSQL = @"Exec [uspPostInfo_AllPost_Summary_Khichdi] 
                                                            @PromoterId = '" + EscapeSql(dtr_result["PromoterId"]) + @"', 
                                                            @CityId = '" + EscapeSql(dtr_result["City"]) + @"', 
                                                            @StateId = '" + EscapeSql(dtr_result["State"]) + @"', 
                                                            @AgencyId = '" + EscapeSql(dtr_result["AgencyId"]) + @"', 
                                                            @SupervisorId = '" + EscapeSql(dtr_result["SupervisorId"]) + @"', 
                                                            @ProductId = '" + EscapeSql(dtr_result["ProductId"]) + @"', 
                                                            @FromDate = '" + EscapeSql(dtr_result["From_Date"]) + @"', 
                                                            @ToDate = '" + EscapeSql(dtr_result["To_Date"]) + @"'";

                                    // As before, the string passed by reference is not read. A
                                    // null or empty table skips building and only touches Status
                                    // when the main report is done.
                                    DataTable dt_LevelAtt = DBHelper.FillTable(DBProvider, DBConnection, sSQL, ref strError_LevelAtt);

                                    if (dt_LevelAtt != null && dt_LevelAtt.Rows.Count > 0)
                                    {
                                        // AttchType chooses the form the same way as for Level 3:
                                        // 1 gives a short body plus a summary file, and anything
                                        // else gives an inline table.
                                        if (Convert.ToInt32(dtr_result["AttchType"]) == 1)
                                        {
                                            #region Constructing Email Summary Body
                                            // A short body with the criteria and description only;
                                            // the table goes into strMessage_Att_Email and then
                                            // into the file, not into the mail.
                                            strMessage_Att = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                            strMessage_Att += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strMessage_Att += "<BR><BR><BR>";
                                            strMessage_Att += Convert.ToString(dt_LevelAtt.Rows[0]["Criteria"]);
                                            strMessage_Att += "<BR><BR><BR>";
                                            strMessage_Att += Convert.ToString(dtr_result["Description"]);
                                            #endregion

                                            #region Constructing Email Body
                                            // A twelve-column summary table with no criteria
                                            // header, forming the content of the attachment file.
                                            strMessage_Att_Email = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                            strMessage_Att_Email += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strMessage_Att_Email += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            strMessage_Att_Email += "<tr>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "SR#";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Promoter Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "City Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Store Code";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Store Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Store Address";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Agency Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Supervisor Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Agency Person Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Stock Value";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Total Days";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "MTD";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "</tr>";

                                            // One row per result row, numbered by the procedure's
                                            // SrNo; the summary has no promoter spacer rows.
                                            foreach (DataRow dr in dt_LevelAtt.Rows)
                                            {

                                                strMessage_Att_Email += "<tr>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["SrNo"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["PromoterName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["CityName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["StoreCode"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["StoreName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["StoreAddress"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["AgencyName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["SupervisorName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["AgencyPersonName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["StockValue"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["TotalDays"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["MTD"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "</tr>";
                                            }

                                            strMessage_Att_Email += "</Table>";

                                            #region Constructing Email Data in HTML File

                                            try
                                            {
                                                // The _Summary suffix keeps this file apart from the
                                                // main attachment, even when both are built in the
                                                // same second.
                                                strMessageFilePath_Att = @"C:\HostingSpaces\portal\foodapp.promo-portal.example\wwwroot\WebService\HTML\NordeLix_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + "_Summary.html";

                                                // Same create-or-truncate UTF-8 write as the main
                                                // attachment. A failure is swallowed, and the mail
                                                // still names the path.
                                                using (FileStream fsReport = new FileStream(strMessageFilePath_Att, FileMode.Create))
                                                {
                                                    using (StreamWriter writer = new StreamWriter(fsReport, System.Text.Encoding.UTF8))
                                                    {
                                                        writer.WriteLine(strMessage_Att_Email);
                                                    }
                                                }
                                            }
                                            catch { }
                                            #endregion
                                            #endregion
                                        }
                                        else
                                        {
                                            #region Constructing Email Body
                                            // Inline variant: criteria and description followed by
                                            // the same 12-column table, all in
                                            // strMessage_Att_Email.
                                            strMessage_Att_Email = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"">";
                                            strMessage_Att_Email += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strMessage_Att_Email += "<BR><BR><BR>";
                                            strMessage_Att_Email += Convert.ToString(dt_LevelAtt.Rows[0]["Criteria"]);
                                            strMessage_Att_Email += "<BR><BR><BR>";
                                            strMessage_Att_Email += Convert.ToString(dtr_result["Description"]);

                                            strMessage_Att_Email += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            strMessage_Att_Email += "<tr>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "SR#";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Promoter Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "City Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Store Code";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Store Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Store Address";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Agency Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Supervisor Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Agency Person Name";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Stock Value";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "Total Days";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "<td>";
                                            strMessage_Att_Email += "<B>";
                                            strMessage_Att_Email += "MTD";
                                            strMessage_Att_Email += "</B>";
                                            strMessage_Att_Email += "</td>";

                                            strMessage_Att_Email += "</tr>";

                                            foreach (DataRow dr in dt_LevelAtt.Rows)
                                            {

                                                strMessage_Att_Email += "<tr>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["SrNo"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["PromoterName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["CityName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["StoreCode"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["StoreName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["StoreAddress"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["AgencyName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["SupervisorName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["AgencyPersonName"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["StockValue"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["TotalDays"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "<td>";
                                                strMessage_Att_Email += HtmlText(dr["MTD"]);
                                                strMessage_Att_Email += "</td>";

                                                strMessage_Att_Email += "</tr>";
                                            }

                                            strMessage_Att_Email += "</Table>";
                                            #endregion
                                        }
                                    }
                                    else if (blnMainSent)
                                    {
                                        // Empty summary: Status is written as 1 only when the main
                                        // report is already done, which leaves it at 1. If the
                                        // main report failed, Status stays 0 and both reports are
                                        // retried next run.
                                        sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dtr_result["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                    }
                                }
                                catch { strMessage_Att_Email = string.Empty; strMessage_Att = string.Empty; }

                                #region Sending Email
                                // Sends if either summary body exists. With AttchType 1, both are
                                // set; otherwise only strMessage_Att_Email is.
                                if (!String.IsNullOrEmpty(strMessage_Att_Email) || !String.IsNullOrEmpty(strMessage_Att))
                                {
                                    string strResult_Att = string.Empty;
                                    try
                                    {
                                        string strTimeStamp = String.Empty;

                                        // Same fixed 330-minute shift as the main subject,
                                        // computed again, so the two timestamps can differ by a
                                        // minute.
                                        strTimeStamp = DateTime.UtcNow.AddMinutes(330).ToString("dd-MMM-yyyy HH:mm");

                                        bool blnResult_Att = false;
                                        if (Convert.ToInt32(dtr_result["AttchType"]) == 1)
                                        {
                                            // Attachment form: the short body plus the summary
                                            // file path.
                                            blnResult_Att = SendMail(Convert.ToString(dtr_result["ToEmails"]), Convert.ToString(dtr_result["CCEmails"]), "Promo Portal - Khichdi - Food App - Status Report - Summary - " + Convert.ToString(dtr_result["PostTypeName"]) + " - " + strTimeStamp,
                                                                    strMessage_Att, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, strMessageFilePath_Att, ref strResult_Att);
                                        }
                                        else
                                        {
                                            // Inline form: the whole summary table as the body,
                                            // with no attachment.
                                            blnResult_Att = SendMail(Convert.ToString(dtr_result["ToEmails"]), Convert.ToString(dtr_result["CCEmails"]), "Promo Portal - Khichdi - Food App - Status Report - Summary - " + Convert.ToString(dtr_result["PostTypeName"]) + " - " + strTimeStamp,
                                                                    strMessage_Att_Email, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strResult_Att);
                                        }

                                        // The final Status follows the main report. A sent summary
                                        // with a finished main report gives 1, which is already
                                        // set. An unfinished main report gives 0, whatever the
                                        // summary did. A failed summary after a finished main
                                        // report changes nothing, so the summary is not retried.
                                        if (blnResult_Att && blnMainSent)
                                        {
                                            sSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(dtr_result["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                        }
                                        else if (!blnMainSent)
                                        {
                                            // When the main report is not done, the whole request,
                                            // summary included, is rebuilt and resent on the next
                                            // run.
                                            sSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(dtr_result["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(sSQL, DBConnection, DBProvider);
                                        }
                                    }
                                    catch { }
                                }
                                #endregion
                            }
                            #endregion
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error outside the inner catches shows its message in a modal box, which
                // blocks this thread until dismissed, and ends this call.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Doubles every single quote so a value fits inside a quoted SQL literal: it's becomes
        /// it''s. Null and DBNull both give an empty string, because Convert.ToString returns empty
        /// for them.
        /// </summary>
        private static string EscapeSql(object value)
        {
            // Only the quote is changed. All other characters, including the culture-dependent
            // text of dates and numbers, pass through as Convert.ToString renders them.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// Turns any cell value into text that is safe to place in HTML. Convert.ToString renders
        /// it, giving empty for null or DBNull, and WebUtility.HtmlEncode then escapes &lt;, &gt;,
        /// &amp;, double quotes and single quotes. Example: A &amp; B &lt;x&gt; becomes A &amp;amp;
        /// B &amp;lt;x&amp;gt;.
        /// </summary>
        private static string HtmlText(object value)
        {
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }
    }
}
