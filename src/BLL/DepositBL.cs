/*
 * Fetches the deposit statement rows from sp_GetDepositStatement, making one
 * DepositStatementViewModel per row in the order the procedure returns them. Each call opens its
 * own connection, and the using blocks close it before the list is returned.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using BOL;

namespace BLL
{
    public class DepositBL
    {
        public List<DepositStatementViewModel> GetDepositStatement(DateTime? StartDate, DateTime? EndDate, long? AccountNo)
        {
            List<DepositStatementViewModel> deposits = new List<DepositStatementViewModel>();
            string con = ConfigurationManager.ConnectionStrings["DBConnection"].ToString();

            using (SqlConnection sqlConn = new SqlConnection(con))
            using (SqlCommand sqlCmd = new SqlCommand("sp_GetDepositStatement", sqlConn))
            {
                sqlCmd.CommandType = CommandType.StoredProcedure;
                // A null bound is sent as SQL NULL. A date before 1753 does not fit
                // SqlDbType.DateTime and raises SqlTypeException, which the report tests expect to
                // reach the caller.
                sqlCmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = (object)StartDate ?? DBNull.Value;
                sqlCmd.Parameters.Add("@EndDate", SqlDbType.DateTime).Value = (object)EndDate ?? DBNull.Value;
                // A null account returns every account, and the tests show that both date bounds
                // are inclusive.
                sqlCmd.Parameters.Add("@AccountNo", SqlDbType.BigInt).Value = (object)AccountNo ?? DBNull.Value;
                sqlConn.Open();

                using (SqlDataReader reader = sqlCmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        deposits.Add(new DepositStatementViewModel
                        {
                            AccountLabel = reader["AccountLabel"].ToString(),
                            DepositDate = Convert.ToDateTime(reader["DepositDate"]),
                            USD = Convert.ToDecimal(reader["USD"]),
                            ZAR = Convert.ToDecimal(reader["ZAR"])
                        });
                    }
                }
            }
            return deposits;
        }
    }
}
