CREATE PROCEDURE [dbo].[usp_Dynamic] @filter varchar(10)
AS
BEGIN
	DECLARE @sql nvarchar(max) = N'SELECT * FROM dbo.Orders WHERE Status = @status'
	EXEC sp_executesql @sql, N'@status varchar(10)', @status = @filter
	EXEC ('SELECT COUNT(*) FROM dbo.Orders')
END
GO
