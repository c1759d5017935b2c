using ImageMagick;
using pdfconverter;
using pdfconverter.PdfToFilesFunc;
using pdfconverter.SyncfusionFunc;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// pdfconverter's jobs, entered where its WPF panels hand over: SyncfusionPDFConverter (through
    /// the Syncfusion stand-in and LibreOffice), SplitRangeCalculate, UtilsManager and the PDF to
    /// files core.
    /// </summary>
    public class PdfConverterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pdfconv-" + Guid.NewGuid().ToString("N"));

        public PdfConverterTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        #region inputs

        private string MakePdf(string name, string prefix, int pages)
        {
            var builder = new PdfDocumentBuilder();
            var font = builder.AddStandard14Font(Standard14Font.Helvetica);
            for (int i = 1; i <= pages; i++)
            {
                builder.AddPage(PageSize.A4).AddText(prefix + i, 12, new PdfPoint(72, 720), font);
            }
            string path = Path.Combine(_dir, name);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        private static List<string> PageTexts(string pdf)
        {
            using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                return doc.GetPages().Select(p => ContentOrderTextExtractor.GetText(p, false).Trim()).ToList();
            }
        }

        /// <summary>
        /// An Office input made by LibreOffice from a text or flat ODF file the test writes.
        /// </summary>
        private string MakeOffice(string name, string content, string convertTo)
        {
            string src = Path.Combine(_dir, "src", name);
            Directory.CreateDirectory(Path.GetDirectoryName(src));
            File.WriteAllText(src, content);
            var psi = new ProcessStartInfo("soffice")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (string arg in new[] { "-env:UserInstallation=file://" + Path.Combine(_dir, "profile"), "--headless", "--convert-to", convertTo, "--outdir", _dir, src })
            {
                psi.ArgumentList.Add(arg);
            }
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(120000));
            }
            string result = Path.Combine(_dir, Path.GetFileNameWithoutExtension(name) + "." + convertTo);
            Assert.True(File.Exists(result), "soffice made no " + result);
            return result;
        }

        private const string OdfNs = "xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\" " +
            "xmlns:table=\"urn:oasis:names:tc:opendocument:xmlns:table:1.0\" xmlns:draw=\"urn:oasis:names:tc:opendocument:xmlns:drawing:1.0\" " +
            "xmlns:svg=\"urn:oasis:names:tc:opendocument:xmlns:svg-compatible:1.0\" office:version=\"1.2\"";

        private string MakeWorkbook(string name)
        {
            string fods = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document " + OdfNs + " office:mimetype=\"application/vnd.oasis.opendocument.spreadsheet\"><office:body><office:spreadsheet>" +
                "<table:table table:name=\"One\"><table:table-row><table:table-cell office:value-type=\"string\"><text:p>Alpha</text:p></table:table-cell></table:table-row></table:table>" +
                "<table:table table:name=\"Two\"><table:table-row><table:table-cell office:value-type=\"string\"><text:p>Beta</text:p></table:table-cell></table:table-row></table:table>" +
                "</office:spreadsheet></office:body></office:document>";
            return MakeOffice(name + ".fods", fods, "xlsx");
        }

        #endregion

        #region jobs

        // Word to PDF, named as the panel names it ("<name> conv.pdf", made unique).
        [Fact]
        public void WordToPdf_WritesConvPdf()
        {
            string docx = MakeOffice("letter.txt", "Hello from Word", "docx");
            string output = UtilsManager.GetUniqueOutputName("letter conv", _dir, "pdf");

            Assert.True(SyncfusionPDFConverter.WordToPDF(docx, output));

            Assert.Contains("Hello from Word", string.Join(" ", PageTexts(output)));
        }

        // Excel to PDF, one PDF for the workbook.
        [Fact]
        public void ExcelToPdf_OnePdfHoldsEverySheet()
        {
            string xlsx = MakeWorkbook("book");
            string output = UtilsManager.GetUniqueOutputName("book conv", _dir, "pdf");

            Assert.True(SyncfusionPDFConverter.ExcelToPDF(xlsx, output));

            string all = string.Join(" ", PageTexts(output));
            Assert.Contains("Alpha", all);
            Assert.Contains("Beta", all);
        }

        // Excel to PDF, one PDF per sheet (the panel's default): later sheets are "<name>_<i>".
        [Fact]
        public void ExcelToPdf_SheetPerDocNamesLaterSheetsWithIndex()
        {
            string xlsx = MakeWorkbook("book");
            string output = UtilsManager.GetUniqueOutputName("book conv", _dir, "pdf");

            Assert.True(SyncfusionPDFConverter.ExcelToPDFSheetPerDoc(xlsx, output));

            Assert.Equal(new[] { "Alpha" }, PageTexts(Path.Combine(_dir, "book conv.pdf")));
            Assert.Equal(new[] { "Beta" }, PageTexts(Path.Combine(_dir, "book conv_1.pdf")));
        }

        // PowerPoint to PDF: one page per slide, in order.
        [Fact]
        public void PowerPointToPdf_OnePagePerSlide()
        {
            string fodp = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><office:document " + OdfNs + " office:mimetype=\"application/vnd.oasis.opendocument.presentation\"><office:body><office:presentation>" +
                "<draw:page draw:name=\"p1\"><draw:frame svg:x=\"2cm\" svg:y=\"2cm\" svg:width=\"12cm\" svg:height=\"3cm\"><draw:text-box><text:p>First slide</text:p></draw:text-box></draw:frame></draw:page>" +
                "<draw:page draw:name=\"p2\"><draw:frame svg:x=\"2cm\" svg:y=\"2cm\" svg:width=\"12cm\" svg:height=\"3cm\"><draw:text-box><text:p>Second slide</text:p></draw:text-box></draw:frame></draw:page>" +
                "</office:presentation></office:body></office:document>";
            string pptx = MakeOffice("deck.fodp", fodp, "pptx");
            string output = UtilsManager.GetUniqueOutputName("deck conv", _dir, "pdf");

            Assert.True(SyncfusionPDFConverter.PPTToPdf(pptx, output));

            List<string> texts = PageTexts(output);
            Assert.Equal(2, texts.Count);
            Assert.Contains("First slide", texts[0]);
            Assert.Contains("Second slide", texts[1]);
        }

        // Images to PDF, all in one file (ImagesToPDF, the panel's default) and one file per image
        // (ImageToPDF): one page per image, each scaled to lie within its page with its shape kept.
        // Both images are larger than the page, one wide and one tall.
        [Fact]
        public void ImagesToPdf_OnePageEachWithinThePage()
        {
            var images = new List<string>();
            foreach (var (name, w, h) in new[] { ("wide.png", 1200u, 600u), ("tall.jpg", 200u, 1200u) })
            {
                using (var image = new MagickImage(MagickColors.Red, w, h))
                {
                    images.Add(Path.Combine(_dir, name));
                    image.Write(images.Last());
                }
            }
            string all = UtilsManager.GetUniqueOutputName("wide conv", _dir, "pdf");
            string single = UtilsManager.GetUniqueOutputName("tall conv", _dir, "pdf");

            Assert.True(SyncfusionPDFConverter.ImagesToPDF(images, all));
            Assert.True(SyncfusionPDFConverter.ImageToPDF(images[1], single));

            foreach (var (pdf, ratios) in new[] { (all, new[] { 2.0, 1 / 6.0 }), (single, new[] { 1 / 6.0 }) })
            {
                using (var doc = UglyToad.PdfPig.PdfDocument.Open(pdf))
                {
                    Assert.Equal(ratios.Length, doc.NumberOfPages);
                    foreach (var page in doc.GetPages())
                    {
                        var box = page.GetImages().Single().BoundingBox;
                        Assert.True(box.Left >= 0 && box.Bottom >= 0 && box.Right <= page.Width && box.Top <= page.Height);
                        Assert.Equal(ratios[page.Number - 1], box.Width / box.Height, 2);
                    }
                }
            }
        }

        // Merge: each row's page range, rows in list order.
        [Fact]
        public void Merge_TakesEachRangeInListOrder()
        {
            string a = MakePdf("a.pdf", "A", 5);
            string b = MakePdf("b.pdf", "B", 3);
            string output = UtilsManager.GetUniqueOutputName("b merge", _dir, "pdf");
            // Rows b (pages 2-3) then a (pages 2-4), 1-based in the grid, 0-based here.
            var sources = new List<PDFMergeInfo>
            {
                new PDFMergeInfo { FilePath = b, StartPage = 1, EndPage = 2 },
                new PDFMergeInfo { FilePath = a, StartPage = 1, EndPage = 3 },
            };

            Assert.True(SyncfusionPDFConverter.MergePDFFiles(sources, output));

            Assert.Equal(new[] { "B2", "B3", "A2", "A3", "A4" }, PageTexts(output));
        }

        // Split as the panel joins it: the page count, the ranges from the text, one file per range
        // ("_[a-b]", or "_[n]" for one page).
        [Fact]
        public void Split_WritesOneFilePerRange()
        {
            string src = MakePdf("src.pdf", "P", 5);
            int pages = SyncfusionPDFConverter.GetPDFPageCount(src);

            List<SplitRange> ranges = SplitRangeCalculate.GetRanges(SplitRangeMode.Fixed, pages, "2");
            List<string> files = SyncfusionPDFConverter.SplitPDFFile(src, ranges, _dir, "src split");

            Assert.Equal(new[] { "src split_[1-2].pdf", "src split_[3-4].pdf", "src split_[5].pdf" }, files.Select(Path.GetFileName));
            Assert.Equal(new[] { "P3", "P4" }, PageTexts(files[1]));
            Assert.Equal(new[] { "P5" }, PageTexts(files[2]));
        }

        // PDF to files, one row per writer of PdfToFilesConverter: a text format writes one file with
        // every page's text in its own escaping; the image formats write one file per page.
        [Theory]
        [InlineData(OutputFormat.Text, "a conv.txt")]
        [InlineData(OutputFormat.Html, "a conv.html")]
        [InlineData(OutputFormat.Xml, "a conv.xml")]
        [InlineData(OutputFormat.Rtf, "a conv.rtf")]
        [InlineData(OutputFormat.Docx, "a conv.docx")]
        [InlineData(OutputFormat.Xls, "a conv.xlsx")]
        [InlineData(OutputFormat.Png, "a conv_[1].png")]
        public void PdfToFiles_EachWriter(OutputFormat format, string firstFile)
        {
            string src = MakePdf("a.pdf", "Text & <page> ", 2);

            List<string> files = PdfToFilesConverter.ConvertPDFToFiles(src, format, _dir, "a conv");

            Assert.Equal(firstFile, Path.GetFileName(files[0]));
            switch (format)
            {
                case OutputFormat.Png:
                    Assert.Equal(2, files.Count);
                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(files[1]).Take(4));
                    break;
                case OutputFormat.Docx:
                case OutputFormat.Xls:
                    using (var zip = ZipFile.OpenRead(files[0]))
                    {
                        var part = zip.GetEntry(format == OutputFormat.Docx ? "word/document.xml" : "xl/worksheets/sheet1.xml");
                        string xml = XDocument.Load(part.Open()).ToString();
                        Assert.Contains("Text &amp; &lt;page&gt; 1", xml);
                        Assert.Contains("Text &amp; &lt;page&gt; 2", xml);
                    }
                    break;
                default:
                    string text = File.ReadAllText(files[0]);
                    if (format == OutputFormat.Xml)
                    {
                        Assert.Equal(new[] { "1", "2" }, XDocument.Parse(text).Root.Elements("page").Select(p => p.Attribute("number").Value));
                    }
                    Assert.Contains(format == OutputFormat.Text || format == OutputFormat.Rtf ? "Text & <page> 2" : "Text &amp; &lt;page&gt; 2", text);
                    break;
            }
        }

        #endregion

        #region rules and error paths

        // Merge: a source that cannot be read fails the merge and writes no file.
        [Fact]
        public void Merge_FailsWithoutFileWhenASourceCannotBeRead()
        {
            string a = MakePdf("a.pdf", "A", 2);
            string broken = Path.Combine(_dir, "broken.pdf");
            File.WriteAllText(broken, "not a pdf");
            string output = Path.Combine(_dir, "a merge.pdf");
            var sources = new List<PDFMergeInfo>
            {
                new PDFMergeInfo { FilePath = a, StartPage = 0, EndPage = 1 },
                new PDFMergeInfo { FilePath = broken, StartPage = 0, EndPage = 0 },
            };

            Assert.False(SyncfusionPDFConverter.MergePDFFiles(sources, output));
            Assert.False(File.Exists(output));
        }

        // Delete pages: a source that cannot be read fails and writes no file.
        [Fact]
        public void DeletePages_FailsWithoutFileWhenTheSourceCannotBeRead()
        {
            string output = Path.Combine(_dir, "out.pdf");

            Assert.False(SyncfusionPDFConverter.DeletePagesFromPDF(Path.Combine(_dir, "missing.pdf"), new List<int> { 1 }, output));
            Assert.False(File.Exists(output));
        }

        // Merge and split rows: a missing file and a file that is no PDF count -1 pages, so no row
        // is made.
        [Fact]
        public void GetPDFPageCount_IsMinusOneForMissingOrNonPdf()
        {
            string text = Path.Combine(_dir, "note.pdf");
            File.WriteAllText(text, "plain text");

            Assert.Equal(-1, SyncfusionPDFConverter.GetPDFPageCount(text));
            Assert.Equal(-1, SyncfusionPDFConverter.GetPDFPageCount(Path.Combine(_dir, "missing.pdf")));
        }

        // Split's range text, on 5 pages: empty passes; Fixed takes a positive chunk size only;
        // Custom drops blanks, then refuses an empty part and a range outside the pages.
        [Theory]
        [InlineData(SplitRangeMode.Custom, "", true)]
        [InlineData(SplitRangeMode.Fixed, "3", true)]
        [InlineData(SplitRangeMode.Fixed, "0", false)]
        [InlineData(SplitRangeMode.Fixed, "1-2", false)]
        [InlineData(SplitRangeMode.Custom, "1 - 3, 5", true)]
        [InlineData(SplitRangeMode.Custom, "1,,2", false)]
        [InlineData(SplitRangeMode.Custom, "1-6", false)]
        public void SplitRange_IsValid(SplitRangeMode mode, string text, bool valid)
        {
            Assert.Equal(valid, SplitRangeCalculate.IsValid(mode, 5, text));
        }

        // Split's Custom ranges on 5 pages (Fixed is in the split test): a part outside the pages is
        // dropped, a part that is no range ends the list.
        [Theory]
        [InlineData("2-3,9,4", "2-3,4-4")]
        [InlineData("1,x,3", "1-1")]
        public void SplitRange_GetRanges(string text, string expected)
        {
            var ranges = SplitRangeCalculate.GetRanges(SplitRangeMode.Custom, 5, text);
            Assert.Equal(expected, string.Join(",", ranges.Select(r => r.StartPage + "-" + r.EndPage)));
        }

        // Every output name: a taken file or folder moves on to "_<i>"; none once "_98" is taken.
        [Fact]
        public void GetUniqueOutputName_SkipsTakenFilesAndFolders()
        {
            File.WriteAllText(Path.Combine(_dir, "x.pdf"), "");
            Directory.CreateDirectory(Path.Combine(_dir, "x_1.pdf"));
            Assert.Equal(Path.Combine(_dir, "x_2.pdf"), UtilsManager.GetUniqueOutputName("x", _dir, "pdf"));
            for (int i = 2; i < 99; i++)
            {
                File.WriteAllText(Path.Combine(_dir, "x_" + i + ".pdf"), "");
            }
            Assert.Null(UtilsManager.GetUniqueOutputName("x", _dir, "pdf"));
        }

        // Files added to a panel: the extension decides, in any case; a name without one is refused.
        [Theory]
        [InlineData("a.PDF", true)]
        [InlineData("a.pdf.txt", false)]
        [InlineData("pdf", false)]
        public void CheckFileType_ByExtension(string file, bool accepted)
        {
            Assert.Equal(accepted, UtilsManager.CheckFileType(SourceFileType.PDF, file));
        }

        #endregion
    }
}
