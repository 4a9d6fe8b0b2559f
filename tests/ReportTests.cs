/*
 * Checks the PDF and Excel output of DepositStatementReport, and the total row of ExcelDocument,
 * against a small January data set. xUnit builds a new instance for each test, so the constructor
 * resets the database and signs in a request before every test. The February deposit lies outside
 * every range used.
 */
using System;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using BOL;
using Kafaala_Reports;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using UglyToad.PdfPig;
using Xunit;

public class ReportTests
{
    /// <summary>
    /// These parameters are static and shared by the tests. AccountNo stays null, so both customers
    /// are listed.
    /// </summary>
    static ReportParams January = new ReportParams
    {
        StartDate = new DateTime(2026, 1, 1), EndDate = new DateTime(2026, 1, 31), FromAccountText = "All", ToAccountText = "All"
    };

    public ReportTests()
    {
        TestSupport.ResetDatabase("INSERT INTO Customers (AccountNo, CustomerName) VALUES (1001, 'Ali Hassan'), (1002, 'Maryam Noor');"
            + "INSERT INTO Deposits VALUES (1001, '2026-01-05', 100.456, 2000), (1002, '2026-01-06', 50, 900.5), (1001, '2026-02-01', 7, 7);");
        TestSupport.SignInRequest();
    }

    [Fact]
    public void PdfListsEachDepositRoundedToTheCompanyDecimalPointWithTotals()
    {
        // The report is built here without the printed-on argument.
        byte[] pdf = new DepositStatementReport("Kafaala System", "Deposit Statement", "From 01/01/2026 To 31/01/2026")
            .CreatePDF(January).ToArray();

        using (PdfDocument document = PdfDocument.Open(pdf))
        {
            string text = string.Join(" ", document.GetPage(1).GetWords().Select(w => w.Text));
            // 100.456 rounds to 100.46. The totals are 100.46 + 50 = 150.46 and 2000 + 900.5 =
            // 2,900.50.
            Assert.Contains("1001 - Ali Hassan 05/01/2026 100.46 2000.00 1002 - Maryam Noor 06/01/2026 50.00 900.50 TOTAL 150.46 2,900.50", text);
            Assert.Contains("DEPOSIT STATEMENT", text);
            Assert.Contains("Page 1 of 1", text);
        }
    }

    [Fact]
    public void ADataLayerErrorReachesTheCallerOfEitherFormat()
    {
        // SqlDbType.DateTime starts at 1753, so the 1700 start date fails in the data layer.
        ReportParams before1753 = new ReportParams { StartDate = new DateTime(1700, 1, 1), EndDate = new DateTime(2026, 1, 31) };
        DepositStatementReport report = new DepositStatementReport("Kafaala System", "Deposit Statement", "From 01/01/1700 To 31/01/2026");

        Assert.Throws<SqlTypeException>(() => report.CreatePDF(before1753));
        Assert.Throws<SqlTypeException>(() => report.CreateExcel(before1753));
    }

    [Fact]
    public void ExcelHasHeaderRowsDepositRowsSumFormulasAndTheFooterNote()
    {
        // Deleting the file first shows that CreateExcel builds the workbook in memory and leaves
        // no such file on disk.
        File.Delete("ReportData.core.xls");
        MemoryStream xls = new DepositStatementReport("Kafaala System", "Deposit Statement", "From 01/01/2026 To 31/01/2026", "Printed on 11/12/2026")
            .CreateExcel(January);
        Assert.False(File.Exists("ReportData.core.xls"));

        // Rewinds the stream before HSSFWorkbook reads it.
        xls.Position = 0;
        ISheet sheet = new HSSFWorkbook(xls).GetSheetAt(0);
        Func<int, int, string> cell = (row, column) => sheet.GetRow(row).GetCell(column).ToString();
        Assert.Equal(new[] { "Kafaala System", "Deposit Statement", "From 01/01/2026 To 31/01/2026" }, new[] { cell(0, 0), cell(1, 0), cell(2, 0) });
        // Row 3 is left empty, and the column headings are on row 4 (counting from zero).
        Assert.Equal(new[] { "Account", "Date", "USD", "ZAR" }, Enumerable.Range(0, 4).Select(c => cell(4, c)));
        Assert.Equal(new[] { "1001 - Ali Hassan", "05/01/2026", "100.46", "2000" }, Enumerable.Range(0, 4).Select(c => cell(5, c)));
        Assert.Equal(new[] { "1002 - Maryam Noor", "06/01/2026", "50", "900.5" }, Enumerable.Range(0, 4).Select(c => cell(6, c)));
        // Formulas use one-based Excel rows, so data rows 5 and 6 become C6:C7. ToString shows the
        // formula, not its value.
        Assert.Equal(new[] { "TOTAL", "SUM(C6:C7)", "SUM(D6:D7)" }, new[] { cell(7, 0), cell(7, 2), cell(7, 3) });
        Assert.Equal("Note", cell(11, 0));
        string n = Environment.NewLine;
        // Within the note cell, each label is separated from its value by a line break.
        Assert.Equal("From Account: " + n + "All, To Account: " + n + "All, From Date: " + n + "01/01/2026, To Date: " + n + "31/01/2026", cell(12, 0));
        Assert.Equal("Printed on 11/12/2026", cell(14, 0));
    }

    [Fact]
    public void RowTotalIsRoundedToTheDecimalPointOrLeftEmptyWithoutAnAmount()
    {
        ISheet sheet = new HSSFWorkbook().CreateSheet();
        ICellStyle style = sheet.Workbook.CreateCellStyle();
        ExcelDocument excelDocument = new ExcelDocument();

        // 1234.567 is rounded to the company's decimal point, two places here, which gives
        // 1234.57.
        Assert.Equal(1234.57, excelDocument.GenerateRowTotal(sheet, 0, style, style, "TOTAL", "1234.567").GetCell(1).NumericCellValue);
        // Without an amount, the total cell holds an empty string.
        Assert.Equal("", excelDocument.GenerateRowTotal(sheet, 1, style, style, "TOTAL").GetCell(1).StringCellValue);
    }
}
