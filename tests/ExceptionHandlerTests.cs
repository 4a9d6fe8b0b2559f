/*
 * Checks that ExceptionHandler.LogError stores one ExceptionLog row for the current request and
 * sends one mail, which is read back from the mail sink's log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class ExceptionHandlerTests
{
    // Where the mail sink that tests/run.sh starts prints the mails it receives.
    const string MailLog = "/tmp/kafaala-mail.log";

    [Fact]
    public void LogErrorWritesOneExceptionLogRowAndMailsTheFirstAddressWithTheOthersInCc()
    {
        TestSupport.ResetDatabase("");
        TestSupport.SignInRequest();
        string mark = Guid.NewGuid().ToString("N");
        try
        {
            // A GUID in "N" form has 32 characters, so the message is 5032 characters long, and
            // the assert proves it is stored whole.
            throw new InvalidOperationException(mark + new string('x', 5000));
        }
        catch (Exception e)
        {
            ExceptionHandler.LogError(e);
        }

        Assert.Equal("1|" + (mark.Length + 5000) + "|http://127.0.0.1/DepositStatement.aspx|False",
            TestSupport.Psql("SELECT count(*), max(length(Message)), max(RequestURL), max(UserAuthentication) FROM ExceptionLog"));
        string mail = null;
        // The mail may arrive late, so the log is read up to 50 times, 100 ms apart, which is
        // about five seconds in all.
        for (int tries = 0; mail == null && tries < 50; tries++, Thread.Sleep(100))
        {
            mail = File.ReadAllText(MailLog).Split(new[] { "MESSAGE FOLLOWS" }, StringSplitOptions.None).FirstOrDefault(m => m.Contains(mark));
        }
        Assert.Contains("To: <admin@kafaala.local>", mail);
        Assert.Contains("Cc: <support@kafaala.local>", mail);
    }
}
