/****** Object:  LinkedServer [REMOTESRV]    Script Date: 30/11/2026 10:00:00 ******/
EXEC master.dbo.sp_addlinkedserver @server = N'REMOTESRV', @srvproduct=N'SQL Server'
GO
