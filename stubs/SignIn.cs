// Stand-in for the sign-in, which this code does not hold: it signs each new session in as a user
// of the company that appSettings CompanyName and DecimalPoint describe.
using System;
using System.Configuration;
using System.Web.SessionState;
using BOL;

namespace KafaalaSystem
{
    public static class SignIn
    {
        public static void SignInUser(HttpSessionState session)
        {
            session["User"] = new User
            {
                Company = new Company
                {
                    CompanyName = ConfigurationManager.AppSettings["CompanyName"],
                    DecimalPoint = Convert.ToInt32(ConfigurationManager.AppSettings["DecimalPoint"])
                }
            };
        }
    }
}
