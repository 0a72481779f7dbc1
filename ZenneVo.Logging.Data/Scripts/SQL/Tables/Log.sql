CREATE TABLE Logger_Log (
	LogLevel int NOT NULL,
	LogSource varchar(100) NULL,
	LogCategory varchar(100) NULL,
	LogMessage varchar(300) NULL,
	LogDetails varchar(1500) NULL,
	LogDate datetime NULL
)
GO
