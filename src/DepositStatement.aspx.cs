/*
 * Turns query-string filters into a deposit statement download. Page_Load parses them into
 * ReportParams, builds a DepositStatementReport and writes its PDF or Excel bytes to the response.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using BOL;
using Kafaala_Reports;
using KafaalaSystem.App_Code;

namespace KafaalaSystem
{
    public class DepositStatement : Page
    {
        protected Literal Message;

        protected void Page_Load(object sender, EventArgs e)
        {
            string format = Request.QueryString["Format"];
            if (string.IsNullOrEmpty(format))
            {
                return;
            }

            string fromDate = Request.QueryString["FromDate"];
            string toDate = Request.QueryString["ToDate"];
            string accountNo = Request.QueryString["AccountNo"];
            ReportParams reportParams = new ReportParams();
            try
            {
                MyDateParser dateParser = new MyDateParser();
                reportParams.StartDate = dateParser.ParseThisDate(fromDate);
                reportParams.EndDate = dateParser.ParseThisDate(toDate);
                reportParams.AccountNo = string.IsNullOrEmpty(accountNo) ? (long?)null : Convert.ToInt64(accountNo);
            }
            catch (Exception)
            {
                // ToLiteral quotes and escapes the text so it fits inside the script as a
                // JavaScript string. Returning here renders the page with the alert and no file.
                Message.Text = "<script>alert(" + StringHelper.ToLiteral("Please enter From Date and To Date as dd/MM/yyyy, and a numeric Account No or none.") + ");</script>";
                return;
            }
            // With no account, both texts read "All"; otherwise both show the number as it was
            // typed, for example "1001".
            reportParams.FromAccountText = reportParams.ToAccountText = reportParams.AccountNo == null ? "All" : accountNo;

            User user = (User)Session["User"];
            // The subtitle reuses the raw query strings, and hh with tt gives a 12-hour time such
            // as "05:30 PM".
            DepositStatementReport report = new DepositStatementReport(user.Company.CompanyName, "Deposit Statement",
                "From " + fromDate + " To " + toDate, "Printed on " + DateTime.Now.ToString("dd/MM/yyyy hh:mm tt"));
            // Only the exact value "PDF" gives a PDF; any other non-empty Format, such as "Excel",
            // gives an .xls file.
            bool pdf = format == "PDF";
            MemoryStream file = pdf ? report.CreatePDF(reportParams) : report.CreateExcel(reportParams);

            Response.ContentType = pdf ? "application/pdf" : "application/vnd.ms-excel";
            Response.AddHeader("Content-Disposition", "attachment; filename=DepositStatement." + (pdf ? "pdf" : "xls"));
            Response.BinaryWrite(file.ToArray());
            // Ends the response so that no page markup follows the file bytes.
            Response.End();
        }
    }
}
