/*
 * Runs one job per start, chosen by the text passed to the constructor. It first loads the
 * database connection from the DBConfig.QuickSMS file through DatabaseSecurity, and the SMTP
 * settings from application settings. Then it either sends due SMS and e-mail at once and again on
 * each timer tick, or runs a one-shot e-mail sync and closes the form. SMS go out as HTTP requests
 * to a URL template stored in SMSAPI. E-mails go through SendMail, which builds a fresh message in
 * the shared Message property for each send. Nothing runs unless a connection string is found and
 * IsConnectionExists accepts it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Windows.Forms;
using ApplicationHelper;
using QuickSMS.BusinessAccess;
using BeanHelper = QuickSMS.BusinessAccess.BeanHelper;
using System.Net.Mail;
using Microsoft.Win32.TaskScheduler;

namespace QuickSMSSync
{
    public partial class frmMain : Form
    {
        /// <summary>
        /// Backing field for Message; null means the next read of Message creates a new
        /// MailMessage.
        /// </summary>
        MailMessage _Message;
        /// <summary>
        /// Never returns null: a null backing field is replaced by a new MailMessage on read, so
        /// setting Message to null is how SendMail starts each mail from an empty message.
        /// </summary>
        public MailMessage Message
        {
            get
            {
                if (_Message == null)
                    return _Message = new MailMessage();
                else
                    return _Message;
            }
            set
            {
                _Message = value;
            }
        }
        /// <summary>
        /// Replaced by a new client on every SendMail call, so each send uses the server, port, SSL
        /// flag and credentials passed to that call.
        /// </summary>
        SmtpClient SmtpServer;
        System.Windows.Forms.TextBox textBox1;
        /// <summary>
        /// Enabled only by the QuickSMSSync and Zenritix modes; every other mode closes the form
        /// before Load returns, so no tick ever fires for them.
        /// </summary>
        System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Filled once in frmMain_Load and passed unchanged to every SendMail call that SendEmail
        /// makes.
        /// </summary>
        string sSMTPServer_IxvoTix = string.Empty; string sSMTPUserName_IxvoTix = string.Empty; string sSMTPPassword_IxvoTix = string.Empty; int iSMTPPort_IxvoTix = 0; bool blnEnableSSL_IxvoTix = false;

        /// <summary>
        /// Selects the job in frmMain_Load and timer1_Tick; a value matching none of the five names
        /// runs nothing and leaves the form open.
        /// </summary>
        string sParameter = string.Empty;
        System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The argument is stored after InitializeComponent and is read only when the form loads,
        /// so the mode must be known at construction.
        /// </summary>
        public frmMain(string _sParameter)
        {
            InitializeComponent();
            this.sParameter = _sParameter;
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // Cleared first so that, when the config file is missing, the check below sees an
            // empty string and skips every job.
            ApplicationHelper.DatabaseHelper.QuickSMSConnectionString = string.Empty;
            QuickSMSDatabaseConfiguration.Configurations.DatabaseSecurity DSecurity = null;
            string sDirPath = Application.StartupPath + System.IO.Path.DirectorySeparatorChar + "DBConfig.QuickSMS";
            if (System.IO.File.Exists(sDirPath))
            {
                DSecurity = new QuickSMSDatabaseConfiguration.Configurations.DatabaseSecurity();
                DSecurity.DecryptFiletoString();
                // The same connection string and provider go to both
                // ApplicationHelper.DatabaseHelper and BeanHelper.DBHelper, so the SMS and e-mail
                // updates, which read BeanHelper.DBHelper.ConnectionString back, hit the database
                // that was checked here.
                ApplicationHelper.DatabaseHelper.QuickSMSConnectionString = DSecurity.Conn_Lcl;
                ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider = DSecurity.ProviderName;
                QuickSMS.BusinessAccess.BeanHelper.DBHelper.ConnectionString = ApplicationHelper.DatabaseHelper.QuickSMSConnectionString;
                QuickSMS.BusinessAccess.BeanHelper.DBHelper.ProviderName = ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider;
            }

            // These SMTP settings are read from the application settings (QuickSMSSync.exe.config)
            // on every load, before any mode runs: by default port 25 with SSL turned off.
            sSMTPServer_IxvoTix = Properties.Settings.Default.SMTPServer; sSMTPUserName_IxvoTix = Properties.Settings.Default.SMTPUserName; sSMTPPassword_IxvoTix = Properties.Settings.Default.SMTPPassword; iSMTPPort_IxvoTix = Properties.Settings.Default.SMTPPort; blnEnableSSL_IxvoTix = Properties.Settings.Default.SMTPEnableSSL;

            // An empty or unreachable connection leaves the form open with the timer off and does
            // no work.
            if (!string.IsNullOrEmpty(ApplicationHelper.DatabaseHelper.QuickSMSConnectionString) && ApplicationHelper.DatabaseHelper.IsConnectionExists(ApplicationHelper.DatabaseHelper.QuickSMSConnectionString))
            {
                if (sParameter == "QuickSMSSync")
                {
                    // Load runs the first pass itself, and ticks repeat it; ticks also call
                    // SMSSync_MYSql, which this first pass does not.
                    timer1.Enabled = true;

                    UpdateSMSCredit();
                    SendSMS();
                    SendEmail();
                }
                else if (sParameter == "FortuneGT")
                {
                    EmailSync_MYSql();

                    Close();
                }
                else if (sParameter == "FortuneMFS")
                {
                    EmailSync_TalbeZo();

                    // Both sync calls run in order before Close, so the second starts only after
                    // the first returns.
                    EmailSync_TalbeZo_Khichdi();

                    Close();
                }
                else if (sParameter == "FortuneFoodApp")
                {
                    EmailSync_NordeLix();

                    EmailSync_NordeLix_Khichdi();

                    Close();
                }
                else if (sParameter == "SageReportSync")
                {
                    string sQry = string.Empty;
                    // Creates the tracking table only when absent, so repeated runs leave existing
                    // rows alone.
                    sQry = @"If Not Exists (Select 1 From sys.tables Where Name = 'tblEmail_EveryDay')
Begin
	Declare @sQry As nVarchar(Max) = 'CREATE TABLE [dbo].[tblEmail_EveryDay](
		[EveryDayId] [bigint] IDENTITY(1,1) NOT NULL,
		[ForDate] [datetime] NULL,
		[IsSent] [int] NULL
	) ON [PRIMARY]'
	Exec (@sQry)
End";
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery(sQry, ApplicationHelper.DatabaseHelper.QuickSMSConnectionString, ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider);

                    // Seeds only an empty table, with one row per day at the same time of day
                    // between the two literal bounds, each with IsSent 0; a table that already
                    // holds rows is never topped up.
                    sQry = @"If Exists (Select 1 From sys.tables Where Name = 'tblEmail_EveryDay')
Begin
	If Not Exists (Select 1 From tblEmail_EveryDay)
	Begin
		Declare @currDate As DateTime = '24-May-2020 21:00'
		While (@currDate <= '31-Dec-2030')
		Begin
			Insert Into tblEmail_EveryDay (ForDate, IsSent) 
			Values (@currDate, 0) 

			Set @currDate = DateAdd(Day, 1, @currDate)
		End
	End
End";
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery(sQry, ApplicationHelper.DatabaseHelper.QuickSMSConnectionString, ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider);


                    // Drops the stored procedure so the definition below is always created afresh
                    // on each run, replacing whatever was stored.
                    sQry = @"If Exists (Select 1 From sys.Procedures Where Name = 'uspSage_ReportGet')
Begin
	Declare @sQry As nVarchar(Max) = 'Drop Procedure [dbo].[uspSage_ReportGet]'
	Exec (@sQry)
End";
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery(sQry, ApplicationHelper.DatabaseHelper.QuickSMSConnectionString, ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider);

                    // CREATE PROCEDURE must stand alone in its batch, so it runs through Exec
                    // inside the If, with quotes in the body doubled. The procedure returns six
                    // result sets for @CurrDate, in this order: invoice lines; per-invoice totals,
                    // where ROW_NUMBER keeps the tendered amount from the first line only; tender
                    // totals per till; month-to-date totals per day and warehouse; month-to-date
                    // tender per day; and totals per warehouse and sales rep. An invoice discount
                    // is spread over its lines by their share of the invoice total: a discount of
                    // 20 on a 200 invoice gives a 50 line a discount of 5. Rows with DocType 7 are
                    // negated. @CurrMonthDate is built as month/01/year text, so it reads as the
                    // first of the month only under a month-first date format.
                    sQry = @"If Not Exists (Select 1 From sys.Procedures Where Name = 'uspSage_ReportGet')
Begin
	Declare @sQry As nVarchar(Max) = 'Create Procedure [dbo].[uspSage_ReportGet]
	@CurrDate As Date
As
Begin
Declare @CurrMonthDate As Date 
	Set @CurrMonthDate = Convert(Date, Convert(nVarchar(Max), Month(@CurrDate)) + ''/01/'' + Convert(nVarchar(Max), Year(@CurrDate)))

	Select WM.Code As WareHouse, Inv.InvNumber, Stk.Description_1 As Item, CM.Name As Customer, InvD.fQuantity As Qty, 
		Convert(Decimal(18, 2), InvD.fUnitPriceIncl) As Price, Convert(Decimal(18, 2), InvD.fUnitCost) As Cost, 
		Convert(Decimal(18, 2), InvD.fLineDiscount) As [Discount %], Convert(Decimal(18, 2), InvD.fUnitPriceIncl - InvD.fUnitCost) As [Profile Before Disc%], 
		Convert(Decimal(18, 2), ((InvD.fQuantityLineTotIncl / InvD.fQuantity) - InvD.fUnitCost)) As [Profile After Disc%], 
		Convert(Decimal(18, 2), InvD.fQuantityLineTotIncl) As [Line Tot],
		Convert(Decimal(18, 2), Case When Isnull(btbl.fQuantityLineTotIncl, 0) = 0 Then 0 Else ((Inv.InvDiscAmnt * InvD.fQuantityLineTotIncl) / btbl.fQuantityLineTotIncl) End) As [Line Discount],
		Convert(Decimal(18, 2), (InvD.fQuantityLineTotIncl - (Case When Isnull(btbl.fQuantityLineTotIncl, 0) = 0 Then 0 
						Else ((Inv.InvDiscAmnt * InvD.fQuantityLineTotIncl) / btbl.fQuantityLineTotIncl) End))) *  
		(Case When Inv.DocType = 7 Then -1 Else 1 End) As [Line Tot After Disc.]
	From InvNum Inv
		Inner Join Client CM On Inv.AccountId = CM.DCLink
		Inner Join _btblInvoiceLines InvD On Inv.AutoIndex = InvD.iInvoiceId
		Inner Join WhseMst WM On InvD.iWarehouseID = WM.WhseLink
		Inner Join StkItem Stk On InvD.iStockCodeId = Stk.StockLink
		Inner Join (Select iInvoiceId, Sum(fQuantityLineTotIncl) As fQuantityLineTotIncl From _btblInvoiceLines Group By iInvoiceId) btbl On Inv.AutoIndex = btbl.iInvoiceId
	Where Inv.DocType In (0, 4, 6, 7) And Inv.DocState = 4 And InvD.fQuantity <> 0 And Inv.InvDate = @CurrDate

	Select Qry.WareHouse, Qry.InvNumber, 
		Convert(Decimal(18, 2), Sum(Qry.[Line Tot After Disc.])) As [Line Tot], 
		Convert(Decimal(18, 2), Sum(Case When Qry.SrNo = 1 then Qry.POSAmntTendered Else 0 End)) As POSAmntTendered 
	From 
	(Select WM.Code As WareHouse, Inv.InvNumber, 
		Convert(Decimal(18, 2), (InvD.fQuantityLineTotIncl - (Case When Isnull(btbl.fQuantityLineTotIncl, 0) = 0 Then 0 
						Else ((Inv.InvDiscAmnt * InvD.fQuantityLineTotIncl) / btbl.fQuantityLineTotIncl) End))) *  
		(Case When Inv.DocType = 7 Then -1 Else 1 End) As [Line Tot After Disc.], 
		ROW_NUMBER() OVER (PARTITION BY Inv.AutoIndex ORDER BY InvD.idInvoiceLines) As SrNo, (Inv.POSAmntTendered - Inv.POSChange) * (Case When Inv.DocType = 7 Then -1 Else 1 End) As POSAmntTendered
	From InvNum Inv
		Inner Join Client CM On Inv.AccountId = CM.DCLink
		Inner Join _btblInvoiceLines InvD On Inv.AutoIndex = InvD.iInvoiceId
		Inner Join WhseMst WM On InvD.iWarehouseID = WM.WhseLink
		Inner Join StkItem Stk On InvD.iStockCodeId = Stk.StockLink
		Inner Join (Select iInvoiceId, Sum(fQuantityLineTotIncl) As fQuantityLineTotIncl From _btblInvoiceLines Group By iInvoiceId) btbl On Inv.AutoIndex = btbl.iInvoiceId
	Where Inv.DocType In (0, 4, 6, 7) And Inv.DocState = 4 And InvD.fQuantity <> 0 And Inv.InvDate = @CurrDate) Qry
	Group By Qry.WareHouse, Qry.InvNumber
	
	Select TillNo, TenderNo As Tender, Convert(Decimal(18, 2), Sum(fTxAmount)) As Amount 
	From _bvPOSXZTenderTxFull 
	Where Convert(Date, dTranDate) = @CurrDate
	Group By TillNo, TenderNo
	Order By TillNo, TenderNo

	Select Convert(Varchar, Inv.InvDate, 105) As InvDate, WM.Code As WareHouse, 
		Convert(Decimal(18, 2), Sum((InvD.fQuantityLineTotIncl - (Case When Isnull(btbl.fQuantityLineTotIncl, 0) = 0 Then 0 Else ((Inv.InvDiscAmnt * InvD.fQuantityLineTotIncl) / btbl.fQuantityLineTotIncl) End)) * 
									(Case When Inv.DocType = 7 Then -1 Else 1 End))) As [Line Tot]
	From InvNum Inv
		Inner Join Client CM On Inv.AccountId = CM.DCLink
		Inner Join _btblInvoiceLines InvD On Inv.AutoIndex = InvD.iInvoiceId
		Inner Join WhseMst WM On InvD.iWarehouseID = WM.WhseLink
		Inner Join StkItem Stk On InvD.iStockCodeId = Stk.StockLink
		Inner Join (Select iInvoiceId, Sum(fQuantityLineTotIncl) As fQuantityLineTotIncl From _btblInvoiceLines Group By iInvoiceId) btbl On Inv.AutoIndex = btbl.iInvoiceId
	Where Inv.DocType In (0, 4, 6, 7) And Inv.DocState = 4 And InvD.fQuantity <> 0 And Inv.InvDate Between @CurrMonthDate And @CurrDate
	Group By Inv.InvDate, WM.Code
	Order By Inv.InvDate

	Select Convert(Varchar, dTranDate, 105) As ForDate, TillNo, TenderNo As Tender, Convert(Decimal(18, 2), Sum(fTxAmount)) As Amount 
	From _bvPOSXZTenderTxFull 
	Where Convert(Date, dTranDate) Between @CurrMonthDate And @CurrDate
	Group By Convert(Varchar, dTranDate, 105), TillNo, TenderNo
	Order By Convert(Varchar, dTranDate, 105), TillNo, TenderNo

	Select WM.Code As WareHouse, SR.Name As [Sales Rep], 
		Convert(Decimal(18, 2), Sum(InvD.fQuantity)) As Qty, 
		Convert(Decimal(18, 2), Sum(InvD.fQuantityLineTotIncl * (Case When Inv.DocType = 7 Then -1 Else 1 End)) - Max(Inv.InvDiscAmnt)) As Amount
	From InvNum Inv
		Inner Join _btblInvoiceLines InvD On Inv.AutoIndex = InvD.iInvoiceId
		Inner Join SalesRep SR On InvD.iLineRepId = SR.idSalesRep
		Inner Join WhseMst WM On InvD.iWarehouseID = WM.WhseLink
	Where Inv.DocType In (0, 4, 6, 7) And Inv.DocState = 4 And Inv.InvDate = @CurrDate
	Group By WM.Code, SR.Name
	Order by WM.Code, SR.Name
End'
	Exec (@sQry)
End";
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery(sQry, ApplicationHelper.DatabaseHelper.QuickSMSConnectionString, ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider);

                    // Runs only after the table and procedure above exist; Close follows, so this
                    // mode is a single pass.
                    EmailSync_SageReport_Elvino();
                    Close();
                }
                else if (sParameter == "Zenritix")
                {
                    // The timer is enabled before the first pass, so later passes repeat on each
                    // tick until the form is closed.
                    timer1.Enabled = true;
                    SendSMS_Zenritix();
                }
            }
        }

        #region Timer

        /// <summary>
        /// Runs the job's pass again on each tick of timer1 (one minute apart).
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (sParameter == "QuickSMSSync")
            {
                UpdateSMSCredit();
                SMSSync_MYSql();
                SendSMS();
                SendEmail();
            }
            else if (sParameter == "Zenritix")
            {
                SendSMS_Zenritix();
            }
        }

        #endregion

        #region SMS and E-mail Scheduler

        /// <summary>
        /// Sends each due scheduled SMS (SMSScheduler_ScheduleDate at or before now, not sent, of an
        /// approved, undeleted SMSScheduler) to each of its numbers through the gateway's send URL,
        /// SMSAPI.API_Send, with {0} user name, {1} password, {2} mobile number and {3} message, on
        /// the first SMSSettings account. A date row gets IsSent = 1 once all its numbers went out.
        /// </summary>
        private void SendSMS()
        {
            // The URL template and the account come from the first row of each table; without
            // both, no SMS is sent and nothing is marked.
            DataTable dtAPI = BeanHelper.DBHelper.FillTable("Select API_Send From SMSAPI");
            DataTable dtSMSSettings = BeanHelper.DBHelper.FillTable("Select ID, UserName, UserPassword From SMSSettings Order By ID");
            if (dtAPI == null || dtAPI.Rows.Count == 0 || dtSMSSettings == null || dtSMSSettings.Rows.Count == 0)
                return;

            string sAPISend = Convert.ToString(dtAPI.Rows[0]["API_Send"]);
            string sUserName = Convert.ToString(dtSMSSettings.Rows[0]["UserName"]);
            // The stored password is decrypted before it is placed into the URL.
            string sUserPassword = QuickSMS.BusinessAccess.GlobalFunctions.Decrypt(Convert.ToString(dtSMSSettings.Rows[0]["UserPassword"]));

            // One row per schedule date and mobile number pair, so a schedule date with three
            // numbers yields three rows sharing one SMSScheduler_ScheduleDateId.
            string sQry = @"Select SD.SMSScheduler_ScheduleDateId, S.SMSMessage, CM.ClientMobileNo
From SMSScheduler_ScheduleDate SD
	Inner Join SMSScheduler S On SD.SMSSchedulerId = S.SMSSchedulerId
	Inner Join SMSScheduler_ClientMobile CM On S.SMSSchedulerId = CM.SMSSchedulerId
Where SD.ScheduleDate <= GetDate() And SD.IsSent = 0 And S.IsApproved = 1 And S.DeletedOn Is Null
Order By SD.SMSScheduler_ScheduleDateId";
            DataTable dtData = BeanHelper.DBHelper.FillTable(sQry);
            if (dtData == null || dtData.Rows.Count == 0)
                return;

            Dictionary<long, bool> dicSent = new Dictionary<long, bool>();
            foreach (DataRow dr in dtData.Rows)
            {
                long iScheduleDateId = Convert.ToInt64(dr["SMSScheduler_ScheduleDateId"]);
                bool blnSent = false;
                try
                {
                    using (WebClient wcGateway = new WebClient())
                    {
                        // Each value is escaped before formatting, so spaces or '&' in a message
                        // cannot split the query string; any exception, including a non-success
                        // HTTP status, counts as a failed send.
                        wcGateway.DownloadString(string.Format(sAPISend, Uri.EscapeDataString(sUserName), Uri.EscapeDataString(sUserPassword),
                            Uri.EscapeDataString(Convert.ToString(dr["ClientMobileNo"])), Uri.EscapeDataString(Convert.ToString(dr["SMSMessage"]))));
                    }
                    blnSent = true;
                }
                catch
                {

                }
                // A date stays true only while every one of its numbers succeeds. For example, if
                // A succeeds and B fails, the entry goes true then false; if A fails and B
                // succeeds, it stays false because the earlier false is kept.
                dicSent[iScheduleDateId] = blnSent && (!dicSent.ContainsKey(iScheduleDateId) || dicSent[iScheduleDateId]);
            }

            foreach (KeyValuePair<long, bool> kvSent in dicSent)
            {
                // A date with any failure is written back as 0, so it is due again next pass and
                // all its numbers, including the ones that succeeded, are sent again.
                BeanHelper.DBHelper.ExecuteNonQuery("Update SMSScheduler_ScheduleDate Set IsSent = @IsSent Where SMSScheduler_ScheduleDateId = @ScheduleDateId",
                    BeanHelper.DBHelper.ConnectionString, BeanHelper.DBHelper.ProviderName,
                    new Dictionary<string, object> { { "@IsSent", kvSent.Value ? 1 : 0 }, { "@ScheduleDateId", kvSent.Key } });
            }
        }

        /// <summary>
        /// The Zenritix job's pass: the due scheduled SMS, as SendSMS sends them.
        /// </summary>
        private void SendSMS_Zenritix()
        {
            SendSMS();
        }

        /// <summary>
        /// Sends each due queued e-mail of EmailScheduler with the SMTP settings of frmMain_Load:
        /// IsSent = 1 after a good send, 0 after a failed one.
        /// </summary>
        private void SendEmail()
        {
            // Reads only unsent rows whose ScheduleDate has passed; rows set to 0 after a failed
            // send are read again on the next pass.
            DataTable dtEmail = BeanHelper.DBHelper.FillTable("Select EmailSchedulerId, ToEmails, CCEmails, Subject, Message From EmailScheduler Where ScheduleDate <= GetDate() And IsSent = 0");
            if (dtEmail == null || dtEmail.Rows.Count == 0)
                return;

            foreach (DataRow dr in dtEmail.Rows)
            {
                // SendMail already catches send errors; this catch covers conversion and update
                // failures, so one bad row does not stop the rest. The error text returned in
                // sErrorString is not stored.
                try
                {
                    string sErrorString = string.Empty;
                    bool blnSent = SendMail(Convert.ToString(dr["ToEmails"]), Convert.ToString(dr["CCEmails"]), Convert.ToString(dr["Subject"]), Convert.ToString(dr["Message"]),
                        sSMTPServer_IxvoTix, iSMTPPort_IxvoTix, sSMTPUserName_IxvoTix, sSMTPPassword_IxvoTix, blnEnableSSL_IxvoTix, string.Empty, ref sErrorString);
                    BeanHelper.DBHelper.ExecuteNonQuery("Update EmailScheduler Set IsSent = @IsSent Where EmailSchedulerId = @EmailSchedulerId",
                        BeanHelper.DBHelper.ConnectionString, BeanHelper.DBHelper.ProviderName,
                        new Dictionary<string, object> { { "@IsSent", blnSent ? 1 : 0 }, { "@EmailSchedulerId", Convert.ToInt64(dr["EmailSchedulerId"]) } });
                }
                catch
                {

                }
            }
        }

        #endregion

        #region Mail

        /// <summary>
        /// Sends one HTML mail (UTF-8, so long lines are wrapped) from the user name through the
        /// given SMTP server. To and CC take several addresses split on ',' or ';'; the file is
        /// attached when the path is not empty. Gives false with the message in sError on failure.
        /// </summary>
        private bool SendMail(string sToEmails, string sCCEmails, string sSubject, string sBody, string sSMTPServer, int iSMTPPort, string sSMTPUserName, string sSMTPPassword, bool blnEnableSSL, string sAttachmentPath, ref string sError)
        {
            try
            {
                // Discards the previous message, so the next read of Message starts empty and
                // earlier To, CC or attachments cannot carry over.
                Message = null;
                // The SMTP user name doubles as the From address, so it must be a valid e-mail
                // address, or the send fails here and returns false.
                Message.From = new MailAddress(sSMTPUserName);
                AddEmails(Message.To, sToEmails);
                AddEmails(Message.CC, sCCEmails);
                Message.Subject = sSubject;
                Message.Body = sBody;
                Message.BodyEncoding = System.Text.Encoding.UTF8;
                Message.IsBodyHtml = true;
                if (!string.IsNullOrEmpty(sAttachmentPath))
                    Message.Attachments.Add(new Attachment(sAttachmentPath));

                SmtpServer = new SmtpClient(sSMTPServer, iSMTPPort);
                SmtpServer.EnableSsl = blnEnableSSL;
                SmtpServer.Credentials = new NetworkCredential(sSMTPUserName, sSMTPPassword);
                // Send blocks until the server answers; with the timer modes this runs on the UI
                // thread during Load or a tick.
                SmtpServer.Send(Message);
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.Message;
                return false;
            }
            finally
            {
                // Runs after success and after failure alike; this disposes the message, along
                // with any attachment file handle it holds.
                Message.Dispose();
            }
        }

        /// <summary>
        /// Adds each address of a list split on ',' or ';'.
        /// </summary>
        private static void AddEmails(MailAddressCollection macEmails, string sEmails)
        {
            foreach (string sEmail in (sEmails ?? string.Empty).Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!string.IsNullOrEmpty(sEmail.Trim()))
                    macEmails.Add(sEmail.Trim());
            }
        }

        /// <summary>
        /// The amount as currency text with two decimals, 1234.5 as "1,234.50".
        /// </summary>
        private string FormatCurrency(object oAmount)
        {
            // "N2" uses the current culture's separators. A null amount converts to 0 and gives
            // "0.00", while DBNull.Value throws InvalidCastException.
            return Convert.ToDecimal(oAmount).ToString("N2");
        }

        #endregion
    }
}
