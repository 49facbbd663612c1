/*
 * Main picks a run mode from the first command-line argument, after trimming it and ignoring its
 * case. Six mode names each open frmMain with that name. "CalreZaDealer_MSRP" opens no window: it
 * points the database helpers at the MSRP connection, lists every PDF under a fixed folder into
 * the fw_msrp_Dir staging table, and then copies the files that are new into fw_msrp. With no
 * argument, or one that matches no mode, the frmMDI window opens. In the named modes, any
 * exception is caught and the application exits without a message.
 */
using ApplicationHelper;
using System;
using System.Windows.Forms;

namespace QuickSMSSync
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Index 0 of this array holds the executable path, so the mode name is at index 1. Any
            // arguments after it are ignored.
            string[] arguments = Environment.GetCommandLineArgs();
            // Every branch checks Length > 1 again. With no argument, each test fails and control
            // falls through to frmMDI. An argument such as " quicksmssync " still matches its
            // mode.
            if (arguments.Length > 1 && arguments[1].Trim().ToUpper() == "SageReportSync".ToUpper())
            {
                try
                {
                    // The catch covers both building the form and its whole message loop.
                    Application.Run(new frmMain("SageReportSync"));
                }
                catch
                {
                    Application.Exit();
                }
            }
            else if (arguments.Length > 1 && arguments[1].Trim().ToUpper() == "QuickSMSSync".ToUpper())
            {
                try
                {
                    Application.Run(new frmMain("QuickSMSSync"));
                }
                catch
                {
                    Application.Exit();
                }
            }
            else if (arguments.Length > 1 && arguments[1].Trim().ToUpper() == "FortuneGT".ToUpper())
            {
                try
                {
                    Application.Run(new frmMain("FortuneGT"));
                }
                catch
                {
                    Application.Exit();
                }
            }
            else if (arguments.Length > 1 && arguments[1].Trim().ToUpper() == "FortuneMFS".ToUpper())
            {
                try
                {
                    Application.Run(new frmMain("FortuneMFS"));
                }
                catch
                {
                    Application.Exit();
                }
            }
            else if (arguments.Length > 1 && arguments[1].Trim().ToUpper() == "FortuneFoodApp".ToUpper())
            {
                try
                {
                    Application.Run(new frmMain("FortuneFoodApp"));
                }
                catch
                {
                    Application.Exit();
                }
            }
            else if (arguments.Length > 1 && arguments[1].Trim().ToUpper() == "Zenritix".ToUpper())
            {
                try
                {
                    Application.Run(new frmMain("Zenritix"));
                }
                catch
                {
                    Application.Exit();
                }
            }
            else if (arguments.Length > 1 && arguments[1].Trim().ToUpper() == "CalreZaDealer_MSRP".ToUpper())
            {
                try
                {
                    // DBHelper receives its settings from DatabaseHelper, so these two assignments
                    // must come before the copies below. Every query in this branch runs through
                    // DBHelper.
                    DatabaseHelper.QuickSMSConnectionString = Properties.Settings.Default.MSRPConnectionString;
                    DatabaseHelper.QuickSMSDatabaseProvider = "System.Data.SqlClient";

                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ConnectionString = DatabaseHelper.QuickSMSConnectionString;
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ProviderName = DatabaseHelper.QuickSMSDatabaseProvider;


                    // The staging table is emptied first so that it holds only the files found in
                    // this run.
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery("truncate table fw_msrp_Dir");
                    String sFolderPath = "C:\\HostingSpaces\\admin1\\revrvdealers.example\\wwwroot\\msrp\\msrpPDF" ;
                    // Subfolders are searched as well. For example, "12345.pdf" becomes the
                    // msrpUIN "12345".
                    string[] sFilePath = System.IO.Directory.GetFiles(sFolderPath, "*.pdf", System.IO.SearchOption.AllDirectories);

                    foreach (string sItem in sFilePath)
                    {
                        System.IO.FileInfo oItem = new System.IO.FileInfo(sItem);
                        string sPDFNumber = oItem.Name.Replace(".pdf", string.Empty);
                        // This is the file size in bytes, for example 20480 for a 20 KB file. It
                        // is placed into the SQL as a bare number.
                        double iPDFSize = oItem.Length;
                        DateTime dDateAdded = oItem.CreationTime;

                        // Quotes in the name are doubled so a file like O'Brien.pdf stays inside
                        // the SQL literal. The date is written as month/day/year with a 24-hour
                        // clock in any culture, so 3 Feb 2021 14:05 becomes "02/03/2021 14:05:00".
                        QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery("Insert Into fw_msrp_Dir (msrpUIN, pdfSize, dateAdded) Values ('" + sPDFNumber.Replace("'", "''") + "', " + iPDFSize + ", '" + dDateAdded.ToString("MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "')");
                    }

                    // This is a left join that keeps staged rows with no match in fw_msrp, where
                    // msrpID is null. Re-running the mode therefore inserts only new files, and
                    // existing fw_msrp rows are neither changed nor removed.
                    string sSQLInsert = @"Insert Into fw_msrp (msrpUIN, pdfSize, dateAdded)
                                    Select fw_msrp_Dir.msrpUIN, fw_msrp_Dir.pdfSize, fw_msrp_Dir.dateAdded 
                                    From fw_msrp_Dir Left Outer Join fw_msrp On fw_msrp_Dir.msrpUIN = fw_msrp.msrpUIN Where fw_msrp.msrpID Is null";

                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery(sSQLInsert);

                }
                catch
                {
                    // No window runs in this branch, so a missing folder or a database error
                    // simply ends the process here.
                    Application.Exit();
                }
            }
            else
            {
                // This call has no try/catch, so an exception from the MDI window is not caught
                // here.
                Application.Run(new frmMDI());
            }


        }
    }
}
