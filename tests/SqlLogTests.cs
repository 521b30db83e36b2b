/*
 * Logs against the SQL stub and reads rows back in the column order of Rows(): user, app, stack
 * trace, method, message, source, exception type, comment.
 */
using System;
using System.Linq;
using Xunit;

namespace mivibex.library.exception.Tests
{
[Collection("Servers")]
public class SqlLogTests
{
	[Fact]
	public void PublisherLogSqlWritesTheExceptionRow()
	{
		Exception ex = SqlServerStub.Thrown("can't open");
		SqlExceptionManager.PublisherLogSql(ex, "SqlMethod", "sql comment", "select 1", false);
		// Rows accumulate in the shared stub, so each test picks its own by method name.
		string[] row = SqlServerStub.Rows().Single(r => r[3] == "SqlMethod");
		Assert.Equal(new[] { "ASPNET", "TestApp" }, row.Take(2));
		Assert.Contains(nameof(SqlServerStub.Thrown), row[2]);
		Assert.Equal("can't open SqlMethod", row[4]);
		Assert.Equal(ex.Source + " - SQL: select 1", row[5]);
		Assert.Equal(new[] { "System.InvalidOperationException", "sql comment" }, row.Skip(6));
	}

	[Fact]
	public void PublisherLogSqlWithNoExceptionStoresTheQuery()
	{
		// With no exception, the source column holds only the query.
		SqlExceptionManager.PublisherLogSql(null, "QueryMethod", "", "update T set A = 'b'", false);
		Assert.Equal("update T set A = 'b'", SqlServerStub.Rows().Single(r => r[3] == "QueryMethod")[5]);
	}

	[Fact]
	public void PublisherCustomLogWritesTheText()
	{
		SqlExceptionManager.PublisherCustomLog("it's custom", false);
		Assert.Contains(SqlServerStub.Rows(), r => r[0] == "CUSTOM LOG" && r[1] == "TestApp" && r[2] == "it's custom");
	}

	[Fact]
	public void AFailedMailIsLogged()
	{
		// No SMTP server runs for this class, so the send fails and is itself logged as a SendMail
		// row.
		SqlExceptionManager.PublisherLogSql(SqlServerStub.Thrown("no smtp"), "NoSmtpMethod", "", "", true);
		Assert.Contains(SqlServerStub.Rows(), r => r[3] == "SendMail" && r[7] == "Error enviando mails");
	}
}
}
