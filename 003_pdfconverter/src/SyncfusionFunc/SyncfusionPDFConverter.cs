/*
 * Converts Word, Excel, PowerPoint and image files to PDF with the Syncfusion libraries, and
 * reads, merges, splits and trims existing PDFs. The methods are static and independent, and they
 * share no state. Eight of them report success as a bool. Most of those catch every exception and
 * return false, but the two image methods let exceptions reach the caller. The image methods
 * choose a stretch mode and pass it to CalculateImageSize to get the drawing bounds. SplitPDFFile
 * and DeletePagesFromPDF take 1-based page numbers and shift them to the 0-based indices the
 * library uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syncfusion.DocIO;
using Syncfusion.DocIO.DLS;
using Syncfusion.DocToPDFConverter;
using Syncfusion.ExcelToPdfConverter;
using Syncfusion.OfficeChartToImageConverter;
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.Presentation;
using Syncfusion.PresentationToPdfConverter;
using Syncfusion.XlsIO;

namespace pdfconverter.SyncfusionFunc
{

    public static class SyncfusionPDFConverter
    {
        #region public method

        /// <summary>
        /// Returns -1 when the path is null, empty or missing, or when loading throws a
        /// PdfException; any other exception type is not caught here and reaches the caller.
        /// </summary>
        public static int GetPDFPageCount(string srcPDFFile)
        {
            if (string.IsNullOrEmpty(srcPDFFile) || !File.Exists(srcPDFFile))
            {
                return -1;
            }

            try
            {
                return new PdfLoadedDocument(srcPDFFile).Pages.Count;
            }
            catch (PdfException ex)
            {
                return -1;
            }
        }

        /// <summary>
        /// Opens the source as Docx, converts it through DocToPDFConverter and saves the result.
        /// The chart converter is assigned before conversion so that charts in the document can be
        /// rendered as images. Any exception gives false.
        /// </summary>
        public static bool WordToPDF(string srcFile, string outputFile)
        {
            try
            {
                using (WordDocument doc = new WordDocument(srcFile, FormatType.Docx))
                {
                    doc.ChartToImageConverter = new ChartToImageConverter();
                    using (PdfDocument pdfDocument = new DocToPDFConverter().ConvertToPDF(doc))
                    {
                        pdfDocument.Save(outputFile);
                    }
                    
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Produces one PDF for the whole workbook. On success or failure, the finally block
        /// disposes the engine and converter and closes the PDF, each only if it was created before
        /// the point where execution stopped.
        /// </summary>
        public static bool ExcelToPDF(string srcFile, string outputFile)
        {
            ExcelEngine excelEngine = null;
            ExcelToPdfConverter converter = null;
            PdfDocument pdfDocument = null;
            try
            {
                excelEngine = new ExcelEngine();
                IApplication application = excelEngine.Excel;

                application.DefaultVersion = ExcelVersion.Excel2013;
                // ExcelOpenType.Automatic leaves detection of the file format to the library, so
                // the same call handles the workbook types it supports.
                IWorkbook workbook = application.Workbooks.Open(srcFile, ExcelOpenType.Automatic);


                // Gridlines are switched on for every sheet before conversion, so they are printed
                // in the PDF whatever the workbook's own page setup says.
                foreach (IWorksheet worksheet in workbook.Worksheets)
                {
                    worksheet.PageSetup.PrintGridlines = true;
                }

                converter = new ExcelToPdfConverter(workbook);

                pdfDocument = converter.Convert();

                pdfDocument.Save(outputFile);
                
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                if (excelEngine != null)
                {
                    excelEngine.Dispose();
                }

                if (converter != null)
                {
                    converter.Dispose();
                }

                if (pdfDocument != null)
                {
                    pdfDocument.Close(true);
                }
            }
        }

        /// <summary>
        /// Writes one PDF per worksheet into the folder of outputFile, replacing its extension with
        /// pdf. For example, out/report.xlsx.pdf with three sheets gives out/report.xlsx.pdf,
        /// out/report.xlsx_1.pdf and out/report.xlsx_2.pdf, because only the first sheet keeps the
        /// plain name. A workbook with no sheets writes nothing and still returns true.
        /// </summary>
        public static bool ExcelToPDFSheetPerDoc(string srcFile, string outputFile)
        {
            ExcelEngine excelEngine = null;
            ExcelToPdfConverter converter = null;
            PdfDocument pdfDocument = null;
            var outputDirectory = Path.GetDirectoryName(outputFile);
            var outputFilename = Path.GetFileNameWithoutExtension(outputFile);
            var fileex = "pdf";
            try
            {
                excelEngine = new ExcelEngine();
                IApplication application = excelEngine.Excel;

                application.DefaultVersion = ExcelVersion.Excel2013;
                IWorkbook workbook = application.Workbooks.Open(srcFile, ExcelOpenType.Automatic);

                var worksheetCount = workbook.Worksheets.Count;
                for (int i = 0; i < worksheetCount; i++)
                {
                    var newOutputFile = Path.Combine(outputDirectory, outputFilename + "." + fileex);
                    if (i != 0)
                    {
                        newOutputFile = Path.Combine(outputDirectory, string.Format("{0}_{1}.{2}", outputFilename, i, fileex));
                    }

                    workbook.Worksheets[i].PageSetup.PrintGridlines = true;
                    // Each sheet gets its own converter, built from that worksheet alone, so each
                    // PDF holds one sheet.
                    converter = new ExcelToPdfConverter(workbook.Worksheets[i]);
                    pdfDocument = converter.Convert();
                    pdfDocument.Save(newOutputFile);
                    // Cleared once saved, so the finally block closes a document only when a
                    // failure came between Convert and this line.
                    pdfDocument = null;
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                if (excelEngine != null)
                {
                    excelEngine.Dispose();
                }

                if (converter != null)
                {
                    converter.Dispose();
                }

                if (pdfDocument != null)
                {
                    pdfDocument.Close(true);
                }
            }
        }

        /// <summary>
        /// Any exception gives false. The finally block closes the PDF and then the presentation,
        /// each only if it was created.
        /// </summary>
        public static bool PPTToPdf(string srcFile, string outputFile)
        {
            PdfDocument pdfDocument = null;
            IPresentation presentation = null;

            try
            {
                presentation = Presentation.Open(srcFile);
                pdfDocument = PresentationToPdfConverter.Convert(presentation);
                pdfDocument.Save(outputFile);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
            finally
            {
                if (pdfDocument != null)
                {
                    pdfDocument.Close(true);
                }

                if (presentation != null)
                {
                    presentation.Close();
                }
            }
        }


        /// <summary>
        /// Adds one page per source file in list order and draws each image at the page's top-left
        /// corner. With no catch block, failures to load an image or to save reach the caller after
        /// the finally block has run. An empty list saves nothing and still returns true, so no
        /// output file appears.
        /// </summary>
        public static bool ImagesToPDF(List<string> srcFiles, string outputFile, bool stretch = true, bool uniform = true)
        {
            PdfDocument document = null;
            PdfBitmap bitmap = null;

            try
            {
                int pageCount = 0;

                document = new PdfDocument();

                foreach (var file in srcFiles)
                {
                    PdfPage page = document.Pages.Add();
                    System.Drawing.SizeF clientSize = page.GetClientSize();
                    PdfGraphics graphics = page.Graphics;
                    // The bitmap is disposed and cleared at the end of each pass, so the finally
                    // block disposes only a bitmap left over when a page failed partway.
                    bitmap = new PdfBitmap(file);

                    ImageToPDFStretchMode mode;
                    // Only an image smaller than the client area in both dimensions can keep its
                    // own size, and only when stretch is false. Otherwise uniform picks Uniform or
                    // Fill. For example, on a 500x700 client area with stretch false, a 300x200
                    // image gets None, but a 600x200 image gets Uniform. UniformToFill is never
                    // chosen here.
                    if (bitmap.Height < clientSize.Height && bitmap.Width < clientSize.Width)
                    {
                        mode = stretch == false ? ImageToPDFStretchMode.None : uniform == true ? ImageToPDFStretchMode.Uniform : ImageToPDFStretchMode.Fill;
                    }
                    else
                    {
                        mode = uniform == true ? ImageToPDFStretchMode.Uniform : ImageToPDFStretchMode.Fill;

                    }


                    System.Drawing.RectangleF bounds = CalculateImageSize(bitmap.Width, bitmap.Height, clientSize.Width, clientSize.Height, mode);
                    graphics.DrawImage(bitmap, bounds);

                    pageCount++;

                    bitmap.Dispose();
                    bitmap = null;
                }

                if (pageCount > 0)
                {
                    document.Save(outputFile);
                }

                return true;
            }
            finally
            {
                if (document != null)
                {
                    document.Close(true);
                }

                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Single-image form of ImagesToPDF with the same mode rule. It always saves one page, and
        /// exceptions reach the caller after the document is closed and the bitmap is disposed.
        /// </summary>
        public static bool ImageToPDF(string srcFile, string outputFile, bool stretch = true, bool uniform = true)
        {
            PdfDocument document = null;
            PdfBitmap bitmap = null;

            try
            {
                document = new PdfDocument();

                //Create page
                PdfPage page = document.Pages.Add();

                //Get the size of page
                System.Drawing.SizeF clientSize = page.GetClientSize();

                //Get page graphics
                PdfGraphics graphics = page.Graphics;

                //Load the image from poath
                bitmap = new PdfBitmap(srcFile);

                ImageToPDFStretchMode mode;
                if (bitmap.Height < clientSize.Height && bitmap.Width < clientSize.Width)
                {
                    mode = stretch == false ? ImageToPDFStretchMode.None : uniform == true ? ImageToPDFStretchMode.Uniform : ImageToPDFStretchMode.Fill;
                }
                else
                {
                    mode = uniform == true ? ImageToPDFStretchMode.Uniform : ImageToPDFStretchMode.Fill;
                }


                System.Drawing.RectangleF bounds = CalculateImageSize(bitmap.Width, bitmap.Height, clientSize.Width, clientSize.Height, mode);

                //Draw image in pdf page
                graphics.DrawImage(bitmap, bounds);

                //Save the document
                document.Save(outputFile);

                return true;
            }
            finally
            {
                if (document != null)
                {
                    document.Close(true);
                }

                if (bitmap != null)
                {
                    bitmap.Dispose();
                }
            }
        }

        /// <summary>
        /// Every result is anchored at (0,0), and only the width and height depend on the mode.
        /// Fill ignores the image's proportions and covers the whole page.
        /// </summary>
        public static System.Drawing.RectangleF CalculateImageSize(int imageWidth, int imageHeight, float pageWidth, float pageHeight, ImageToPDFStretchMode strentchMode)
        {
            switch (strentchMode)
            {
                case ImageToPDFStretchMode.Fill:
                    return new System.Drawing.RectangleF(0, 0, pageWidth, pageHeight);
                // Uniform scales by the smaller of the two page-to-image ratios, so the whole
                // image fits. For a 1000x500 image on a 500x700 page, the horizontal scale is 0.5
                // and the vertical is 1.4, so the bounds are 500x250.
                case ImageToPDFStretchMode.Uniform:
                    float horizontalScale = pageWidth / imageWidth;
                    float verticalScale = pageHeight / imageHeight;

                    if (horizontalScale >= verticalScale)
                    {
                        return new System.Drawing.RectangleF(0, 0, (imageWidth * verticalScale), pageHeight);
                    }
                    else
                    {
                        return new System.Drawing.RectangleF(0, 0, pageWidth, (imageHeight * horizontalScale));
                    }
                // UniformToFill scales by the larger ratio, so the page is covered and one side
                // can overflow. For the same 1000x500 image on a 500x700 page, scaleH of 1.4 gives
                // 1400x700.
                case ImageToPDFStretchMode.UniformToFill:
                    float scaleW = pageWidth / imageWidth;
                    float scaleH = pageHeight / imageHeight;

                    if (scaleW >= scaleH)
                    {
                        return new System.Drawing.RectangleF(0, 0, pageWidth, (imageHeight * scaleW));
                    }
                    else
                    {
                        return new System.Drawing.RectangleF(0, 0, (imageWidth * scaleH), pageHeight);
                    }
                // None and any unlisted mode return the image's own pixel size unchanged, with no
                // clipping to the page.
                case ImageToPDFStretchMode.None:
                    return new System.Drawing.RectangleF(0, 0, imageWidth, imageHeight);
                default:
                    return new System.Drawing.RectangleF(0, 0, imageWidth, imageHeight);
            }
        }

        /// <summary>
        /// Imports each source's StartPage to EndPage range into one new document, in list order.
        /// Those values are handed to ImportPageRange without any shift. The Count check sits
        /// outside the try, so MergeSources must not be null. An empty list returns true without
        /// writing a file.
        /// </summary>
        public static bool MergePDFFiles(List<PDFMergeInfo> MergeSources, string outputFile)
        {
            if (MergeSources.Count == 0)
            {
                return true;
            }

            PdfDocument pdfDocument = new PdfDocument();

            int pageCount = 0;

            try
            {
                foreach (var file in MergeSources)
                {
                    PdfLoadedDocument srcDocument = new PdfLoadedDocument(file.FilePath);
                    pdfDocument.ImportPageRange(srcDocument, file.StartPage, file.EndPage);
                    pageCount++;
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            // pageCount counts imported sources, not pages. If a source throws, nothing is saved
            // and the merge fails.
            if (pageCount > 0)
            {
                pdfDocument.Save(outputFile);
            }

            return true;
        }

        /// <summary>
        /// Writes one file per range. Each range is 1-based and inclusive, and the method returns
        /// the written paths in range order. It has no try block, so load and save errors reach the
        /// caller.
        /// </summary>
        public static List<string> SplitPDFFile(string srcFile, List<SplitRange> ranges, string outputFolder, string outputFileBaseName)
        {
            List<string> rst = new List<string>();

            PdfLoadedDocument document = new PdfLoadedDocument(srcFile);
            var totalPage = document.Pages.Count;

            foreach (var range in ranges)
            {
                PdfDocument outputDocument = new PdfDocument();

                var startIndex = range.StartPage - 1;
                var endIndex = range.EndPage - 1;

                // A single-page range is named base_[N].pdf and is skipped without a file when N
                // is past the last page. For example, 7-7 on a 5-page file gives index 6, which is
                // not below 5.
                if (startIndex == endIndex)
                {
                    if (endIndex < totalPage)
                    {
                        var outputFile = Path.Combine(outputFolder, string.Format("{0}_[{1}].pdf", outputFileBaseName, range.EndPage));
                        outputDocument.ImportPage(document, startIndex);
                        outputDocument.Save(outputFile);
                        rst.Add(outputFile);
                    }
                }
                else
                {
                    // A multi-page range such as 3-5 becomes indices 2 to 4 and the file
                    // base_[3-5].pdf. This branch does not compare the range against totalPage.
                    var outputFile = Path.Combine(outputFolder, string.Format("{0}_[{1}-{2}].pdf", outputFileBaseName, range.StartPage, range.EndPage));
                    outputDocument.ImportPageRange(document, startIndex, endIndex);
                    outputDocument.Save(outputFile);
                    rst.Add(outputFile);
                }
            }

            return rst;
        }

        /// <summary>
        /// Returns false on any exception and true once the file is saved. An empty pageNumbers
        /// list saves an unchanged copy.
        /// </summary>
        public static bool DeletePagesFromPDF(string srcFile, List<int> pageNumbers, string outputFile)
        {
            try
            {
                PdfLoadedDocument document = new PdfLoadedDocument(srcFile);

                var maxIndex = document.Pages.Count - 1;

                // Page numbers are shifted to 0-based, duplicates are removed and out-of-range
                // values are dropped. The rest are removed from the highest index down, so each
                // removal leaves the indices still pending unchanged. For example, [2,5,2,9] on a
                // 6-page file removes index 4 and then index 1.
                foreach (var page in pageNumbers.Select(page => page - 1).Distinct()
                                         .Where(index => index >= 0 && index <= maxIndex)
                                         .OrderByDescending(index => index))
                {
                    document.Pages.RemoveAt(page);
                }

                document.Save(outputFile);

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }


        #endregion
    }

}
