/*
 * Web API controller serving customer reads through CustomerBL: GET without an id returns the full
 * list, and GET with an id returns one customer.
 */
using System.Collections.Generic;
using System.Web;
using BOL;
using BLL;
using System.Web.Http;

namespace KafaalaSystem
{
    public class AccountController : ApiController
    {
        public IEnumerable<Customer> Get()
        {
            return new CustomerBL().GetAll();                      
        }

        public Customer Get(int id)
        {            
            CustomerBL customerBL = new CustomerBL();
            Customer customer = new Customer();
            // Returns whatever GetByID yields for the id, replacing the Customer created just
            // above.
            customer = customerBL.GetByID(id);

            return customer;        
        }

        public void Post([FromBody]string value)
        {
        }

        public void Put(int id, [FromBody]string value)
        {
        }

        public void Delete(int id)
        {
        }
    }  
}
