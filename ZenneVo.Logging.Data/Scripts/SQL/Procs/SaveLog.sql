CREATE PROCEDURE Logger_SaveLog
	@LogLevel int,
	@LogSource varchar(100),
	@LogCategory varchar(100),
	@LogMessage varchar(300),
	@LogDetails varchar(1500),
	@LogDate datetime
AS
INSERT INTO Logger_Log (LogLevel, LogSource, LogCategory, LogMessage, LogDetails, LogDate)
VALUES (@LogLevel, @LogSource, @LogCategory, @LogMessage, @LogDetails, @LogDate)
GO
