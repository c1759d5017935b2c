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

        [Fact]
        public void WordToPdf_WritesConvPdf()
        {
            string docx = MakeOffice("letter.txt", "Hello from Word", "docx");
            string output = UtilsManager.GetUniqueOutputName("letter conv", _dir, "pdf");

            Assert.True(SyncfusionPDFConverter.WordToPDF(docx, output));

            Assert.Equal(Path.Combine(_dir, "letter conv.pdf"), output);
            Assert.Contains("Hello from Word", string.Join(" ", PageTexts(output)));
        }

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

        [Fact]
        public void ExcelToPdf_SheetPerDocNamesLaterSheetsWithIndex()
        {
            string xlsx = MakeWorkbook("book");
            string output = UtilsManager.GetUniqueOutputName("book conv", _dir, "pdf");

            Assert.True(SyncfusionPDFConverter.ExcelToPDFSheetPerDoc(xlsx, output));

            Assert.Equal(new[] { "Alpha" }, PageTexts(Path.Combine(_dir, "book conv.pdf")));
            Assert.Equal(new[] { "Beta" }, PageTexts(Path.Combine(_dir, "book conv_1.pdf")));
        }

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

        private List<string> MakeImages()
        {
            var files = new List<string>();
            foreach (var (name, format, w, h) in new[] { ("wide.png", MagickFormat.Png, 400u, 200u), ("tall.jpg", MagickFormat.Jpeg, 100u, 300u), ("small.bmp", MagickFormat.Bmp3, 50u, 50u) })
            {
                using (var image = new MagickImage(MagickColors.Red, w, h))
                {
                    string path = Path.Combine(_dir, name);
                    image.Write(path, format);
                    files.Add(path);
                }
            }
            return files;
        }

        [Fact]
        public void ImagesToPdf_AllInOne_OnePageEachScaledIntoClientArea()
        {
            List<string> images = MakeImages();
            string output = UtilsManager.GetUniqueOutputName("wide conv", _dir, "pdf");

            Assert.True(SyncfusionPDFConverter.ImagesToPDF(images, output));

            using (var doc = UglyToad.PdfPig.PdfDocument.Open(output))
            {
                Assert.Equal(3, doc.NumberOfPages);
                // 400x200 into the 515x762 client area at the 40 pt margin: 515 x 257.5, top-left.
                var bounds = doc.GetPage(1).GetImages().Single().BoundingBox;
                Assert.Equal(40, bounds.Left, 0);
                Assert.Equal(515, bounds.Width, 0);
                Assert.Equal(257.5, bounds.Height, 0);
                Assert.Equal(842 - 40, bounds.Top, 0);
                // 100x300: height-bound, 254 x 762.
                bounds = doc.GetPage(2).GetImages().Single().BoundingBox;
                Assert.Equal(254, bounds.Width, 0);
                Assert.Equal(762, bounds.Height, 0);
            }
        }

        [Fact]
        public void ImagesToPdf_OnePdfPerImage()
        {
            foreach (string image in MakeImages())
            {
                string output = UtilsManager.GetUniqueOutputName(Path.GetFileNameWithoutExtension(image) + " conv", _dir, "pdf");
                Assert.True(SyncfusionPDFConverter.ImageToPDF(image, output));
                using (var doc = UglyToad.PdfPig.PdfDocument.Open(output))
                {
                    Assert.Single(doc.GetPage(1).GetImages());
                }
            }
            Assert.Equal(3, Directory.GetFiles(_dir, "* conv.pdf").Length);
        }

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

        [Theory]
        [InlineData(SplitRangeMode.Fixed, "2", new[] { "src split_[1-2].pdf", "src split_[3-4].pdf", "src split_[5].pdf" }, "P1 P2")]
        [InlineData(SplitRangeMode.Custom, "1-3, 5", new[] { "src split_[1-3].pdf", "src split_[5].pdf" }, "P1 P2 P3")]
        public void Split_ByMode(SplitRangeMode mode, string text, string[] expected, string firstFilePages)
        {
            string src = MakePdf("src.pdf", "P", 5);
            int pages = SyncfusionPDFConverter.GetPDFPageCount(src);

            List<SplitRange> ranges = SplitRangeCalculate.GetRanges(mode, pages, text);
            List<string> files = SyncfusionPDFConverter.SplitPDFFile(src, ranges, _dir, "src split");

            Assert.Equal(expected, files.Select(Path.GetFileName));
            Assert.Equal(new[] { "P5" }, PageTexts(files.Last()));
            Assert.Equal(firstFilePages, string.Join(" ", PageTexts(files[0])));
        }

        [Theory]
        [InlineData(OutputFormat.Text, "a conv.txt")]
        [InlineData(OutputFormat.Html, "a conv.html")]
        [InlineData(OutputFormat.Xml, "a conv.xml")]
        [InlineData(OutputFormat.Rtf, "a conv.rtf")]
        [InlineData(OutputFormat.Docx, "a conv.docx")]
        [InlineData(OutputFormat.Xls, "a conv.xlsx")]
        [InlineData(OutputFormat.Png, "a conv_[1].png")]
        [InlineData(OutputFormat.Jpeg, "a conv_[1].jpg")]
        public void PdfToFiles_EachFormat(OutputFormat format, string firstFile)
        {
            string src = MakePdf("a.pdf", "Text & <page> ", 2);

            List<string> files = PdfToFilesConverter.ConvertPDFToFiles(src, format, _dir, "a conv");

            Assert.Equal(firstFile, Path.GetFileName(files[0]));
            byte[] bytes = File.ReadAllBytes(files[0]);
            switch (format)
            {
                case OutputFormat.Png:
                    Assert.Equal(2, files.Count);
                    Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, bytes.Take(4));
                    break;
                case OutputFormat.Jpeg:
                    Assert.Equal(2, files.Count);
                    Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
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

        [Fact]
        public void GetPDFPageCount_IsMinusOneForMissingOrNonPdf()
        {
            string text = Path.Combine(_dir, "note.pdf");
            File.WriteAllText(text, "plain text");

            Assert.Equal(-1, SyncfusionPDFConverter.GetPDFPageCount(text));
            Assert.Equal(-1, SyncfusionPDFConverter.GetPDFPageCount(Path.Combine(_dir, "missing.pdf")));
            Assert.Equal(3, SyncfusionPDFConverter.GetPDFPageCount(MakePdf("three.pdf", "T", 3)));
        }

        [Theory]
        [InlineData(SplitRangeMode.Fixed, "", true)]
        [InlineData(SplitRangeMode.Fixed, "3", true)]
        [InlineData(SplitRangeMode.Fixed, "12", true)]
        [InlineData(SplitRangeMode.Fixed, "0", false)]
        [InlineData(SplitRangeMode.Fixed, "1-2", false)]
        [InlineData(SplitRangeMode.Custom, "1 - 3, 5", true)]
        [InlineData(SplitRangeMode.Custom, "5", true)]
        [InlineData(SplitRangeMode.Custom, "0-3", false)]
        [InlineData(SplitRangeMode.Custom, "3-1", false)]
        [InlineData(SplitRangeMode.Custom, "1-6", false)]
        [InlineData(SplitRangeMode.Custom, "1,,2", false)]
        [InlineData(SplitRangeMode.Custom, "1-", false)]
        public void SplitRange_IsValid(SplitRangeMode mode, string text, bool valid)
        {
            Assert.Equal(valid, SplitRangeCalculate.IsValid(mode, 5, text));
        }

        [Theory]
        [InlineData(SplitRangeMode.Fixed, 10, "4", "1-4,5-8,9-10")]
        [InlineData(SplitRangeMode.Fixed, 3, "5", "1-3")]
        [InlineData(SplitRangeMode.Custom, 5, "2-3,9,4", "2-3,4-4")]
        [InlineData(SplitRangeMode.Custom, 5, "1,x,3", "1-1")]
        public void SplitRange_GetRanges(SplitRangeMode mode, int pages, string text, string expected)
        {
            var ranges = SplitRangeCalculate.GetRanges(mode, pages, text);
            Assert.Equal(expected, string.Join(",", ranges.Select(r => r.StartPage + "-" + r.EndPage)));
        }

        [Fact]
        public void GetUniqueOutputName_SkipsTakenFilesAndFolders()
        {
            Assert.Equal(Path.Combine(_dir, "x.pdf"), UtilsManager.GetUniqueOutputName("x", _dir, "pdf"));
            File.WriteAllText(Path.Combine(_dir, "x.pdf"), "");
            Directory.CreateDirectory(Path.Combine(_dir, "x_1.pdf"));
            Assert.Equal(Path.Combine(_dir, "x_2.pdf"), UtilsManager.GetUniqueOutputName("x", _dir, "pdf"));
            for (int i = 2; i < 99; i++)
            {
                File.WriteAllText(Path.Combine(_dir, "x_" + i + ".pdf"), "");
            }
            Assert.Null(UtilsManager.GetUniqueOutputName("x", _dir, "pdf"));
        }

        [Theory]
        [InlineData(SourceFileType.PDF, "a.PDF", true)]
        [InlineData(SourceFileType.PDF, "a.pdf.txt", false)]
        [InlineData(SourceFileType.Image, "a.jpeg", true)]
        [InlineData(SourceFileType.Word, "a.docx", true)]
        [InlineData(SourceFileType.Excel, "a.docx", false)]
        [InlineData(SourceFileType.PPT, "pptx", false)]
        public void CheckFileType_ByExtension(SourceFileType type, string file, bool accepted)
        {
            Assert.Equal(accepted, UtilsManager.CheckFileType(type, file));
        }

        #endregion
    }
}
