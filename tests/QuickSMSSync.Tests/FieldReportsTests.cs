using System.IO;
using System.Linq;
using Xunit;

namespace QuickSMSSync.Tests
{
    /// <summary>The FortuneMFS and FortuneFoodApp jobs, on the SQL Server stand-in.</summary>
    public class FieldReportsTests
    {
        const string Database = "quicksms_fieldreports";

        static void Prepare(string sStatusRequests)
        {
            Helpers.UseQuickSMSDatabase(Database, "tests/data/fieldreports.sql");
            Helpers.TSql(Database, "Insert Into EmailStatus (EmailDataId, From_Date, To_Date, PostType, State, City, AgencyId, SupervisorId, PromoterId, ProductId, Status, Description, AttchType) Values " + sStatusRequests);
            Helpers.ClearMails();
        }

        static string Column(string sQry)
        {
            return Helpers.TSqlColumn(Database, sQry);
        }

        [Theory]
        [InlineData("FortuneMFS", "Field Reports - MFS")]
        [InlineData("FortuneFoodApp", "Contoso Merch - Food App")]
        public void MailsAttendanceAndStatusReportsAndDumpsPhotosOnce(string sJob, string sSubject)
        {
            Prepare("(1, '01-Mar-2026', '02-Mar-2026', 1, '', 'Pune', '', '', '', '', '0', 'Selfie check', 0)");
            string sWork = Helpers.NewFolder(sJob);
            // A longer file of the same name from an earlier dump is replaced, not overwritten in part.
            File.WriteAllText(Path.Combine(sWork, "C:\\\\HostingSpaces\\\\fortune\\\\" + (sJob == "FortuneMFS" ? "mfs" : "foodapp") +
                ".ixvotix.example\\\\wwwroot\\\\WebService\\\\PostPics\\\\501.png"), "an older, longer photo");

            Helpers.RunJob(sJob, sWork);

            var mails = Helpers.Mails();
            Assert.Equal(2, mails.Count);
            Helpers.Mail mailAttendance = mails.Single(m => m.Subject == sSubject + " - Attendance Report - North Agency - 02-Mar-2026");
            Assert.Equal("north@agency.example", mailAttendance.To);
            Assert.Contains("<TR style='background: lightyellow;'><td>1</td><td>North Agency</td><td>Sunil</td><td>Pune</td><td>Priya &amp; Co</td>", mailAttendance.Body);
            Helpers.Mail mailStatus = mails.Single(m => m.Subject.StartsWith(sSubject + " - Status Report - In-Time Selfie - "));
            Assert.Equal("sales@client.example, zonal@client.example", mailStatus.To);
            Assert.Contains("Selfie check", mailStatus.Body);
            Assert.Contains("<td>Oil 1L</td><td>12</td><td>140</td>", mailStatus.Body);
            Assert.Empty(mailStatus.Attachments);

            // South had no posts: recorded as done without a mail.
            Assert.Equal("1,0", Column("Select IsSent From tblEmail_EveryDay Order By EveryDayId"));
            Assert.Equal("1,2", Column("Select AgencyId From tblEmail_Sent Where EveryDayId = 1 Order By AgencyId"));
            Assert.Equal("1", Column("Select Status From EmailStatus"));
            string sPhoto = Directory.GetFiles(sWork, "*PostPics*501.png").Single();
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, File.ReadAllBytes(sPhoto));
            Assert.Equal("0", Column("Select Count(*) From tblPostImage"));

            Helpers.ClearMails();
            Helpers.RunJob(sJob, sWork);
            Assert.Empty(Helpers.Mails());
        }

        [Theory]
        [InlineData("FortuneMFS", "Field Reports - MFS")]
        [InlineData("FortuneFoodApp", "Contoso Merch - Food App")]
        public void FailedSendsStayPendingAndAttchTypeOneAttachesTheReport(string sJob, string sSubject)
        {
            // Also a total-post report with a summary whose main mail fails (group 2), and a Khichdi
            // agency-wise report with AttchType 1.
            Prepare("(1, '01-Mar-2026', '02-Mar-2026', 1, '', 'Pune', '', '', '', '', '0', 'As a file', 1)");
            Helpers.TSql(Database, @"Insert Into EmailStatus (EmailDataId, From_Date, To_Date, PostType, Status, Description, AttchType, IsSummary, Level)
Values (2, '01-Mar-2026', '02-Mar-2026', 0, '0', 'Totals', 0, 1, 0), (1, '01-Mar-2026', '02-Mar-2026', Null, '0', 'Sampling', 1, 0, 1)");
            // North's mails fail; South, absent that day, is mailed after North, also for the Khichdi day (id 3).
            Helpers.TSql(Database, @"Update tblAgency Set AgencyEmailId = 'not an address' Where AgencyId = 1
Insert Into tblAttendance Values (1, '02-Mar-2026', 'North Agency', 'Sunil', 'Pune', 'Asha', 'Fresh Mart', 'FM-01', 'MG Road', '', '', '', '', '0', '0', 0, '', '', ''),
	(2, '02-Mar-2026', 'South Agency', 'Ravi', 'Pune', 'Meena', 'City Stores', 'CS-02', 'FC Road', '', '', '', '', '0', '0', 0, '', '', '')
Insert Into tblEmail_EveryDay_Khichdi (ForDate, IsSent, IsAbsentSent) Values ('31-Dec-2030 21:00', 0, 0), ('31-Dec-2030 21:00', 0, 0), ('02-Mar-2026 21:00', 0, 0)");

            Helpers.RunJob(sJob, Helpers.NewFolder(sJob));

            var mails = Helpers.Mails();
            Helpers.Mail mail = mails.Single(m => m.Subject.StartsWith(sSubject + " - Status Report - "));
            Assert.StartsWith(sSubject + " - Status Report - In-Time Selfie - ", mail.Subject);
            Assert.Contains("As a file", mail.Body);
            Assert.DoesNotContain("Oil 1L", mail.Body);
            Assert.EndsWith(".html", mail.Attachments.Single());
            // The main mail of the total-post report failed: it stays queued, summary or not.
            Assert.Equal("1,0,1", Column("Select Status From EmailStatus Order By EmailStatusId"));
            // The agency-wise report builds no attachment, so it goes in the body.
            Helpers.Mail mailSampling = mails.Single(m => m.Subject.Contains(" - Khichdi Sampling - Agency Wise - "));
            Assert.Contains("South Agency", mailSampling.Body);
            Assert.Empty(mailSampling.Attachments);
            // North's attendance and absent mails could not go: the day stays pending and North
            // unrecorded, though South's went later in the same pass; so too on the Khichdi day.
            Assert.Equal(4, mails.Count(m => m.To == "south@agency.example"));
            Assert.Equal("0,0", Column("Select IsSent From tblEmail_EveryDay Order By EveryDayId"));
            Assert.Equal("0,0", Column("Select IsAbsentSent From tblEmail_EveryDay Order By EveryDayId"));
            Assert.Equal("2", Column("Select AgencyId From tblEmail_Sent Where EveryDayId = 1"));
            Assert.Equal("2", Column("Select AgencyId From tblEmail_Absent Where EveryDayId = 1"));
            Assert.Equal("0", Column("Select IsSent From tblEmail_EveryDay_Khichdi Where EveryDayId = 3"));
            Assert.Equal("0", Column("Select IsAbsentSent From tblEmail_EveryDay_Khichdi Where EveryDayId = 3"));
        }
    }
}
