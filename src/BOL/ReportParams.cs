/*
 * Filters for a statement report. A null AccountNo means all accounts, and the two account texts
 * appear in the Excel note.
 */
using System;

namespace BOL
{
    public class ReportParams
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public long? AccountNo { get; set; }
        public string FromAccountText { get; set; }
        public string ToAccountText { get; set; }
    }
}
