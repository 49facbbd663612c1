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
            Prepare("(1, '01-Mar-2026', '02-Mar-2026', 1, '', 'Pune', '', '', '', '', '0', 'As a file', 1)");
            Helpers.TSql(Database, "Update tblAgency Set AgencyEmailId = 'not an address' Where AgencyId = 1");

            Helpers.RunJob(sJob, Helpers.NewFolder(sJob));

            Helpers.Mail mail = Helpers.Mails().Single();
            Assert.StartsWith(sSubject + " - Status Report - In-Time Selfie - ", mail.Subject);
            Assert.Contains("As a file", mail.Body);
            Assert.DoesNotContain("Oil 1L", mail.Body);
            Assert.EndsWith(".html", mail.Attachments.Single());
            Assert.Equal("1", Column("Select Status From EmailStatus"));
            // North's attendance mail could not go: the day stays pending and North unrecorded.
            Assert.Equal("0,0", Column("Select IsSent From tblEmail_EveryDay Order By EveryDayId"));
            Assert.Equal("2", Column("Select AgencyId From tblEmail_Sent Where EveryDayId = 1"));
        }
    }
}
