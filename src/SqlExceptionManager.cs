/*
 * Records exceptions or free text in the _EXCEPTIONLOGS table, or as a line in a log file, and can
 * mail the result. DataModel turns an exception, method, comment and query into a
 * SqlExceptionModel. PublisherLogSql and WriteFileLog format that model as an INSERT statement or
 * as a quoted, semicolon-separated line. PublisherCustomLog writes its text straight into the
 * table. The connection string, application name, log folder and mail addresses come from
 * appSettings, and each method takes its timestamp from CommonClass.DateToSqlServer at the moment
 * of logging.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;

namespace mivibex.library.exception 
{
/// <summary>
/// Summary description for SqlExceptionModel.
/// </summary>
/// 
internal class SqlExceptionModel
{
	// Variables locales
	private string      _dateLog     = string.Empty;
	/// <summary>
	/// Every field starts as an empty string, which DataModel relies on when it checks for empty
	/// values.
	/// </summary>
	private string 		_userId	     = string.Empty;
	private string      _app	     = string.Empty;
	private string      _stackTrace  = string.Empty;
	private string 	    _method	     = string.Empty;
	private string 	    _message     = string.Empty;
	private string 	    _source	     = string.Empty;
	private string 	    _exceptionType = string.Empty;
	private string      _comment	 = string.Empty;
   

	/// <summary>
	/// Constructor
	/// </summary>
	/// 
	public SqlExceptionModel()
	{
	}
	/// <summary>
	/// DateLog Propiedades 'setter' y 'getter'
	/// </summary>
	/// 
	public string DateLog
	{
		set { _dateLog = value; }
		get { return _dateLog; }
	}
	/// <summary>
	/// UserId Propiedades 'setter' y 'getter'
	/// 
	/// Tipo: string
	/// </summary>
	public string UserId
	{
		set { _userId = value; }
		get { return _userId; }
	}
	/// <summary>
	/// StackTrace Propiedades 'setter' y 'getter'
	/// 
	/// Tipo: string
	/// </summary>
	public string StackTrace
	{
		set { _stackTrace = value; }
		get { return _stackTrace; }
	}

	/// <summary>
	/// App Propiedades 'setter' y 'getter'
	/// 
	/// Tipo: string
	/// </summary>
	public string App
	{
		set { _app = value; }
		get { return _app; }
	}

	/// <summary>
	/// Method Propiedades 'setter' y 'getter'
	/// 
	/// Tipo: string
	/// </summary>
	public string Method
	{
		set { _method = value; }
		get { return _method; }
	}

	/// <summary>
	/// Message Propiedades 'setter' y 'getter'
	/// 
	/// Tipo: string
	/// </summary>
	public string Message
	{
		set { _message = value; }
		get { return _message; }
	}

	/// <summary>
	/// Source Propiedades 'setter' y 'getter'
	/// 
	/// Tipo: string
	/// </summary>
	public string Source
	{
		set { _source = value; }
		get { return _source; }
	}

	/// <summary>
	/// ExceptionType Propiedades 'setter' y 'getter'
	/// 
	/// Tipo: string
	/// </summary>
	public string ExceptionType
	{
		set { _exceptionType = value; }
		get { return _exceptionType; }
	}

	/// <summary>
	/// Comment Propiedades 'setter' y 'getter'
	/// 
	/// Tipo: string
	/// </summary>
	public string Comment
	{
		set { _comment = value; }
		get { return _comment; }
	}
}

public class SqlExceptionManager
{
     /// <summary>
     /// Column list shared by both table writers; callers append one parenthesised row whose nine
     /// values must follow this order.
     /// </summary>
     protected const string INSERT = "insert into _EXCEPTIONLOGS(User_ID, App, StackTrace, Method, Message, Source, ExceptionType, Comment, DateCrea) Values";

		
	/// <summary>
	/// Ejecuta Comandos Sql que no devuelve ningun dataset
    /// </summary>
	/// 
	private static void ExecuteQuery(string query)
	{
		SqlConnection conn = new SqlConnection(ConfigurationManager.AppSettings["ConnectionLOG"]);

		// Only SqlException is swallowed, so a database failure never reaches the caller; other
		// exceptions propagate after the finally block closes and disposes the connection.
		try
	    {
			conn.Open();

			// Crea el objeto comando y lo ejecuta
			SqlCommand cmd = new SqlCommand(query, conn);   

			cmd.ExecuteNonQuery();
		}
		catch(SqlException)
		{
		}
		finally
		{
			conn.Close();
			conn.Dispose();
		}
	}

	/// <summary>
	/// Duplica las comillas simples para usar el valor dentro de un literal Sql
	/// </summary>
	private static string SqlQuote(string value)
	{
		// Null becomes an empty string, so callers can quote optional values without a check.
		if(value == null)
			return string.Empty;
		return value.Replace("'", "''");
	}

	private static SqlExceptionModel DataModel(Exception ex, string method, string comment, string query)

	{
		SqlExceptionModel objException = new SqlExceptionModel();

		// The model is new, so these fields are always empty here: UserId is always ASPNET and App
		// comes from the APP setting.
		if(objException.UserId == "")
			objException.UserId = "ASPNET";

		if(objException.App == "")
			objException.App =  ConfigurationManager.AppSettings["APP"];

		// Without an exception only Source is filled, with the query; Message, StackTrace and
		// ExceptionType stay empty.
		if(ex == null)
		{
			if(objException.StackTrace == "")
				objException.StackTrace = "";

			if(objException.Source == "")
				objException.Source = query;
		}
		else
		{
			// Quotes are doubled here and CR and LF removed, so the stack trace fits on one line
			// inside a SQL literal.
			objException.StackTrace = (ex.StackTrace ?? "").Replace("'", "''").Replace("\n", "").Replace("\r","");
			objException.Source = ex.Source + " - SQL: " + query;
			objException.Message = ex.Message + " " +  method;
			objException.ExceptionType = ex.GetType().ToString();
		}

		if(method == null)
			objException.Method = "";
		else
			objException.Method = method;

		if(comment == null)
			objException.Comment = "";
		else
			objException.Comment = comment;


		return objException;
	}
	
	public static void PublisherLogSql(Exception ex, string method, string comment, string query, bool mail)
	{
		string sqlString = INSERT;

		SqlExceptionModel objException = DataModel(ex, method, comment, query);
		
		// The timestamp is taken after DataModel and inserted verbatim; its text holds only
		// digits, dashes, colons and a space.
		string DateLog = CommonClass.DateToSqlServer("", true, CommonClass.DateType.Long);
		sqlString += "('" + SqlQuote(objException.UserId) + "', ";
		sqlString += "'" + SqlQuote(objException.App) + "', ";
		// StackTrace is not passed through SqlQuote because DataModel already doubled its quotes
		// when an exception was given.
		sqlString += "'" + objException.StackTrace + "', ";
		sqlString += "'" + objException.Method.Replace("'", "''") + "', ";
		sqlString += "'" + objException.Message.Replace("'", "''") + "', ";
		sqlString += "'" + SqlQuote(objException.Source) + "', ";
		sqlString += "'" + objException.ExceptionType.Replace("'", "''") + "', ";
		sqlString += "'" + SqlQuote(objException.Comment) + "', ";
		sqlString += "'" + DateLog + "') ";

		// A SqlException from the insert is swallowed inside ExecuteQuery, so the mail below is
		// still sent.
		ExecuteQuery(sqlString);

		if(mail)
		{
			string notifyFrom = ConfigurationSettings.AppSettings["notifyError"];
			string notifyTo = ConfigurationSettings.AppSettings["emailNotify"];
			// The mail body is the INSERT statement itself, so the recipient sees every value that
			// was written.
			CommonClass.SendMail(notifyFrom, notifyTo,"","", "ERROR: " + method, sqlString, null);
		}
	}

	public static void PublisherCustomLog(string log, bool mail)
	{
		string DateLog = CommonClass.DateToSqlServer("", true, CommonClass.DateType.Long);
		string sqlString = INSERT;
		// Custom entries use the fixed user 'CUSTOM LOG' and put the text in the StackTrace
		// column; Method through Comment are empty.
		sqlString += "('CUSTOM LOG', ";
		sqlString += "'" + SqlQuote(ConfigurationManager.AppSettings["APP"]) + "', ";
		sqlString += "'" + SqlQuote(log) + "', ";
		sqlString += "'', ";
		sqlString += "'', ";
		sqlString += "'', ";
		sqlString += "'', ";
		sqlString += "'', ";
		sqlString += "'" + DateLog + "') ";

		ExecuteQuery(sqlString);

		if(mail)
		{
			string notifyFrom = ConfigurationSettings.AppSettings["notifyError"];
			string notifyTo = ConfigurationSettings.AppSettings["emailNotify"];
			CommonClass.SendMail(notifyFrom, notifyTo,"","", "ERROR: Custom log", sqlString, null);
		}
	}

	public static void WriteFileLog(Exception Ex, string method, string comment, string query, string fichero, bool mail)
	{

		SqlExceptionModel objException = DataModel(Ex, method, comment, query);

		string log = string.Empty;
		string DateLog = CommonClass.DateToSqlServer("", true, CommonClass.DateType.Long);
		// Each field is wrapped in double quotes and followed by a semicolon and a space; the line
		// ends with a newline.
		log = "\"" + objException.UserId + "\"; ";
		log += "\"" + objException.App + "\"; ";
		log += "\"" + objException.StackTrace + "\"; ";
		log += "\"" + objException.Method.Replace("'", "''") + "\"; ";
		log += "\"" + objException.Message.Replace("'", "''") + "\"; ";
		log += "\"" + objException.Source.Replace("'", "''") + "\"; ";
		log += "\"" + objException.ExceptionType.Replace("'", "''") + "\"; ";
		log += "\"" + objException.Comment + "\"; ";
		// ToFile writes with WriteLine, so each entry is followed by this newline and then a line
		// terminator.
		log += "\"" + DateLog + "\"\n";
		// The LogFile setting is prepended by plain concatenation, so it must end with a path
		// separator to name a folder.
		fichero = ConfigurationManager.AppSettings["LogFile"] + fichero;
		CommonClass.ToFile(fichero, log);			

		if(mail)
		{
			string notifyFrom = ConfigurationManager.AppSettings["notifyError"];
			string notifyTo = ConfigurationManager.AppSettings["emailNotify"];
			// Unlike the other two publishers, these settings are read through
			// ConfigurationManager; the mail body is the log line.
			CommonClass.SendMail(notifyFrom, notifyTo,"","", "ERROR: Write File Log", log, null);
		}
	}
}
}
