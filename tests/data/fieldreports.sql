-- The field-report web service's database (the MFS and the Food App each have one; another
-- application's), in T-SQL: the plainest tables and procedures that return the columns the two
-- jobs read. A pending day with two active agencies, North with one attendance post and South
-- with none; agency 6 and an ended agency are never mailed; one stored post photo. The Khichdi
-- attendance procedures are the same; the total-post and Khichdi sampling reports have
-- no summary procedures, so they find no summary rows.
CREATE TABLE tblEmail_EveryDay (EveryDayId bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ForDate datetime, IsSent int, IsAbsentSent int)
CREATE TABLE tblEmail_EveryDay_Khichdi (EveryDayId bigint IDENTITY(1,1) NOT NULL PRIMARY KEY, ForDate datetime, IsSent int, IsAbsentSent int)
CREATE TABLE tblAgency (AgencyId int, AgencyName nvarchar(100), AgencyEmailId nvarchar(200), EndDate datetime)
CREATE TABLE tblEmail_Sent (EveryDayId bigint, AgencyId int)
CREATE TABLE tblEmail_Absent (EveryDayId bigint, AgencyId int)
CREATE TABLE tblPostImage (PostImageId int IDENTITY(1,1) NOT NULL PRIMARY KEY, PostId int, PostImage varbinary(max))
CREATE TABLE tblPost_PromoterImage (Post_PromoterImageId int IDENTITY(1,1) NOT NULL PRIMARY KEY, Post_PromoterId int, PromoterImage varbinary(max))
CREATE TABLE tblAttendance (AgencyId int, ForDate date, AgencyName nvarchar(100), SupervisorName nvarchar(100), CityName nvarchar(100),
	PromoterName nvarchar(100), StoreName nvarchar(100), StoreCode nvarchar(20), StoreAddress nvarchar(200), InTime nvarchar(20),
	MidDay nvarchar(20), OutTime nvarchar(20), TimeDiffDisp nvarchar(20), StockValue nvarchar(20), MTD nvarchar(20), EmpStatus int,
	InTime_PostPhoto nvarchar(200), MidDay_PostPhoto nvarchar(200), OutTime_PostPhoto nvarchar(200))
CREATE TABLE tblPost (PostId int, PostType int, CityName nvarchar(100), StoreName nvarchar(100), StoreCode nvarchar(20), AgencyName nvarchar(100),
	SupervisorName nvarchar(100), PromoterName nvarchar(100), CreatedOn nvarchar(30), PostPhoto1 nvarchar(200), ProductName nvarchar(100),
	StockValue nvarchar(20), MTD nvarchar(20))
CREATE TABLE EmailData (EmailDataId int, ToEmails nvarchar(max), CCEmails nvarchar(max))
CREATE TABLE EmailStatus (EmailStatusId int IDENTITY(1,1) NOT NULL PRIMARY KEY, EmailDataId int, From_Date nvarchar(20), To_Date nvarchar(20),
	PostType int, State nvarchar(50), City nvarchar(50), AgencyId nvarchar(50), SupervisorId nvarchar(50), PromoterId nvarchar(50),
	ProductId nvarchar(50), Status nvarchar(1), CreatedOn datetime, EndDate datetime, Description nvarchar(max), AttchType int,
	IsSummary int, Level int, PromoterType int, ChannelId nvarchar(50))

Insert Into tblEmail_EveryDay (ForDate, IsSent, IsAbsentSent) Values ('02-Mar-2026 21:00', 0, 0), ('31-Dec-2030 21:00', 0, 0)
Insert Into tblAgency Values (1, 'North Agency', 'north@agency.example', Null), (2, 'South Agency', 'south@agency.example', Null),
	(6, 'Head Office', 'office@agency.example', Null), (7, 'Old Agency', 'old@agency.example', '01-Jan-2025')
Insert Into tblAttendance Values (1, '02-Mar-2026', 'North Agency', 'Sunil', 'Pune', 'Priya & Co', 'Fresh Mart', 'FM-01', 'MG Road',
	'09:05', '13:10', '18:02', '8h 57m', '12', '140', 1, '', '', '')
