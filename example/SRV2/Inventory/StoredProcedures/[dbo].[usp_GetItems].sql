CREATE PROCEDURE [dbo].[usp_GetItems]
AS
	SELECT i.Id, i.Name FROM dbo.Items i INNER JOIN dbo.Items j ON j.Id = i.Id ORDER BY i.Name
GO
