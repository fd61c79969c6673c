CREATE PROCEDURE [dbo].[usp_Report]
AS
	SELECT o.Total AS Amount, o.Id
	FROM Sales.dbo.Orders o
	ORDER BY o.Amount
GO
