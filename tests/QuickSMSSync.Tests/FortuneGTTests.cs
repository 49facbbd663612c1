/*
 * Each test prepares the FortuneGT job's inputs, runs the job, and checks the mails it sent and
 * the status it left on each request. Queue reloads the fortunegt.sql fixture into the
 * retailauditdb database on MariaDB and adds the test's rows to tblemail. It then rewrites the
 * program's database configuration, empties the mail folder and runs the job until it exits.
 * Because the job has ended by the time Queue returns, each test reads the mails and the tblemail
 * statuses straight afterwards.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace QuickSMSSync.Tests
{
    /// <summary>The FortuneGT job: retail-audit status reports from MariaDB's tblemail queue.</summary>
    public class FortuneGTTests
    {
        static void Queue(string sRequests)
        {
            // The INSERT is appended directly to the fixture text and sent as one mysql script, so
            // the fixture's last statement must end with a semicolon.
            Helpers.MySql("retailauditdb", File.ReadAllText(Path.Combine(Helpers.Repo, "tests/data/fortunegt.sql")) +
                "INSERT INTO tblemail (posttitle, city, product, merchandiser, description, from_date, to_date, group_id, status) VALUES " + sRequests);
            // No T-SQL files are passed here, so this only points DBConfig.QuickSMS at the
            // quicksms_gt catalogue.
            Helpers.UseQuickSMSDatabase("quicksms_gt");
            Helpers.ClearMails();
            Helpers.RunJob("FortuneGT", Helpers.NewFolder("fortunegt"));
        }

        [Fact]
        public void MailsTheReportOfEachQueuedRequestAndMarksItSent()
        {
            // Both requests are in group 1, but only Pune has posts in the fixture, so exactly one
            // mail is expected.
            Queue("('Total Posts', 'Pune', '', '', 'Weekly status', '2026-03-01', '2026-03-31', 1, '0'), " +
                  "('Total Posts', 'Nagpur', '', '', 'Weekly status', '2026-03-01', '2026-03-31', 1, '0')");

            Helpers.Mail mail = Helpers.Mails().Single();
            Assert.StartsWith("Retail Audit - Status Report - Total Posts - ", mail.Subject);
            Assert.Equal("head@client.example, area@client.example", mail.To);
            Assert.Equal("audit@client.example", mail.Cc);
            Assert.StartsWith("Weekly status", mail.Body);
            Assert.Contains("<td>1</td><td>Pune</td><td>Fresh Mart</td><td>FM-01</td><td>Asha Merch</td><td>Any Other</td><td>02-03-2026 10:15</td>", mail.Body);
            Assert.Contains("<td>2</td><td>Pune</td><td>City Stores</td><td>CS-02</td>", mail.Body);
            Assert.DoesNotContain("Post Description", mail.Body);
            // The second request found no posts: no mail, and it is marked done all the same.
            Assert.Equal("1\tPune\n1\tNagpur\n", Helpers.MySql("retailauditdb", "SELECT status, city FROM tblemail ORDER BY id"));
        }

        [Fact]
        public void IssueTitlesPickTheirPostsAndAFailedSendStaysQueued()
        {
            // The third request is in group 2, whose address makes the send fail.
            Queue("('Total Issue', 'Pune', '', '', 'Issues', '2026-03-01', '2026-03-31', 1, '0'), " +
                  "('Any Other', 'Pune', '', '7', 'Other', '2026-03-01', '2026-03-31', 1, '0'), " +
                  "('Routine Visit', 'Pune', '', '', 'Visits', '2026-03-01', '2026-03-31', 2, '0')");

            var mails = Helpers.Mails();
            Assert.Equal(2, mails.Count);
            string sIssues = mails.Single(m => m.Subject.Contains(" - Total Issue - ")).Body;
            Assert.Contains("Fresh Mart", sIssues);
            Assert.DoesNotContain("City Stores", sIssues);
            string sOther = mails.Single(m => m.Subject.Contains(" - Any Other - ")).Body;
            Assert.Contains("<td><B>Post Description</B></td>", sOther);
            Assert.Contains("<td>Shelf <b>blocked</b></td>", sOther);
            Assert.DoesNotContain("City Stores", sOther);
            // Group 2's address is not one: the send fails and the request stays at '0'.
            Assert.Equal("1\n1\n0\n", Helpers.MySql("retailauditdb", "SELECT status FROM tblemail ORDER BY id"));
        }
    }
}
