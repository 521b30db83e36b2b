create table _EXCEPTIONLOGS
(
	User_ID nvarchar(50),
	App nvarchar(100),
	StackTrace ntext,
	Method nvarchar(255),
	Message ntext,
	Source ntext,
	ExceptionType nvarchar(255),
	Comment ntext,
	DateCrea datetime
)
