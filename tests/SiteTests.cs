/*
 * Drives the deployed site over HTTP on port 8080. Each test starts from a database reset to one
 * customer with one January deposit.
 */
using System.Net;
using System.Text;
using Xunit;

// Through the running site (start.sh): nginx, fastcgi-mono-server4, Global.asax, the page and the API.
public class SiteTests
{
    const string Site = "http://127.0.0.1:8080/";

    public SiteTests()
    {
        TestSupport.ResetDatabase("INSERT INTO Customers (AccountNo, CustomerName) VALUES (1001, 'Ali Hassan');"
            + "INSERT INTO Deposits VALUES (1001, '2026-01-05', 100.456, 2000);");
    }

    [Fact]
    public void AccountApiAnswersTheCustomersAsJson()
    {
        using (WebClient web = new WebClient())
        {
            // The reset identity gives the customer ID 1. A list comes back as a JSON array, and a
            // single ID comes back as one object.
            Assert.Equal("[{\"CustomerID\":1,\"AccountNo\":1001,\"CustomerName\":\"Ali Hassan\"}]", web.DownloadString(Site + "api/account"));
            Assert.Equal("{\"CustomerID\":1,\"AccountNo\":1001,\"CustomerName\":\"Ali Hassan\"}", web.DownloadString(Site + "api/account/1"));
        }
    }

    [Fact]
    public void DepositStatementPageReturnsPdfAndExcelAndAMessageForAWrongDate()
    {
        string query = Site + "DepositStatement.aspx?FromDate=01/01/2026&ToDate=31/01/2026&AccountNo=1001&Format=";
        using (WebClient web = new WebClient())
        {
            // A PDF file starts with "%PDF", and ResponseHeaders holds the headers of the last
            // download.
            Assert.Equal("%PDF", Encoding.ASCII.GetString(web.DownloadData(query + "PDF"), 0, 4));
            Assert.Equal("application/pdf", web.ResponseHeaders["Content-Type"]);
            Assert.Equal(0xD0, web.DownloadData(query + "Excel")[0]);
            Assert.Equal("application/vnd.ms-excel", web.ResponseHeaders["Content-Type"]);
            // An empty FromDate fails parsing, so the page comes back as HTML with the alert
            // instead of a file.
            string page = web.DownloadString(Site + "DepositStatement.aspx?FromDate=&ToDate=31/01/2026&Format=PDF");
            Assert.Contains("<script>alert(\"Please enter From Date and To Date as dd/MM/yyyy", page);
        }
    }

    [Fact]
    public void AnUnhandledErrorOfTheSiteIsLoggedToTheDatabase()
    {
        WebException error = Assert.Throws<WebException>(() => new WebClient().DownloadString(Site + "NoSuchPage.aspx"));
        Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
        // The 404 still runs Application_Error. The reset left ExceptionLog empty, so this is its
        // only row.
        Assert.Equal("http://127.0.0.1:8080/NoSuchPage.aspx", TestSupport.Psql("SELECT RequestURL FROM ExceptionLog"));
    }
}
