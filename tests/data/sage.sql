-- Sage's own tables and view (another application's), the plainest that uspSage_ReportGet reads,
-- in T-SQL.
CREATE TABLE InvNum (AutoIndex int, InvNumber nvarchar(20), AccountId int, DocType int, DocState int, InvDate datetime,
	InvDiscAmnt float, POSAmntTendered float, POSChange float)
CREATE TABLE Client (DCLink int, Name nvarchar(100))
CREATE TABLE _btblInvoiceLines (idInvoiceLines int, iInvoiceId int, iWarehouseID int, iStockCodeId int, iLineRepId int,
	fQuantity float, fUnitPriceIncl float, fUnitCost float, fLineDiscount float, fQuantityLineTotIncl float)
CREATE TABLE WhseMst (WhseLink int, Code nvarchar(20))
CREATE TABLE StkItem (StockLink int, Description_1 nvarchar(100))
CREATE TABLE SalesRep (idSalesRep int, Name nvarchar(100))
CREATE TABLE _bvPOSXZTenderTxFull (TillNo nvarchar(10), TenderNo nvarchar(10), fTxAmount float, dTranDate datetime)

Insert Into Client Values (1, 'Walk-in Customer')
Insert Into WhseMst Values (1, 'MAIN')
Insert Into StkItem Values (1, 'Red Wine'), (2, 'White Wine')
Insert Into SalesRep Values (1, 'Ravi')
-- INV001: 1,000.00 + 234.50 with a 34.50 discount, tendered 1,300.00 with 90.00 change (10.00 over).
-- INV002: a credit note (DocType 7) of 50.00.
Insert Into InvNum Values (1, 'INV001', 1, 4, 4, '02-Mar-2026', 34.5, 1300, 90), (2, 'INV002', 1, 7, 4, '02-Mar-2026', 0, 50, 0)
Insert Into _btblInvoiceLines Values (1, 1, 1, 1, 1, 2, 500, 300, 0, 1000), (2, 1, 1, 2, 1, 1, 234.5, 200, 0, 234.5),
	(3, 2, 1, 2, 1, 1, 50, 40, 0, 50)
Insert Into _bvPOSXZTenderTxFull Values ('T1', 'Cash', 1200, '02-Mar-2026 18:30'), ('T1', 'Card', -50, '02-Mar-2026 19:00')
