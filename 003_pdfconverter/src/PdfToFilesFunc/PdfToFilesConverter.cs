using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace pdfconverter.PdfToFilesFunc
{
    /// <summary>
    /// PDF to files without WPF. Text formats hold the text PdfPig extracts, page by page; Png and
    /// Jpeg hold each page rendered by PDFtoImage. Exceptions (a file that is not a PDF, a folder
    /// that cannot be written) reach the caller.
    /// </summary>
    public static class PdfToFilesConverter
    {
        private static readonly object PdfiumLock = new object();

        public static string GetFileExtension(OutputFormat format)
        {
            switch (format)
            {
                case OutputFormat.Docx: return "docx";
                case OutputFormat.Rtf: return "rtf";
                case OutputFormat.Xls: return "xlsx";
                case OutputFormat.Html: return "html";
                case OutputFormat.Xml: return "xml";
                case OutputFormat.Text: return "txt";
                case OutputFormat.Png: return "png";
                case OutputFormat.Jpeg: return "jpg";
                default: return null;
            }
        }

        /// <summary>
        /// Writes srcFile in the given format into outputFolder and returns the files written:
        /// "base.ext" for a text format, "base_[n].png" or ".jpg" for each page n. Names already
        /// taken get "_1", "_2"... as in UtilsManager.GetUniqueOutputName.
        /// </summary>
        public static List<string> ConvertPDFToFiles(string srcFile, OutputFormat format, string outputFolder, string outputFileBaseName)
        {
            List<string> rst = new List<string>();
            string ext = GetFileExtension(format);
            if (ext == null)
            {
                return rst;
            }

            if (format == OutputFormat.Png || format == OutputFormat.Jpeg)
            {
                byte[] pdf = File.ReadAllBytes(srcFile);
                // PDFium is not thread-safe and the panel converts each file in its own task.
                lock (PdfiumLock)
                {
                    int pageCount = PDFtoImage.Conversion.GetPageCount(pdf);
                    for (int i = 0; i < pageCount; i++)
                    {
                        string outputFile = UtilsManager.GetUniqueOutputName(string.Format("{0}_[{1}]", outputFileBaseName, i + 1), outputFolder, ext);
                        if (outputFile == null)
                        {
                            break;
                        }
                        if (format == OutputFormat.Png)
                        {
                            PDFtoImage.Conversion.SavePng(outputFile, pdf, i, null, new PDFtoImage.RenderOptions(Dpi: 150));
                        }
                        else
                        {
                            PDFtoImage.Conversion.SaveJpeg(outputFile, pdf, i, null, new PDFtoImage.RenderOptions(Dpi: 150));
                        }
                        rst.Add(outputFile);
                    }
                }
                return rst;
            }

            List<string[]> pages = GetPagesText(srcFile);
            string textFile = UtilsManager.GetUniqueOutputName(outputFileBaseName, outputFolder, ext);
            if (textFile == null)
            {
                return rst;
            }

            switch (format)
            {
                case OutputFormat.Text:
                    File.WriteAllText(textFile, string.Join("\r\n\f", pages.Select(lines => string.Join("\r\n", lines))), Encoding.UTF8);
                    break;
                case OutputFormat.Html:
                    File.WriteAllText(textFile, ToHtml(pages, Path.GetFileNameWithoutExtension(srcFile)), Encoding.UTF8);
                    break;
                case OutputFormat.Xml:
                    File.WriteAllText(textFile, ToXml(pages, Path.GetFileName(srcFile)), Encoding.UTF8);
                    break;
                case OutputFormat.Rtf:
                    File.WriteAllText(textFile, ToRtf(pages), Encoding.ASCII);
                    break;
                case OutputFormat.Docx:
                    WriteDocx(pages, textFile);
                    break;
                case OutputFormat.Xls:
                    WriteXlsx(pages, textFile);
                    break;
            }
            rst.Add(textFile);
            return rst;
        }

        /// <summary>
        /// The lines of each page, in content order.
        /// </summary>
        public static List<string[]> GetPagesText(string srcFile)
        {
            List<string[]> pages = new List<string[]>();
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(srcFile))
            {
                foreach (var page in document.GetPages())
                {
                    string text = ContentOrderTextExtractor.GetText(page, false);
                    pages.Add(CleanText(text).Replace("\r\n", "\n").Split('\n'));
                }
            }
            return pages;
        }

        // Characters XML does not allow (PDF text may hold control codes).
        static Regex reInvalidChars = new Regex(@"[\x00-\x08\x0B\x0C\x0E-\x1F\uFFFE\uFFFF]");

        static string CleanText(string text)
        {
            return reInvalidChars.Replace(text ?? "", "");
        }

        static string EscapeXml(string text)
        {
            return SecurityElement.Escape(text);
        }

        static string ToHtml(List<string[]> pages, string title)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\r\n<html>\r\n<head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(title)).Append("</title></head>\r\n<body>\r\n");
            for (int i = 0; i < pages.Count; i++)
            {
                sb.Append("<div class=\"page\" id=\"page").Append(i + 1).Append("\">\r\n");
                foreach (string line in pages[i])
                {
                    sb.Append("<p>").Append(WebUtility.HtmlEncode(line)).Append("</p>\r\n");
                }
                sb.Append("</div>\r\n<hr/>\r\n");
            }
            sb.Append("</body>\r\n</html>\r\n");
            return sb.ToString();
        }

        static string ToXml(List<string[]> pages, string source)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<document source=\"").Append(EscapeXml(source)).Append("\">\r\n");
            for (int i = 0; i < pages.Count; i++)
            {
                sb.Append("  <page number=\"").Append(i + 1).Append("\">\r\n");
                foreach (string line in pages[i])
                {
                    sb.Append("    <line>").Append(EscapeXml(line)).Append("</line>\r\n");
                }
                sb.Append("  </page>\r\n");
            }
            sb.Append("</document>\r\n");
            return sb.ToString();
        }

        static string ToRtf(List<string[]> pages)
        {
            StringBuilder sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Calibri;}}\f0\fs22" + "\r\n");
            for (int i = 0; i < pages.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(@"\page" + "\r\n");
                }
                foreach (string line in pages[i])
                {
                    foreach (char c in line)
                    {
                        if (c == '\\' || c == '{' || c == '}') sb.Append('\\').Append(c);
                        else if (c > 127) sb.Append(@"\u").Append((int)(short)c).Append('?');
                        else sb.Append(c);
                    }
                    sb.Append(@"\par" + "\r\n");
                }
            }
            sb.Append('}');
            return sb.ToString();
        }

        static void WriteZipEntry(ZipArchive zip, string name, string content)
        {
            using (StreamWriter w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
            {
                w.Write(content);
            }
        }

        const string XmlHead = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";

        static void WriteDocx(List<string[]> pages, string outputFile)
        {
            StringBuilder body = new StringBuilder();
            for (int i = 0; i < pages.Count; i++)
            {
                if (i > 0)
                {
                    body.Append("<w:p><w:r><w:br w:type=\"page\"/></w:r></w:p>");
                }
                foreach (string line in pages[i])
                {
                    body.Append("<w:p><w:r><w:t xml:space=\"preserve\">").Append(EscapeXml(line)).Append("</w:t></w:r></w:p>");
                }
            }

            using (ZipArchive zip = ZipFile.Open(outputFile, ZipArchiveMode.Create))
            {
                WriteZipEntry(zip, "[Content_Types].xml", XmlHead + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                WriteZipEntry(zip, "_rels/.rels", XmlHead + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                WriteZipEntry(zip, "word/document.xml", XmlHead + "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" +
                    body + "</w:body></w:document>");
            }
        }

        /// <summary>
        /// One sheet: column A the page number, column B one line of its text.
        /// </summary>
        static void WriteXlsx(List<string[]> pages, string outputFile)
        {
            StringBuilder rows = new StringBuilder();
            int row = 0;
            for (int i = 0; i < pages.Count; i++)
            {
                foreach (string line in pages[i])
                {
                    row++;
                    rows.Append("<row r=\"").Append(row).Append("\"><c r=\"A").Append(row).Append("\"><v>").Append(i + 1).Append("</v></c>")
                        .Append("<c r=\"B").Append(row).Append("\" t=\"inlineStr\"><is><t xml:space=\"preserve\">").Append(EscapeXml(line)).Append("</t></is></c></row>");
                }
            }

            using (ZipArchive zip = ZipFile.Open(outputFile, ZipArchiveMode.Create))
            {
                WriteZipEntry(zip, "[Content_Types].xml", XmlHead + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                WriteZipEntry(zip, "_rels/.rels", XmlHead + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                WriteZipEntry(zip, "xl/workbook.xml", XmlHead + "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" " +
                    "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                WriteZipEntry(zip, "xl/_rels/workbook.xml.rels", XmlHead + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                WriteZipEntry(zip, "xl/worksheets/sheet1.xml", XmlHead + "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" +
                    rows + "</sheetData></worksheet>");
            }
        }
    }
}
