CREATE VIEW [dbo].[vOrderTotals] WITH ENCRYPTION
AS
	-- The text of an encrypted view is not available
	SELECT 1 AS Encrypted
GO
