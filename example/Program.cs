using System;

namespace mivibex.library.exception.Example
{
/// <summary>
/// Ejemplo: registra una excepción en SQL, un texto libre en SQL y la excepción en un fichero, avisando por correo
/// </summary>
internal class Program
{
	private static void Main()
	{
		try
		{
			throw new InvalidOperationException("Order 42 can't be saved");
		}
		catch(Exception ex)
		{
			SqlExceptionManager.PublisherLogSql(ex, "SaveOrder", "Example", "select * from ORDERS", true);
			SqlExceptionManager.PublisherCustomLog("Example custom log", true);
			SqlExceptionManager.WriteFileLog(ex, "SaveOrder", "Example", "select * from ORDERS", "example.log", true);
			Console.WriteLine("Logged: " + ex.Message);
		}
	}
}
}
