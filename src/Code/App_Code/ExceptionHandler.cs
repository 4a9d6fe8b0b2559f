/*
 * Records an exception together with details of the current HTTP request and user, either as a row
 * written through a stored procedure or as an HTML email, depending on two app settings. LogError
 * is the entry point: it reads the EnableLog and EnableLogEmail flags and calls HandleException
 * and then SendExceptionMail, so one exception can produce both outputs. Both paths read
 * HttpContext.Current and its user identity, so they need a live request. The database row keeps
 * only the innermost exception's details, while the email lists every exception in the chain.
 */
using System;
using System.Linq;
using System.Web;
using System.Configuration;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Security.Principal;
using System.Diagnostics;
using System.Web.Mail;

/// <summary>
/// The instance properties are named after the parameters that HandleException passes to the stored
/// procedure; the static methods work from their own local variables.
/// </summary>
public class ExceptionHandler
{
    // Mapping to ExceptionLog Table
    public int EventId { get; set; }
    public DateTime? LogDateTime { get; set; }
    public string Source { get; set; }
    public string Message { get; set; } 
    public string QueryString { get; set; }
    public string TargetSite { get; set; }
    public string StackTrace { get; set; }
    public string ServerName { get; set; }
    public string RequestURL { get; set; }
    public string UserAgent { get; set; }
    public string UserIP { get; set; }
    public string UserAuthentication { get; set; }
    public string UserName { get; set; }

    // Error Logger
    public static void LogError(Exception oEx)
    {
        // Convert.ToBoolean returns false for a missing key (null), so an absent setting turns
        // that output off; text other than "True" or "False" (case-insensitive, surrounding spaces
        // allowed) throws a FormatException.
        bool EnableLog = Convert.ToBoolean(ConfigurationManager.AppSettings["EnableLog"]);
        bool EnableLogEmail = Convert.ToBoolean(ConfigurationManager.AppSettings["EnableLogEmail"]);

        if (EnableLog)
        {
            // Log to database
            HandleException(oEx);
        }

        // Checked independently of EnableLog, so with both flags true the database write runs
        // first, and any exception it lets through stops the email from being sent.
        if (EnableLogEmail)
        {
            // Log to email
            SendExceptionMail(oEx);
        }
    }

    #region Error Logging to Database
    public static void HandleException(Exception ex)
    {
        // Every request and user value below comes from this context, so the method assumes it is
        // called while a request is being handled.
        HttpContext context = HttpContext.Current;

        // Get the connection string
        string con = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();

        // Current date and time
        string LogDate = DateTime.Now.ToString("g");

        // URL that the user requested
        string RequestURL = context.Request.Url != null ? context.Request.Url.ToString() : string.Empty;
        // QueryString.ToString() renders the collection as URL-encoded name=value pairs joined by
        // &, or as an empty string when there are none.
        string QueryString = context.Request.QueryString != null ? context.Request.QueryString.ToString() : string.Empty;

        // Define the ServerName variable
        string ServerName = string.Empty;
        // Store HTTP referer information in the ServerName variable
        if (context.Request.ServerVariables["HTTP_REFERER"] != null)
        {
            ServerName = context.Request.ServerVariables["HTTP_REFERER"].ToString();
        }

        // get User Agent
        string UserAgent = context.Request.UserAgent != null ? context.Request.UserAgent : string.Empty;
        // get User IP Address
        string UserIP = context.Request.UserHostAddress != null ? context.Request.UserHostAddress : string.Empty;

        // get user authentication status
        string UserAuthentication = context.User.Identity.IsAuthenticated.ToString() != null ? context.User.Identity.IsAuthenticated.ToString() : string.Empty;

        // get username
        string UserName = context.User.Identity.Name != null ? context.User.Identity.Name : string.Empty;

        // initialize temp holding
        string Message = string.Empty;
        string Source = string.Empty;
        string TargetSite = string.Empty;
        string StackTrace = string.Empty;

        // Each pass overwrites the four values, so after the loop they hold the details of the
        // innermost exception; for a wrapper exception around an inner one, only the inner one is
        // stored.
        while (ex != null)
        {
            // Get message
            Message = ex.Message;

            // Get source object
            Source = ex.Source;

            // Get target site
            TargetSite = ex.TargetSite.ToString();

            // Get the stack trace. it actually shows correct/original line numbers 
            // if pdb file are present on server.
            StackTrace = ex.StackTrace;

            ex = ex.InnerException;
        }

        // Store exception information to DB based upon connection string defined in Web.Config file
        if (con.Length > 0)
        {
            // Calls the stored procedure sp_LogExceptionToDB with twelve input parameters and one
            // integer output parameter.
            SqlCommand sqlCmd = new SqlCommand();
            sqlCmd.CommandType = System.Data.CommandType.StoredProcedure;
            sqlCmd.CommandText = "sp_LogExceptionToDB";

            SqlConnection sqlConn = new SqlConnection(con);
            sqlCmd.Connection = sqlConn;
            // The connection is opened before the try, so a failure to open it propagates to the
            // caller rather than being written to the event log.
            sqlConn.Open();

            try
            {
                sqlCmd.Parameters.Add(new SqlParameter("@Source", Source));
                // The log time is sent as text in the current culture's short date and time
                // pattern ("g"), not as a DateTime value.
                sqlCmd.Parameters.Add(new SqlParameter("@LogDateTime", LogDate));
                sqlCmd.Parameters.Add(new SqlParameter("@Message", Message));
                sqlCmd.Parameters.Add(new SqlParameter("@QueryString", QueryString));
                sqlCmd.Parameters.Add(new SqlParameter("@TargetSite", TargetSite));
                sqlCmd.Parameters.Add(new SqlParameter("@StackTrace", StackTrace));
                sqlCmd.Parameters.Add(new SqlParameter("@ServerName", ServerName));
                sqlCmd.Parameters.Add(new SqlParameter("@RequestURL", RequestURL));
                sqlCmd.Parameters.Add(new SqlParameter("@UserAgent", UserAgent));
                sqlCmd.Parameters.Add(new SqlParameter("@UserIP", UserIP));
                sqlCmd.Parameters.Add(new SqlParameter("@UserAuthentication", UserAuthentication));
                sqlCmd.Parameters.Add(new SqlParameter("@UserName", UserName));

                SqlParameter outputValue = new SqlParameter("@EventId", SqlDbType.Int);
                outputValue.Direction = System.Data.ParameterDirection.Output;
                sqlCmd.Parameters.Add(outputValue);

                sqlCmd.ExecuteNonQuery();

                sqlCmd.Dispose();
                sqlConn.Close();

            }
            catch (Exception e)
            {
                // Insert Error to Event Log
                EventLog.WriteEntry(e.Source, "Database Error From Exception Log!", EventLogEntryType.Error, 65535);
            }
            finally
            {
                // Runs whether or not the insert failed. It releases the command and the
                // connection, and after a successful insert it repeats the calls made at the end
                // of the try.
                sqlCmd.Dispose();
                sqlConn.Close();
            }

        }
    }
    #endregion

