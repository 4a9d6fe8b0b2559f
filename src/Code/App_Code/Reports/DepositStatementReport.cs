/*
 * Builds a deposit statement for a date range and returns it in a MemoryStream, either as an .xls
 * workbook built with NPOI or as an A4 PDF built with iTextSharp. CreateExcel and CreatePDF each
 * store the report parameters and load rows from DepositBL. Each then writes one line per deposit
 * with account, date, USD and ZAR, and ends with a TOTAL line. The Excel path moves a shared
 * rowIndex through header, column titles, data, blank rows and footer notes, and its total is a
 * SUM formula whose first row depends on that layout. The PDF path adds up the totals in code.
 * Amounts are rounded to the company's DecimalPoint, taken from the User held in session.
 */
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using BOL;
using NPOI.SS.Util;
using BLL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;

namespace Kafaala_Reports
{
    /// <summary>
    /// Overrides the document setup and cell-building members of PDFDocument. The workbook, sheet,
    /// row cursor and PDF objects are kept in fields, so each report is built on a new instance.
    /// </summary>
    public class DepositStatementReport : PDFDocument
    {
        // PDF File Generators
        private Document pdfDoc;
        private PdfWriter PDFWriter;
        private PdfPTable table;
        private MemoryStream PDFData;

        // Excel File Generators
        private HSSFWorkbook workbook;
        private ISheet sheet;
        private IRow row;
        private MemoryStream ExcelData;
        /// <summary>
        /// Zero-based index of the next sheet row. Every Excel step creates its row at this index
        /// and then increments it.
        /// </summary>
        private int rowIndex;
        /// <summary>
        /// startRow, endRow and startColumn stay 0 and endColumn is 2, so every merged region spans
        /// columns A to C (indices 0 to 2).
        /// </summary>
        private int startRow;
        private int endRow;
        private int startColumn;
        private int endColumn = 2;

        // Other Objects
        private ExcelDocument excelDocument;
        private ReportStyles reportStyles;
        private User user;
        private List<DepositStatementViewModel> accountsList;
        private ReportParams rptParams;

        // these variables need to be inherited from the page codebehind file
        private string _companyName;
        private string _reportTitle;
        private string _reportDate;
        /// <summary>
        /// Read only for the last Excel footer line. The three-argument constructor leaves it null,
        /// and the PDF path does not use it.
        /// </summary>
        private string _footerDateText;

        public DepositStatementReport(string CompanyName, string ReportTitle, string ReportDate)
        {
            _companyName = CompanyName;
            _reportTitle = ReportTitle;
            _reportDate = ReportDate;
            excelDocument = new ExcelDocument();
            reportStyles = new ReportStyles();
            rptParams = new ReportParams();
            
            // Rows read user.Company for the company name and the number of decimal places, so a
            // User must be stored in session under "user" when the object is created.
            user = (User)HttpContext.Current.Session["user"];
        }

        /// <summary>
        /// Runs the three-argument constructor first, then adds the footer text.
        /// </summary>
        public DepositStatementReport(string CompanyName, string ReportTitle, string ReportDate, string FooterDateText)
            : this(CompanyName, ReportTitle, ReportDate)
        {
            _footerDateText = FooterDateText;
        }

