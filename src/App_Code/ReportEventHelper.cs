/*
 * iTextSharp page-event handler that stamps every page with a centered header and a footer. The
 * header shows the company name, report name and report date; the footer shows "Page N of M" and
 * the print time. OnOpenDocument prepares the font, the content layer and the templates, and
 * OnEndPage then draws each page's header and footer. On each page, an empty template is placed
 * where the total page count belongs. OnCloseDocument writes that total into the template once it
 * is known, so every page shows the same count.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Web.UI.HtmlControls;
using iTextSharp.text;
using iTextSharp.text.pdf;
using BOL;
using System.Web.Http;
using System.Globalization;

public class ReportEventHelper : PdfPageEventHelper
{
    PdfContentByte cb;
    BaseFont bf = null;
    PdfTemplate template, HeaderTemplate, FooterTemplate;
    string _companyName;
    string _reportName;
    string _reportDate;

    public string CompanyName
    {
        get { return _companyName; }
        set { _companyName = value; }
    }

    public string ReportName
    {
        get { return _reportName; }
        set { _reportName = value; }
    }

    public string ReportDate
    {
        get { return _reportDate; }
        set { _reportDate = value; }
    }


    /// <summary>
    /// Reset in OnOpenDocument, so the footer time is the moment the document was opened.
    /// </summary>
    DateTime PrintTime = DateTime.Now;

    /// <summary>
    /// Takes the company name from the session User, so it needs an HTTP session holding one.
    /// </summary>
    public ReportEventHelper()
    {
        User user = (User)HttpContext.Current.Session["User"];
        _companyName = user.Company.CompanyName;
        _reportName = "Report name goes here...";
        _reportDate = "Report date goes here...";
    }

    public ReportEventHelper(string CompanyName, string ReportName, string ReportDate)
    {
        _companyName = CompanyName;
        _reportName = ReportName;
        _reportDate = ReportDate;
    }


    /// <summary>
    /// OnEndPage and OnCloseDocument use bf, cb and FooterTemplate, so this must run first.
    /// </summary>
    public override void OnOpenDocument(PdfWriter writer, Document document)
    {
        try
        {
            PrintTime = DateTime.Now;
            // Built-in Helvetica with Windows-1252 encoding, not embedded in the PDF.
            bf = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
            cb = writer.DirectContent;
            HeaderTemplate = cb.CreateTemplate(100, 100);
            // Holds the total page count, which is written only when the document closes.
            FooterTemplate = cb.CreateTemplate(50, 50);
        }
        catch (DocumentException)
        {
        }
        catch (System.IO.IOException)
        {
        }
    }

    public override void OnEndPage(PdfWriter writer, Document document)
    {
        base.OnEndPage(writer, document);

        // Each text row has an empty cell, the centered text cell, then another empty cell, so the
        // header sits in the middle third of the printable width.
        PdfPTable datesTable = new PdfPTable(3);
        datesTable.TotalWidth = document.PageSize.Width - document.LeftMargin - document.RightMargin;
        datesTable.DefaultCell.Border = Rectangle.NO_BORDER;

        datesTable.AddCell(new Paragraph());


        PdfPCell cell = new PdfPCell(GetCompanyNameParag());
        cell.HorizontalAlignment = Element.ALIGN_CENTER;
        cell.Border = Rectangle.NO_BORDER;

        datesTable.AddCell(cell);
        datesTable.AddCell(new Paragraph());



        cell.Border = Rectangle.NO_BORDER;
        datesTable.AddCell(new Paragraph());

        cell = new PdfPCell(GetReportNameParag());
        cell.HorizontalAlignment = Element.ALIGN_CENTER;
        cell.Border = Rectangle.NO_BORDER;

        datesTable.AddCell(cell);
        datesTable.AddCell(new Paragraph());


        cell.Border = Rectangle.NO_BORDER;
        datesTable.AddCell(new Paragraph());

        cell = new PdfPCell(GetReportDateParag());
        cell.HorizontalAlignment = Element.ALIGN_CENTER;
        cell.Border = Rectangle.NO_BORDER;

        datesTable.AddCell(cell);
        datesTable.AddCell(new Paragraph());


        // Two full-width blank rows add space below the report date.
        cell.Border = Rectangle.NO_BORDER;
        cell = new PdfPCell(new Paragraph(Environment.NewLine));
        cell.Border = Rectangle.NO_BORDER;
        cell.Colspan = 3;
        datesTable.AddCell(cell);


        cell = new PdfPCell(new Paragraph(Environment.NewLine));
        cell.Border = Rectangle.NO_BORDER;
        cell.Colspan = 3;
        datesTable.AddCell(cell);

        // Rows 0 to -1 mean all rows; the table goes at the left margin, 60 points above the top
        // margin line, inside the page's top margin.
        datesTable.WriteSelectedRows(0, -1, document.LeftMargin, (writer.PageSize.GetTop(document.TopMargin) + 60), writer.DirectContent);

        var pageNumber = writer.PageNumber;
        var text = "Page " + pageNumber + " of ";
        // Width of the text at 8 points, so the template lands right after "of ".
        var len = bf.GetWidthPoint(text, 8);
        var pageSize = document.PageSize;
        cb.SetRgbColorFill(100, 100, 100);

        cb.BeginText();
        cb.SetFontAndSize(bf, 8);
        cb.SetTextMatrix(pageSize.GetLeft(40), pageSize.GetBottom(30));
        cb.ShowText(text);
        cb.EndText();
        // The template is placed now, while still empty; every page shows it once it is filled at
        // close.
        cb.AddTemplate(FooterTemplate, pageSize.GetLeft(40) + len, pageSize.GetBottom(30));

        cb.BeginText();
        cb.SetFontAndSize(bf, 8);
        // Right-aligned 40 points from the right edge; the invariant culture keeps the day and
        // month names in English.
        cb.ShowTextAligned(PdfContentByte.ALIGN_RIGHT, PrintTime.ToString("dddd, MMMM d, yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture), pageSize.GetRight(40), pageSize.GetBottom(30), 0);
        cb.EndText();
    }

    public override void OnCloseDocument(PdfWriter writer, Document document)
    {
        base.OnCloseDocument(writer, document);

        FooterTemplate.BeginText();
        FooterTemplate.SetFontAndSize(bf, 8);
        FooterTemplate.SetTextMatrix(0, 0);
        // At close, PageNumber is one past the last page: after 5 pages it is 6, so the footer
        // shows 5.
        FooterTemplate.ShowText((writer.PageNumber - 1) + "");
        FooterTemplate.EndText();


    }

    private Paragraph GetCompanyNameParag()
    {
        Chunk chk = new Chunk(CompanyName, FontFactory.GetFont("Arial", 16, Font.BOLD, BaseColor.Black));
        Paragraph para = new Paragraph();
        para.Alignment = Element.ALIGN_CENTER;
        para.Add(chk);

        return para;
    }

    private Paragraph GetReportNameParag()
    {
        Chunk chk = new Chunk(ReportName.ToUpper(), FontFactory.GetFont("Arial", 12, Font.NORMAL, BaseColor.Black));
        Paragraph para = new Paragraph();
        para.Alignment = Element.ALIGN_CENTER;
        para.Add(chk);
        // The leading is 15 plus 1 times the font size, so 27 points for this 12-point text.
        para.SetLeading(15, 1);

        return para;
    }

    private Paragraph GetReportDateParag()
    {
        Chunk chk = new Chunk(ReportDate, FontFactory.GetFont("Arial", 10, Font.NORMAL, BaseColor.Black));
        Paragraph para = new Paragraph();
        para.Alignment = Element.ALIGN_CENTER;
        para.Add(chk);
        // The leading is 5 plus the 10-point font size, so 15 points.
        para.SetLeading(5, 1);

        return para;
    }
} 
