/*
 * Runs the QuickSMSSync and Zenritix jobs against a SQL Server database, a MySQL order database, a
 * gateway configured with accounts and balances, and a mail catcher. Each test first calls
 * Prepare, which rebuilds all of these. It then runs a job while the test body waits on database
 * columns, and finally compares the messages, mails and stored rows the job left behind.
 * QuickSMSSync also updates the accounts' credit, sends mail, and on its timer tick turns MySQL
 * order statuses into SMS. Zenritix only sends SMS that are due.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace QuickSMSSync.Tests
{
    /// <summary>The QuickSMSSync and Zenritix jobs: the QuickSMS scheduler, the SMS gateway stand-in.</summary>
    public class SMSTests
    {
        /// <summary>
        /// Name of the SQL Server database shared by every test in this class; Prepare rebuilds it
        /// each time.
        /// </summary>
        const string Database = "quicksms_sms";

        static void Prepare()
        {
            Helpers.UseQuickSMSDatabase(Database, "src/Database/QuickSMS.sql", "tests/data/quicksms.sql");
            // Two accounts start with TotalSMS 0 and 3, so tests can tell a credit read from the
            // gateway apart from one left untouched. Their passwords are stored encrypted, as the
            // jobs read them.
            Helpers.TSql(Database, "Insert Into SMSSettings (UserName, UserPassword, TotalSMS) Values ('shop', '" + Helpers.Encrypt("pw1") + "', 0), ('branch', '" + Helpers.Encrypt("pw2") + "', 3)");
            Helpers.MySql("dorlenixdb", File.ReadAllText(Path.Combine(Helpers.Repo, "tests/data/dorlenix.sql")));
            // Mails are cleared so that each test counts only the mail its own job sends.
            Helpers.ClearMails();
        }

        /// <summary>
        /// Returns a query's column as one comma-joined string, e.g. "50.00,7.00" for two rows.
        /// </summary>
        static string Column(string sQry)
        {
            return Helpers.TSqlColumn(Database, sQry);
        }

        [Fact]
        public void QuickSMSSyncUpdatesCreditSendsDueSMSAndMailsThenQueuesOrderStatusOnTheTick()
        {
            Prepare();
            Helpers.SetGatewayAccounts(new object[] { "shop", "pw1", 50 }, new object[] { "branch", "pw2", 7 });

            Helpers.RunOpenJob("QuickSMSSync", Helpers.NewFolder("quicksmssync"), () =>
            {
                // The EmailScheduler row is handled late in a pass, so its IsSent turning 1 marks
                // the end of the first pass.
                Assert.True(Helpers.WaitFor(() => Column("Select IsSent From EmailScheduler") == "1", 60), "the first pass did not end");
                // TotalSMS takes the balances the gateway reports, 50 and 7, for the two accounts
                // in ID order.
                Assert.Equal("50.00,7.00", Column("Select TotalSMS From SMSSettings Order By ID"));
                Assert.Equal(new[] { "9800000001: Sale today & tomorrow", "9800000002: Sale today & tomorrow", "9800000003: Your order is ready" }, Helpers.GatewaySent());
                // The third schedule date is not yet due, so it stays unsent while the first two
                // are marked sent.
                Assert.Equal("1,1,0", Column("Select IsSent From SMSScheduler_ScheduleDate Order By SMSScheduler_ScheduleDateId"));
                Helpers.Mail mail = Helpers.Mails().Single();
                Assert.Equal("Monthly statement", mail.Subject);
                Assert.Equal("shop@client.example", mail.To);
                Assert.Equal("boss@client.example", mail.Cc);
                Assert.Equal("<p>Your statement</p>", mail.Body);

                // The tick, a minute on: the order status is queued as two SMS and sent.
                Assert.True(Helpers.WaitFor(() => Helpers.GatewaySent().Count == 5, 100), "the tick sent nothing");
                Assert.True(Helpers.WaitFor(() => Column("Select IsSent From SMSScheduler_ScheduleDate Order By SMSScheduler_ScheduleDateId") == "1,1,0,1,1", 10));
            });
            string sStatus = "Dear Customer, found your CG No. : CG-5001 details here.\r\nStatus : Dispatched \t\r\nLocation : Pune Hub\r\nThanks for business with us.\r\nDorleNix";
            // Both new messages carry the same status text, built from the order's fields and
            // lines joined by CR LF, and come after the first pass's three.
            Assert.Equal(new[] { "9811111111: " + sStatus, "9822222222: " + sStatus }, Helpers.GatewaySent().Skip(3));
            Assert.Equal("1\n1\n", Helpers.MySql("dorlenixdb", "SELECT IsSent FROM wp_ewd_otp_order_statuses ORDER BY Order_Status_ID"));
            // SMS queued from order statuses are stored under company 10.
            Assert.Equal("10,10", Column("Select S.CompanyId From SMSScheduler S Inner Join SMSScheduler_ClientMobile CM On S.SMSSchedulerId = CM.SMSSchedulerId Where CM.ClientMobileNo Like '98%1111%' Or CM.ClientMobileNo Like '98%2222%'"));
            Assert.Equal("47.00,7.00", Column("Select TotalSMS From SMSSettings Order By ID"));
            // Still a single mail after the tick, so the email is not sent again.
            Assert.Single(Helpers.Mails());
        }

        [Fact]
        public void OrderStatusStaysUnsentWhenItsSMSCannotBeSaved()
        {
            Prepare();
            Helpers.SetGatewayAccounts(new object[] { "shop", "pw1", 50 });

            Helpers.RunOpenJob("QuickSMSSync", Helpers.NewFolder("unsaved"), () =>
            {
                Assert.True(Helpers.WaitFor(() => Column("Select IsSent From EmailScheduler") == "1", 60), "the first pass did not end");
                // Without its numbers table the scheduler takes the tick's SMS but not their numbers.
                Helpers.TSql(Database, "Drop Table SMSScheduler_ClientMobile");
                // Five rows means the tick's SMS were saved, so the save failure lies in the
                // numbers table.
                Assert.True(Helpers.WaitFor(() => Column("Select Count(*) From SMSScheduler") == "5", 100), "the tick saved nothing");
                // The pause gives the job time to finish handling the failure before it is stopped
                // and MySQL is read.
                System.Threading.Thread.Sleep(3000);
            });
            // Only the first order status is left at 0, so a status whose SMS could not be fully
            // saved is not marked sent.
            Assert.Equal("0\n1\n", Helpers.MySql("dorlenixdb", "SELECT IsSent FROM wp_ewd_otp_order_statuses ORDER BY Order_Status_ID"));
        }

        [Fact]
        public void ZenritixSendsDueSMSOnly()
        {
            Prepare();
            Helpers.SetGatewayAccounts(new object[] { "shop", "pw1", 50 });

            Helpers.RunOpenJob("Zenritix", Helpers.NewFolder("zenritix"), () =>
            {
                Assert.True(Helpers.WaitFor(() => Column("Select IsSent From SMSScheduler_ScheduleDate Order By SMSScheduler_ScheduleDateId") == "1,1,0", 60));
            });
            Assert.Equal(3, Helpers.GatewaySent().Count);
            // TotalSMS keeps the values Prepare set (0 and 3), so Zenritix does not read credit.
            Assert.Equal("0.00,3.00", Column("Select TotalSMS From SMSSettings Order By ID"));
            // Zenritix leaves EmailScheduler unsent and mails nothing.
            Assert.Equal("0", Column("Select IsSent From EmailScheduler"));
            Assert.Empty(Helpers.Mails());
        }

        [Fact]
        public void RefusedAccountKeepsCreditAndSMSQueuedUntilTheNextPass()
        {
            Prepare();
            // The gateway refuses the first account's password; the second account's balance (0) is still read.
            Helpers.SetGatewayAccounts(new object[] { "shop", "changed", 50 }, new object[] { "branch", "pw2", 0 });

            Helpers.RunOpenJob("QuickSMSSync", Helpers.NewFolder("refused"), () =>
            {
                Assert.True(Helpers.WaitFor(() => Column("Select IsSent From EmailScheduler") == "1", 60), "the first pass did not end");
            });
            // The refused account keeps its stored 0.00, while the second account takes the
            // gateway's 0 balance.
            Assert.Equal("0.00,0.00", Column("Select TotalSMS From SMSSettings Order By ID"));
            // With no usable credit, nothing is sent and every schedule date stays pending.
            Assert.Empty(Helpers.GatewaySent());
            Assert.Equal("0,0,0", Column("Select IsSent From SMSScheduler_ScheduleDate Order By SMSScheduler_ScheduleDateId"));

            // Once the password matches again, a Zenritix run sends the same two due SMS, showing
            // they stayed queued.
            Helpers.SetGatewayAccounts(new object[] { "shop", "pw1", 50 });
            Helpers.RunOpenJob("Zenritix", Helpers.NewFolder("retried"), () =>
            {
                Assert.True(Helpers.WaitFor(() => Column("Select IsSent From SMSScheduler_ScheduleDate Order By SMSScheduler_ScheduleDateId") == "1,1,0", 60));
            });
        }
    }
}
