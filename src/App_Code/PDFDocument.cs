/*
 * Abstract base for PDF report builders. Subclasses set up the page and return iTextSharp table
 * cells for headers, values, indented values and totals. They can use a shared helper to limit
 * alignment codes to supported values.
 */
using System;
using System.Web;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Kafaala_Reports
{
    public abstract class PDFDocument
    {
        public abstract void SetupPDFDocument(Rectangle pageSize, int leftMargin, int rightMargin, int topMargin, int bottomMargin);
        public abstract PdfPCell GenerateCellHeader(String cellName, int horizontalAlignment);
        public abstract PdfPCell GenerateCellValue(String cellValue, int horizontalAlignment);
        public abstract PdfPCell GenerateCellWithIndent(int padLeft, String cellValue, int horizontalAlignment);
        public abstract PdfPCell GenerateRowTotalCellValue(int padLeft, String cellValue, int horizontalAlignment);

        /// <summary>
        /// Only left, right and center pass through unchanged; any other code, such as
        /// Element.ALIGN_JUSTIFIED, becomes ALIGN_LEFT.
        /// </summary>
        protected int GetValidAlignment(int horizontalAlignment)
        {
            if (horizontalAlignment != Element.ALIGN_LEFT &&
               horizontalAlignment != Element.ALIGN_RIGHT &&
               horizontalAlignment != Element.ALIGN_CENTER)
            {
                horizontalAlignment = Element.ALIGN_LEFT;
            }

            return horizontalAlignment;
        }
    }
}
