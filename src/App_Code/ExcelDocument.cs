/*
 * Builds two-column NPOI spreadsheet rows for reports. Each method creates the row at the given
 * index on the sheet and fills cells 0 and 1: a header with text, a blank row, or a bold total
 * whose amount is rounded to a fixed number of decimals. The constructor reads the session's User,
 * so it needs a live HTTP session.
 */
using NPOI.SS.UserModel;
using System;
using System.Web;
using BOL;
namespace Kafaala_Reports
{
    public class ExcelDocument
    {
        private int _decimalPoint;
        private string _decimalPointFormat;

        User user = (User)HttpContext.Current.Session["User"];

        public ExcelDocument()
        {
            _decimalPoint = 2;
            // The doubled braces escape to literal braces, so with 2 decimals the format is
            // "{0:N2}".
            _decimalPointFormat = String.Format("{{0:N{0}}}", _decimalPoint);
        }

        public IRow GenerateHeaderRow(ISheet sheet, int rowIndex, string rowText)
        {
            IRow row = sheet.CreateRow(rowIndex);
            row.CreateCell(0).SetCellValue(rowText);
            row.CreateCell(1).SetCellValue(String.Empty);

            return row;
        }

        public IRow GenerateEmptyRow(ISheet sheet, int rowIndex)
        {
            IRow row = sheet.CreateRow(rowIndex);
            row.CreateCell(0).SetCellValue(String.Empty);
            row.CreateCell(1).SetCellValue(String.Empty);
            
            return row;
        }

        public IRow GenerateRowTotal(ISheet sheet, int rowIndex, ICellStyle column1BoldStyle, ICellStyle column2BoldStyle, string totalText, string totalAmount = null)
        {
            IRow row = sheet.CreateRow(rowIndex);

            ICell column1Cell = row.CreateCell(0);
            column1Cell.SetCellValue(totalText);
            column1Cell.CellStyle = column1BoldStyle;

            ICell column2Cell = row.CreateCell(1);
            // An amount of "1234.567" becomes "1,234.57" through N2 and then the double 1234.57;
            // both the parse and the format use the current culture.
            if (String.IsNullOrEmpty(totalAmount))
                column2Cell.SetCellValue(String.Empty);
            else
                column2Cell.SetCellValue(Convert.ToDouble(String.Format(_decimalPointFormat, Convert.ToDecimal(totalAmount))));
            column2Cell.CellStyle = column2BoldStyle;

            return row;
        }
    }
}
