CREATE PROCEDURE [dbo].[usp_LoadOrders]
AS
BEGIN
	-- Orders without a customer keep a NULL name
	SELECT o.Id, c.Name
	FROM dbo.Orders o, dbo.Customers c
	WHERE o.CustomerId *= c.Id

	EXEC master..xp_cmdshell 'bcp Sales.dbo.Orders out orders.dat -T -c'

	EXEC [Reporting].[dbo].[usp_Report]
END
GO
