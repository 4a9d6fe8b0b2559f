/*
 * Sets up the site at startup: Web API routes, a per-session sign-in that fills Session["User"]
 * for the statement page, and logging of unhandled errors.
 */
using System;
using System.Web;
using System.Web.Http;

namespace KafaalaSystem
{
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            // Because id is optional, api/account lists all customers and api/account/1 returns
            // one.
            GlobalConfiguration.Configure(config =>
                config.Routes.MapHttpRoute("DefaultApi", "api/{controller}/{id}", new { id = RouteParameter.Optional }));
        }

        protected void Session_Start(object sender, EventArgs e)
        {
            SignIn.SignInUser(Session);
        }

        protected void Application_Error(object sender, EventArgs e)
        {
            ExceptionHandler.LogError(Server.GetLastError());
        }
    }
}
