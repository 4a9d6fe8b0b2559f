/*
 * One statement line: an account label, the deposit date and its USD and ZAR amounts.
 */
using System;

namespace BOL
{
    public class DepositStatementViewModel
    {
        public string AccountLabel { get; set; }
        public DateTime DepositDate { get; set; }
        public decimal USD { get; set; }
        public decimal ZAR { get; set; }
    }
}
