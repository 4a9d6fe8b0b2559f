/*
 * Reads customers through stored procedures on the DBConnection connection string. Both public
 * methods go through ReadCustomers, which opens a new connection on each call, runs the named
 * procedure with the given parameters and maps each row to a Customer. GetByID then keeps the
 * first row, or null when there is none.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using BOL;

namespace BLL
{
    public class CustomerBL
    {
        public List<Customer> GetAll()
        {
            return ReadCustomers("sp_GetAllCustomers");
        }

        public Customer GetByID(int id)
        {
            List<Customer> customers = ReadCustomers("sp_GetCustomerByID", new SqlParameter("@CustomerID", id));
            // An ID with no row, such as 99 in the tests, gives null rather than an exception.
            return customers.Count > 0 ? customers[0] : null;
        }

        private List<Customer> ReadCustomers(string procedure, params SqlParameter[] parameters)
        {
            List<Customer> customers = new List<Customer>();
            string con = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();

            using (SqlConnection sqlConn = new SqlConnection(con))
            using (SqlCommand sqlCmd = new SqlCommand(procedure, sqlConn))
            {
                sqlCmd.CommandType = CommandType.StoredProcedure;
                sqlCmd.Parameters.AddRange(parameters);
                sqlConn.Open();

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A DBNull in CustomerID or AccountNo makes Convert throw, while a DBNull
                        // name becomes an empty string through ToString.
                        customers.Add(new Customer
                        {
                            CustomerID = Convert.ToInt32(reader["CustomerID"]),
                            AccountNo = Convert.ToInt64(reader["AccountNo"]),
                            CustomerName = reader["CustomerName"].ToString()
                        });
                    }
                }
            }
            return customers;
        }
    }
}
