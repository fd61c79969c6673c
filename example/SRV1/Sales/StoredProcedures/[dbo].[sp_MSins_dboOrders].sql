CREATE PROCEDURE [dbo].[sp_MSins_dboOrders] @c1 int, @c2 int, @c3 money, @c4 varchar(10)
AS
BEGIN
	INSERT INTO [dbo].[Orders] ([Id], [CustomerId], [Total], [Status]) VALUES (@c1, @c2, @c3, @c4)
	IF @@ROWCOUNT = 0
		EXEC sp_executesql N'RAISERROR (20225, 16, -1, N''Orders'')'
END
GO