        private void LoadReportData(DateTime? StartDate, DateTime? EndDate, long? AccountNo = null)
        {
            accountsList = new List<DepositStatementViewModel>();

            try
            {
                // Replaces the whole list on each call. Any exception from the business layer
                // reaches the caller unchanged.
                accountsList = new DepositBL().GetDepositStatement(StartDate, EndDate, AccountNo);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// AppendLine adds a newline after each label, so the value starts the next line. With "A"
        /// and "B" as accounts, the text begins "From Account: ", newline, "A, To Account: ",
        /// newline, "B, " and continues the same way for the dates.
        /// </summary>
        private string BuildParametersList(string FromAccountText, string ToAccountText, string StartDate, string EndDate)
        {
            StringBuilder sb = new StringBuilder();

            // Build the information about the report parameters
            sb.AppendLine("From Account: ").AppendFormat("{0}", FromAccountText).Append(", ");
            sb.AppendLine("To Account: ").AppendFormat("{0}", ToAccountText).Append(", ");
            sb.AppendLine("From Date: ").AppendFormat("{0}", StartDate).Append(", ");
            sb.AppendLine("To Date: ").AppendFormat("{0}", EndDate);

            return sb.ToString();
        }

        /// <summary>
        /// The call order fixes the sheet layout: header rows 0 to 2, a blank row 3, column titles
        /// at row 4 and data from row 5. The SUM formula in the total row assumes this layout. Data
        /// is loaded only after the headers exist.
        /// </summary>
        public MemoryStream CreateExcel(ReportParams reportParams)
        {
            rptParams = new ReportParams();
            rptParams = reportParams;

            SetupExcelDocument();
            SetupSheetHeader();
            SetupSheetDataHeaders();

            LoadReportData(reportParams.StartDate, reportParams.EndDate, reportParams.AccountNo);
            LoopThroughDataContentAsExcel();

            // Three blank rows separate the total from the footer notes.
            GenerateEmptyRows(3);
            GenerateFooterNotes();

            ExcelData = GetExcelDataAsMemoryStream();
            return ExcelData;
        }

        /// <summary>
        /// HSSFWorkbook produces the binary .xls format, with a single sheet.
        /// </summary>
        private void SetupExcelDocument()
        {
            string sheetName = "Deposit Statement";
            workbook = new HSSFWorkbook();
            sheet = workbook.CreateSheet(sheetName);
        }

        private void SetupSheetHeader()
        {
            row = sheet.CreateRow(rowIndex);
            ICell cell1 = row.CreateCell(0);
            // The company name comes from the session user, not from the CompanyName given to the
            // constructor; that value only reaches the PDF page event helper.
            cell1.SetCellValue(user.Company.CompanyName);
            cell1.CellStyle = new ReportStyles().GetHeaderStylesForCompanyInfo(workbook);

            // With startRow, endRow and startColumn at 0 and endColumn at 2, this merges A1:C1.
            // The next two merges add 1 and 2 to the rows, and they line up with the cells only
            // because rowIndex starts at 0.
            CellRangeAddress range1 = new CellRangeAddress(startRow, endRow, startColumn, endColumn);
            sheet.AddMergedRegion(range1);
            rowIndex++;

            row = sheet.CreateRow(rowIndex);
            ICell cell2 = row.CreateCell(0);
            cell2.SetCellValue(_reportTitle);
            cell2.CellStyle = new ReportStyles().GetHeaderStylesForReportTitle(workbook);

            CellRangeAddress range2 = new CellRangeAddress(startRow + 1, endRow + 1, startColumn, endColumn);
            sheet.AddMergedRegion(range2);
            rowIndex++;

            row = sheet.CreateRow(rowIndex);
            ICell cell3 = row.CreateCell(0);
            cell3.SetCellValue(_reportDate);
            cell3.CellStyle = new ReportStyles().GetHeaderStylesForReportDate(workbook);

            CellRangeAddress range3 = new CellRangeAddress(startRow + 2, endRow + 2, startColumn, endColumn);
            sheet.AddMergedRegion(range3);
            rowIndex++;

            // empty line
            row = new ExcelDocument().GenerateEmptyRow(sheet, rowIndex);
            // After the blank row, rowIndex is 4, where the column titles go.
            rowIndex++;
        }

        private void SetupSheetDataHeaders()
        {
            // Column titles go at zero-based row 4 (Excel row 5) across columns A to D. Each cell
            // gets a new bold, centred style object.
            row = sheet.CreateRow(rowIndex);
            ICell cell1 = row.CreateCell(0);
            cell1.SetCellValue("Account");
            cell1.CellStyle = new ReportStyles().GetBoldTextWithCenterAlignedStyle(workbook);

            ICell cell2 = row.CreateCell(1);
            cell2.SetCellValue("Date");
            cell2.CellStyle = new ReportStyles().GetBoldTextWithCenterAlignedStyle(workbook);

            ICell cell3 = row.CreateCell(2);
            cell3.SetCellValue("USD");
            cell3.CellStyle = new ReportStyles().GetBoldTextWithCenterAlignedStyle(workbook);

            ICell cell4 = row.CreateCell(3);
            cell4.SetCellValue("ZAR");
            cell4.CellStyle = new ReportStyles().GetBoldTextWithCenterAlignedStyle(workbook);

            rowIndex++;
        }
        
        private void LoopThroughDataContentAsExcel()
        {
            foreach (DepositStatementViewModel account in accountsList)
            {
                row = sheet.CreateRow(rowIndex);
                row.CreateCell(0).SetCellValue(account.AccountLabel);
                // The date is stored as dd/MM/yyyy text, not as an Excel date value.
                row.CreateCell(1).SetCellValue(account.DepositDate.ToString("dd/MM/yyyy"));
                // decimal.Round uses banker's rounding by default, so with DecimalPoint 2 the
                // value 2.345 becomes 2.34 and 2.355 becomes 2.36 before conversion to double.
                row.CreateCell(2).SetCellValue(Convert.ToDouble(decimal.Round(account.USD, user.Company.DecimalPoint)));
                row.CreateCell(3).SetCellValue(Convert.ToDouble(decimal.Round(account.ZAR, user.Company.DecimalPoint)));
                rowIndex++;
            }

            // Style for the total row: hairline top border, double bottom border and bold font,
            // applied to columns A, C and D. Column B of this row is not created.
            ICellStyle paymentStyle = workbook.CreateCellStyle();
            paymentStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Hair;
            paymentStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Double;

            IFont boldFont = workbook.CreateFont();
            boldFont.Boldweight = (short)FontBoldWeight.Bold;
            paymentStyle.SetFont(boldFont);

            row = sheet.CreateRow(rowIndex);
            ICell cellA = row.CreateCell(0);
            cellA.SetCellValue("TOTAL");
            cellA.CellStyle = paymentStyle;

            // Excel rows are one-based, so zero-based data row 5 is Excel row 6. With three
            // deposits, data fills Excel rows 6 to 8 and rowIndex is 8 here, so the formula
            // becomes SUM(C6:C8). The current rowIndex equals the Excel number of the last data
            // row.
            int startIndex = 6;

            ICell cellC = row.CreateCell(2);
            cellC.CellStyle = paymentStyle;
            cellC.SetCellType(CellType.Formula);
            // The formula is stored in the cell and evaluated by the spreadsheet program; no value
            // is computed in code.
            cellC.CellFormula = string.Format("SUM(C{0}:C{1})", startIndex, rowIndex);

            ICell cellD = row.CreateCell(3);
            cellD.CellStyle = paymentStyle;
            cellD.SetCellType(CellType.Formula);
            cellD.CellFormula = string.Format("SUM(D{0}:D{1})", startIndex, rowIndex);
            rowIndex++;
        }

        private void GenerateEmptyRows(int TotalNumberOfRows)
        {
            // Creates TotalNumberOfRows blank rows through ExcelDocument and advances rowIndex
            // once for each.
            for (int counter = 1; counter <= TotalNumberOfRows; counter++)
            {
                row = excelDocument.GenerateEmptyRow(sheet, rowIndex); // empty line
                rowIndex++;
            }
        }

        private void GenerateFooterNotes()
        {
            row = sheet.CreateRow(rowIndex);
            ICell cellNoteHeader = row.CreateCell(0);
            cellNoteHeader.SetCellValue("Note");
            // The "Note" heading and each line below it are merged across columns A to C on their
            // own row.
            cellNoteHeader.CellStyle = reportStyles.GetBoldTextWithLeftAlignedThinBorderBottomStyle(workbook);

            CellRangeAddress range1 = new CellRangeAddress(rowIndex, rowIndex, startColumn, endColumn);
            sheet.AddMergedRegion(range1);
            rowIndex++;

            row = sheet.CreateRow(rowIndex);
            ICell cellNote = row.CreateCell(0);
            // The parameter summary is built from rptParams, so CreateExcel must set it before
            // this runs.
            cellNote.SetCellValue(BuildParametersList(rptParams.FromAccountText, rptParams.ToAccountText, rptParams.StartDate.ToString("dd/MM/yyyy"), rptParams.EndDate.ToString("dd/MM/yyyy")));
            cellNote.CellStyle = reportStyles.GetFooterStyle(workbook);

            CellRangeAddress range2 = new CellRangeAddress(rowIndex, rowIndex, startColumn, endColumn);
            sheet.AddMergedRegion(range2);
            rowIndex++;

            // A single blank row separates the parameter note from the footer date text.
            row = excelDocument.GenerateEmptyRow(sheet, rowIndex); // empty line
            rowIndex++;

            row = sheet.CreateRow(rowIndex);
            ICell cellFooter = row.CreateCell(0);
            cellFooter.SetCellValue(_footerDateText);
            cellFooter.CellStyle = reportStyles.GetFooterStyle(workbook);

            CellRangeAddress range3 = new CellRangeAddress(rowIndex, rowIndex, startColumn, endColumn);
            sheet.AddMergedRegion(range3);
            rowIndex++;
        }
        
        private MemoryStream GetExcelDataAsMemoryStream()
        {
            // Write the stream data of workbook to the local path in order to debug file issue, when debugging is enabled
            if (HttpContext.Current.IsDebuggingEnabled)
            {
                // A relative path, so it resolves against the process's current directory.
                // FileMode.Create overwrites the file on each debug run.
                string filePath = "ReportData.core.xls";
                using (FileStream file = new FileStream(filePath, FileMode.Create))
                {
                    workbook.Write(file);
                }
            }

            // Write the stream data of workbook to a memory stream
            MemoryStream memStream = new MemoryStream();
            // The same workbook is written again, this time into memory, which is the stream the
            // caller receives.
            workbook.Write(memStream);
            return memStream;
        }

        public MemoryStream CreatePDF(ReportParams reportParams)
        {
            rptParams = new ReportParams();
            rptParams = reportParams;

            // iTextSharp margins are in points (1/72 inch), applied to an A4 page.
            int leftMargin = 25;
            int rightMargin = 25;
            int topMargin = 60;
            int bottomMargin = 50;
            
            SetupPDFDocument(PageSize.A4, leftMargin, rightMargin, topMargin, bottomMargin);
            // Four columns. Cells are always added in groups of four, so each group fills exactly
            // one table row.
            table = new PdfPTable(4);
            SetupDataHeaders();

            LoadReportData(rptParams.StartDate, rptParams.EndDate, rptParams.AccountNo);
            LoopThroughDataContentAsPDF();
                        
            // Stops pdfDoc.Close() from also closing PDFData, so the returned stream can still be
            // read. It must be set before Close.
            PDFWriter.CloseStream = false;

            // The whole table is added once, after all rows are filled. iTextSharp splits it
            // across pages as needed.
            pdfDoc.Add(table);
            pdfDoc.Close();
            
            return PDFData;
        }

        public override void SetupPDFDocument(Rectangle pageSize, int leftMargin, int rightMargin, int topMargin, int bottomMargin)
        {
            PDFData = new MemoryStream();
            pdfDoc = new Document(pageSize, leftMargin, rightMargin, topMargin, bottomMargin);
            // Binds the document to the memory stream. Content added to pdfDoc is written into
            // PDFData.
            PDFWriter = PdfWriter.GetInstance(pdfDoc, PDFData);
            // Asks PDF viewers to open with the outline (bookmarks) panel shown.
            PDFWriter.ViewerPreferences = PdfWriter.PageModeUseOutlines;
            PDFWriter.PageEvent = new ReportEventHelper(_companyName, _reportTitle, _reportDate);

            pdfDoc.Open(); // We have to open page event after we have setup page event handler above
        }

        private void SetupDataHeaders()
        {
            table.WidthPercentage = 98;
            // Relative widths: Account takes 60 of every 100 units of the table's 98% page width,
            // Date 10, and USD and ZAR 15 each.
            float[] headers = { 60, 10, 15, 15 };

            table.SetWidths(headers);
            table.HorizontalAlignment = Element.ALIGN_LEFT;
            table.SpacingBefore = 80f;
            table.SpacingAfter = 30f;
            table.DefaultCell.Border = Rectangle.NO_BORDER;
            // Marks the first row as a header, which iTextSharp repeats at the top of each page
            // the table spans.
            table.HeaderRows = 1;

            // These header cells use the same formatting as GenerateCellHeader, but with fixed
            // alignments and no call to GetValidAlignment.
            PdfPCell cell1 = new PdfPCell(new Phrase("Account", FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            cell1.HorizontalAlignment = Element.ALIGN_LEFT;
            cell1.BorderWidthLeft = 0f;
            cell1.BorderWidthRight = 0f;
            cell1.PaddingTop = 3f;
            cell1.PaddingBottom = 3f;
            cell1.BorderColor = BaseColor.Black;

            PdfPCell cell2 = new PdfPCell(new Phrase("Date", FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            cell2.HorizontalAlignment = Element.ALIGN_RIGHT;
            cell2.BorderWidthLeft = 0f;
            cell2.BorderWidthRight = 0f;
            cell2.PaddingTop = 3f;
            cell2.PaddingBottom = 3f;
            cell2.BorderColor = BaseColor.Black;

            PdfPCell cell3 = new PdfPCell(new Phrase("USD", FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            cell3.HorizontalAlignment = Element.ALIGN_RIGHT;
            cell3.BorderWidthLeft = 0f;
            cell3.BorderWidthRight = 0f;
            cell3.PaddingTop = 3f;
            cell3.PaddingBottom = 3f;
            cell3.BorderColor = BaseColor.Black;

            PdfPCell cell4 = new PdfPCell(new Phrase("ZAR", FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            cell4.HorizontalAlignment = Element.ALIGN_RIGHT;
            cell4.BorderWidthLeft = 0f;
            cell4.BorderWidthRight = 0f;
            cell4.PaddingTop = 3f;
            cell4.PaddingBottom = 3f;
            cell4.BorderColor = BaseColor.Black;

            table.AddCell(cell1);
            table.AddCell(cell2);
            table.AddCell(cell3);
            table.AddCell(cell4);
        }

        private void LoopThroughDataContentAsPDF()
        {
            string accountName;
            DateTime depositDate;
            decimal USD;
            decimal ZAR;
            // Running totals start at zero. With an empty list the TOTAL row shows zero amounts.
            decimal _TOTAL_USD = 0;
            decimal _TOTAL_ZAR = 0;

            foreach (DepositStatementViewModel account in accountsList)
            {
                accountName = account.AccountLabel;
                depositDate = account.DepositDate;
                // Rounded values are for display only; the totals below add the raw amounts.
                USD = decimal.Round(account.USD, user.Company.DecimalPoint);
                ZAR = decimal.Round(account.ZAR, user.Company.DecimalPoint);

                PdfPCell cell1 = new PdfPCell(new Phrase(accountName, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                cell1.HorizontalAlignment = Element.ALIGN_LEFT;
                cell1.Border = Rectangle.NO_BORDER;

                PdfPCell cell2 = new PdfPCell(new Phrase(depositDate.ToString("dd/MM/yyyy"), FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                cell2.HorizontalAlignment = Element.ALIGN_LEFT;
                cell2.Border = Rectangle.NO_BORDER;

                // Convert.ToString uses the current culture without thousand separators, and
                // rounding adds no trailing zeros: 1234.5 prints as "1234.5", not "1234.50".
                PdfPCell cell3 = new PdfPCell(new Phrase(Convert.ToString(USD), FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                cell3.HorizontalAlignment = Element.ALIGN_RIGHT;
                cell3.Border = Rectangle.NO_BORDER;

                PdfPCell cell4 = new PdfPCell(new Phrase(Convert.ToString(ZAR), FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
                cell4.HorizontalAlignment = Element.ALIGN_RIGHT;
                cell4.Border = Rectangle.NO_BORDER;

                table.AddCell(cell1);
                table.AddCell(cell2);
                table.AddCell(cell3);
                table.AddCell(cell4);

                // The totals use the unrounded amounts. Two rows of 0.004 each display as 0.00,
                // yet their total is 0.008, which prints as 0.01.
                _TOTAL_USD += account.USD;
                _TOTAL_ZAR += account.ZAR;
            }

            PdfPCell cellTotalLabel = GenerateRowTotalCellValue(0, "TOTAL", Element.ALIGN_LEFT);
            PdfPCell cellTDate = GenerateRowTotalCellValue(0, string.Empty, Element.ALIGN_LEFT);
            // Format "N" plus DecimalPoint with en-US gives fixed decimals and comma thousand
            // separators whatever the server culture; for example, 1234.5 with DecimalPoint 2
            // becomes "1,234.50".
            PdfPCell cellTotalUSD = GenerateRowTotalCellValue(0, _TOTAL_USD.ToString("N" + user.Company.DecimalPoint, CultureInfo.GetCultureInfo("en-US")), Element.ALIGN_RIGHT);
            PdfPCell cellTotalZAR = GenerateRowTotalCellValue(0, _TOTAL_ZAR.ToString("N" + user.Company.DecimalPoint, CultureInfo.GetCultureInfo("en-US")), Element.ALIGN_RIGHT);

            table.AddCell(cellTotalLabel);
            table.AddCell(cellTDate);
            table.AddCell(cellTotalUSD);
            table.AddCell(cellTotalZAR);
        }

        /// <summary>
        /// Builds a bold header cell with a black border and no left or right border. Alignment
        /// passes through GetValidAlignment.
        /// </summary>
        public override PdfPCell GenerateCellHeader(string cellName, int horizontalAlignment)
        {
            PdfPCell cell1 = new PdfPCell(new Phrase(cellName, FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            cell1.HorizontalAlignment = GetValidAlignment(horizontalAlignment);
            cell1.BorderWidthLeft = 0f;
            cell1.BorderWidthRight = 0f;
            cell1.PaddingTop = 3f;
            cell1.PaddingBottom = 3f;
            cell1.BorderColor = BaseColor.Black;
            return cell1;
        }

        /// <summary>
        /// Builds a normal-weight, borderless value cell. Alignment passes through
        /// GetValidAlignment.
        /// </summary>
        public override PdfPCell GenerateCellValue(string cellValue, int horizontalAlignment)
        {
            PdfPCell pdfCell = new PdfPCell(new Phrase(cellValue, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            pdfCell.HorizontalAlignment = GetValidAlignment(horizontalAlignment);
            pdfCell.Border = Rectangle.NO_BORDER;
            return pdfCell;
        }

        /// <summary>
        /// Prefixes the value with padLeft spaces, so 4 gives four leading spaces; a negative count
        /// makes PadLeft throw ArgumentOutOfRangeException. The alignment is used as given.
        /// </summary>
        public override PdfPCell GenerateCellWithIndent(int padLeft, string cellValue, int horizontalAlignment)
        {
            PdfPCell cell = new PdfPCell(new Phrase(("".PadLeft(padLeft)) + cellValue, FontFactory.GetFont("Arial", 9, Font.NORMAL, BaseColor.Black)));
            cell.HorizontalAlignment = horizontalAlignment;
            cell.Border = Rectangle.NO_BORDER;
            return cell;
        }

        /// <summary>
        /// Builds a bold cell with only a gray top border, which the PDF path uses for every cell
        /// of the TOTAL row.
        /// </summary>
        public override PdfPCell GenerateRowTotalCellValue(int padLeft, string cellValue, int horizontalAlignment)
        {
            PdfPCell pdfCell = new PdfPCell(new Phrase(("".PadLeft(padLeft)) + cellValue, FontFactory.GetFont("Arial", 9, Font.BOLD, BaseColor.Black)));
            pdfCell.HorizontalAlignment = horizontalAlignment;
            pdfCell.BorderColor = BaseColor.Gray;
            pdfCell.Border = Rectangle.TOP_BORDER;
            return pdfCell;
        }
    }
}
