using System;
using System.Windows.Forms;
using ApplicationHelper;
using QuickSMS.BusinessAccess;
using System.Net.Mail;
using Microsoft.Win32.TaskScheduler;

namespace QuickSMSSync
{
    public partial class frmMain : Form
    {
        MailMessage _Message;
        public MailMessage Message
        {
            get
            {
                // The message is created on first access, so callers never get null.
                if (_Message == null)
                    return _Message = new MailMessage();
                else
                    return _Message;
            }
            set
            {
                _Message = new MailMessage();
            }
        }
        SmtpClient SmtpServer;
        System.Windows.Forms.TextBox textBox1;
        System.Windows.Forms.Timer timer1;
        string sSMTPServer_IxvoTix = string.Empty; string sSMTPUserName_IxvoTix = string.Empty; string sSMTPPassword_IxvoTix = string.Empty; int iSMTPPort_IxvoTix = 0; bool blnEnableSSL_IxvoTix = false;

        string sParameter = string.Empty;
        System.ComponentModel.IContainer components = null;

        public frmMain(string _sParameter)
        {
            InitializeComponent();
            this.sParameter = _sParameter;
        }

        private void frmMain_Load(object sender, EventArgs e)
        {
            // The connection string is cleared first, so a missing config file leaves it empty.
            // The check before dispatching then treats that as "no database".
            ApplicationHelper.DatabaseHelper.QuickSMSConnectionString = string.Empty;
            QuickSMSDatabaseConfiguration.Configurations.DatabaseSecurity DSecurity = null;
            // The encrypted config is expected next to the executable. It is looked up from the
            // startup path, not the working directory, which may differ when the program is
            // started by a scheduled task.
            string sDirPath = Application.StartupPath + System.IO.Path.DirectorySeparatorChar + "DBConfig.QuickSMS";
            if (System.IO.File.Exists(sDirPath))
            {
                DSecurity = new QuickSMSDatabaseConfiguration.Configurations.DatabaseSecurity();
                // The file is decrypted before Conn_Lcl and ProviderName are read. Both the
                // ApplicationHelper and BeanHelper copies are set, so either data layer gets the
                // same connection.
                DSecurity.DecryptFiletoString();
                ApplicationHelper.DatabaseHelper.QuickSMSConnectionString = DSecurity.Conn_Lcl;
                ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider = DSecurity.ProviderName;
                QuickSMS.BusinessAccess.BeanHelper.DBHelper.ConnectionString = ApplicationHelper.DatabaseHelper.QuickSMSConnectionString;
                QuickSMS.BusinessAccess.BeanHelper.DBHelper.ProviderName = ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider;
            }

            // These SMTP settings are assigned on every load, before any mode runs. Port 25 is
            // used with SSL turned off.
            sSMTPServer_IxvoTix = "mail.sender-company.example"; sSMTPUserName_IxvoTix = "info@sender-company.example"; sSMTPPassword_IxvoTix = "<SMTP_PASSWORD>"; iSMTPPort_IxvoTix = 25; blnEnableSSL_IxvoTix = false;

            // Every mode needs a reachable database. If the config file is missing, the connection
            // string stays empty, nothing runs and the form stays open.
            if (!string.IsNullOrEmpty(ApplicationHelper.DatabaseHelper.QuickSMSConnectionString) && ApplicationHelper.DatabaseHelper.IsConnectionExists(ApplicationHelper.DatabaseHelper.QuickSMSConnectionString))
            {
                // The mode string is compared exactly, including case. An unknown mode does
                // nothing and leaves the form open.
                if (sParameter == "QuickSMSSync")
                {
                    // The timer is started before the first pass. The pass runs once here during
                    // load, and the timer keeps the form alive for the following passes.
                    timer1.Enabled = true;

                    UpdateSMSCredit();
                    SendSMS();
                    SendEmail();
                }
                else if (sParameter == "FortuneGT")
                {
                    EmailSync_MYSql();

                    // One-shot modes close the form once their work is done, so the process can
                    // end after each run.
                    Close();
                }
                else if (sParameter == "FortuneMFS")
                {
                    EmailSync_FortuneMFS();

                    // Both MFS syncs run in order before closing. If the first one throws, the
                    // second never runs and the form is not closed.
                    EmailSync_FortuneMFS_Khichdi();

                    Close();
                }
                else if (sParameter == "FortuneFoodApp")
                {
                    EmailSync_FortuneFoodApp();

                    EmailSync_FortuneFoodApp_Khichdi();

                    Close();
                }
                else if (sParameter == "SageReportSync")
                {
                    string sQry = string.Empty;
                    // The table is created only if missing, so starting this mode repeatedly never
                    // fails or loses rows already marked as sent.
                    sQry = @"If Not Exists (Select 1 From sys.tables Where Name = 'tblEmail_EveryDay')
Begin
	Declare @sQry As nVarchar(Max) = 'CREATE TABLE [dbo].[tblEmail_EveryDay](
		[EveryDayId] [bigint] IDENTITY(1,1) NOT NULL,
		[ForDate] [datetime] NULL,
		[IsSent] [int] NULL
	) ON [PRIMARY]'
	Exec (@sQry)
End";
                    // Each schema step runs as its own statement on the same connection string, in
                    // order: table, seed rows, drop procedure, create procedure. The seeding step
                    // relies on the table from the step before.
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery(sQry, ApplicationHelper.DatabaseHelper.QuickSMSConnectionString, ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider);

                    // The calendar is seeded only when the table is empty. It gets one row per day
                    // at 21:00, starting on the first fixed date and ending with the last 21:00 on
                    // or before the end date, all with IsSent = 0. Rerunning never adds
                    // duplicates, but days after the end date never get a row.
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


                    // The procedure is dropped on every run so the next step always recreates it
                    // from the text below. Without the drop, the "If Not Exists" guard would keep
                    // an older body.
                    sQry = @"If Exists (Select 1 From sys.Procedures Where Name = 'uspSage_ReportGet')
Begin
	Declare @sQry As nVarchar(Max) = 'Drop Procedure [dbo].[uspSage_ReportGet]'
	Exec (@sQry)
End";
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery(sQry, ApplicationHelper.DatabaseHelper.QuickSMSConnectionString, ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider);

                    // This must run after the drop, because "Create Procedure" has to be the only
                    // statement in its batch. Wrapping it in a string and running it with Exec
                    // lets it sit inside the If block. Quotes inside the body are doubled, so
                    // ''/01/'' becomes '/01/' when it runs.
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
                    // The report mail below calls uspSage_ReportGet, so the procedure has to exist
                    // before this mail step runs.
                    QuickSMS.BusinessAccess.BeanHelper.DBHelper.ExecuteNonQuery(sQry, ApplicationHelper.DatabaseHelper.QuickSMSConnectionString, ApplicationHelper.DatabaseHelper.QuickSMSDatabaseProvider);

                    EmailSync_SageReport_Elvino();
                    Close();
                }
                else if (sParameter == "Zenritix")
                {
                    // Like the QuickSMSSync mode, this mode stays open and relies on the timer for
                    // repeated sends after this first one.
                    timer1.Enabled = true;
                    SendSMS_Zenritix();
                }
            }
        }
    }
}