Insert Into tblPostImage (PostId, PostImage) Values (501, 0x89504E470D0A1A0A)
Insert Into tblPost Values (900, 1, 'Pune', 'Fresh Mart', 'FM-01', 'North Agency', 'Sunil', 'Priya', '02-Mar-2026 09:05', '', 'Oil 1L', '12', '140')
Insert Into EmailData Values (1, 'sales@client.example, zonal@client.example', 'audit@client.example'), (2, 'not an address', '')
GO
Create Procedure uspPostImageGet @PostId int As Select PostImage From tblPostImage Where PostId = @PostId
GO
Create Procedure uspPost_PromoterImageGet @Post_PromoterId int As Select PromoterImage From tblPost_PromoterImage Where Post_PromoterId = @Post_PromoterId
GO
Create Procedure uspPostInfo_Attendance @AgencyId int, @ForDate date As
Select AgencyName, SupervisorName, CityName, PromoterName, StoreName, StoreCode, StoreAddress, InTime, MidDay, OutTime, TimeDiffDisp,
	StockValue, MTD, EmpStatus, InTime_PostPhoto, MidDay_PostPhoto, OutTime_PostPhoto
From tblAttendance Where AgencyId = @AgencyId And ForDate = @ForDate
GO
Create Procedure uspPostInfo_Absent @AgencyId int, @ForDate date As
Select AgencyName, SupervisorName, CityName, PromoterName, StoreName, StoreCode, StoreAddress
From tblAttendance Where AgencyId = @AgencyId And ForDate = @ForDate And InTime = ''
GO
Create Procedure uspPostInfo @PromoterId nvarchar(50), @CityId nvarchar(50), @StateId nvarchar(50), @AgencyId nvarchar(50),
	@SupervisorId nvarchar(50), @ProductId nvarchar(50), @FromDate nvarchar(20), @PostType int, @ToDate nvarchar(20), @OpType nvarchar(20) As
Select Row_Number() Over (Order By PostId) As SrNo, CityName, StoreName, StoreCode, AgencyName, SupervisorName, PromoterName,
	'In-Time Selfie' As PostTypeName, CreatedOn, PostPhoto1, ProductName, StockValue, MTD, 'Posts from ' + @FromDate + ' to ' + @ToDate As Criteria
From tblPost Where PostType = @PostType
GO
Create Procedure uspPostInfo_Attendance_Khichdi @AgencyId int, @ForDate date As Exec uspPostInfo_Attendance @AgencyId = @AgencyId, @ForDate = @ForDate
GO
Create Procedure uspPostInfo_Absent_Khichdi @AgencyId int, @ForDate date As Exec uspPostInfo_Absent @AgencyId = @AgencyId, @ForDate = @ForDate
GO
Create Procedure uspPostInfo_AllPost @PromoterId nvarchar(50), @CityId nvarchar(50), @StateId nvarchar(50), @AgencyId nvarchar(50),
	@SupervisorId nvarchar(50), @ProductId nvarchar(50), @FromDate nvarchar(20), @ToDate nvarchar(20) As
Select Row_Number() Over (Order By AgencyId) As SrNo, ForDate, AgencyId As PromoterId, AgencyName, SupervisorName, CityName, PromoterName,
	StoreName, StoreCode, StoreAddress, InTime, MidDay, OutTime, TimeDiffDisp, StockValue, MTD, InTime_PostPhoto, MidDay_PostPhoto,
	OutTime_PostPhoto, 'Posts from ' + @FromDate + ' to ' + @ToDate As Criteria
From tblAttendance
GO
Create Procedure uspPostInfo_KhichdiSummary @PromoterId nvarchar(50), @CityId nvarchar(50), @StateId nvarchar(50), @AgencyId nvarchar(50),
	@SupervisorId nvarchar(50), @ProductId nvarchar(50), @FromDate nvarchar(20), @ToDate nvarchar(20) As
Select Row_Number() Over (Order By AgencyId) As SrNo, AgencyName, 1 As TotalPromoter, 1 As TotalDays, 1 As TotalManDays, 1 As ManDaysWorking,
	25 As SampleQty, 25 As AvgSalesQty, StockValue, 'Sampling from ' + @FromDate + ' to ' + @ToDate As Criteria
From tblAttendance
