/*
 * Runs two jobs against SQL Server databases built from test scripts and checks what they leave
 * behind. SageReportSync reads a daily calendar table and mails each pending past day's report
 * once, using SMTP settings from an XML profile in the home folder. It then marks each mailed day
 * sent, and on first use it creates the calendar itself. CalreZaDealer_MSRP walks a PDF folder
 * tree and records each PDF in fw_msrp. The test points the job's config at the test database for
 * the run, then restores the config, and runs the job twice to show that no row is added twice.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace QuickSMSSync.Tests
{
    /// <summary>The SageReportSync and CalreZaDealer_MSRP jobs, on the SQL Server stand-in.</summary>
    public class SageAndMSRPTests
    {
        [Fact]
        public void SageReportSyncMailsTheReportOfEachPendingDayOnce()
        {
            // The table is created before the job runs, so the job uses these four rows instead of
            // seeding its own calendar.
            Helpers.UseQuickSMSDatabase("quicksms_sage", "tests/data/sage.sql");
            // The job's calendar, made before the job would seed it: two pending days, one sent day
            // and one future day.
            Helpers.TSql("quicksms_sage", @"Create Table tblEmail_EveryDay (EveryDayId bigint IDENTITY(1,1) NOT NULL, ForDate datetime NULL, IsSent int NULL)
Insert Into tblEmail_EveryDay (ForDate, IsSent) Values ('01-Mar-2026 21:00', 1), ('02-Mar-2026 21:00', 0), ('03-Mar-2026 21:00', 0), ('31-Dec-2030 21:00', 0)");
            string sHome = Helpers.NewFolder("sage-home");
            // The profile gives the SMTP login, port, server and receiver. The password is
            // encrypted with Helpers.Encrypt, the form the job decrypts.
            File.WriteAllText(Path.Combine(sHome, "SignCabProfilesettings.xml"),
                "<Settings><Profile><Id>reports@sage.example</Id><pass>" + Helpers.Encrypt("secret") + "</pass><port>25</port>" +
                "<server>127.0.0.1</server><receiver>owner@elvino.example</receiver><ssl>false</ssl></Profile></Settings>");
            Helpers.ClearMails();

            Helpers.RunJob("SageReportSync", sHome, sHome);

            var mails = Helpers.Mails();
            // Only the two pending past days are mailed; subjects are sorted because send order is
            // not part of the check.
            Assert.Equal(new[] { "Daily Report - 02-Mar-2026", "Daily Report - 03-Mar-2026" }, mails.Select(m => m.Subject).OrderBy(s => s));
            Assert.All(mails, m => Assert.Equal("owner@elvino.example", m.To));
            string sReport = mails.Single(m => m.Subject.EndsWith("02-Mar-2026")).Body;
            // Decimal columns are right-aligned currency text, and the last column is totalled.
            Assert.Contains(">INV001</td><Td style=\"padding: .75pt .75pt .75pt .75pt\">Red Wine</td>", sReport);
            Assert.Contains("text-align: right;\">1,000.00</td><Td style=\"padding: .75pt .75pt .75pt .75pt; text-align: right;\">27.95</td>", sReport);
            // The bold figure is the total of the report's last column.
            Assert.Contains("<B>1,150.00</B>", sReport);
            // In the invoice totals, INV001's 1,200.00 against 1,210.00 tendered is marked; INV002 is not.
            Assert.Contains("background-color: yellow;\">1,210.00</td>", sReport);
            Assert.Contains("text-align: right;\">-50.00</td><Td style=\"padding: .75pt .75pt .75pt .75pt; text-align: right;\">-50.00</td>", sReport);
            // The future day keeps IsSent 0 and the two mailed days become 1.
            Assert.Equal("1,1,1,0", string.Join(",", Helpers.TSql("quicksms_sage", "Select IsSent From tblEmail_EveryDay Order By EveryDayId").Rows.Cast<DataRow>().Select(r => r[0])));
            Assert.Equal("uspSage_ReportGet", Helpers.TSql("quicksms_sage", "Select Name From sys.procedures").Rows[0][0]);

            Helpers.ClearMails();
            // A second run finds no pending past day, so no mail goes out.
            Helpers.RunJob("SageReportSync", sHome, sHome);
            Assert.Empty(Helpers.Mails());
        }

        [Fact]
        public void SageReportSyncSeedsItsCalendarAndKeepsDaysPendingWithoutMailSettings()
        {
            Helpers.UseQuickSMSDatabase("quicksms_sage", "tests/data/sage.sql");
            string sHome = Helpers.NewFolder("sage-no-settings");
            Helpers.ClearMails();

            // With no calendar table and no settings file, the job creates and fills the calendar
            // but can mail nothing.
            Helpers.RunJob("SageReportSync", sHome, sHome);

            DataRow drCalendar = Helpers.TSql("quicksms_sage", "Select Count(*), Convert(Varchar(20), Min(ForDate), 120), Convert(Varchar(20), Max(ForDate), 120), Sum(IsSent) From tblEmail_EveryDay").Rows[0];
            // Every seeded day stays unsent (Sum is 0), so days remain pending until mail settings
            // exist.
            Assert.Equal(new object[] { 3873L, "2020-05-24 21:00:00", "2030-12-30 21:00:00", 0m }, drCalendar.ItemArray);
            Assert.Empty(Helpers.Mails());
        }

        [Fact]
        public void CalreZaDealerMSRPAddsEachNewPdfOnce()
        {
            Helpers.UseQuickSMSDatabase("quicksms_msrp", "tests/data/msrp.sql");
            string sWork = Helpers.NewFolder("msrp");
            // On Windows Path.Combine returns this rooted path as given; elsewhere it becomes a
            // single folder name nested under sWork.
            string sPDFs = Path.Combine(sWork, "C:\\HostingSpaces\\admin1\\revrvdealers.example\\wwwroot\\msrp\\msrpPDF");
            Directory.CreateDirectory(Path.Combine(sPDFs, "2021"));
            File.WriteAllText(Path.Combine(sPDFs, "A100.pdf"), "%PDF a");
            File.WriteAllText(Path.Combine(sPDFs, "O'Brien.pdf"), "%PDF obrien");
            File.WriteAllText(Path.Combine(sPDFs, "2021", "B200.pdf"), "%PDF b200 in a subfolder");
            // The text file must be skipped, and the subfolder file must be found, so the walk
            // covers subfolders.
            File.WriteAllText(Path.Combine(sPDFs, "notes.txt"), "not a PDF");

            string sConfig = Path.Combine(Helpers.Base, "QuickSMSSync.exe.config");
            string sDefault = File.ReadAllText(sConfig);
            // The job's config is pointed at the local test database, and the finally block
            // restores the original text so later runs see the default config.
            File.WriteAllText(sConfig, sDefault.Replace("Data Source=203.0.113.10,1533;Initial Catalog=REV;", "Data Source=127.0.0.1," + Helpers.SqlServerPort + ";Initial Catalog=quicksms_msrp;"));
            try
            {
                Helpers.RunJob("CalreZaDealer_MSRP", sWork);
                // A second run over the same files must add no duplicates.
                Helpers.RunJob("CalreZaDealer_MSRP", sWork);
            }
            finally
            {
                File.WriteAllText(sConfig, sDefault);
            }

            DataTable dtMSRP = Helpers.TSql("quicksms_msrp", "Select msrpUIN, pdfSize, Convert(Varchar(20), dateAdded, 120) As dateAdded From fw_msrp Order By msrpUIN");
            // Each PDF name without its extension becomes msrpUIN, including the subfolder file
            // and the name with an apostrophe.
            Assert.Equal(new[] { "A100", "B200", "O'Brien" }, dtMSRP.Rows.Cast<DataRow>().Select(r => (string)r["msrpUIN"]));
            Assert.Equal(11.0, dtMSRP.Rows[0]["pdfSize"]);
            Assert.Equal(24.0, dtMSRP.Rows[1]["pdfSize"]);
            // dateAdded holds the file's creation time to the second.
            Assert.Equal(new FileInfo(Path.Combine(sPDFs, "O'Brien.pdf")).CreationTime.ToString("yyyy-MM-dd HH:mm:ss"), dtMSRP.Rows[2]["dateAdded"]);
            Assert.Equal(3, Helpers.TSql("quicksms_msrp", "Select * From fw_msrp_Dir").Rows.Count);
        }
    }
}
