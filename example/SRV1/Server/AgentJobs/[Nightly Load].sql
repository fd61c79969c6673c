USE [msdb]
GO
BEGIN TRANSACTION
DECLARE @ReturnCode INT
SELECT @ReturnCode = 0
DECLARE @jobId BINARY(16)
EXEC @ReturnCode =  msdb.dbo.sp_add_job @job_name=N'Nightly Load', 
		@enabled=1, 
		@description=N'Loads the day''s orders', 
		@owner_login_name=N'sa', @job_id = @jobId OUTPUT
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Load orders', 
		@step_id=1, 
		@subsystem=N'TSQL', 
		@command=N'EXEC dbo.usp_LoadOrders
UPDATE t SET t.Total = o.Total FROM Reporting.dbo.Totals t JOIN dbo.Orders o ON o.Id = t.OrderId WHERE o.Status = ''New''
EXEC master..xp_cmdshell ''del C:\Export\*.old''', 
		@database_name=N'Sales', 
		@flags=0
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Archive files', 
		@step_id=2, 
		@subsystem=N'CmdExec', 
		@command=N'C:\Scripts\archive.bat', 
		@database_name=N'master', 
		@flags=0
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_add_jobstep @job_id=@jobId, @step_name=N'Load sales package', 
		@step_id=3, 
		@subsystem=N'CmdExec', 
		@command=N'dtexec /F "C:\ETL\LoadSales.dtsx"', 
		@database_name=N'master', 
		@flags=0
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
EXEC @ReturnCode = msdb.dbo.sp_update_job @job_id = @jobId, @start_step_id = 1
IF (@@ERROR <> 0 OR @ReturnCode <> 0) GOTO QuitWithRollback
COMMIT TRANSACTION
GOTO EndSave
QuitWithRollback:
    IF (@@TRANCOUNT > 0) ROLLBACK TRANSACTION
EndSave:
GO
