/*
 * Checks the date formats MyDateParser accepts and the escaping StringHelper.ToLiteral does for
 * the page's alert script.
 */
using System;
using KafaalaSystem.App_Code;
using Xunit;

public class HelperTests
{
    [Fact]
    public void MyDateParserReadsDayMonthYearAndAGivenFormat()
    {
        MyDateParser parser = new MyDateParser();

        Assert.Equal(new DateTime(2026, 3, 31), parser.ParseThisDate("31/03/2026"));
        Assert.Equal(new DateTime(2026, 3, 31), parser.ParseThisDate("2026-03-31", "yyyy-MM-dd"));
        // Month 31 does not exist, so a month-first date fails under the default dd/MM/yyyy.
        Assert.Throws<FormatException>(() => parser.ParseThisDate("03/31/2026"));
        Assert.Throws<FormatException>(() => parser.ParseThisDate("31/03/2026", "yyyy-MM-dd"));
    }

    [Fact]
    public void ToLiteralEscapesQuotesBackslashControlAndNonAsciiCharacters()
    {
        Assert.Equal("\"It\\'s \\\"due\\\"\"", StringHelper.ToLiteral("It's \"due\""));
        Assert.Equal("\"C:\\\\x\\r\\n\\t\\0\"", StringHelper.ToLiteral("C:\\x\r\n\t\0"));
        Assert.Equal("\"caf\\u00e9 \\u0001\"", StringHelper.ToLiteral("caf\u00e9 \u0001"));
    }
}
