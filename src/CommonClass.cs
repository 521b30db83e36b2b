/*
 * Helpers for the exception logger: the current time as an unpadded SQL Server date string,
 * appending a line to a text file, and sending HTML mail through the SMTP server named by the
 * MailServidor setting.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Mail;

namespace mivibex.library.exception

{
internal class CommonClass
{

	public enum DateType
	{
	    Long = 0,
		Short = 1
	}

	public static DateTime SystemDate()
    {
		return DateTime.Now;
    }

	public static string DateToSqlServer(string date, bool systemDate, DateType tipo)
	{
		// Formato fecha 
			
		DateTime dateSystem;
		// When systemDate is false the given string is returned unchanged and tipo is ignored.
		if(systemDate)
		{
			dateSystem = SystemDate();
			// Parts are not zero-padded: day 5 of month 3 at 14:07:09 becomes year-3-5 14:7:9 with
			// Long and year-3-5 with Short.
			date = dateSystem.Year.ToString() + "-" + dateSystem.Month.ToString()+ "-" + dateSystem.Day.ToString();
			
			switch(tipo)
			{
				case DateType.Long:
					date = date + " " + dateSystem.Hour.ToString()+ ":" 
						+ dateSystem.Minute.ToString() + ":" + dateSystem.Second.ToString();
					break;
			}
		}
		return date;
	}		

	/// <summary>
	/// Escritura de Logs en un fichero
	/// </summary>
	/// 
	public static void ToFile(string sfile,string texto) 
	{
		StreamWriter  sw;
		FileInfo fi = new FileInfo(sfile);
		// Existing files are appended to, so every call adds one line; missing files are created.
		if(File.Exists(sfile)) sw = fi.AppendText(); 
		else sw = fi.CreateText();    
		try
		{
			sw.WriteLine(texto);
		}
		finally
		{
			sw.Close();
		}
	}

	/// <summary>
	/// Envía mensajes por email
	/// </summary>
	public static void SendMail(string from, string to, string cc, string bcc,string subject,string body, string attch)
	{
		 try
		 {
			 // Enviar Mensaje
			MailMessage MyMail = new MailMessage(); 

			MyMail.From = from; 		
			MyMail.To = to; 
			if(cc!=string.Empty)MyMail.Cc = cc; 
			if(bcc!=string.Empty)MyMail.Bcc = bcc; 
			MyMail.Subject = subject; 
			MyMail.Body = body; 
			MyMail.BodyFormat = MailFormat.Html; 
			MyMail.Priority = MailPriority.Normal; 

			if (attch!= null)
			{
				MyMail.Attachments.Add(new MailAttachment(attch)); 
			}
        
			string MailServer = ConfigurationSettings.AppSettings["MailServidor"]; 
			SmtpMail.SmtpServer = MailServer; 

			SmtpMail.Send(MyMail); 
		}
		catch(Exception ex)
		{
			// Passing false for mail keeps a failed send from triggering another mail.
			SqlExceptionManager.PublisherLogSql(ex, "SendMail", "Error enviando mails","", false);
		}
	}
}
}
