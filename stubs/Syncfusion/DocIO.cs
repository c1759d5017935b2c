// Stand-in for the Syncfusion Word libraries (Syncfusion.DocIO, Syncfusion.DocToPDFConverter,
// Syncfusion.OfficeChartToImageConverter), written from their callers only: a Word document is
// its file, and LibreOffice turns it into PDF (charts are drawn by LibreOffice itself).
using System;
using System.IO;
using Syncfusion.Pdf;

namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Docx,
    }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        /// <summary>
        /// LibreOffice reads the format from the file itself.
        /// </summary>
        public WordDocument(string fileName, FormatType formatType)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found.", fileName);
            }

            FileName = fileName;
        }

        internal string FileName { get; }

        /// <summary>
        /// Accepted and not used.
        /// </summary>
        public Syncfusion.OfficeChartToImageConverter.ChartToImageConverter ChartToImageConverter { get; set; }

        public void Dispose()
        {
        }
    }
}

namespace Syncfusion.OfficeChartToImageConverter
{
    public class ChartToImageConverter
    {
    }
}

namespace Syncfusion.DocToPDFConverter
{
    public class DocToPDFConverter
    {
        public PdfDocument ConvertToPDF(Syncfusion.DocIO.DLS.WordDocument wordDocument)
        {
            return new PdfDocument(LibreOffice.Open(LibreOffice.ConvertToPdf(wordDocument.FileName)));
        }
    }
}
