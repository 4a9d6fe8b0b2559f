/*
 * One customer row, as CustomerBL reads it and the account API returns it.
 */
namespace BOL
{
    public class Customer
    {
        public int CustomerID { get; set; }
        public long AccountNo { get; set; }
        public string CustomerName { get; set; }
    }
}
