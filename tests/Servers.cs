using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace mivibex.library.exception.Tests
{
/// <summary>
/// Arranca un servidor local para las pruebas, espera a que acepte conexiones y lo para al final
/// </summary>
public class LocalServer : IDisposable
{
	private readonly Process process;

	public LocalServer(string file, string arguments, int port)
	{
		process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
		for(int i = 0; ; i++)
		{
			try
			{
				using(new TcpClient("127.0.0.1", port)) return;
			}
			catch(SocketException) when (i < 100)
			{
				Thread.Sleep(100);
			}
		}
	}

	public void Dispose()
	{
		process.Kill();
		process.WaitForExit();
	}
}

/// <summary>
/// El sustituto de SQL Server (stubs/sqlserver.py) en el puerto de ConnectionLOG
/// </summary>
public class SqlServerStub : LocalServer
{
	private static readonly string Connection = ConfigurationManager.AppSettings["ConnectionLOG"];
	private static readonly int Port = int.Parse(new SqlConnectionStringBuilder(Connection).DataSource.Split(',')[1]);

	public SqlServerStub() : base("python3", "sqlserver.py " + Port + " _EXCEPTIONLOGS.sql", Port)
	{
	}

	/// <summary>
	/// Lee las filas de _EXCEPTIONLOGS
	/// </summary>
	public static List<string[]> Rows()
	{
		List<string[]> rows = new List<string[]>();
		using(SqlConnection conn = new SqlConnection(Connection))
		{
			conn.Open();
			SqlDataReader reader = new SqlCommand("select User_ID, App, StackTrace, Method, Message, Source, ExceptionType, Comment from _EXCEPTIONLOGS", conn).ExecuteReader();
			while(reader.Read())
				rows.Add(Enumerable.Range(0, 8).Select(i => reader[i] as string).ToArray());
		}
		return rows;
	}

	/// <summary>
	/// Una excepción lanzada y capturada
	/// </summary>
	public static Exception Thrown(string message)
	{
		try
		{
			throw new InvalidOperationException(message);
		}
		catch(Exception ex)
		{
			return ex;
		}
	}
}

/// <summary>
/// El servidor SMTP de aiosmtpd en el puerto 25, con una carpeta de correo nueva
/// </summary>
public class SmtpServer : LocalServer
{
	public static readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

	public SmtpServer() : base("/usr/bin/python3", "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + MailFolder(), 25)
	{
	}

	private static string MailFolder()
	{
		foreach(string sub in new[] { "cur", "new", "tmp" })
			Directory.CreateDirectory(Path.Combine(Folder, sub));
		return Folder;
	}
}

[CollectionDefinition("Servers")]
public class Servers : ICollectionFixture<SqlServerStub>
{
}
}
