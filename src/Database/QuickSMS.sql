-- The QuickSMS database: SMS accounts and gateway URLs, the SMS scheduler that SaveSMS fills and
-- SendSMS sends, and the e-mail queue of SendEmail. T-SQL for SQL Server.
-- SMSAPI.API_Credit: credit URL, {0} user name, {1} password.
-- SMSAPI.API_Send: send URL, {0} user name, {1} password, {2} mobile number, {3} message.
-- SMSSettings.UserPassword: encrypted as the README shows.
CREATE TABLE [dbo].[SMSAPI](
	[SMSAPIId] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[API_Credit] [nvarchar](max) NULL,
	[API_Send] [nvarchar](max) NULL
)
CREATE TABLE [dbo].[SMSSettings](
	[ID] [int] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[UserName] [nvarchar](100) NULL,
	[UserPassword] [nvarchar](max) NULL,
	[TotalSMS] [decimal](18, 2) NULL
)
CREATE TABLE [dbo].[SMSScheduler](
	[SMSSchedulerId] [bigint] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[ProfileName] [nvarchar](max) NULL,
	[SMSMessage] [nvarchar](max) NULL,
	[SMSType] [int] NULL,
	[SchedulerStartDate] [datetime] NULL,
	[RecurrenceRule] [nvarchar](max) NULL,
	[RecurrenceProperty] [nvarchar](max) NULL,
	[CreatedOn] [datetime] NULL,
	[DeletedOn] [datetime] NULL,
	[CompanyId] [int] NULL,
	[IsApproved] [int] NULL,
	[SecondDiff] [int] NULL
)
CREATE TABLE [dbo].[SMSScheduler_ClientMobile](
	[SMSScheduler_ClientMobileId] [bigint] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[SMSSchedulerId] [bigint] NOT NULL,
	[ClientMobileNo] [nvarchar](50) NULL,
	[ClientId] [bigint] NULL
)
CREATE TABLE [dbo].[SMSScheduler_ScheduleDate](
	[SMSScheduler_ScheduleDateId] [bigint] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[SMSSchedulerId] [bigint] NOT NULL,
	[ScheduleDate] [datetime] NULL,
	[IsSent] [int] NOT NULL DEFAULT 0
)
CREATE TABLE [dbo].[EmailScheduler](
	[EmailSchedulerId] [bigint] IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[ToEmails] [nvarchar](max) NULL,
	[CCEmails] [nvarchar](max) NULL,
	[Subject] [nvarchar](max) NULL,
	[Message] [nvarchar](max) NULL,
	[ScheduleDate] [datetime] NULL,
	[IsSent] [int] NOT NULL DEFAULT 0
)
