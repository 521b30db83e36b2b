/*
 * With the SQL stub and a local SMTP server running, checks that PublisherLogSql with mail on
 * sends one message carrying the insert statement.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace mivibex.library.exception.Tests
{
[Collection("Servers")]
public class MailTests : IClassFixture<SmtpServer>
{
	[Fact]
	public void PublisherLogSqlMailsTheRecord()
	{
		SqlExceptionManager.PublisherLogSql(SqlServerStub.Thrown("mailed"), "MailMethod", "", "", true);
		// Single fails unless exactly one mail arrived in the fresh folder.
		string[] mail = File.ReadAllLines(Directory.GetFiles(Path.Combine(SmtpServer.Folder, "new")).Single());
		Assert.Contains("From: <notify@example.com>", mail);
		Assert.Contains("To: <admin@example.com>", mail);
		Assert.Contains("Subject: ERROR: MailMethod", mail);
		Assert.Contains(mail, line => line.StartsWith("insert into _EXCEPTIONLOGS") && line.Contains("'MailMethod'"));
	}
}
}
