/*
 * Checks the customer and deposit data paths against a freshly reset database, first through the
 * account API controller and then through DepositBL directly.
 */
using System;
using System.Linq;
using BLL;
using BOL;
using KafaalaSystem;
using Xunit;

public class DatabaseTests
{
    /// <summary>
    /// The customers are inserted without IDs. The reset restarts identities, so the two customers
    /// get IDs 1 and 2.
    /// </summary>
    const string Customers = "INSERT INTO Customers (AccountNo, CustomerName) VALUES (1001, 'Ali Hassan'), (1002, 'Maryam Noor');";

    [Fact]
    public void AccountControllerReturnsAllCustomersAndTheOneAskedFor()
    {
        TestSupport.ResetDatabase(Customers);
        AccountController controller = new AccountController();

        Assert.Equal(new[] { "1 1001 Ali Hassan", "2 1002 Maryam Noor" },
            controller.Get().Select(c => c.CustomerID + " " + c.AccountNo + " " + c.CustomerName));
        Customer customer = controller.Get(2);
        Assert.Equal(1002, customer.AccountNo);
        Assert.Equal("Maryam Noor", customer.CustomerName);
        // An unknown ID gives null, not an exception.
        Assert.Null(controller.Get(99));
    }

    [Fact]
    public void DepositStatementKeepsTheDateRangeWithBothEndsAndTheAccountAskedFor()
    {
        // The deposits one day before and one day after January sit just outside the range, and
        // the 1002 row tests the account filter.
        TestSupport.ResetDatabase(Customers + "INSERT INTO Deposits VALUES (1001, '2025-12-31', 1, 1), (1001, '2026-01-01', 2.5, 20), "
            + "(1002, '2026-01-15', 3, 30), (1001, '2026-01-31', 4, 40), (1001, '2026-02-01', 5, 50);");
        DepositBL depositBL = new DepositBL();

        // The "0.####" format drops trailing zeros, so 2.5 and 20 print as "2.5" and "20".
        Assert.Equal(new[] { "1001 - Ali Hassan 01/01/2026 2.5 20", "1002 - Maryam Noor 15/01/2026 3 30", "1001 - Ali Hassan 31/01/2026 4 40" },
            depositBL.GetDepositStatement(new DateTime(2026, 1, 1), new DateTime(2026, 1, 31), null)
                .Select(d => d.AccountLabel + " " + d.DepositDate.ToString("dd/MM/yyyy") + " " + d.USD.ToString("0.####") + " " + d.ZAR.ToString("0.####")));
        Assert.Equal(new[] { 2.5m, 4m },
            depositBL.GetDepositStatement(new DateTime(2026, 1, 1), new DateTime(2026, 1, 31), 1001).Select(d => d.USD));
    }
}
