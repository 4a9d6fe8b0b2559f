/*
 * Builds NPOI cell styles for the report sheets. Each public getter picks a font size in points,
 * boldness and horizontal alignment, and passes them to CreateStyle, which adds a new font and a
 * new cell style to the given workbook. Nothing is cached, so every call adds one more style to
 * that workbook, and a style can only be used in the workbook that created it.
 */
using NPOI.SS.UserModel;

namespace Kafaala_Reports
{
    public class ReportStyles
    {
        public ICellStyle GetHeaderStylesForCompanyInfo(IWorkbook workbook)
        {
            return CreateStyle(workbook, 16, true, HorizontalAlignment.Center);
        }

        public ICellStyle GetHeaderStylesForReportTitle(IWorkbook workbook)
        {
            return CreateStyle(workbook, 12, true, HorizontalAlignment.Center);
        }

        public ICellStyle GetHeaderStylesForReportDate(IWorkbook workbook)
        {
            return CreateStyle(workbook, 10, false, HorizontalAlignment.Center);
        }

        public ICellStyle GetBoldTextWithCenterAlignedStyle(IWorkbook workbook)
        {
            return CreateStyle(workbook, 10, true, HorizontalAlignment.Center);
        }

        public ICellStyle GetBoldTextWithLeftAlignedThinBorderBottomStyle(IWorkbook workbook)
        {
            ICellStyle style = CreateStyle(workbook, 10, true, HorizontalAlignment.Left);
            // This is the only getter that adds a border: a thin line under the cell, on top of
            // bold, left-aligned 10-point text.
            style.BorderBottom = BorderStyle.Thin;
            return style;
        }

        public ICellStyle GetFooterStyle(IWorkbook workbook)
        {
            return CreateStyle(workbook, 8, false, HorizontalAlignment.Left);
        }

        private ICellStyle CreateStyle(IWorkbook workbook, short fontSize, bool bold, HorizontalAlignment alignment)
        {
            IFont font = workbook.CreateFont();
            font.FontHeightInPoints = fontSize;
            if (bold)
            {
                font.Boldweight = (short)FontBoldWeight.Bold;
            }

            ICellStyle style = workbook.CreateCellStyle();
            style.SetFont(font);
            style.Alignment = alignment;
            return style;
        }
    }
}
