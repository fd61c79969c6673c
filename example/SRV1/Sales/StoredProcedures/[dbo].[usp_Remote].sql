CREATE PROCEDURE [dbo].[usp_Remote]
AS
	SELECT * FROM OPENQUERY(REMOTESRV, 'SELECT Id, Total FROM Archive.dbo.Orders')
GO
