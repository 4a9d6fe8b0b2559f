/*
 * Company details; DecimalPoint is how many decimal places report amounts are rounded to.
 */
namespace BOL
{
    public class Company
    {
        public string CompanyName { get; set; }
        public int DecimalPoint { get; set; }
    }
}
