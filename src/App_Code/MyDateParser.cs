/*
 * Parses date strings by exact format under the invariant culture, with day/month/four-digit-year
 * as the default.
 */
using System;
using System.Globalization;
using System.Web;

namespace KafaalaSystem.App_Code
{
    class MyDateParser
    {
        public DateTime ParseThisDate(string dateAsString)
        {
            // The "dd" and "MM" parts need two digits each, so a single-digit day fails with
            // FormatException.
            return DateTime.ParseExact(dateAsString, "dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        public DateTime ParseThisDate(string dateAsString, string dateFormat)
        {
            return DateTime.ParseExact(dateAsString, dateFormat, CultureInfo.InvariantCulture);
        }
    }
}
