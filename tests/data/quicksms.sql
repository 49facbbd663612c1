-- A QuickSMS database (schema: src/Database/QuickSMS.sql) with the gateway's URLs, two due
-- scheduled SMS (one to two numbers), one not yet due and one queued e-mail. The accounts are
-- added by the tests, with their passwords encrypted.
Insert Into SMSAPI (API_Credit, API_Send) Values ('http://127.0.0.1:8808/credit?user={0}&password={1}',
	'http://127.0.0.1:8808/send?user={0}&password={1}&mobile={2}&message={3}')
Insert Into SMSScheduler (ProfileName, SMSMessage, SMSType, SchedulerStartDate, RecurrenceRule, RecurrenceProperty, CreatedOn, DeletedOn, CompanyId, IsApproved, SecondDiff)
Values ('Sale', 'Sale today & tomorrow', 0, DateAdd(Day, -1, GetDate()), '', '', GetDate(), Null, 1, 1, 0),
	('Reminder', 'Your order is ready', 0, DateAdd(Day, -1, GetDate()), '', '', GetDate(), Null, 1, 1, 0),
	('Later', 'See you next year', 0, DateAdd(Day, 300, GetDate()), '', '', GetDate(), Null, 1, 1, 0)
Insert Into SMSScheduler_ClientMobile (SMSSchedulerId, ClientMobileNo, ClientId) Values (1, '9800000001', 0), (1, '9800000002', 0), (2, '9800000003', 0), (3, '9800000004', 0)
Insert Into SMSScheduler_ScheduleDate (SMSSchedulerId, ScheduleDate, IsSent) Values (1, DateAdd(Day, -1, GetDate()), 0), (2, DateAdd(Day, -1, GetDate()), 0), (3, DateAdd(Day, 300, GetDate()), 0)
Insert Into EmailScheduler (ToEmails, CCEmails, Subject, Message, ScheduleDate, IsSent)
Values ('shop@client.example', 'boss@client.example', 'Monthly statement', '<p>Your statement</p>', DateAdd(Day, -1, GetDate()), 0)
