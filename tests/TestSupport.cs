using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Hosting;
using System.Web.SessionState;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
    // Empties the tables of the PostgreSQL database behind the SQL Server stand-in, then runs sql on it.
    public static void ResetDatabase(string sql)
    {
        // RESTART IDENTITY makes IDs start at 1 in every test. CASCADE lets the tables be
        // truncated despite the references between them. Tests run one at a time because they
        // share this database and HttpContext.Current.
        Psql("TRUNCATE Deposits, Customers, ExceptionLog RESTART IDENTITY CASCADE; " + sql);
    }

    public static string Psql(string sql)
    {
        // -qAt prints bare values separated by "|". ON_ERROR_STOP makes any failing statement give
        // a non-zero exit code.
        ProcessStartInfo start = new ProcessStartInfo("psql", "-qAt -v ON_ERROR_STOP=1 -h 127.0.0.1 -U kafaala -d kafaala")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        start.EnvironmentVariables["PGPASSWORD"] = "kafaala";
        using (Process psql = Process.Start(start))
        {
            psql.StandardInput.Write(sql);
            // Closing input lets psql run the statements and exit.
            psql.StandardInput.Close();
            // Reading before WaitForExit avoids a deadlock when the output fills the pipe.
            string output = psql.StandardOutput.ReadToEnd();
            psql.WaitForExit();
            Assert.Equal(0, psql.ExitCode);
            return output.Trim();
        }
    }

    // A request of a new session, signed in as the site's Session_Start does it.
    public static void SignInRequest()
    {
        // As the web host does: the application is the repository root, and its settings are its Web.config.
        AppDomain.CurrentDomain.SetData(".appVPath", "/");
        AppDomain.CurrentDomain.SetData(".appPath", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..")));
        AppDomain.CurrentDomain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
        HttpContext context = new HttpContext(new SimpleWorkerRequest("DepositStatement.aspx", "", new StringWriter()));
        // An empty name gives an unauthenticated identity.
        context.User = new GenericPrincipal(new GenericIdentity(""), new string[0]);
        // The session times out after 20 minutes and is marked new.
        SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
            new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
        HttpContext.Current = context;
        // This is the same sign-in that the site's Session_Start runs.
        KafaalaSystem.SignIn.SignInUser(context.Session);
    }
}
