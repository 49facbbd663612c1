/*
 * Builds HTML report mails from SQL Server data, sends them, and writes each outcome back to the
 * database, so any work not recorded as done is picked up again on a later run. EmailSync_TalbeZo
 * runs four phases in a fixed order. The first two send daily attendance and absence mails per
 * agency; they are driven by tblEmail_EveryDay, with tblEmail_Sent and tblEmail_Absent rows
 * recording which agencies are done. The last two send queued EmailStatus requests: first those
 * with a non-zero PostType, then those with PostType 0, which split into city-wise, promoter-wise
 * and general layouts with an optional summary mail. Photos become thumbnails on disk that the
 * mails link to by URL, and some layouts are also written to HTML files sent as attachments.
 */
using System;
using System.Data;
using System.Text;
using ApplicationHelper;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows.Forms;
using QuickSMS.BusinessAccess.BeanHelper;

namespace QuickSMSSync
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Runs one full pass of every mail phase and returns nothing. All progress is kept in
        /// database flags (IsSent, IsAbsentSent, EmailStatus.Status) and in the tblEmail_Sent and
        /// tblEmail_Absent rows. Each phase reselects only unfinished work, so running it again
        /// after a partial failure resends only what was not recorded. Most per-item failures are
        /// swallowed by empty inner catches, so one bad agency, photo or request does not stop the
        /// loop. Only exceptions outside those blocks reach the outer handler, and that ends the
        /// whole pass.
        /// </summary>
        private void EmailSync_TalbeZo()
        {
            // Outer guard for the whole pass. An exception that escapes the inner catches jumps
            // straight to the handler at the end. Examples are a failing FillTable call, or
            // Convert.ToInt32 on a null column inside a row loop. Every later phase is then
            // skipped for this run, and because its flags were never changed, it is picked up
            // again next time.
            try
            {
                // Scratch variables shared by all phases. strSQL is overwritten before each
                // statement, and strSPQuery holds the per-agency procedure call. dtTable is loaded
                // with the attendance day list and then reloaded with the absence day list, so
                // nothing from the first phase carries into the second.
                string strConnection, strProvider, strSQL, strSPQuery;
                DataTable dtTable;
                // Clearing the folder is best effort. Its own empty catch keeps a locked or absent
                // folder or file from stopping the mail phases that follow.
                try
                {
                    // The attachment HTML files are written to this folder later in the pass.
                    // Emptying it first means only files from the current pass are there while the
                    // mails are sent.
                    string pathOfFolder = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\HTML";
                    if (Directory.Exists(pathOfFolder))
                    {
                        // Directory.GetFiles lists only the top level, so subfolders and their
                        // contents are left alone. The catch sits outside the loop, so the first
                        // File.Delete that throws stops the remaining deletions for this pass.
                        foreach (string file in Directory.GetFiles(pathOfFolder))
                        {
                            File.Delete(file);
                        }
                    }
                }
                catch { }

                // Every query and command in this method passes this connection string and the
                // provider name below to DBHelper, in every phase.
                strConnection = DatabaseHelper.QuickSMSConnectionString;
                strProvider = "System.Data.SqlClient";
                strSQL = string.Empty;

                // Both dump steps run before any report is built, with the same connection and
                // provider. They have no local try, so an exception from either one lands in the
                // outer catch and no mail is sent in this pass.
                DumpImagestoHarddisk(strConnection, strProvider);
                DumpImagestoHarddisk_Promoter(strConnection, strProvider);

                // Selects each day whose attendance mailing is not finished. ForDate is compared
                // with the server clock through GetDate(), so a day is eligible once its ForDate
                // is not later than the server's current time. Rows already at IsSent = 1 are
                // never selected again.
                strSQL = "Select * From tblEmail_EveryDay Where ForDate <= GetDate() And IsSent = 0";
                // A null or empty result skips the attendance phase and goes straight on to the
                // absence phase.
                dtTable = DBHelper.FillTable(strProvider, strConnection, strSQL);
                if (dtTable != null && dtTable.Rows.Count > 0)
                {
                    // Each pending day is handled on its own. Its EveryDayId ties together the
                    // anti-join, the flag updates and the tblEmail_Sent inserts below.
                    for (int i = 0; i < dtTable.Rows.Count; i++)
                    {
                        // Anti-join on the day's sent rows. The left outer join keeps every
                        // agency, and SM.AgencyId Is Null keeps only agencies with no
                        // tblEmail_Sent row for this EveryDayId. Agency 6 and agencies with an
                        // EndDate are left out. Example: with agencies 1, 2 and 3 active and a
                        // sent row for 2, this returns 1 and 3, so an agency already handled for
                        // the day is not mailed twice.
                        strSQL = @"Select AM.AgencyId, AM.AgencyName, AM.AgencyEmailId
                                                From tblAgency AM
	                                                Left Outer Join (Select * From tblEmail_Sent Where EveryDayId = " + Convert.ToString(dtTable.Rows[i]["EveryDayId"]) + @") SM On AM.AgencyId = SM.AgencyId
                                                Where AM.AgencyId <> 6 And AM.EndDate Is Null And SM.AgencyId Is Null";
                        // A null or empty agency list means every eligible agency already has a
                        // sent row for this day. The day row is then left exactly as it is.
                        DataTable dtAgency = DBHelper.FillTable(strProvider, strConnection, strSQL);
                        if (dtAgency != null && dtAgency.Rows.Count > 0)
                        {
                            // Records whether any agency of this day failed to send during this
                            // pass, so a later success cannot mark the whole day as sent. Trace
                            // with agencies A, B and C: A fails, so IsSent is written 0 and the
                            // flag is set; B and C then succeed but still write IsSent 0. On the
                            // next pass only A is selected, and if it succeeds with the flag
                            // clear, IsSent becomes 1.
                            bool blnAgencyFailed = false;
                            // Agencies are processed in the order the query returns them. The
                            // failure flag only affects agencies handled after a failure, never
                            // those before it.
                            for (int j = 0; j < dtAgency.Rows.Count; j++)
                            {
                                // The body text and row counter are reset for every agency, so
                                // each mail holds only that agency's rows, numbered from 1.
                                string strText = string.Empty;
                                int iCount = 0;

                                // AgencyId goes in as a plain integer. ForDate goes in as quoted
                                // dd-MMM-yyyy text, and its month abbreviation follows the current
                                // culture, so the procedure must accept that text as a date.
                                strSPQuery = "Exec [uspPostInfo_Attendance] @AgencyId = " + Convert.ToInt32(dtAgency.Rows[j]["AgencyId"]) + ", @ForDate = '" + Convert.ToDateTime(dtTable.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy") + "'";
                                DataTable dtData = DBHelper.FillTable(strProvider, strConnection, strSPQuery);
                                // The columns passed here are exactly the text columns written
                                // into cells below. The three photo columns are left out because
                                // they are read as URLs and turned into file paths. EmpStatus is
                                // read only as a number.
                                HtmlEncodeColumns(dtData, "AgencyName", "SupervisorName", "CityName", "PromoterName", "StoreName", "StoreCode", "StoreAddress", "InTime", "MidDay", "OutTime", "TimeDiffDisp", "StockValue", "MTD");
                                // If there are rows, the mail is built and sent. With no rows, the
                                // else branch records the agency as handled for this day without
                                // sending anything.
                                if (dtData != null && dtData.Rows.Count > 0)
                                {
                                    // The body opens with a doctype and a font wrapper, then three
                                    // line breaks and one table. Its header row has 17 cells, and
                                    // every body row below writes the same 17 cells in the same
                                    // order. Adding or moving a column means changing both places.
                                    strText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    strText += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    strText = strText + "<BR><BR><BR>";
                                    // Collapsed borders come from cellSpacing 0 with a one-pixel
                                    // black border, and the font and size are repeated on the
                                    // table itself.
                                    strText = strText + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    strText = strText + "<tr>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "SR#";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Agency";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Supervisor";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "City";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Promoter";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store Code";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store Address";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "In Time";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "MidDay";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Out Time";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Duration";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    // The header says Sales(LTR), but the cell under it is filled
                                    // from the StockValue column. The MTD(LTR) cell below comes
                                    // from MTD.
                                    strText = strText + "Sales(LTR)";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "MTD(LTR)";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    // Photo 1, 2 and 3 hold the in-time, mid-day and out-time
                                    // thumbnails, in the order the three try blocks below fill
                                    // them.
                                    strText = strText + "Photo 1";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Photo 2";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Photo 3";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "</tr>";
                                    // One table row per procedure row, in the order the procedure
                                    // returns them; nothing is sorted here.
                                    foreach (DataRow drcRecord in dtData.Rows)
                                    {
                                        // The SR# number is this local counter, not a procedure
                                        // column, so numbering restarts at 1 in every agency's
                                        // mail.
                                        iCount = iCount + 1;
                                        // Row colour depends on EmpStatus: 0 gives a plain row, 1
                                        // a light yellow row, 2 a light coral row, and any other
                                        // number a plain row. EmpStatus must be a non-null number.
                                        // Convert.ToInt32 on DBNull throws, and nothing in this
                                        // loop catches it before the outer handler.
                                        if (Convert.ToInt32(drcRecord["EmpStatus"]) == 0)
                                            strText = strText + "<tr>";
                                        else if (Convert.ToInt32(drcRecord["EmpStatus"]) == 1)
                                            strText = strText + "<TR style='background: lightyellow;'>";
                                        else if (Convert.ToInt32(drcRecord["EmpStatus"]) == 2)
                                            strText = strText + "<TR style='background: lightcoral;'>";
                                        else
                                            strText = strText + "<tr>";
                                        strText = strText + "<td>";
                                        strText = strText + iCount.ToString();
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["AgencyName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["SupervisorName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["CityName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["PromoterName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreCode"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreAddress"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["InTime"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["MidDay"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["OutTime"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        // The Duration column shows the procedure's ready-made
                                        // TimeDiffDisp text; no time arithmetic happens here.
                                        strText = strText + Convert.ToString(drcRecord["TimeDiffDisp"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StockValue"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["MTD"]);
                                        strText = strText + "</td>";
                                        // All six names start empty on every row. A row without a
                                        // given photo, or whose thumbnail step fails, therefore
                                        // gets an empty img src instead of a value left over from
                                        // the previous row.
                                        string fileName1 = string.Empty, fileName2 = string.Empty, fileName3 = string.Empty, fileName1Thumbnail = string.Empty, fileName2Thumbnail = string.Empty, fileName3Thumbnail = string.Empty;

                                        // Each photo has its own try, so a missing or unreadable
                                        // image blanks only that one cell while the other photos
                                        // and the row still render.
                                        try
                                        {
                                            // Convert.ToString turns DBNull into an empty string,
                                            // so null and empty photo columns both skip the
                                            // thumbnail work.
                                            if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["InTime_PostPhoto"])))
                                            {
                                                fileName1 = Convert.ToString(drcRecord["InTime_PostPhoto"]);
                                                // Maps the public URL prefix to the local PostPics
                                                // folder so the image can be opened from disk.
                                                // String.Replace matches ordinally and
                                                // case-sensitively. A URL with another prefix or
                                                // casing stays a URL, Image.FromFile then throws,
                                                // and the catch empties the cell. The exception is
                                                // when a thumbnail with that file name already
                                                // exists, because then no file is opened.
                                                fileName1 = fileName1.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                // The thumbnail is named only after the source's
                                                // file name, without its folders. Two photos with
                                                // the same file name in different folders therefore
                                                // share one thumbnail.
                                                fileName1Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName1);
                                                // A thumbnail is created once and reused on every
                                                // later pass. Replacing the source photo under the
                                                // same name does not refresh it.
                                                if (!File.Exists(fileName1Thumbnail))
                                                {
                                                    // The using blocks dispose both images even if
                                                    // saving throws. The source is scaled with
                                                    // ResizeImage, given 150, 150 and true. SavePNG then
                                                    // writes the result to the thumbnail path and
                                                    // receives this row's InTime text as its third
                                                    // argument.
                                                    using (Image image1 = Image.FromFile(fileName1))
                                                    using (Image thumb1 = ResizeImage(image1, 150, 150, true))
                                                        SavePNG(fileName1Thumbnail, thumb1, Convert.ToString(drcRecord["InTime"]));
                                                }
                                                // Turns the local thumbnail path back into its
                                                // public URL so the mail client fetches the image
                                                // over HTTP; the mail itself carries no image data.
                                                fileName1Thumbnail = fileName1Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch { fileName1Thumbnail = string.Empty; }

                                        // The same steps as the in-time photo, applied to the
                                        // mid-day photo; SavePNG receives the MidDay text here.
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["MidDay_PostPhoto"])))
                                            {
                                                fileName2 = Convert.ToString(drcRecord["MidDay_PostPhoto"]);
                                                fileName2 = fileName2.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                fileName2Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName2);
                                                if (!File.Exists(fileName2Thumbnail))
                                                {
                                                    using (Image image2 = Image.FromFile(fileName2))
                                                    using (Image thumb2 = ResizeImage(image2, 150, 150, true))
                                                        SavePNG(fileName2Thumbnail, thumb2, Convert.ToString(drcRecord["MidDay"]));
                                                }
                                                fileName2Thumbnail = fileName2Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch { fileName2Thumbnail = string.Empty; }

                                        // The same steps for the out-time photo, with the OutTime
                                        // text passed to SavePNG.
                                        try
                                        {
                                            if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["OutTime_PostPhoto"])))
                                            {
                                                fileName3 = Convert.ToString(drcRecord["OutTime_PostPhoto"]);
                                                fileName3 = fileName3.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                fileName3Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName3);
                                                if (!File.Exists(fileName3Thumbnail))
                                                {
                                                    using (Image image3 = Image.FromFile(fileName3))
                                                    using (Image thumb3 = ResizeImage(image3, 150, 150, true))
                                                        SavePNG(fileName3Thumbnail, thumb3, Convert.ToString(drcRecord["OutTime"]));
                                                }
                                                fileName3Thumbnail = fileName3Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch { fileName3Thumbnail = string.Empty; }

                                        // All three image cells are always written, even with an
                                        // empty src, so every row keeps 17 cells and lines up with
                                        // the header. Each image is fixed at 150 by 150 pixels in
                                        // the markup.
                                        strText = strText + "<td>";
                                        strText += "<img src='" + fileName1Thumbnail + "' width='150px' height='150px' alt=''>";
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText += "<img src='" + fileName2Thumbnail + "' width='150px' height='150px' alt=''>";
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText += "<img src='" + fileName3Thumbnail + "' width='150px' height='150px' alt=''>";
                                        strText = strText + "</td>";
                                        strText = strText + "</tr>";
                                    }
                                    strText = strText + "</Table>";

                                    if (!string.IsNullOrEmpty(strText))
                                    {
                                        // Anything thrown while sending or while writing the
                                        // result is swallowed. In that case nothing is written for
                                        // this agency, so it has no tblEmail_Sent row and the
                                        // anti-join selects it again on the next pass.
                                        try
                                        {
                                            string strErrorMessage = string.Empty;
                                            // Adds 330 minutes (five hours thirty) to the current
                                            // UTC time and formats the result as dd-MMM-yyyy
                                            // HH:mm. For example, 10:00 UTC becomes 15:30.
                                            DateTime dtIST = DateTime.UtcNow;
                                            dtIST = dtIST.AddMinutes(330);
                                            string strISTTime = dtIST.ToString("dd-MMM-yyyy HH:mm");

                                            //Default
                                            string strToEmails = Convert.ToString(dtAgency.Rows[j]["AgencyEmailId"]);
                                            // Every attendance mail goes to the agency's own
                                            // address from tblAgency, plus the same fixed,
                                            // semicolon-separated copy list for all agencies.
                                            string strCCEmails = "regional.head@client.example;sales.manager@client.example;zone.manager.north@client.example;zone.manager.west@client.example;zone.manager.east@client.example;zone.manager.south@client.example;trade.marketing@client.example;key.accounts@client.example";

                                            // The subject holds the agency name and the day as
                                            // dd-MMM-yyyy. The SMTP server, port, user, password
                                            // and SSL setting come from form fields ending in
                                            // _IxvoTix. The empty string in the attachment slot
                                            // means no file is attached. Only the boolean result
                                            // decides which branch records the outcome.
                                            if (SendMail(strToEmails, strCCEmails, "Field Reports - MFS - Attendance Report - " + Convert.ToString(dtAgency.Rows[j]["AgencyName"]) + " - " + Convert.ToDateTime(dtTable.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy"), strText, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strErrorMessage))
                                            {
                                                // On success two records are written: the day flag,
                                                // 1 unless an earlier agency of this day failed, and a
                                                // tblEmail_Sent row for this agency. The per-agency
                                                // row is what keeps this agency out of the join above
                                                // for the same day.
                                                strSQL = "Update tblEmail_EveryDay Set IsSent = " + (blnAgencyFailed ? 0 : 1) + " Where EveryDayId = " + Convert.ToString(dtTable.Rows[i]["EveryDayId"]);
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                                strSQL = "Insert Into tblEmail_Sent (EveryDayId, AgencyId) Values (" + Convert.ToString(dtTable.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtAgency.Rows[j]["AgencyId"]) + ")";
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                            }
                                            else
                                            {
                                                // A failed send forces the day flag back to 0 and
                                                // sets blnAgencyFailed, so no later agency of the
                                                // same day can set it to 1 during this pass. No
                                                // tblEmail_Sent row is written, so this agency stays
                                                // selectable next pass.
                                                strSQL = "Update tblEmail_EveryDay Set IsSent = 0 Where EveryDayId = " + Convert.ToString(dtTable.Rows[i]["EveryDayId"]);
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                                blnAgencyFailed = true;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                else
                                {
                                    // With no attendance rows for this agency and day, a
                                    // tblEmail_Sent row is written without a mail, so the agency
                                    // is not queried again for this day. The day flag is not
                                    // touched here; it changes only when a send is attempted.
                                    strSQL = "Insert Into tblEmail_Sent (EveryDayId, AgencyId) Values (" + Convert.ToString(dtTable.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtAgency.Rows[j]["AgencyId"]) + ")";
                                    DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                }
                            }
                        }
                    }
                }

                // Second phase, following the attendance pattern but driven by IsAbsentSent and
                // tblEmail_Absent. It runs whether or not the attendance phase sent anything.
                // dtTable is reloaded, so both phases track the same day rows through separate
                // flags.
                strSQL = "Select * From tblEmail_EveryDay Where ForDate <= GetDate() And IsAbsentSent = 0";
                dtTable = DBHelper.FillTable(strProvider, strConnection, strSQL);
                if (dtTable != null && dtTable.Rows.Count > 0)
                {
                    // Each pending day is processed independently, just as in the attendance
                    // phase.
                    for (int i = 0; i < dtTable.Rows.Count; i++)
                    {
                        // Anti-join against tblEmail_Absent. It returns only active agencies other
                        // than 6 that have no absence row for this EveryDayId, whether or not
                        // their attendance mail for the day has gone out.
                        strSQL = @"Select AM.AgencyId, AM.AgencyName, AM.AgencyEmailId
                                                From tblAgency AM
	                                                Left Outer Join (Select * From tblEmail_Absent Where EveryDayId = " + Convert.ToString(dtTable.Rows[i]["EveryDayId"]) + @") SM On AM.AgencyId = SM.AgencyId
                                                Where AM.AgencyId <> 6 And AM.EndDate Is Null And SM.AgencyId Is Null";
                        DataTable dtAgency = DBHelper.FillTable(strProvider, strConnection, strSQL);
                        if (dtAgency != null && dtAgency.Rows.Count > 0)
                        {
                            // Per-day failure flag for absence mails. As with attendance, one
                            // failed agency keeps IsAbsentSent at 0 for every later agency of that
                            // day in this pass.
                            bool blnAgencyFailed = false;
                            for (int j = 0; j < dtAgency.Rows.Count; j++)
                            {
                                string strText = string.Empty;
                                int iCount = 0;

                                // uspPostInfo_Absent takes the same argument shapes as the
                                // attendance procedure: an integer AgencyId and a quoted ForDate
                                // as dd-MMM-yyyy.
                                strSPQuery = "Exec [uspPostInfo_Absent] @AgencyId = " + Convert.ToInt32(dtAgency.Rows[j]["AgencyId"]) + ", @ForDate = '" + Convert.ToDateTime(dtTable.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy") + "'";
                                DataTable dtData = DBHelper.FillTable(strProvider, strConnection, strSPQuery);
                                // Only the seven identity columns are passed, because the absence
                                // table has no time, sales or photo cells; its Status cell is a
                                // fixed word.
                                HtmlEncodeColumns(dtData, "AgencyName", "SupervisorName", "CityName", "PromoterName", "StoreName", "StoreCode", "StoreAddress");
                                if (dtData != null && dtData.Rows.Count > 0)
                                {
                                    // The absence table has 9 columns. Each body row writes 9
                                    // cells, with the constant text Absent in the last one, so
                                    // every row in this mail is reported as absent.
                                    strText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    strText += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    strText = strText + "<BR><BR><BR>";
                                    strText = strText + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    strText = strText + "<tr>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "SR#";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Agency";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Supervisor";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "City";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Promoter";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store Code";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store Address";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Status";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "</tr>";
                                    // One row per absent record, numbered by the local counter
                                    // that restarts for each agency.
                                    foreach (DataRow drcRecord in dtData.Rows)
                                    {
                                        iCount = iCount + 1;
                                        // Absence rows get no EmpStatus colouring; every row opens
                                        // with a plain tr.
                                        strText = strText + "<tr>";
                                        strText = strText + "<td>";
                                        strText = strText + iCount.ToString();
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["AgencyName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["SupervisorName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["CityName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["PromoterName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreCode"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreAddress"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + "Absent";
                                        strText = strText + "</td>";
                                        strText = strText + "</tr>";
                                    }
                                    strText = strText + "</Table>";

                                    if (!string.IsNullOrEmpty(strText))
                                    {
                                        try
                                        {
                                            string strErrorMessage = string.Empty;
                                            DateTime dtIST = DateTime.UtcNow;
                                            dtIST = dtIST.AddMinutes(330);
                                            string strISTTime = dtIST.ToString("dd-MMM-yyyy HH:mm");

                                            //Default
                                            string strToEmails = Convert.ToString(dtAgency.Rows[j]["AgencyEmailId"]);
                                            // Absence mails use the same agency recipient and the
                                            // same fixed copy list as attendance mails.
                                            string strCCEmails = "regional.head@client.example;sales.manager@client.example;zone.manager.north@client.example;zone.manager.west@client.example;zone.manager.east@client.example;zone.manager.south@client.example;trade.marketing@client.example;key.accounts@client.example";

                                            // The subject reads Absent Report instead of
                                            // Attendance Report. The other arguments match the
                                            // attendance send, with no attachment.
                                            if (SendMail(strToEmails, strCCEmails, "Field Reports - MFS - Absent Report - " + Convert.ToString(dtAgency.Rows[j]["AgencyName"]) + " - " + Convert.ToDateTime(dtTable.Rows[i]["ForDate"]).ToString("dd-MMM-yyyy"), strText, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strErrorMessage))
                                            {
                                                // On success the absence flag is set (unless an
                                                // earlier agency of this day failed) and this agency
                                                // gets a tblEmail_Absent row, which keeps it out of
                                                // the join above for this day.
                                                strSQL = "Update tblEmail_EveryDay Set IsAbsentSent = " + (blnAgencyFailed ? 0 : 1) + " Where EveryDayId = " + Convert.ToString(dtTable.Rows[i]["EveryDayId"]);
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                                strSQL = "Insert Into tblEmail_Absent (EveryDayId, AgencyId) Values (" + Convert.ToString(dtTable.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtAgency.Rows[j]["AgencyId"]) + ")";
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                            }
                                            else
                                            {
                                                // On failure, IsAbsentSent is forced back to 0 and
                                                // the flag is set. With no tblEmail_Absent row
                                                // written, the agency is retried on the next pass.
                                                strSQL = "Update tblEmail_EveryDay Set IsAbsentSent = 0 Where EveryDayId = " + Convert.ToString(dtTable.Rows[i]["EveryDayId"]);
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                                blnAgencyFailed = true;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                                else
                                {
                                    // With no absence rows, the agency gets a tblEmail_Absent row
                                    // without a mail, and IsAbsentSent stays as it was.
                                    strSQL = "Insert Into tblEmail_Absent (EveryDayId, AgencyId) Values (" + Convert.ToString(dtTable.Rows[i]["EveryDayId"]) + ", " + Convert.ToString(dtAgency.Rows[j]["AgencyId"]) + ")";
                                    DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                }
                            }
                        }
                    }
                }

                // for Post
                strSQL = @"Select Email.EmailStatusId, Email.EmailDataId, Email.From_Date, Email.To_Date, Email.PostType, Email.State, Email.City, Email.AgencyId, Email.SupervisorId, Email.PromoterId, 
	                        Email.ProductId, Email.Status, Email.CreatedOn, Email.EndDate, Email.Description,
	                        EmailGrp.ToEmails, EmailGrp.CCEmails, 
	                        Case Isnull(Email.PostType, 0)
		                        When 0 Then 'Total Posts'
		                        When 1 Then 'In-Time Selfie'
		                        When 2 Then 'Mid-Day Selfie'
		                        When 3 Then 'Out-Time Selfie'
	                        End As PostTypeName, Isnull(Email.AttchType, 0) As AttchType
                        From EmailStatus Email 
	                        Inner Join EmailData EmailGrp On Email.EmailDataId = EmailGrp.EmailDataId
                        Where Email.status = '0' And Email.PostType <> 0";
                // Third phase: requests in EmailStatus with Status '0' and a non-zero PostType,
                // joined to EmailData for their To and CC lists. The query turns PostType 1, 2 and
                // 3 into selfie titles used in the subject, and a null AttchType becomes 0. The
                // guard only checks that a connection string is present.
                if (!string.IsNullOrEmpty(strConnection))
                {
                    DataTable dtEmail = DBHelper.FillTable(strProvider, strConnection, strSQL);
                    if (dtEmail != null && dtEmail.Rows.Count > 0)
                    {
                        // Each request is handled on its own. Its Status ends as '1' when its mail
                        // is sent or there is nothing to send, and as '0' after a failed send,
                        // which keeps it queued.
                        foreach (DataRow drcEmail in dtEmail.Rows)
                        {
                            // Each text value passes through EscapeSqlText, so a value such as
                            // Sam's Store stays inside its quotes. PostType is inserted unquoted
                            // as a number. From_Date and To_Date are written as Convert.ToString
                            // text, which for a date follows the current culture's format, so the
                            // procedure has to parse that format.
                            string strWhereClause = "Exec [uspPostInfo] @PromoterId = '" + EscapeSqlText(drcEmail["PromoterId"]) + @"', 
                                                                    @CityId = '" + EscapeSqlText(drcEmail["City"]) + @"', 
                                                                    @StateId = '" + EscapeSqlText(drcEmail["State"]) + @"', 
                                                                    @AgencyId = '" + EscapeSqlText(drcEmail["AgencyId"]) + @"', 
                                                                    @SupervisorId = '" + EscapeSqlText(drcEmail["SupervisorId"]) + @"', 
                                                                    @ProductId = '" + EscapeSqlText(drcEmail["ProductId"]) + @"', 
                                                                    @FromDate = '" + EscapeSqlText(drcEmail["From_Date"]) + @"', 
                                                                    @PostType = " + Convert.ToString(drcEmail["PostType"]) + @",
                                                                    @ToDate = '" + EscapeSqlText(drcEmail["To_Date"]) + @"', 
                                                                    @OpType = 'Detail'";
                            // If this returns a null or empty table, the else branch below closes
                            // the request without a mail.
                            DataTable dtPost = DBHelper.FillTable(strProvider, strConnection, strWhereClause);
                            // The listed columns are the ones written as cell text. PostPhoto1 is
                            // excluded because it is converted into a thumbnail URL.
                            HtmlEncodeColumns(dtPost, "CityName", "StoreName", "StoreCode", "AgencyName", "SupervisorName", "PromoterName", "PostTypeName", "CreatedOn", "ProductName", "StockValue", "MTD");
                            // The texts and the attachment name are per request. A request with no
                            // rows leaves all three empty, so the send block below is skipped.
                            string strText = string.Empty, strText_Attachment = string.Empty;
                            string strLocalFileName = string.Empty;

                            // Only the non-empty path builds HTML. The AttchType split inside it
                            // decides whether the table goes into the body or into a file.
                            if (dtPost != null && dtPost.Rows.Count > 0)
                            {
                                // AttchType 1 splits the output: the body is only the criteria and
                                // description, and the table goes into an HTML file attached to
                                // the mail. Any other value puts criteria, description and table
                                // together in the body.
                                if (Convert.ToInt32(drcEmail["AttchType"]) == 1)
                                {
                                    // Only the first post row's Criteria text is used, followed by
                                    // the request's Description.
                                    strText_Attachment = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    strText_Attachment += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    strText_Attachment = strText_Attachment + "<BR><BR><BR>";
                                    strText_Attachment = strText_Attachment + Convert.ToString(dtPost.Rows[0]["Criteria"]);
                                    strText_Attachment = strText_Attachment + "<BR><BR><BR>";
                                    strText_Attachment = strText_Attachment + Convert.ToString(drcEmail["Description"]);

                                    strText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    strText += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    strText = strText + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    // The header row has 13 columns, and each body row writes the
                                    // same 13 cells, with the thumbnail between Post Date and
                                    // Product Name.
                                    strText = strText + "<tr>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "SR#";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "City";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store Code";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Agency";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Supervisor";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Promoter";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Post Title";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Post Date";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Photo 1";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Product Name";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Sales(LTR)";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "MTD(LTR)";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "</tr>";
                                    // One row per post in the procedure's order; no promoter
                                    // spacer rows are added in this layout.
                                    foreach (DataRow drcRecord in dtPost.Rows)
                                    {
                                        strText += "<tr>";
                                        strText = strText + "<td>";
                                        // SR# comes from the procedure's SrNo column here, whereas
                                        // the attendance and absence mails count rows locally.
                                        strText = strText + Convert.ToString(drcRecord["SrNo"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["CityName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreCode"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["AgencyName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["SupervisorName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["PromoterName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["PostTypeName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["CreatedOn"]);
                                        strText = strText + "</td>";
                                        // Both names reset for each row, so a row without a photo
                                        // gets an empty src.
                                        string fileName1Thumbnail = string.Empty;
                                        string fileName1 = string.Empty;

                                        try
                                        {
                                            if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["PostPhoto1"])))
                                            {
                                                fileName1 = Convert.ToString(drcRecord["PostPhoto1"]);
                                                // The same URL-to-local-path mapping and thumbnail
                                                // reuse as in the attendance rows, with the
                                                // thumbnail keyed by file name alone.
                                                fileName1 = fileName1.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                fileName1Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName1);
                                                if (!File.Exists(fileName1Thumbnail))
                                                {
                                                    // Here SavePNG receives the post's CreatedOn text as
                                                    // its third argument, because a post has one photo
                                                    // and one timestamp.
                                                    using (Image image1 = Image.FromFile(fileName1))
                                                    using (Image thumb1 = ResizeImage(image1, 150, 150, true))
                                                        SavePNG(fileName1Thumbnail, thumb1, Convert.ToString(drcRecord["CreatedOn"]));
                                                }
                                                fileName1Thumbnail = fileName1Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch { fileName1Thumbnail = string.Empty; }

                                        // The image cell is written even when the thumbnail step
                                        // failed or there was no photo, which keeps the column
                                        // count at 13.
                                        strText = strText + "<td>";
                                        strText += "<img src='" + fileName1Thumbnail + "' width='150px' height='150px' alt=''>";
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["ProductName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StockValue"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["MTD"]);
                                        strText = strText + "</td>";
                                        strText = strText + "</tr>";
                                    }
                                    strText = strText + "</Table>";

                                    // Writing the attachment is best effort. If it throws, the
                                    // mail below is still sent with the short body and this file
                                    // name.
                                    try
                                    {
                                        // The name is assigned before the stream opens, so
                                        // SendMail receives this path even when writing fails.
                                        // Names resolve only to the second: two files written in
                                        // the same second share a name, and FileMode.Create
                                        // replaces the earlier one.
                                        strLocalFileName = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\HTML\FieldMFS_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".html";

                                        using (FileStream fs = new FileStream(strLocalFileName, FileMode.Create))
                                        {
                                            // A StreamWriter using Encoding.UTF8 writes a byte
                                            // order mark, then the whole table as a single line.
                                            using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                            {
                                                w.WriteLine(strText);
                                            }
                                        }
                                    }
                                    catch { }
                                }
                                else
                                {
                                    // Inline variant: criteria, description and the same 13-column
                                    // table go into one body. No file is written, and
                                    // strLocalFileName stays empty.
                                    strText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                    strText += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                    strText = strText + "<BR><BR><BR>";
                                    strText = strText + Convert.ToString(dtPost.Rows[0]["Criteria"]);
                                    strText = strText + "<BR><BR><BR>";
                                    strText = strText + Convert.ToString(drcEmail["Description"]);
                                    strText = strText + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                    strText = strText + "<tr>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "SR#";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "City";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Store Code";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Agency";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Supervisor";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Promoter";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Post Title";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Post Date";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Photo 1";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Product Name";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "Sales(LTR)";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "<td>";
                                    strText = strText + "<B>";
                                    strText = strText + "MTD(LTR)";
                                    strText = strText + "</B>";
                                    strText = strText + "</td>";
                                    strText = strText + "</tr>";
                                    // The same row layout as the attachment variant, so both
                                    // variants show identical cells.
                                    foreach (DataRow drcRecord in dtPost.Rows)
                                    {
                                        strText += "<tr>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["SrNo"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["CityName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StoreCode"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["AgencyName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["SupervisorName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["PromoterName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["PostTypeName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["CreatedOn"]);
                                        strText = strText + "</td>";
                                        string fileName1Thumbnail = string.Empty;
                                        string fileName1 = string.Empty;

                                        try
                                        {
                                            if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["PostPhoto1"])))
                                            {
                                                fileName1 = Convert.ToString(drcRecord["PostPhoto1"]);
                                                fileName1 = fileName1.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                fileName1Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName1);
                                                if (!File.Exists(fileName1Thumbnail))
                                                {
                                                    using (Image image1 = Image.FromFile(fileName1))
                                                    using (Image thumb1 = ResizeImage(image1, 150, 150, true))
                                                        SavePNG(fileName1Thumbnail, thumb1, Convert.ToString(drcRecord["CreatedOn"]));
                                                }
                                                fileName1Thumbnail = fileName1Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                            }
                                        }
                                        catch { fileName1Thumbnail = string.Empty; }

                                        strText = strText + "<td>";
                                        strText += "<img src='" + fileName1Thumbnail + "' width='150px' height='150px' alt=''>";
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["ProductName"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["StockValue"]);
                                        strText = strText + "</td>";
                                        strText = strText + "<td>";
                                        strText = strText + Convert.ToString(drcRecord["MTD"]);
                                        strText = strText + "</td>";
                                        strText = strText + "</tr>";
                                    }
                                    strText = strText + "</Table>";
                                }
                            }
                            else
                            {
                                // With no post rows, the request is marked done without sending,
                                // because both texts stay empty and the send block below is
                                // skipped.
                                strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                            }

                            // Only reached with text when the post table had rows. From here on
                            // the empty catch swallows failures, which leaves Status at '0' so the
                            // request is retried.
                            if (!string.IsNullOrEmpty(strText) || !string.IsNullOrEmpty(strText_Attachment))
                            {
                                try
                                {
                                    string strErrorMessage = string.Empty;
                                    // The subject ends with the send time, 330 minutes ahead of
                                    // UTC, formatted dd-MMM-yyyy HH:mm. A send at 18:45 UTC, for
                                    // example, is stamped 00:15 on the following day.
                                    DateTime dtIST = DateTime.UtcNow;
                                    dtIST = dtIST.AddMinutes(330);
                                    string strISTTime = dtIST.ToString("dd-MMM-yyyy HH:mm");
                                    bool blnSendMail = false;
                                    // With AttchType 1, the short body and the file path are
                                    // passed. Otherwise, the full body is passed with an empty
                                    // attachment argument.
                                    if (Convert.ToInt32(drcEmail["AttchType"]) == 1)
                                    {
                                        blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                    Convert.ToString(drcEmail["CCEmails"]),
                                                    "Field Reports - MFS - Status Report - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                    strText_Attachment, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, strLocalFileName, ref strErrorMessage);
                                    }
                                    else
                                    {
                                        blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                    Convert.ToString(drcEmail["CCEmails"]),
                                                    "Field Reports - MFS - Status Report - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                    strText, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strErrorMessage);
                                    }
                                    // Status '1' takes the request out of the Status = '0' query.
                                    // Writing '0' on failure leaves it queued for the next pass.
                                    if (blnSendMail)
                                    {
                                        strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                    }
                                    else
                                    {
                                        strSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                    }
                                }
                                catch { }

                            }
                        }
                    }
                }

                // for Post - Total Count
                strSQL = @"Select Email.EmailStatusId, Email.EmailDataId, Email.From_Date, Email.To_Date, Email.PostType, Email.State, Email.City, Email.AgencyId, Email.SupervisorId, Email.PromoterId, 
	                        Email.ProductId, Email.Status, Email.CreatedOn, Email.EndDate, Email.Description, EmailGrp.ToEmails, EmailGrp.CCEmails, Isnull(Email.PromoterType, 0) As PromoterType, 
	                        Case Email.PromoterType 
		                        When 11 Then (Case Isnull(Email.Level, 0) When 1 Then 'Vivo - City Wise' When 2 Then 'Vivo - Promoter Wise' Else 'Total Posts' End)
		                        Else 'Total Posts' 
	                        End As PostTypeName, Isnull(Email.AttchType, 0) As AttchType, Isnull(Email.IsSummary, 0) As IsSummary, Isnull(Email.Level, 0) As Level, Isnull(Email.ChannelId, '') As ChannelId
                        From EmailStatus Email 
	                        Inner Join EmailData EmailGrp On Email.EmailDataId = EmailGrp.EmailDataId
                        Where Email.status = '0' And Email.PostType = 0";
                // Fourth phase: requests with PostType 0. The query adds PromoterType, IsSummary,
                // Level and ChannelId, each defaulted when null, and builds the subject label.
                // PromoterType 11 with Level 1 or 2 gets its own label; every other combination
                // gets Total Posts.
                if (!string.IsNullOrEmpty(strConnection))
                {
                    // Like the other queues, this relies on each request's Status to avoid
                    // resending. Every branch below writes Status for its request.
                    DataTable dtEmail = DBHelper.FillTable(strProvider, strConnection, strSQL);
                    if (dtEmail != null && dtEmail.Rows.Count > 0)
                    {
                        foreach (DataRow drcEmail in dtEmail.Rows)
                        {
                            // blnMainSent records whether this request's main mail went out or had
                            // nothing to send. The optional summary step uses it to decide how to
                            // set Status. Only the promoter-wise and general branches set or read
                            // it.
                            bool blnMainSent = false;
                            // Three layouts. PromoterType 11 with Level 1 gives the city-wise
                            // table, PromoterType 11 with Level 2 gives the promoter-wise table
                            // with day columns, and every other combination gives the general post
                            // table. Only the last two can also send a summary mail.
                            if (Convert.ToInt32(drcEmail["PromoterType"]) == 11 && Convert.ToInt32(drcEmail["Level"]) == 1)
                            {
                                string strText = string.Empty, strText_Attachment = string.Empty;

                                #region City-Wise
                                // The city-wise table is built inside this try. Any exception
                                // clears both texts, so no mail is sent and Status keeps its
                                // value, leaving the request queued.
                                try
                                {
                                    string strErrorMsg_Vivo = string.Empty;
                                    // The city-wise call adds @OpType 'CityWise' and @ChannelId,
                                    // with every value quoted after EscapeSqlText. Unlike the post
                                    // call, there is no PostType argument.
                                    string strWhereClause_Vivo = "Exec [uspPost_MultiProduct] @OpType = 'CityWise', " +
                                                        "@PromoterId = '" + EscapeSqlText(drcEmail["PromoterId"]) + @"', 
                                                        @CityId = '" + EscapeSqlText(drcEmail["City"]) + @"', 
                                                        @StateId = '" + EscapeSqlText(drcEmail["State"]) + @"', 
                                                        @AgencyId = '" + EscapeSqlText(drcEmail["AgencyId"]) + @"', 
                                                        @SupervisorId = '" + EscapeSqlText(drcEmail["SupervisorId"]) + @"', 
                                                        @ProductId = '" + EscapeSqlText(drcEmail["ProductId"]) + @"', 
                                                        @FromDate = '" + EscapeSqlText(drcEmail["From_Date"]) + @"', 
                                                        @ToDate = '" + EscapeSqlText(drcEmail["To_Date"]) + @"',
                                                        @ChannelId = '" + EscapeSqlText(drcEmail["ChannelId"]) + @"'";

                                    // FillDataset returns several result tables. The code below
                                    // reads table 0 as the city, agency and channel rows, table 1
                                    // as sales by city, agency, channel and product, and table 2
                                    // as the product list.
                                    DataSet dtsVivo = DBHelper.FillDataset(strProvider, strConnection, strWhereClause_Vivo, ref strErrorMsg_Vivo);
                                    // The check needs only one table, but tables 1 and 2 are read
                                    // below. A result with fewer tables throws on indexing, lands
                                    // in the catch and sends nothing.
                                    if (dtsVivo != null && dtsVivo.Tables.Count > 0)
                                    {
                                        #region Final HTML
                                        strText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                        strText += "<font style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif;'>";
                                        strText = strText + "<BR><BR><BR>";
                                        // The description sits above the table; unlike the other
                                        // layouts, no Criteria text is shown.
                                        strText = strText + Convert.ToString(drcEmail["Description"]);
                                        strText += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='2' cellPadding='0' style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif; background:white;'>";
                                        // Two header rows. The six fixed columns span both rows,
                                        // and each product adds a two-column group whose second
                                        // row holds Total Sales and MTD. Example: three products
                                        // give 6 + 3×2 = 12 columns, matching each body row.
                                        strText = strText + "<tr>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "SR#";
                                        strText = strText + "</B>";
                                        strText = strText + "</td>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "City";
                                        strText = strText + "</B>";
                                        strText = strText + "</td>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Agency";
                                        strText = strText + "</B>";
                                        strText = strText + "</td>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Channel";
                                        strText = strText + "</B>";
                                        strText = strText + "</td>";
                                        strText = strText + "<th rowspan='2' style='text-align: center;'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Total Man Days";
                                        strText = strText + "</B>";
                                        strText = strText + "</td>";
                                        strText = strText + "<th rowspan='2' style='text-align: center;'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Man Days Working";
                                        strText = strText + "</B>";
                                        strText = strText + "</td>";
                                        // Table 0 supplies the row labels and table 2 the product
                                        // names written as header text. These are the columns
                                        // passed for encoding.
                                        HtmlEncodeColumns(dtsVivo.Tables[0], "CityName", "AgencyName", "ChannelName");
                                        HtmlEncodeColumns(dtsVivo.Tables[2], "ProductName");
                                        // Product order in table 2 fixes the column order. The
                                        // same table is walked again for the second header row and
                                        // for every body row, so each cell stays under its
                                        // product.
                                        foreach (DataRow drcProduct in dtsVivo.Tables[2].Rows)
                                        {
                                            strText = strText + "<th colspan='2' style='text-align: center;'>";
                                            strText = strText + "<B>";
                                            strText = strText + Convert.ToString(drcProduct["ProductName"]);
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                        }
                                        strText = strText + "</tr>";
                                        // The second header row has two cells per product, in the
                                        // same order as the product groups above.
                                        strText = strText + "<tr>";
                                        foreach (DataRow drcProduct in dtsVivo.Tables[2].Rows)
                                        {
                                            strText = strText + "<th style='text-align: center;'>";
                                            strText = strText + "<B>";
                                            strText = strText + "Total Sales";
                                            strText = strText + "</B>";
                                            strText = strText + "</th>";
                                            strText = strText + "<th style='text-align: center;'>";
                                            strText = strText + "<B>";
                                            strText = strText + "MTD";
                                            strText = strText + "</B>";
                                            strText = strText + "</th>";
                                        }
                                        strText = strText + "</tr>";

                                        // One body row per entry in table 0, in the procedure's
                                        // order. SR# comes from its SrNo column.
                                        foreach (DataRow drcDataRow in dtsVivo.Tables[0].Rows)
                                        {
                                            strText += "<tr>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["SrNo"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["CityName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["AgencyName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["ChannelName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td style='text-align: center;'>";
                                            // Total Man Days shows TotalPromoter, and Man Days
                                            // Working shows PresentPromoter. PresentPromoter is
                                            // also the MTD divisor below.
                                            strText = strText + Convert.ToString(drcDataRow["TotalPromoter"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td style='text-align: center;'>";
                                            strText = strText + Convert.ToString(drcDataRow["PresentPromoter"]);
                                            strText = strText + "</td>";

                                            // For each product in table 2 order, this row gets a
                                            // sales cell and an MTD cell, or two zero cells.
                                            foreach (DataRow drcProduct in dtsVivo.Tables[2].Rows)
                                            {
                                                // Filters table 1 on this row's full key plus the
                                                // product. The ids are written unquoted, so they
                                                // must be numeric. An empty id yields an invalid
                                                // filter expression, which throws into the catch and
                                                // cancels the mail.
                                                dtsVivo.Tables[1].DefaultView.RowFilter = "CityId = " + Convert.ToString(drcDataRow["CityId"]) + " And " +
                                                                                                                "AgencyId = " + Convert.ToString(drcDataRow["AgencyId"]) + " And " +
                                                                                                                "ChannelId = " + Convert.ToString(drcDataRow["ChannelId"]) + " And " +
                                                                                                                "ProductId = " + Convert.ToString(drcProduct["ProductId"]);
                                                // DefaultView.ToTable is called again for each read,
                                                // copying the filtered rows each time, and only the
                                                // first match is used.
                                                if (dtsVivo.Tables[1].DefaultView.ToTable().Rows.Count > 0)
                                                {
                                                    strText = strText + "<td style='text-align: center;'>";
                                                    strText = strText + Convert.ToString(dtsVivo.Tables[1].DefaultView.ToTable().Rows[0]["TotalSales"]);
                                                    strText = strText + "</td>";
                                                    decimal dcmMTD;
                                                    dcmMTD = 0;
                                                    // MTD is the product's TotalSales divided by
                                                    // PresentPromoter, rounded to two decimals. For
                                                    // example, 125 over 4 gives 31.25 and 100 over 3
                                                    // gives 33.33. With no present promoters the cell
                                                    // shows 0 instead of dividing by zero.
                                                    if (Convert.ToDecimal(drcDataRow["PresentPromoter"]) > 0)
                                                        dcmMTD = Math.Round(Convert.ToDecimal(dtsVivo.Tables[1].DefaultView.ToTable().Rows[0]["TotalSales"]) / Convert.ToDecimal(drcDataRow["PresentPromoter"]), 2);
                                                    strText = strText + "<td style='text-align: center;'>";
                                                    strText = strText + Convert.ToString(dcmMTD);
                                                    strText = strText + "</td>";
                                                }
                                                else
                                                {
                                                    // When no sales row exists for this product, two
                                                    // zero cells keep the row aligned with the header.
                                                    strText = strText + "<td style='text-align: center;'>0</td>";
                                                    strText = strText + "<td style='text-align: center;'>0</td>";
                                                }
                                                // Clears the filter so table 1's view is unfiltered
                                                // after each product; the next product sets its own
                                                // filter anyway.
                                                dtsVivo.Tables[1].DefaultView.RowFilter = string.Empty;
                                            }
                                            strText = strText + "</tr>";
                                        }
                                        strText = strText + "</Table>";
                                        #endregion
                                    }
                                    else
                                    {
                                        // An empty or null dataset closes the request as done. The
                                        // text stays empty, so no mail follows.
                                        strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                    }
                                }
                                catch { strText = string.Empty; strText_Attachment = string.Empty; }
                                #endregion

                                // A send is attempted only when the table was built without an
                                // exception.
                                if (!string.IsNullOrEmpty(strText) || !string.IsNullOrEmpty(strText_Attachment))
                                {
                                    try
                                    {
                                        string strErrorMessage = string.Empty;
                                        DateTime dtIST = DateTime.UtcNow;
                                        dtIST = dtIST.AddMinutes(330);
                                        string strISTTime = dtIST.ToString("dd-MMM-yyyy HH:mm");
                                        bool blnSendMail = false;

                                        // City-wise mails carry the table inline with no
                                        // attachment. Their subject omits the Status Report words
                                        // used by the other layouts.
                                        blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                    Convert.ToString(drcEmail["CCEmails"]),
                                                    "Field Reports - MFS - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                    strText, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strErrorMessage);

                                        if (blnSendMail)
                                        {
                                            strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                        }
                                        else
                                        {
                                            // Failure writes '0', keeping the request for the next
                                            // pass. The city-wise branch sends no summary mail,
                                            // whatever IsSummary holds.
                                            strSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                        }
                                    }
                                    catch { }
                                }
                            }
                            else if (Convert.ToInt32(drcEmail["PromoterType"]) == 11 && Convert.ToInt32(drcEmail["Level"]) == 2)
                            {
                                string strText = string.Empty, strText_Attachment = string.Empty;

                                #region Promoter-Wise
                                try
                                {
                                    // The day columns run from From_Date to To_Date inclusive.
                                    // Convert.ToDateTime throws on a null date; the catch below
                                    // handles it and cancels this mail.
                                    DateTime dtFromDate = Convert.ToDateTime(drcEmail["From_Date"]);
                                    DateTime dtToDate = Convert.ToDateTime(drcEmail["To_Date"]);
                                    string strErrorMsg_Vivo = string.Empty;
                                    // The same parameters as the city-wise call, with @OpType
                                    // 'PromoterWise_Email'. Tables 0 to 3 of the result are read
                                    // below.
                                    string strWhereClause_Vivo = "Exec [uspPost_MultiProduct] @OpType = 'PromoterWise_Email', " +
                                                            "@PromoterId = '" + EscapeSqlText(drcEmail["PromoterId"]) + @"', 
                                                            @CityId = '" + EscapeSqlText(drcEmail["City"]) + @"', 
                                                            @StateId = '" + EscapeSqlText(drcEmail["State"]) + @"', 
                                                            @AgencyId = '" + EscapeSqlText(drcEmail["AgencyId"]) + @"', 
                                                            @SupervisorId = '" + EscapeSqlText(drcEmail["SupervisorId"]) + @"', 
                                                            @ProductId = '" + EscapeSqlText(drcEmail["ProductId"]) + @"', 
                                                            @FromDate = '" + EscapeSqlText(drcEmail["From_Date"]) + @"', 
                                                            @ToDate = '" + EscapeSqlText(drcEmail["To_Date"]) + @"',
                                                            @ChannelId = '" + EscapeSqlText(drcEmail["ChannelId"]) + @"'";

                                    DataSet dtsVivo = DBHelper.FillDataset(strProvider, strConnection, strWhereClause_Vivo, ref strErrorMsg_Vivo);
                                    // Table 0 holds one row per promoter, table 1 sales per
                                    // promoter and product, table 2 the products, and table 3
                                    // stock values per promoter, product and day. As in the
                                    // city-wise branch, fewer than four tables makes the indexing
                                    // throw into the catch.
                                    if (dtsVivo != null && dtsVivo.Tables.Count > 0)
                                    {
                                        #region Final HTML
                                        strText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                        strText += "<font style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif;'>";
                                        strText = strText + "<BR><BR><BR>";
                                        strText = strText + Convert.ToString(drcEmail["Description"]);
                                        strText += "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='2' cellPadding='0' style='font-family:Roboto,RobotoDraft,Helvetica,Arial,sans-serif; background:white;'>";
                                        // Unlike the city-wise header, every header cell here is
                                        // opened and closed as th.
                                        strText = strText + "<tr>";
                                        // Fifteen fixed columns, each spanning both header rows,
                                        // come before the product groups and the day groups.
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "SR#";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "City";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Agency";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Promoter";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Channel";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "ASM Name";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "ASE Name";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Store Name";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Store Code";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Man Days Working";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        // The five availability headers read Not Available (Days).
                                        // Their cells are filled from the Is1LtrAvailable through
                                        // IsBengaliKhichdiAvailable columns, exactly as the
                                        // procedure returns them.
                                        strText = strText + "1 Ltr Not Available (Days)";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "5 Ltr Not Available (Days)";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Gujarati Khichdi Not Available (Days)";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Punjabi Khichdi Not Available (Days)";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";
                                        strText = strText + "<th rowspan='2'>";
                                        strText = strText + "<B>";
                                        strText = strText + "Bengali Khichdi Not Available (Days)";
                                        strText = strText + "</B>";
                                        strText = strText + "</th>";

                                        // Table 0's eight label columns and the product names in
                                        // table 2 are the values written as text, so they are the
                                        // ones passed for encoding.
                                        HtmlEncodeColumns(dtsVivo.Tables[0], "CityName", "AgencyName", "PromoterName", "ChannelName", "ASMName", "ASEName", "StoreName", "StoreCode");
                                        HtmlEncodeColumns(dtsVivo.Tables[2], "ProductName");
                                        // Counts products while their headers are written. Each
                                        // day header then spans this many columns, one per
                                        // product.
                                        int iTotalProducts = 0;
                                        foreach (DataRow drcProduct in dtsVivo.Tables[2].Rows)
                                        {
                                            strText = strText + "<th colspan='2' style='text-align: center;'>";
                                            strText = strText + "<B>";
                                            strText = strText + Convert.ToString(drcProduct["ProductName"]);
                                            strText = strText + "</B>";
                                            strText = strText + "</th>";
                                            iTotalProducts = iTotalProducts + 1;
                                        }
                                        // Adds one header cell per calendar day from dtFromDate to
                                        // dtToDate inclusive, stepping with AddDays(1). Example: a
                                        // three-day range with two products adds three headers of
                                        // colspan 2. With the product groups, the table then has
                                        // 15 + 2×2 + 3×2 = 25 columns. If To_Date is before
                                        // From_Date, no day columns appear.
                                        for (DateTime dt = dtFromDate; dt <= dtToDate; dt = dt.AddDays(1))
                                        {
                                            strText = strText + "<th colspan='" + iTotalProducts + "' style='text-align: center;'>";
                                            strText = strText + "<B>";
                                            strText = strText + dt.ToString("dd-MMM-yyyy");
                                            strText = strText + "</B>";
                                            strText = strText + "</th>";
                                        }

                                        strText = strText + "</tr>";
                                        // The second header row holds Total Sales and MTD per
                                        // product, then one product-name cell per product under
                                        // each day.
                                        strText = strText + "<tr>";
                                        foreach (DataRow drcProduct in dtsVivo.Tables[2].Rows)
                                        {
                                            strText = strText + "<th style='text-align: center;'>";
                                            strText = strText + "<B>";
                                            strText = strText + "Total Sales";
                                            strText = strText + "</B>";
                                            strText = strText + "</th>";
                                            strText = strText + "<th style='text-align: center;'>";
                                            strText = strText + "<B>";
                                            strText = strText + "MTD";
                                            strText = strText + "</B>";
                                            strText = strText + "</th>";
                                        }
                                        // Under each day, every product name is listed in table 2
                                        // order, matching the per-day cells written for each
                                        // promoter.
                                        for (DateTime dt = dtFromDate; dt <= dtToDate; dt = dt.AddDays(1))
                                        {
                                            foreach (DataRow drcProduct in dtsVivo.Tables[2].Rows)
                                            {
                                                strText = strText + "<th style='text-align: center;'>";
                                                strText = strText + "<B>";
                                                strText = strText + Convert.ToString(drcProduct["ProductName"]);
                                                strText = strText + "</B>";
                                                strText = strText + "</th>";
                                            }
                                        }
                                        strText = strText + "</tr>";

                                        // One body row per promoter row in table 0. Each row
                                        // writes the 15 fixed cells, then the product groups, then
                                        // the day groups.
                                        foreach (DataRow drcDataRow in dtsVivo.Tables[0].Rows)
                                        {
                                            strText += "<tr>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["SrNo"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["CityName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["AgencyName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["PromoterName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["ChannelName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["ASMName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["ASEName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["StoreName"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["StoreCode"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            // Man Days Working is read from ManDaysWorking here,
                                            // while the MTD divisor below reads MandaysWorking.
                                            // DataRow lookup falls back to a case-insensitive name
                                            // match, so both reach the same column when only one
                                            // such column exists.
                                            strText = strText + Convert.ToString(drcDataRow["ManDaysWorking"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["Is1LtrAvailable"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["Is5LtrAvailable"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["IsGujaratiKhichdiAvailable"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["IsPunjabiKhichdiAvailable"]);
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + Convert.ToString(drcDataRow["IsBengaliKhichdiAvailable"]);
                                            strText = strText + "</td>";
                                            // Walks the products in the same table 2 order used by
                                            // the header, so each pair of cells lands under its
                                            // product.
                                            foreach (DataRow drcProduct in dtsVivo.Tables[2].Rows)
                                            {
                                                // Sales for this promoter and product only; the key
                                                // is PromoterId and ProductId. The ids are unquoted,
                                                // so they must be numeric.
                                                dtsVivo.Tables[1].DefaultView.RowFilter = "PromoterId = " + Convert.ToString(drcDataRow["PromoterId"]) + " And " +
                                                                                                                "ProductId = " + Convert.ToString(drcProduct["ProductId"]);
                                                if (dtsVivo.Tables[1].DefaultView.ToTable().Rows.Count > 0)
                                                {
                                                    strText = strText + "<td style='text-align: center;'>";
                                                    strText = strText + Convert.ToString(dtsVivo.Tables[1].DefaultView.ToTable().Rows[0]["TotalSales"]);
                                                    strText = strText + "</td>";
                                                    decimal dcmMTD;
                                                    dcmMTD = 0;
                                                    // MTD is TotalSales divided by MandaysWorking,
                                                    // rounded to two places; 10 over 3, for example,
                                                    // shows 3.33. A zero or negative day count leaves
                                                    // the cell at 0.
                                                    if (Convert.ToDecimal(drcDataRow["MandaysWorking"]) > 0)
                                                        dcmMTD = Math.Round(Convert.ToDecimal(dtsVivo.Tables[1].DefaultView.ToTable().Rows[0]["TotalSales"]) / Convert.ToDecimal(drcDataRow["MandaysWorking"]), 2);
                                                    strText = strText + "<td style='text-align: center;'>";
                                                    strText = strText + Convert.ToString(dcmMTD);
                                                    strText = strText + "</td>";
                                                }
                                                else
                                                {
                                                    // When there is no sales row, two zero cells keep
                                                    // the product group aligned.
                                                    strText = strText + "<td style='text-align: center;'>0</td>";
                                                    strText = strText + "<td style='text-align: center;'>0</td>";
                                                }
                                                dtsVivo.Tables[1].DefaultView.RowFilter = string.Empty;
                                            }
                                            // For every day and product a stock cell follows, so
                                            // each row gets days × products cells, matching the
                                            // day groups in the header.
                                            for (DateTime dt = dtFromDate; dt <= dtToDate; dt = dt.AddDays(1))
                                            {
                                                foreach (DataRow drcProduct in dtsVivo.Tables[2].Rows)
                                                {
                                                    // Table 3 is matched on PromoterId, ProductId and
                                                    // PostFilterDate, the date compared as text in
                                                    // dd/MM/yyyy form. In a .NET format string the slash
                                                    // becomes the current culture's date separator, so
                                                    // PostFilterDate must use the same separator or no
                                                    // cell will match.
                                                    dtsVivo.Tables[3].DefaultView.RowFilter = "PromoterId = " + Convert.ToString(drcDataRow["PromoterId"]) + " " +
                                                                                                                    "And ProductId = " + Convert.ToString(drcProduct["ProductId"]) + " " +
                                                                                                                    "And PostFilterDate = '" + dt.ToString("dd/MM/yyyy") + "'";
                                                    // Only the first matching stock row is used for each
                                                    // day and product.
                                                    if (dtsVivo.Tables[3].DefaultView.ToTable().Rows.Count > 0)
                                                    {
                                                        strText = strText + "<td style=\"text-align: center;\">";
                                                        strText = strText + Convert.ToString(dtsVivo.Tables[3].DefaultView.ToTable().Rows[0]["StockValue"]);
                                                        strText = strText + "</td>";
                                                    }
                                                    else
                                                    {
                                                        // A day and product with no stock row shows 0.
                                                        strText = strText + "<td style=\"text-align: center;\">";
                                                        strText = strText + "0";
                                                        strText = strText + "</td>";
                                                    }
                                                }

                                                // The filter is reset after all products of a day,
                                                // and the next day sets a new one.
                                                dtsVivo.Tables[3].DefaultView.RowFilter = string.Empty;
                                            }

                                            strText = strText + "</tr>";
                                        }
                                        strText = strText + "</Table>";
                                        #endregion
                                    }
                                    else
                                    {
                                        // With no result tables, the request is closed and
                                        // blnMainSent is set, so the summary step below treats the
                                        // main part as done.
                                        strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                        blnMainSent = true;
                                    }
                                }
                                catch { strText = string.Empty; strText_Attachment = string.Empty; }
                                #endregion

                                // Only reached with text when the promoter-wise table was built;
                                // an exception during the build cleared it.
                                if (!string.IsNullOrEmpty(strText) || !string.IsNullOrEmpty(strText_Attachment))
                                {
                                    try
                                    {
                                        #region Attachment
                                        // The promoter-wise table is both written to a file and
                                        // used as the mail body. The write is best effort, and the
                                        // path is passed to SendMail even if the write failed.
                                        string strLocalFileName_Attachment = string.Empty;
                                        try
                                        {
                                            // This name carries the _Summary suffix, the same
                                            // pattern as the summary attachment below. With
                                            // FileMode.Create, a summary written in the same
                                            // second replaces this file, after this mail has
                                            // already been sent.
                                            strLocalFileName_Attachment = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\HTML\FieldMFS_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + "_Summary.html";

                                            using (FileStream fs = new FileStream(strLocalFileName_Attachment, FileMode.Create))
                                            {
                                                using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                                {
                                                    w.WriteLine(strText);
                                                }
                                            }
                                        }
                                        catch { }
                                        #endregion

                                        string strErrorMessage = string.Empty;
                                        DateTime dtIST = DateTime.UtcNow;
                                        dtIST = dtIST.AddMinutes(330);
                                        string strISTTime = dtIST.ToString("dd-MMM-yyyy HH:mm");
                                        bool blnSendMail = false;

                                        // The subject uses the PromoterType label from the query,
                                        // and the table appears both in the body and as the
                                        // attachment.
                                        blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                    Convert.ToString(drcEmail["CCEmails"]),
                                                    "Field Reports - MFS - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                    strText, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, strLocalFileName_Attachment, ref strErrorMessage);

                                        if (blnSendMail)
                                        {
                                            strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                            // Marks the main part as done so the summary step can
                                            // close the request. A failed send leaves blnMainSent
                                            // false.
                                            blnMainSent = true;
                                        }
                                        else
                                        {
                                            // Failure writes '0'. The summary step below still
                                            // runs, but it cannot set Status to '1' while
                                            // blnMainSent is false.
                                            strSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                        }
                                    }
                                    catch { }
                                }

                                #region Email - Summary
                                // The summary mail is built and sent after the main mail of this
                                // request, whatever the main mail's outcome was. Status follows the
                                // main mail: the summary neither closes a request whose main mail
                                // failed nor reopens one whose main mail went.
                                if (Convert.ToInt32(drcEmail["IsSummary"]) == 1)
                                {
                                    // The summary texts and file name are kept apart from the main
                                    // ones, so the summary never reuses the main body or
                                    // attachment.
                                    string strText_Summary = string.Empty, strText_Attachment_Summary = string.Empty, strLocalFileName_Summary = string.Empty;

                                    #region Promoter-Wise
                                    // The summary build has its own try. An exception clears only
                                    // the summary texts and leaves whatever the main step wrote to
                                    // Status.
                                    try
                                    {
                                        string strErrorMsg_Vivo_Summary = string.Empty;
                                        // The summary procedure takes the same filters as the main
                                        // call, except for ChannelId and OpType, each quoted after
                                        // EscapeSqlText.
                                        string strWhereClause_Vivo_Summary = @"Exec [uspPostInfo_AllPost_Summary] 
                                                    @PromoterId = '" + EscapeSqlText(drcEmail["PromoterId"]) + @"', 
                                                    @CityId = '" + EscapeSqlText(drcEmail["City"]) + @"', 
                                                    @StateId = '" + EscapeSqlText(drcEmail["State"]) + @"', 
                                                    @AgencyId = '" + EscapeSqlText(drcEmail["AgencyId"]) + @"', 
                                                    @SupervisorId = '" + EscapeSqlText(drcEmail["SupervisorId"]) + @"', 
                                                    @ProductId = '" + EscapeSqlText(drcEmail["ProductId"]) + @"', 
                                                    @FromDate = '" + EscapeSqlText(drcEmail["From_Date"]) + @"', 
                                                    @ToDate = '" + EscapeSqlText(drcEmail["To_Date"]) + @"'";

                                        // FillTable returns a single table. The error text goes
                                        // into the ref string and is not used for any decision
                                        // here.
                                        DataTable dtVivo_Summary = DBHelper.FillTable(strProvider, strConnection, strWhereClause_Vivo_Summary, ref strErrorMsg_Vivo_Summary);
                                        // StockValue, TotalDays and MTD are passed for encoding
                                        // along with the names, because all of them are written as
                                        // cell text below.
                                        HtmlEncodeColumns(dtVivo_Summary, "PromoterName", "CityName", "StoreCode", "StoreName", "StoreAddress", "AgencyName", "SupervisorName", "AgencyPersonName", "StockValue", "TotalDays", "MTD");
                                        // With no summary rows, the else-if below runs and only
                                        // writes Status when the main part is done.
                                        if (dtVivo_Summary != null && dtVivo_Summary.Rows.Count > 0)
                                        {
                                            // AttchType splits the summary the same way: 1 sends a
                                            // short body with the table in an attached file, and
                                            // any other value sends everything inline.
                                            if (Convert.ToInt32(drcEmail["AttchType"]) == 1)
                                            {
                                                strText_Attachment_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                strText_Attachment_Summary += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                strText_Attachment_Summary = strText_Attachment_Summary + "<BR><BR><BR>";
                                                // Only the first summary row's Criteria text is
                                                // shown.
                                                strText_Attachment_Summary = strText_Attachment_Summary + Convert.ToString(dtVivo_Summary.Rows[0]["Criteria"]);
                                                strText_Attachment_Summary = strText_Attachment_Summary + "<BR><BR><BR>";
                                                strText_Attachment_Summary = strText_Attachment_Summary + Convert.ToString(drcEmail["Description"]);

                                                #region Final HTML
                                                strText_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                strText_Summary += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                strText_Summary = strText_Summary + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                                // The summary header has twelve columns, and each
                                                // body row writes the same 12 cells, from SrNo
                                                // through MTD.
                                                strText_Summary = strText_Summary + "<tr>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "SR#";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Promoter Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "City Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Code";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Address";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Agency Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Supervisor Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Agency Person Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Stock Value";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Total Days";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "MTD";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "</tr>";
                                                // One row per summary record in the procedure's
                                                // order, with SR# taken from SrNo.
                                                foreach (DataRow drcRecord in dtVivo_Summary.Rows)
                                                {
                                                    strText_Summary += "<tr>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["SrNo"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["PromoterName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["CityName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreCode"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreAddress"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["AgencyName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["SupervisorName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["AgencyPersonName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StockValue"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["TotalDays"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["MTD"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "</tr>";
                                                }
                                                strText_Summary = strText_Summary + "</Table>";
                                                #endregion

                                                #region Attachment
                                                // The summary file write is best effort. A failure
                                                // still leaves the name set, and that name is passed
                                                // on.
                                                try
                                                {
                                                    // A name with seconds resolution and the _Summary
                                                    // suffix, the same pattern as the main attachment
                                                    // above.
                                                    strLocalFileName_Summary = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\HTML\FieldMFS_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + "_Summary.html";

                                                    using (FileStream fs = new FileStream(strLocalFileName_Summary, FileMode.Create))
                                                    {
                                                        using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                                        {
                                                            w.WriteLine(strText_Summary);
                                                        }
                                                    }
                                                }
                                                catch { }
                                                #endregion
                                            }
                                            else
                                            {
                                                #region Final HTML
                                                // Inline variant: criteria, description and the same
                                                // 12 columns in one body. No file is written, and
                                                // the summary file name stays empty.
                                                strText_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                strText_Summary += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                strText_Summary = strText_Summary + "<BR><BR><BR>";
                                                strText_Summary = strText_Summary + Convert.ToString(dtVivo_Summary.Rows[0]["Criteria"]);
                                                strText_Summary = strText_Summary + "<BR><BR><BR>";
                                                strText_Summary = strText_Summary + Convert.ToString(drcEmail["Description"]);
                                                strText_Summary = strText_Summary + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                                strText_Summary = strText_Summary + "<tr>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "SR#";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Promoter Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "City Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Code";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Address";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Agency Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Supervisor Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Agency Person Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Stock Value";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Total Days";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "MTD";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "</tr>";
                                                // The same 12 cells per row as the attachment
                                                // variant.
                                                foreach (DataRow drcRecord in dtVivo_Summary.Rows)
                                                {
                                                    strText_Summary += "<tr>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["SrNo"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["PromoterName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["CityName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreCode"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreAddress"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["AgencyName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["SupervisorName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["AgencyPersonName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StockValue"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["TotalDays"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["MTD"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "</tr>";
                                                }
                                                strText_Summary = strText_Summary + "</Table>";
                                                #endregion
                                            }
                                        }
                                        else if (blnMainSent)
                                        {
                                            // No summary rows were returned, so a request whose
                                            // main mail went is marked done without a summary mail.
                                            strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                        }
                                    }
                                    catch { strText_Summary = string.Empty; strText_Attachment_Summary = string.Empty; }
                                    #endregion

                                    // The summary mail goes out only when its text was built. If
                                    // the build threw, the text was cleared and Status stays as
                                    // the main step left it.
                                    if (!string.IsNullOrEmpty(strText_Summary) || !string.IsNullOrEmpty(strText_Attachment_Summary))
                                    {
                                        // Send or update errors for the summary are swallowed,
                                        // again leaving Status as the main step set it.
                                        try
                                        {
                                            string strErrorMessage = string.Empty;

                                            DateTime dtIST = DateTime.UtcNow;
                                            dtIST = dtIST.AddMinutes(330);
                                            string strISTTime = dtIST.ToString("dd-MMM-yyyy HH:mm");
                                            bool blnSendMail = false;

                                            // With AttchType 1, the short summary body and the
                                            // summary file are sent; otherwise the inline summary
                                            // body goes with no attachment.
                                            if (Convert.ToInt32(drcEmail["AttchType"]) == 1)
                                            {
                                                blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                            Convert.ToString(drcEmail["CCEmails"]),
                                                            "Field Reports - MFS - Status Report - Summary - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                            strText_Attachment_Summary, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, strLocalFileName_Summary, ref strErrorMessage);
                                            }
                                            else
                                            {
                                                blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                            Convert.ToString(drcEmail["CCEmails"]),
                                                            "Field Reports - MFS - Status Report - Summary - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                            strText_Summary, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strErrorMessage);
                                            }
                                            // Outcome table: main sent and summary sent writes
                                            // '1'. Main not sent writes '0', whatever the summary
                                            // did. Main sent but summary failed writes nothing, so
                                            // Status stays '1' from the main step.
                                            if (blnSendMail && blnMainSent)
                                            {
                                                strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                            }
                                            else if (!blnMainSent)
                                            {
                                                strSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                            }
                                        }
                                        catch { }

                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                #region Total Post - Other Type
                                // Holds the PromoterId of the previous row. The value 0 means no
                                // row has been written yet, which is how the first promoter avoids
                                // a spacer row.
                                int iPromoterRowSpan;
                                iPromoterRowSpan = 0;
                                // The texts and attachment name are per request and start empty,
                                // so a failed build leaves nothing to send.
                                string strText = string.Empty, strText_Attachment = string.Empty, strLocalFileName = string.Empty;

                                // Any exception while building the general table clears both
                                // texts. No main mail is sent and Status is not touched by this
                                // step.
                                try
                                {
                                    string strErrorMsg = string.Empty;
                                    // The general post call passes eight quoted filter values,
                                    // with no OpType, PostType or ChannelId.
                                    string strWhereClause = "Exec [uspPostInfo_AllPost] " +
                                                    "@PromoterId = '" + EscapeSqlText(drcEmail["PromoterId"]) + @"', 
                                                    @CityId = '" + EscapeSqlText(drcEmail["City"]) + @"', 
                                                    @StateId = '" + EscapeSqlText(drcEmail["State"]) + @"', 
                                                    @AgencyId = '" + EscapeSqlText(drcEmail["AgencyId"]) + @"', 
                                                    @SupervisorId = '" + EscapeSqlText(drcEmail["SupervisorId"]) + @"', 
                                                    @ProductId = '" + EscapeSqlText(drcEmail["ProductId"]) + @"', 
                                                    @FromDate = '" + EscapeSqlText(drcEmail["From_Date"]) + @"', 
                                                    @ToDate = '" + EscapeSqlText(drcEmail["To_Date"]) + @"'";

                                    // The error text is returned through the ref string, but only
                                    // the table's presence and row count drive what happens next.
                                    DataTable dtPost = DBHelper.FillTable(strProvider, strConnection, strWhereClause, ref strErrorMsg);
                                    // ForDate is encoded with the other text columns because it is
                                    // written as the Date cell.
                                    HtmlEncodeColumns(dtPost, "ForDate", "AgencyName", "SupervisorName", "CityName", "PromoterName", "StoreName", "StoreCode", "StoreAddress", "InTime", "MidDay", "OutTime", "TimeDiffDisp", "StockValue", "MTD");
                                    // With no rows, the else branch closes the request and marks
                                    // the main part as done.
                                    if (dtPost != null && dtPost.Rows.Count > 0)
                                    {
                                        // AttchType 1 puts only the criteria and description in
                                        // the body and the table in a file. Any other value builds
                                        // one inline body.
                                        if (Convert.ToInt32(drcEmail["AttchType"]) == 1)
                                        {
                                            #region Variable
                                            strText_Attachment = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            strText_Attachment += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strText_Attachment = strText_Attachment + "<BR><BR><BR>";
                                            // Criteria comes from the first post row only.
                                            strText_Attachment = strText_Attachment + Convert.ToString(dtPost.Rows[0]["Criteria"]);
                                            strText_Attachment = strText_Attachment + "<BR><BR><BR>";
                                            strText_Attachment = strText_Attachment + Convert.ToString(drcEmail["Description"]);

                                            strText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            strText += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strText = strText + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            // The header row has 18 columns: the attendance layout
                                            // plus a Date column after SR#. Each body row writes
                                            // 18 cells.
                                            strText = strText + "<tr>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "SR#";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Date";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Agency";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Supervisor";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "City";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Promoter";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Store";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Store Code";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Store Address";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "In Time";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "MidDay";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Out Time";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Duration";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Sales(LTR)";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "MTD(LTR)";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Photo 1";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Photo 2";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Photo 3";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "</tr>";
                                            // Rows are written in the procedure's order. The
                                            // spacer logic below depends on rows of one promoter
                                            // arriving together.
                                            foreach (DataRow drcRecord in dtPost.Rows)
                                            {
                                                // A spacer row is added whenever PromoterId changes
                                                // after the first row. Example: PromoterIds 5, 5, 8,
                                                // 8 give one spacer before the first 8, while 5, 8,
                                                // 5 give two. A PromoterId of 0 on the first rows
                                                // adds no spacer. PromoterId must be non-null, since
                                                // Convert.ToInt32 on DBNull throws into the catch.
                                                if (iPromoterRowSpan != Convert.ToInt32(drcRecord["PromoterId"]))
                                                {
                                                    if (iPromoterRowSpan != 0)
                                                    {
                                                        strText = strText + "<tr>&nbsp;</tr>";
                                                    }
                                                    iPromoterRowSpan = Convert.ToInt32(drcRecord["PromoterId"]);
                                                }

                                                strText = strText + "<tr>";
                                                strText = strText + "<td>";
                                                // SR# and Date come from the procedure's SrNo and
                                                // ForDate columns.
                                                strText = strText + Convert.ToString(drcRecord["SrNo"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["ForDate"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["AgencyName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["SupervisorName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["CityName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["PromoterName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["StoreName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["StoreCode"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["StoreAddress"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["InTime"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["MidDay"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["OutTime"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["TimeDiffDisp"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["StockValue"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["MTD"]);
                                                strText = strText + "</td>";
                                                // All six names reset per row, so an absent or
                                                // failed photo leaves an empty src rather than the
                                                // previous row's value.
                                                string fileName1 = string.Empty, fileName2 = string.Empty, fileName3 = string.Empty, fileName1Thumbnail = string.Empty, fileName2Thumbnail = string.Empty, fileName3Thumbnail = string.Empty;

                                                // In-time thumbnail, as in the attendance mail: the
                                                // public URL maps to a local path, and the
                                                // thumbnail, named by file name only, is created
                                                // just once. It is then mapped back to a URL, and
                                                // any failure empties the cell.
                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["InTime_PostPhoto"])))
                                                    {
                                                        fileName1 = Convert.ToString(drcRecord["InTime_PostPhoto"]);
                                                        fileName1 = fileName1.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                        fileName1Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName1);
                                                        if (!File.Exists(fileName1Thumbnail))
                                                        {
                                                            using (Image image1 = Image.FromFile(fileName1))
                                                            using (Image thumb1 = ResizeImage(image1, 150, 150, true))
                                                                SavePNG(fileName1Thumbnail, thumb1, Convert.ToString(drcRecord["InTime"]));
                                                        }
                                                        fileName1Thumbnail = fileName1Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch { fileName1Thumbnail = string.Empty; }

                                                // Mid-day thumbnail, with the MidDay text passed to
                                                // SavePNG.
                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["MidDay_PostPhoto"])))
                                                    {
                                                        fileName2 = Convert.ToString(drcRecord["MidDay_PostPhoto"]);
                                                        fileName2 = fileName2.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                        fileName2Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName2);
                                                        if (!File.Exists(fileName2Thumbnail))
                                                        {
                                                            using (Image image2 = Image.FromFile(fileName2))
                                                            using (Image thumb2 = ResizeImage(image2, 150, 150, true))
                                                                SavePNG(fileName2Thumbnail, thumb2, Convert.ToString(drcRecord["MidDay"]));
                                                        }
                                                        fileName2Thumbnail = fileName2Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch { fileName2Thumbnail = string.Empty; }

                                                // Out-time thumbnail, with the OutTime text passed
                                                // to SavePNG.
                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["OutTime_PostPhoto"])))
                                                    {
                                                        fileName3 = Convert.ToString(drcRecord["OutTime_PostPhoto"]);
                                                        fileName3 = fileName3.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                        fileName3Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName3);
                                                        if (!File.Exists(fileName3Thumbnail))
                                                        {
                                                            using (Image image3 = Image.FromFile(fileName3))
                                                            using (Image thumb3 = ResizeImage(image3, 150, 150, true))
                                                                SavePNG(fileName3Thumbnail, thumb3, Convert.ToString(drcRecord["OutTime"]));
                                                        }
                                                        fileName3Thumbnail = fileName3Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch { fileName3Thumbnail = string.Empty; }

                                                // Three image cells end every row, completing the 18
                                                // columns.
                                                strText = strText + "<td>";
                                                strText += "<img src='" + fileName1Thumbnail + "' width='150px' height='150px' alt=''>";
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText += "<img src='" + fileName2Thumbnail + "' width='150px' height='150px' alt=''>";
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText += "<img src='" + fileName3Thumbnail + "' width='150px' height='150px' alt=''>";
                                                strText = strText + "</td>";
                                                strText = strText + "</tr>";
                                            }
                                            strText = strText + "</Table>";
                                            #endregion

                                            #region Attachment
                                            // Best-effort file write. The path is set before the
                                            // stream opens, so SendMail gets it even when writing
                                            // fails.
                                            try
                                            {
                                                // No _Summary suffix here. The file is named by the
                                                // current second and sits in the folder cleared at
                                                // the start of the pass.
                                                strLocalFileName = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\HTML\FieldMFS_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + ".html";

                                                using (FileStream fs = new FileStream(strLocalFileName, FileMode.Create))
                                                {
                                                    using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                                    {
                                                        w.WriteLine(strText);
                                                    }
                                                }
                                            }
                                            catch { }
                                            #endregion
                                        }
                                        else
                                        {
                                            // Inline variant: criteria, description and the
                                            // 18-column table in one body, with the same spacer
                                            // logic, because iPromoterRowSpan starts at 0 in
                                            // either variant.
                                            strText = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                            strText += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                            strText = strText + "<BR><BR><BR>";
                                            strText = strText + Convert.ToString(dtPost.Rows[0]["Criteria"]);
                                            strText = strText + "<BR><BR><BR>";
                                            strText = strText + Convert.ToString(drcEmail["Description"]);
                                            strText = strText + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                            strText = strText + "<tr>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "SR#";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Date";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Agency";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Supervisor";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "City";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Promoter";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Store";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Store Code";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Store Address";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "In Time";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "MidDay";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Out Time";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Duration";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Sales(LTR)";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "MTD(LTR)";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Photo 1";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Photo 2";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "<td>";
                                            strText = strText + "<B>";
                                            strText = strText + "Photo 3";
                                            strText = strText + "</B>";
                                            strText = strText + "</td>";
                                            strText = strText + "</tr>";
                                            // The same per-row output as the attachment variant,
                                            // including spacer rows and the three thumbnails.
                                            foreach (DataRow drcRecord in dtPost.Rows)
                                            {
                                                // Same promoter-change rule as above: a spacer
                                                // before each new PromoterId except the first.
                                                if (iPromoterRowSpan != Convert.ToInt32(drcRecord["PromoterId"]))
                                                {
                                                    if (iPromoterRowSpan != 0)
                                                    {
                                                        strText = strText + "<tr>&nbsp;</tr>";
                                                    }
                                                    iPromoterRowSpan = Convert.ToInt32(drcRecord["PromoterId"]);
                                                }

                                                strText = strText + "<tr>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["SrNo"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["ForDate"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["AgencyName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["SupervisorName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["CityName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["PromoterName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["StoreName"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["StoreCode"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["StoreAddress"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["InTime"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["MidDay"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["OutTime"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["TimeDiffDisp"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["StockValue"]);
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText = strText + Convert.ToString(drcRecord["MTD"]);
                                                strText = strText + "</td>";
                                                // Per-row reset of the photo paths and thumbnail
                                                // URLs.
                                                string fileName1 = string.Empty, fileName2 = string.Empty, fileName3 = string.Empty, fileName1Thumbnail = string.Empty, fileName2Thumbnail = string.Empty, fileName3Thumbnail = string.Empty;

                                                // In-time photo: local path from the URL, thumbnail
                                                // reused if present, and URL restored; a failure
                                                // empties the cell.
                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["InTime_PostPhoto"])))
                                                    {
                                                        fileName1 = Convert.ToString(drcRecord["InTime_PostPhoto"]);
                                                        fileName1 = fileName1.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                        fileName1Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName1);
                                                        if (!File.Exists(fileName1Thumbnail))
                                                        {
                                                            using (Image image1 = Image.FromFile(fileName1))
                                                            using (Image thumb1 = ResizeImage(image1, 150, 150, true))
                                                                SavePNG(fileName1Thumbnail, thumb1, Convert.ToString(drcRecord["InTime"]));
                                                        }
                                                        fileName1Thumbnail = fileName1Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch { fileName1Thumbnail = string.Empty; }

                                                // Mid-day photo, handled the same way, with MidDay
                                                // passed to SavePNG.
                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["MidDay_PostPhoto"])))
                                                    {
                                                        fileName2 = Convert.ToString(drcRecord["MidDay_PostPhoto"]);
                                                        fileName2 = fileName2.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                        fileName2Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName2);
                                                        if (!File.Exists(fileName2Thumbnail))
                                                        {
                                                            using (Image image2 = Image.FromFile(fileName2))
                                                            using (Image thumb2 = ResizeImage(image2, 150, 150, true))
                                                                SavePNG(fileName2Thumbnail, thumb2, Convert.ToString(drcRecord["MidDay"]));
                                                        }
                                                        fileName2Thumbnail = fileName2Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch { fileName2Thumbnail = string.Empty; }

                                                // Out-time photo, handled the same way, with OutTime
                                                // passed to SavePNG.
                                                try
                                                {
                                                    if (!string.IsNullOrEmpty(Convert.ToString(drcRecord["OutTime_PostPhoto"])))
                                                    {
                                                        fileName3 = Convert.ToString(drcRecord["OutTime_PostPhoto"]);
                                                        fileName3 = fileName3.Replace("http://mfs.fieldreports.example/webservice/PostPics", @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\PostPics");
                                                        fileName3Thumbnail = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\" + Path.GetFileName(fileName3);
                                                        if (!File.Exists(fileName3Thumbnail))
                                                        {
                                                            using (Image image3 = Image.FromFile(fileName3))
                                                            using (Image thumb3 = ResizeImage(image3, 150, 150, true))
                                                                SavePNG(fileName3Thumbnail, thumb3, Convert.ToString(drcRecord["OutTime"]));
                                                        }
                                                        fileName3Thumbnail = fileName3Thumbnail.Replace(@"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\Thumbnail\", "http://mfs.fieldreports.example/webservice/Thumbnail/");
                                                    }
                                                }
                                                catch { fileName3Thumbnail = string.Empty; }

                                                // The image cells are always written, so every row
                                                // keeps 18 cells.
                                                strText = strText + "<td>";
                                                strText += "<img src='" + fileName1Thumbnail + "' width='150px' height='150px' alt=''>";
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText += "<img src='" + fileName2Thumbnail + "' width='150px' height='150px' alt=''>";
                                                strText = strText + "</td>";
                                                strText = strText + "<td>";
                                                strText += "<img src='" + fileName3Thumbnail + "' width='150px' height='150px' alt=''>";
                                                strText = strText + "</td>";
                                                strText = strText + "</tr>";
                                            }
                                            strText = strText + "</Table>";
                                        }
                                    }
                                    else
                                    {
                                        // With no post rows, the request is closed and blnMainSent
                                        // is set, so the summary step may still send but will not
                                        // reopen it.
                                        strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                        DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                        blnMainSent = true;
                                    }
                                }
                                catch { strText = string.Empty; strText_Attachment = string.Empty; }

                                // Only sent when the general table was built. A build exception
                                // cleared both texts, so nothing is sent and Status is unchanged.
                                if (!string.IsNullOrEmpty(strText) || !string.IsNullOrEmpty(strText_Attachment))
                                {
                                    // Send or update errors are swallowed. blnMainSent then stays
                                    // false, so the summary step writes '0' if it sends.
                                    try
                                    {
                                        string strErrorMessage = string.Empty;
                                        DateTime dtIST = DateTime.UtcNow;
                                        dtIST = dtIST.AddMinutes(330);
                                        string strISTTime = dtIST.ToString("dd-MMM-yyyy HH:mm");
                                        bool blnSendMail = false;
                                        // AttchType 1 sends the short body with the HTML file, and
                                        // other values send the full table inline.
                                        if (Convert.ToInt32(drcEmail["AttchType"]) == 1)
                                        {
                                            blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                        Convert.ToString(drcEmail["CCEmails"]),
                                                        "Field Reports - MFS - Status Report - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                        strText_Attachment, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, strLocalFileName, ref strErrorMessage);
                                        }
                                        else
                                        {
                                            blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                        Convert.ToString(drcEmail["CCEmails"]),
                                                        "Field Reports - MFS - Status Report - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                        strText, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strErrorMessage);
                                        }
                                        // Success closes the request and marks the main part as
                                        // done. Failure writes '0' and leaves blnMainSent false.
                                        if (blnSendMail)
                                        {
                                            strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                            blnMainSent = true;
                                        }
                                        else
                                        {
                                            // The request stays queued. A summary sent later in
                                            // this pass writes '0' again rather than closing it.
                                            strSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                        }
                                    }
                                    catch { }
                                }

                                #region Email - Summary
                                // The summary mail is built and sent after the main mail of this
                                // request, whatever the main mail's outcome was. Status follows the
                                // main mail: the summary neither closes a request whose main mail
                                // failed nor reopens one whose main mail went.
                                if (Convert.ToInt32(drcEmail["IsSummary"]) == 1)
                                {
                                    // The summary texts and file name are separate from the main
                                    // ones, so the main body and attachment are never resent as
                                    // the summary.
                                    string strText_Summary = string.Empty, strText_Attachment_Summary = string.Empty, strLocalFileName_Summary = string.Empty;

                                    #region Promoter-Wise
                                    // Summary build errors clear only the summary texts, and
                                    // Status stays as the main step left it.
                                    try
                                    {
                                        string strErrorMsg_Vivo_Summary = string.Empty;
                                        // Same summary procedure and filters as the promoter-wise
                                        // branch, without ChannelId.
                                        string strWhereClause_Vivo_Summary = @"Exec [uspPostInfo_AllPost_Summary] 
                                                    @PromoterId = '" + EscapeSqlText(drcEmail["PromoterId"]) + @"', 
                                                    @CityId = '" + EscapeSqlText(drcEmail["City"]) + @"', 
                                                    @StateId = '" + EscapeSqlText(drcEmail["State"]) + @"', 
                                                    @AgencyId = '" + EscapeSqlText(drcEmail["AgencyId"]) + @"', 
                                                    @SupervisorId = '" + EscapeSqlText(drcEmail["SupervisorId"]) + @"', 
                                                    @ProductId = '" + EscapeSqlText(drcEmail["ProductId"]) + @"', 
                                                    @FromDate = '" + EscapeSqlText(drcEmail["From_Date"]) + @"', 
                                                    @ToDate = '" + EscapeSqlText(drcEmail["To_Date"]) + @"'";

                                        // The ref error text is not consulted; only the presence
                                        // of rows decides what follows.
                                        DataTable dtVivo_Summary = DBHelper.FillTable(strProvider, strConnection, strWhereClause_Vivo_Summary, ref strErrorMsg_Vivo_Summary);
                                        // The twelve written columns, apart from SrNo, are passed
                                        // for encoding, including the numeric ones written as
                                        // text.
                                        HtmlEncodeColumns(dtVivo_Summary, "PromoterName", "CityName", "StoreCode", "StoreName", "StoreAddress", "AgencyName", "SupervisorName", "AgencyPersonName", "StockValue", "TotalDays", "MTD");
                                        // With no summary rows, the else-if below writes '1' only
                                        // when the main part is done.
                                        if (dtVivo_Summary != null && dtVivo_Summary.Rows.Count > 0)
                                        {
                                            // AttchType 1 puts the summary table into an attached
                                            // file, and other values send it inline.
                                            if (Convert.ToInt32(drcEmail["AttchType"]) == 1)
                                            {
                                                strText_Attachment_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                strText_Attachment_Summary += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                strText_Attachment_Summary = strText_Attachment_Summary + "<BR><BR><BR>";
                                                // Only the first summary row's Criteria text is
                                                // shown.
                                                strText_Attachment_Summary = strText_Attachment_Summary + Convert.ToString(dtVivo_Summary.Rows[0]["Criteria"]);
                                                strText_Attachment_Summary = strText_Attachment_Summary + "<BR><BR><BR>";
                                                strText_Attachment_Summary = strText_Attachment_Summary + Convert.ToString(drcEmail["Description"]);

                                                #region Final HTML
                                                // Twelve-column summary table for the attachment,
                                                // with no criteria or description inside the file
                                                // itself.
                                                strText_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                strText_Summary += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                strText_Summary = strText_Summary + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                                strText_Summary = strText_Summary + "<tr>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "SR#";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Promoter Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "City Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Code";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Address";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Agency Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Supervisor Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Agency Person Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Stock Value";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Total Days";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "MTD";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "</tr>";
                                                // One row per summary record, with SR# from SrNo.
                                                foreach (DataRow drcRecord in dtVivo_Summary.Rows)
                                                {
                                                    strText_Summary += "<tr>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["SrNo"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["PromoterName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["CityName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreCode"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreAddress"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["AgencyName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["SupervisorName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["AgencyPersonName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StockValue"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["TotalDays"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["MTD"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "</tr>";
                                                }
                                                strText_Summary = strText_Summary + "</Table>";
                                                #endregion

                                                #region Attachment
                                                // Best-effort write of the summary attachment; the
                                                // name is set before the stream opens.
                                                try
                                                {
                                                    // Summary file names share the main attachment's
                                                    // timestamp pattern with the _Summary suffix, and
                                                    // FileMode.Create replaces any same-named file.
                                                    strLocalFileName_Summary = @"C:\HostingSpaces\tenant\mfs.fieldreports.example\wwwroot\WebService\HTML\FieldMFS_" + DateTime.Now.ToString("ddMMyyyy_HHmmss") + "_Summary.html";

                                                    using (FileStream fs = new FileStream(strLocalFileName_Summary, FileMode.Create))
                                                    {
                                                        using (StreamWriter w = new StreamWriter(fs, Encoding.UTF8))
                                                        {
                                                            w.WriteLine(strText_Summary);
                                                        }
                                                    }
                                                }
                                                catch { }
                                                #endregion
                                            }
                                            else
                                            {
                                                #region Final HTML
                                                // Inline summary variant: criteria, description and
                                                // the 12-column table in one body, with no file.
                                                strText_Summary = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                                strText_Summary += "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                                strText_Summary = strText_Summary + "<BR><BR><BR>";
                                                // Criteria again comes from the first summary row
                                                // only.
                                                strText_Summary = strText_Summary + Convert.ToString(dtVivo_Summary.Rows[0]["Criteria"]);
                                                strText_Summary = strText_Summary + "<BR><BR><BR>";
                                                strText_Summary = strText_Summary + Convert.ToString(drcEmail["Description"]);
                                                strText_Summary = strText_Summary + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                                strText_Summary = strText_Summary + "<tr>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "SR#";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Promoter Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "City Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Code";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Store Address";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Agency Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Supervisor Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Agency Person Name";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Stock Value";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "Total Days";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "<td>";
                                                strText_Summary = strText_Summary + "<B>";
                                                strText_Summary = strText_Summary + "MTD";
                                                strText_Summary = strText_Summary + "</B>";
                                                strText_Summary = strText_Summary + "</td>";
                                                strText_Summary = strText_Summary + "</tr>";
                                                // The same 12 cells per row as the attachment
                                                // summary.
                                                foreach (DataRow drcRecord in dtVivo_Summary.Rows)
                                                {
                                                    strText_Summary += "<tr>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["SrNo"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["PromoterName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["CityName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreCode"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StoreAddress"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["AgencyName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["SupervisorName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["AgencyPersonName"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["StockValue"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["TotalDays"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "<td>";
                                                    strText_Summary = strText_Summary + Convert.ToString(drcRecord["MTD"]);
                                                    strText_Summary = strText_Summary + "</td>";
                                                    strText_Summary = strText_Summary + "</tr>";
                                                }
                                                strText_Summary = strText_Summary + "</Table>";
                                                #endregion
                                            }
                                        }
                                        else if (blnMainSent)
                                        {
                                            // No summary rows: if the main part is done, Status is
                                            // written '1' again. If the main send failed, its '0'
                                            // is left as it is.
                                            strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                            DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                        }
                                    }
                                    catch { strText_Summary = string.Empty; strText_Attachment_Summary = string.Empty; }
                                    #endregion

                                    // The summary mail is sent only when some summary HTML was
                                    // built.
                                    if (!string.IsNullOrEmpty(strText_Summary) || !string.IsNullOrEmpty(strText_Attachment_Summary))
                                    {
                                        try
                                        {
                                            string strErrorMessage = string.Empty;

                                            DateTime dtIST = DateTime.UtcNow;
                                            dtIST = dtIST.AddMinutes(330);
                                            string strISTTime = dtIST.ToString("dd-MMM-yyyy HH:mm");
                                            bool blnSendMail = false;

                                            // AttchType 1 pairs the short summary body with the
                                            // summary file; otherwise the inline summary goes
                                            // without an attachment.
                                            if (Convert.ToInt32(drcEmail["AttchType"]) == 1)
                                            {
                                                blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                            Convert.ToString(drcEmail["CCEmails"]),
                                                            "Field Reports - MFS - Status Report - Summary - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                            strText_Attachment_Summary, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, strLocalFileName_Summary, ref strErrorMessage);
                                            }
                                            else
                                            {
                                                blnSendMail = SendMail(Convert.ToString(drcEmail["ToEmails"]),
                                                            Convert.ToString(drcEmail["CCEmails"]),
                                                            "Field Reports - MFS - Status Report - Summary - " + Convert.ToString(drcEmail["PostTypeName"]) + " - " + strISTTime,
                                                            strText_Summary, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref strErrorMessage);
                                            }
                                            // The main result decides Status. Both sent writes
                                            // '1'. Main failed writes '0' regardless. Main sent
                                            // with a failed summary writes nothing, so '1' stands.
                                            if (blnSendMail && blnMainSent)
                                            {
                                                strSQL = "Update EmailStatus Set Status = '1' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                            }
                                            else if (!blnMainSent)
                                            {
                                                // Reached only when the main part was not done. The
                                                // request stays queued, and the main mail and
                                                // summary are both rebuilt on the next pass.
                                                strSQL = "Update EmailStatus Set Status = '0' Where EmailStatusId = " + Convert.ToString(drcEmail["EmailStatusId"]);
                                                DBHelper.ExecuteNonQuery(strSQL, strConnection, strProvider);
                                            }
                                        }
                                        catch { }

                                    }
                                }
                                #endregion 

                                #endregion                            
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // Only exceptions that escape every inner catch arrive here. The message appears
                // in a modal box, which blocks this thread until it is closed, and the rest of the
                // pass is abandoned with unfinished work still flagged for the next run.
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Makes a value usable inside a single-quoted T-SQL literal by doubling each apostrophe,
        /// so Sam's Store becomes Sam''s Store. Convert.ToString turns null and DBNull alike into
        /// an empty string, so a filter with no value is passed as '' rather than NULL. Dates and
        /// numbers are converted using the current culture's format.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
