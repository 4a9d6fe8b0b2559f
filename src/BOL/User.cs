/*
 * The signed-in user kept in Session["User"], which is read for its company.
 */
namespace BOL
{
    public class User
    {
        public Company Company { get; set; }
    }
}