    #region Error Logging to Email
    /// <summary>
    /// Builds the HTML email body: request and user fields first, then one block for each
    /// exception. Each label is bold and each entry ends with &lt;br /&gt;. Values are
    /// HTML-encoded, so markup in a URL, header or message appears as text.
    /// </summary>
    protected static string FormatExceptionDescription(Exception e)
    {
        StringBuilder sb = new StringBuilder();
        HttpContext context = HttpContext.Current;

        sb.Append("<b>Time of Error: </b>" + DateTime.Now.ToString("g") + "<br />");
        sb.Append("<b>URL:</b> " + HttpUtility.HtmlEncode(context.Request.Url) + "<br />");
        sb.Append("<b>QueryString: </b> " + HttpUtility.HtmlEncode(context.Request.QueryString.ToString()) + "<br />");
        sb.Append("<b>Server Name: </b> " + HttpUtility.HtmlEncode(context.Request.ServerVariables["SERVER_NAME"]) + "<br />");
        sb.Append("<b>User Agent: </b>" + HttpUtility.HtmlEncode(context.Request.UserAgent) + "<br />");
        sb.Append("<b>User IP: </b>" + HttpUtility.HtmlEncode(context.Request.UserHostAddress) + "<br />");
        sb.Append("<b>User Host Name: </b>" + HttpUtility.HtmlEncode(context.Request.UserHostName) + "<br />");
        // IsAuthenticated is a bool, so its "True" or "False" text is appended without encoding.
        sb.Append("<b>User is Authenticated: </b>" + context.User.Identity.IsAuthenticated.ToString() + "<br />");
        sb.Append("<b>User Name: </b>" + HttpUtility.HtmlEncode(context.User.Identity.Name) + "<br />");
        
        // Print Exception details, outermost first.
        while (e != null)
        {
            // Unlike the database path, every exception in the InnerException chain gets its own
            // block here, outermost first.
            sb.Append("<b>Message: </b>" + HttpUtility.HtmlEncode(e.Message) + "<br />");
            sb.Append("<b> Source: </b>" + HttpUtility.HtmlEncode(e.Source) + "<br />");
            sb.Append("<b>TargetSite: </b>" + HttpUtility.HtmlEncode(e.TargetSite) + "<br />");
            sb.Append("<b>StackTrace: </b>" + HttpUtility.HtmlEncode(e.StackTrace) + "<br />");
            sb.Append(Environment.NewLine + "<br />");
            e = e.InnerException;
        }

        sb.Append("--------------------------------------------------------<br />");
        sb.Append("Regards,<br />");
        sb.Append("Admin");
        return sb.ToString();
    }

    public static void SendExceptionMail(Exception e)
    {
        // The setting holds pipe-separated recipients. An empty value skips the email entirely.
        string SendTo = ConfigurationManager.AppSettings["LogToEmail"].ToString();
        
        if (SendTo.Length > 0)
        {
            // For the value "a|b|c", To becomes "a" and the loop below builds Cc as "b;c".
            string[] To = SendTo.Split(Convert.ToChar("|"));
            MailMessage message = new MailMessage();
            message.BodyFormat = MailFormat.Html;
            message.To = To[0];
        
            // Add CC if has more recipients
            for (int i = 1; i < To.Length; i++)
            {
                    // The first extra recipient is assigned directly and each later one is
                    // appended after a semicolon.
                    message.Cc = string.IsNullOrEmpty(message.Cc) ? To[i] : message.Cc + ";" + To[i];
            }

            // Email to be sent from
            string From = ConfigurationSettings.AppSettings["LogFromEmail"].ToString();
            // Read through ConfigurationSettings, which uses the same appSettings section as
            // ConfigurationManager.
            message.From = From;

            // Email subject
            message.Subject = "Report Portal: Exception dated " + DateTime.Now + " !";

            // format exception details && assign to message body
            string eText = FormatExceptionDescription(e);
            message.Body = eText;

            //Update SmtpServer
            SmtpMail.SmtpServer = ConfigurationManager.AppSettings["smtpServer"].ToString();

            // send email message
            try
            {
                // SmtpServer is a static property, so it is set on every call before sending. Send
                // failures are rethrown to the caller of LogError.
                SmtpMail.Send(message);
            }
            catch(Exception)
            {
                throw;
            }
        }
    }
    #endregion

}
