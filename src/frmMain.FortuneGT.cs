/*
 * Sends queued status-report emails built from post data in the same MySQL database.
 * EmailSync_MYSql reads each pending request from tblemail, joined to its recipient group, and
 * turns the request's date, city, title, merchandiser and product fields into extra SQL
 * conditions. It runs one large report query per request, renders the rows as an HTML table, makes
 * 150×150 thumbnails on disk for up to three photos per row, and mails the table. It then writes
 * the request's status back. EscapeSqlValue and SanitizeIdList clean the request values before
 * they are concatenated into the SQL text.
 */
using System;
using System.Windows.Forms;
using System.Net.Mail;
using System.Runtime.InteropServices;
using QuickSMS.BusinessAccess.BeanHelper;
using QuickSMS.BusinessAccess;
using System.IO.Ports;
using System.IO;
using System.Data;
using System.Linq;
using QuickSMSDatabaseConfiguration;
using Microsoft.Win32.TaskScheduler;
using System.Drawing;

namespace QuickSMSSync
{
    public partial class frmMain : Form
    {
        #region --------------------------------------------- Utility Functions -------------------------------------------

        /// <summary>
        /// Prepares a value for placement inside a single-quoted MySQL literal. It doubles each
        /// backslash and each single quote, so O'Neil becomes O''Neil and a\b becomes a\\b. It does
        /// not add the surrounding quotes; callers add those.
        /// </summary>
        private static string EscapeSqlValue(string sValue)
        {
            // Null and empty input come back unchanged, so a null stays null for the caller to
            // concatenate.
            if (string.IsNullOrEmpty(sValue))
                return sValue;

            return sValue.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Reduces a comma-separated ID list to digits, commas and spaces only, so the result can
        /// be placed unquoted inside an SQL In (...) list.
        /// </summary>
        private static string SanitizeIdList(string sValue)
        {
            if (string.IsNullOrEmpty(sValue))
                return sValue;

            // Every other character is dropped rather than rejected, e.g. "12, 7;x" becomes "12,
            // 7" and "a1b2" becomes "12".
            return new string(sValue.Where(ch => char.IsDigit(ch) || ch == ',' || ch == ' ').ToArray());
        }

        /// <summary>
        /// Processes every pending email request in one pass. For each request it builds a filter,
        /// queries matching posts, emails an HTML table and updates the request's status.
        /// </summary>
        private void EmailSync_MYSql()
        {
            // An exception anywhere outside the inner per-mail try stops processing of all
            // remaining requests and is reported through a message box.
            try
            {
                // The connection values are fixed literals here, so the emptiness check below
                // always passes.
                string sConnectionString = "Server=localhost;Database=retailauditdb;UID=retailaudituser;Password=<password>;";
                string sProviderName = "MySql.Data.MySqlClient";

                // Pending requests are rows with status '0'. The inner join to wp_emaildata
                // supplies the To and Cc lists, so a request whose group_id has no match is never
                // picked up.
                string sQry = "Select Email.id, Email.posttitle, Email.city, Email.product, Email.merchandiser, EmailGrp.toemails, EmailGrp.ccemails, Email.description, Email.from_date, Email.to_date\r\n" +
                                "                            From tblemail Email Inner Join wp_emaildata EmailGrp On Email.group_id = EmailGrp.id\r\n" +
                                "                            Where Email.status = '0'";

                if (!string.IsNullOrEmpty(sConnectionString))
                {
                    // DBHelper keeps these as static settings. They are set before any query so
                    // that helper calls which read them see this database.
                    DBHelper.ConnectionString = sConnectionString;
                    DBHelper.ProviderName = sProviderName;

                    string sError = string.Empty;
                    // This FillTable overload reports problems through sError. An empty or null
                    // table simply means there is nothing to send.
                    DataTable dt = DBHelper.FillTable(sProviderName, sConnectionString, sQry, ref sError);

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Each request is handled on its own: build the filter, query, render,
                        // mail, then update that request's status.
                        foreach (DataRow dr in dt.Rows)
                        {
                            // This default is replaced straight away by one of the two date ranges
                            // below. Every later condition is appended with " And ".
                            string sWhereClause = "1 = 1";

                            // When from_date is set, both from_date and to_date are used as the
                            // inclusive range on the post date formatted as yyyy-MM-dd. Otherwise
                            // both ends are the current UTC time shifted forward by 330 minutes (5
                            // h 30 min). For example, 20:00 UTC becomes 01:30 on the next calendar
                            // day, so that next day's date is used.
                            if (!string.IsNullOrEmpty(Convert.ToString(dr["from_date"])))
                                sWhereClause = "DATE_FORMAT(WP.post_date, \"%Y-%m-%d\") BETWEEN '" + EscapeSqlValue(Convert.ToString(dr["from_date"])) + "' And '" + EscapeSqlValue(Convert.ToString(dr["to_date"])) + "'";
                            else
                                sWhereClause = "DATE_FORMAT(WP.post_date, \"%Y-%m-%d\") BETWEEN '" + DateTime.UtcNow.AddMinutes(330).ToString("yyyy-MM-dd") + "' And '" + DateTime.UtcNow.AddMinutes(330).ToString("yyyy-MM-dd") + "'";

                            // The city field is a comma-separated list. It is split on commas and
                            // each non-empty piece is escaped and quoted, so "A,,B" yields
                            // 'A','B'. Pieces are not trimmed, so "A, B" yields 'A',' B'.
                            if (!string.IsNullOrEmpty(Convert.ToString(dr["city"])))
                            {
                                string sCity = string.Empty;

                                string[] aCity = Convert.ToString(dr["city"]).Split(',');

                                foreach (string sC in aCity)
                                {
                                    if (!string.IsNullOrEmpty(sC))
                                    {
                                        if (string.IsNullOrEmpty(sCity))
                                            sCity = "'" + EscapeSqlValue(sC) + "'";
                                        else
                                            sCity += ",'" + EscapeSqlValue(sC) + "'";
                                    }
                                }

                                // If every piece was empty (for example the value ","), no city
                                // condition is added.
                                if (!string.IsNullOrEmpty(sCity))
                                {
                                    sWhereClause += " And WP_City.City In (" + sCity + ")";
                                }
                            }

                            // The title match is exact and case-sensitive. "Total Issue" expands
                            // to a fixed set of five titles, "Total Posts" adds no title filter,
                            // and any other value must equal post_title.
                            if (!string.IsNullOrEmpty(Convert.ToString(dr["posttitle"])))
                            {
                                if (Convert.ToString(dr["posttitle"]) == "Total Issue")
                                    sWhereClause += " And WP.post_title In ('Any Other','Display Not Allowed','Stock Not Available','Window Height Issue','Window location issue')";
                                else if (Convert.ToString(dr["posttitle"]) == "Total Posts")
                                { }
                                else
                                    sWhereClause += " And WP.post_title = '" + EscapeSqlValue(Convert.ToString(dr["posttitle"])) + "'";
                            }

                            // Merchandiser IDs are matched against the post author's user ID after
                            // SanitizeIdList strips everything except digits, commas and spaces.
                            if (!string.IsNullOrEmpty(Convert.ToString(dr["merchandiser"])))
                            {
                                sWhereClause += " And WU.ID In (" + SanitizeIdList(Convert.ToString(dr["merchandiser"])) + ")";
                            }

                            if (!string.IsNullOrEmpty(Convert.ToString(dr["product"])))
                            {
                                sWhereClause += " And (WP_Product.ProductName Is Null Or WP_Product.ProductName = '" + EscapeSqlValue(Convert.ToString(dr["product"])) + "')";
                            }

                            // The report query returns published posts of type 'post' with their
                            // author, their 'category' term as City, and their 'store-list' term
                            // plus an optional store code. It also returns the thumbnail
                            // attachment path as mainphoto and the first and last
                            // 'store_photo_gallery' meta values as storephoto1 and storephoto2.
                            // The Having clause leaves storephoto2 null unless a post has at least
                            // two gallery entries. The inner joins on the thumbnail meta drop
                            // posts with no featured image. Grouping by StoreId (0 when missing)
                            // gives one row per store, and Max picks values such as the latest
                            // post date and ID.
                            string sMYSQLQry = "Select Max(WP_Store.StoreName) as StoreName, IFNULL(WP_Store.StoreId, 0) As StoreId,IFNULL(WP_Store.StoreCode, 0) as StoreCode, WP.post_name As post_url, \r\n" +
                                            "\t\t                                            WP_City.City, Max(WP.ID) As ID, WP.post_author as userid, Max(WU.display_name) As display_name, Max(WP.post_date) As post_date, Max(WP.post_content) As post_content, \r\n" +
                                            "\t\t                                            WP.post_title As post_title, (WPM2.meta_value) as mainphoto, Max(WPM3.meta_value) as storephoto1, Max(WPM4.meta_value) as storephoto2\r\n" +
                                            "\t                                            From wp_posts WP\r\n" +
                                            "\t\t                                            Inner Join wp_users WU On WP.post_author = WU.ID\r\n" +
                                            "\t\t                                            Inner Join (Select WTR.object_id, WT_C.name As City, WT_C.term_id As CityId \r\n" +
                                            "\t\t\t\t\t\t                                            From wp_term_relationships WTR\r\n" +
                                            "\t\t\t\t\t\t\t                                            Inner Join (Select * From wp_term_taxonomy Where taxonomy = 'category') WTT_C On WTR.term_taxonomy_id = WTT_C.term_taxonomy_id\r\n" +
                                            "\t\t\t\t\t\t\t                                            Inner Join wp_terms WT_C On WTT_C.term_id = WT_C.term_id\r\n" +
                                            "\t\t\t\t\t\t                                            Where object_id <> 0) WP_City On WP.ID = WP_City.object_id \r\n" +
                                            "\t\t                                            Inner Join (Select WTR.object_id, WT_C.name As StoreName, Ifnull(WTTT.meta_value, '') As StoreCode, WT_C.term_id As StoreId\r\n" +
                                            "\t\t\t\t\t\t                                            From wp_term_relationships WTR\r\n" +
                                            "\t\t\t\t\t\t\t                                            Inner Join (Select * From wp_term_taxonomy Where taxonomy = 'store-list') WTT_C On WTR.term_taxonomy_id = WTT_C.term_taxonomy_id\r\n" +
                                            "\t\t\t\t\t\t\t                                            Inner Join wp_terms WT_C On WTT_C.term_id = WT_C.term_id\r\n" +
                                            "\t\t\t\t\t\t\t                                            Left Outer Join (Select * From wp_termmeta Where meta_key = 'wpcf-store-code' And meta_value <> 'Store-Code') WTTT On WT_C.term_id = WTTT.term_id\r\n" +
                                            "\t\t\t\t\t\t                                            Where object_id <> 0) WP_Store On WP.ID = WP_Store.object_id\t\r\n" +
                                            "\t\t                                            Inner Join (Select * From wp_postmeta Where meta_value IS NOT NULL AND meta_key = '_thumbnail_id') WPM ON WPM.post_id = WP.id\r\n" +
                                            "\t\t                                            Inner Join (Select * From wp_postmeta Where meta_key = '_wp_attached_file' AND meta_value IS NOT NULL) WPM2 ON WPM2.post_id = WPM.meta_value\r\n" +
                                            "\t\t                                            Left Outer Join (Select WP.post_id, WP.meta_value \r\n" +
                                            "\t\t\t\t\t\t\t                                            From \r\n" +
                                            "\t\t\t\t\t\t\t\t                                            (Select post_id, Min(meta_id) As meta_id\r\n" +
                                            "\t\t\t\t\t\t\t\t                                            From wp_postmeta Where meta_key = 'store_photo_gallery' AND meta_value IS NOT NULL And post_id <> 0\r\n" +
                                            "\t\t\t\t\t\t\t\t                                            Group By post_id) WP1 \r\n" +
                                            "\t\t\t\t\t\t\t                                            Inner Join wp_postmeta WP On WP1.post_id = WP.post_id And WP1.meta_id = WP.meta_id) WPM3 ON WPM3.post_id = WP.ID\r\n" +
                                            "                                                    Left Outer Join (Select WP.post_id, WP.meta_value\r\n" +
                                            "\t\t\t\t\t\t\t                                            From \r\n" +
                                            "\t\t\t\t\t\t\t\t                                            (Select post_id, Max(meta_id) As meta_id\r\n" +
                                            "\t\t\t\t\t\t\t\t                                            From wp_postmeta Where meta_key = 'store_photo_gallery' AND meta_value IS NOT NULL And post_id <> 0\r\n" +
                                            "\t\t\t\t\t\t\t\t                                            Group By post_id\r\n" +
                                            "\t\t\t\t\t\t\t\t                                            Having Min(meta_id) <> Max(meta_id)) WP1 \r\n" +
                                            "\t\t\t\t\t\t\t\t                                            Inner Join wp_postmeta WP On WP1.post_id = WP.post_id And WP1.meta_id = WP.meta_id) WPM4 ON WP.ID = WPM4.post_id\r\n" +
                                            "                                                Where WP.post_type = 'post' and WP.post_status = 'publish' and " + sWhereClause + "\r\n" +
                                            "\t                                            Group By IFNULL(WP_Store.StoreId, 0) \r\n" +
                                            "                                            ORDER BY post_date ASC";

                            // This FillTable overload takes no error output. A null or empty
                            // result leads to the else branch, which closes the request without
                            // sending.
                            System.Data.DataTable dtMYSQLTable = DBHelper.FillTable(sProviderName, sConnectionString, sMYSQLQry);
                            // The HTML stays empty when no posts match. The check before sending
                            // relies on that to decide whether to send.
                            string sTableHTML = string.Empty;
                            // Holds the serial number shown in the SR# column. It is incremented
                            // before use, so the first row shows 1.
                            int iRowNo = 0;

                            if (dtMYSQLTable != null && dtMYSQLTable.Rows.Count > 0)
                            {
                                // The header row is written once per request, before any data
                                // rows, and defines the column order that each data row below must
                                // follow.
                                sTableHTML = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">";
                                sTableHTML = sTableHTML + "<font style='font-size:10.0pt; font-family:Calibri;'>";
                                sTableHTML = sTableHTML + "<BR><BR><BR>";
                                sTableHTML = sTableHTML + "<Table border='1' bgColor='#ffffff' borderColor='#000000' cellSpacing='0' cellPadding='0' style='font-size:10.0pt; font-family:Calibri; background:white;'>";
                                sTableHTML = sTableHTML + "<tr>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "SR#";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "City";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Store";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Store Code";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Merchandizer";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Post Title";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                // The Post Description column appears only when the request title
                                // is "Any Other", compared case-insensitively. The same test at
                                // the row level keeps each row's cell count equal to the header's.
                                if (Convert.ToString(dr["posttitle"]).ToUpper() == "Any Other".ToUpper())
                                {
                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + "<B>";
                                    sTableHTML = sTableHTML + "Post Description";
                                    sTableHTML = sTableHTML + "</B>";
                                    sTableHTML = sTableHTML + "</td>";
                                }
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Post Date";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Post URL";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Photo 1";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Photo 2";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "<td>";
                                sTableHTML = sTableHTML + "<B>";
                                sTableHTML = sTableHTML + "Photo 3";
                                sTableHTML = sTableHTML + "</B>";
                                sTableHTML = sTableHTML + "</td>";
                                sTableHTML = sTableHTML + "</tr>";

                                // Each returned row becomes one table row, with the columns in the
                                // same order as the header.
                                foreach (DataRow drd in dtMYSQLTable.Rows)
                                {
                                    iRowNo++;
                                    string sMainPhotoURL = string.Empty;
                                    string sStorePhotoURL1 = string.Empty;
                                    string sStorePhotoURL2 = string.Empty;
                                    string sMainPhotoThumbnail = string.Empty;
                                    string sStorePhotoThumbnail1 = string.Empty;
                                    string sStorePhotoThumbnail2 = string.Empty;

                                    sTableHTML = sTableHTML + "<tr>";
                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + iRowNo.ToString();
                                    sTableHTML = sTableHTML + "</td>";
                                    sTableHTML = sTableHTML + "<td>";
                                    // Database text is HTML-encoded so characters such as < or &
                                    // show as text in the mail.
                                    sTableHTML = sTableHTML + System.Net.WebUtility.HtmlEncode(Convert.ToString(drd["City"]));
                                    sTableHTML = sTableHTML + "</td>";
                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + System.Net.WebUtility.HtmlEncode(Convert.ToString(drd["StoreName"]));
                                    sTableHTML = sTableHTML + "</td>";
                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + System.Net.WebUtility.HtmlEncode(Convert.ToString(drd["StoreCode"]));
                                    sTableHTML = sTableHTML + "</td>";
                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + System.Net.WebUtility.HtmlEncode(Convert.ToString(drd["display_name"]));
                                    sTableHTML = sTableHTML + "</td>";
                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + System.Net.WebUtility.HtmlEncode(Convert.ToString(drd["post_title"]));
                                    sTableHTML = sTableHTML + "</td>";
                                    if (Convert.ToString(dr["posttitle"]).ToUpper() == "Any Other".ToUpper())
                                    {
                                        sTableHTML = sTableHTML + "<td>";
                                        // The post content is inserted as is, without HtmlEncode,
                                        // so any markup stored in the post body becomes part of
                                        // the mail's HTML.
                                        sTableHTML = sTableHTML + Convert.ToString(drd["post_content"]);
                                        sTableHTML = sTableHTML + "</td>";
                                    }
                                    sTableHTML = sTableHTML + "<td>";
                                    // Dates are shown as day-month-year with a 24-hour time, e.g.
                                    // 05-03-2021 14:07 for 5 March 2021 at 2:07 pm.
                                    sTableHTML = sTableHTML + Convert.ToDateTime(drd["post_date"]).ToString("dd-MM-yyyy HH:mm");
                                    sTableHTML = sTableHTML + "</td>";

                                    // The post link is the site base address plus the post slug.
                                    // It is shown as encoded text, not as an anchor.
                                    string sURL = "http://www.retailaudit.example/" + Convert.ToString(drd["post_url"]);

                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + System.Net.WebUtility.HtmlEncode(sURL);
                                    sTableHTML = sTableHTML + "</td>";

                                    // Each photo has its own try block, so a missing or unreadable
                                    // file blanks only that one thumbnail and the row is still
                                    // written.
                                    try
                                    {
                                        // A main photo value containing "uploads" is used as a
                                        // full URL. Otherwise it is treated as a path relative to
                                        // the uploads folder and given the uploads base URL.
                                        if (!string.IsNullOrEmpty(Convert.ToString(drd["mainphoto"])))
                                        {
                                            if (Convert.ToString(drd["mainphoto"]).IndexOf("uploads") >= 0)
                                                sMainPhotoURL = Convert.ToString(drd["mainphoto"]);
                                            else
                                                sMainPhotoURL = "http://www.retailaudit.example/wp-content/uploads/" + Convert.ToString(drd["mainphoto"]);

                                            string sHTTPFileName = string.Empty;
                                            if (sMainPhotoURL.IndexOf('#') >= 0)
                                                sHTTPFileName = sMainPhotoURL.Split('#')[1].Trim();
                                            else
                                                sHTTPFileName = sMainPhotoURL;

                                            // The uploads URL prefix is replaced with the local
                                            // folder so the original file can be opened from disk.
                                            // A value without that prefix is used unchanged as a
                                            // file path.
                                            sHTTPFileName = sHTTPFileName.Replace("http://www.retailaudit.example/wp-content/uploads", "C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads");

                                            // The thumbnail is named by the file name alone inside
                                            // the Thumbnail folder. An existing thumbnail with
                                            // that name is reused no matter which upload subfolder
                                            // the original came from.
                                            sMainPhotoThumbnail = "C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads\\Thumbnail\\" + Path.GetFileName(sHTTPFileName);

                                            // A thumbnail is created only if none exists yet, so
                                            // each image is resized at most once across runs. The
                                            // using blocks dispose both the loaded original and
                                            // the resized image even if saving throws.
                                            if (!File.Exists(sMainPhotoThumbnail))
                                            {
                                                using (Image opImageFile = Image.FromFile(sHTTPFileName))
                                                using (Image opImage = ResizeImage(opImageFile, 150, 150, true))
                                                    SavePNG(sMainPhotoThumbnail, opImage);
                                            }

                                            // The local thumbnail path is turned back into its
                                            // public URL, because the mail's img tag needs an
                                            // address the recipient can load.
                                            sMainPhotoThumbnail = sMainPhotoThumbnail.Replace("C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads\\Thumbnail\\", "http://www.retailaudit.example/wp-content/uploads/Thumbnail/");
                                        }
                                    }
                                    catch { sMainPhotoThumbnail = string.Empty; }

                                    try
                                    {
                                        // Gallery values are not given the uploads base URL the
                                        // way the main photo is. They must already be full URLs or
                                        // local paths for the file to be found.
                                        if (!string.IsNullOrEmpty(Convert.ToString(drd["storephoto1"])))
                                        {
                                            sStorePhotoURL1 = Convert.ToString(drd["storephoto1"]);

                                            string sHTTPFileName = string.Empty;
                                            if (sStorePhotoURL1.IndexOf('#') >= 0)
                                                sHTTPFileName = sStorePhotoURL1.Split('#')[1].Trim();
                                            else
                                                sHTTPFileName = sStorePhotoURL1;

                                            sHTTPFileName = sHTTPFileName.Replace("http://www.retailaudit.example/wp-content/uploads", "C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads");

                                            sStorePhotoThumbnail1 = "C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads\\Thumbnail\\" + Path.GetFileName(sHTTPFileName);

                                            if (!File.Exists(sStorePhotoThumbnail1))
                                            {
                                                using (Image opImageFile = Image.FromFile(sHTTPFileName))
                                                using (Image opImage = ResizeImage(opImageFile, 150, 150, true))
                                                    SavePNG(sStorePhotoThumbnail1, opImage);
                                            }

                                            sStorePhotoThumbnail1 = sStorePhotoThumbnail1.Replace("C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads\\Thumbnail\\", "http://www.retailaudit.example/wp-content/uploads/Thumbnail/");
                                        }
                                    }
                                    catch { sStorePhotoThumbnail1 = string.Empty; }

                                    try
                                    {
                                        // The second gallery photo is present only when the post
                                        // has two or more gallery entries. Otherwise this
                                        // thumbnail stays empty.
                                        if (!string.IsNullOrEmpty(Convert.ToString(drd["storephoto2"])))
                                        {
                                            sStorePhotoURL2 = Convert.ToString(drd["storephoto2"]);

                                            string sHTTPFileName = string.Empty;
                                            if (sStorePhotoURL2.IndexOf('#') >= 0)
                                                sHTTPFileName = sStorePhotoURL2.Split('#')[1].Trim();
                                            else
                                                sHTTPFileName = sStorePhotoURL2;

                                            sHTTPFileName = sHTTPFileName.Replace("http://www.retailaudit.example/wp-content/uploads", "C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads");

                                            sStorePhotoThumbnail2 = "C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads\\Thumbnail\\" + Path.GetFileName(sHTTPFileName);

                                            if (!File.Exists(sStorePhotoThumbnail2))
                                            {
                                                using (Image opImageFile = Image.FromFile(sHTTPFileName))
                                                using (Image opImage = ResizeImage(opImageFile, 150, 150, true))
                                                    SavePNG(sStorePhotoThumbnail2, opImage);
                                            }

                                            sStorePhotoThumbnail2 = sStorePhotoThumbnail2.Replace("C:\\HostingSpaces\\retailaudit\\retailaudit.example\\wwwroot\\wp-content\\uploads\\Thumbnail\\", "http://www.retailaudit.example/wp-content/uploads/Thumbnail/");
                                        }
                                    }
                                    catch { sStorePhotoThumbnail2 = string.Empty; }

                                    sTableHTML = sTableHTML + "<td>";
                                    // Every image cell is fixed at 150×150 px. When a thumbnail
                                    // was skipped or failed, src is empty and the cell shows no
                                    // picture.
                                    sTableHTML = sTableHTML + "<img src='" + System.Net.WebUtility.HtmlEncode(sMainPhotoThumbnail) + "' width='150px' height='150px' alt=''>";
                                    sTableHTML = sTableHTML + "</td>";
                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + "<img src='" + System.Net.WebUtility.HtmlEncode(sStorePhotoThumbnail1) + "' width='150px' height='150px' alt=''>";
                                    sTableHTML = sTableHTML + "</td>";
                                    sTableHTML = sTableHTML + "<td>";
                                    sTableHTML = sTableHTML + "<img src='" + System.Net.WebUtility.HtmlEncode(sStorePhotoThumbnail2) + "' width='150px' height='150px' alt=''>";
                                    sTableHTML = sTableHTML + "</td>";
                                    sTableHTML = sTableHTML + "</tr>";
                                }
                            }
                            else
                            {
                                // A request with no matching posts is marked status '1' without
                                // sending a mail, so it is not picked up again by later runs.
                                sQry = "Update tblemail Set status = '1' Where id = " + Convert.ToString(dr["id"]);
                                DBHelper.ExecuteNonQuery(sQry, sConnectionString, sProviderName);
                            }

                            // A mail is sent only when the table was built, i.e. the report query
                            // returned at least one row.
                            if (!string.IsNullOrEmpty(sTableHTML))
                            {
                                // Exceptions from sending or from the status update are swallowed
                                // so the next request still runs. If the failure happens before
                                // the update, the request stays at status '0'.
                                try
                                {
                                    string sErrorString = string.Empty;

                                    // The subject holds the request title and the current UTC time
                                    // plus 330 minutes, formatted as e.g. 05-Mar-2021 14:07. The
                                    // body is the request description, a line break, then the
                                    // table. The SMTP settings come from the _IxvoTix fields, and
                                    // SendMail reports failure through its return value and
                                    // sErrorString.
                                    if (SendMail(Convert.ToString(dr["toemails"]), Convert.ToString(dr["ccemails"]), "Retail Audit - Status Report - " + Convert.ToString(dr["posttitle"]) + " - " + DateTime.UtcNow.AddMinutes(330).ToString("dd-MMM-yyyy HH:mm"), Convert.ToString(dr["description"]) + "\r\n" + sTableHTML, sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref sErrorString))
                                    {
                                        // A successful send closes the request so it is not mailed
                                        // again.
                                        sQry = "Update tblemail Set status = '1' Where id = " + Convert.ToString(dr["id"]);
                                        DBHelper.ExecuteNonQuery(sQry, sConnectionString, sProviderName);
                                    }
                                    else
                                    {
                                        // A failed send leaves the request at status '0', so the
                                        // next run retries it with a freshly built report.
                                        sQry = "Update tblemail Set status = '0' Where id = " + Convert.ToString(dr["id"]);
                                        DBHelper.ExecuteNonQuery(sQry, sConnectionString, sProviderName);
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the message text is shown, and the modal box waits for the user before this
                // method returns.
                MessageBox.Show(e.Message);
            }
        }

        #endregion --------------------------------------------- Utility Functions -------------------------------------------

    }
}
