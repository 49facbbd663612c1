-- The dealer site's MSRP tables (another application's), in T-SQL; fw_msrp already holds A100.
CREATE TABLE fw_msrp_Dir (msrpUIN nvarchar(100), pdfSize float, dateAdded datetime)
CREATE TABLE fw_msrp (msrpID int IDENTITY(1,1) NOT NULL PRIMARY KEY, msrpUIN nvarchar(100), pdfSize float, dateAdded datetime)
Insert Into fw_msrp (msrpUIN, pdfSize, dateAdded) Values ('A100', 11, '01-Jan-2021 10:00')
