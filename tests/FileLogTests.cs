/*
 * Checks that each WriteFileLog call, with mail off, appends one line of quoted fields joined by
 * "; " to a uniquely named file, deleted afterwards.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace mivibex.library.exception.Tests
{
public class FileLogTests
{
	[Fact]
	public void WriteFileLogAppendsALineARecord()
	{
		string fichero = Guid.NewGuid() + ".log";
		// The path is plain concatenation, so the LogFile setting must carry its own trailing
		// separator.
		string path = ConfigurationManager.AppSettings["LogFile"] + fichero;
		Exception ex = SqlServerStub.Thrown("file log");
		try
		{
			SqlExceptionManager.WriteFileLog(ex, "FileMethod", "file comment", "select 3", fichero, false);
			SqlExceptionManager.WriteFileLog(ex, "FileMethod", "file comment", "select 3", fichero, false);
			// Blank lines are dropped before counting.
			string[] lines = File.ReadAllLines(path).Where(line => line != "").ToArray();
			Assert.Equal(2, lines.Length);
			foreach(string line in lines)
			{
				Assert.StartsWith("\"ASPNET\"; \"TestApp\"; \"", line);
				Assert.Contains(nameof(SqlServerStub.Thrown), line);
				// The message gains the method name and the source gains the query.
				Assert.Contains("\"; \"FileMethod\"; \"file log FileMethod\"; \"" + ex.Source + " - SQL: select 3\"; \"System.InvalidOperationException\"; \"file comment\"; \"", line);
			}
		}
		finally
		{
			File.Delete(path);
		}
	}
}
}
