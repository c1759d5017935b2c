// Stand-in for the Syncfusion PDF library (Syncfusion.Pdf), written from its callers only: a PDF
// document that pages are added to or imported into and that is saved to a file, over PDFsharp.
using System;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using SharpDocument = PdfSharp.Pdf.PdfDocument;
using SharpPage = PdfSharp.Pdf.PdfPage;

namespace Syncfusion.Pdf
{
    /// <summary>
    /// Thrown when a PDF file cannot be loaded.
    /// </summary>
    public class PdfException : Exception
    {
        public PdfException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A new PDF document. Pages are added as A4 pages or imported from a loaded document.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        private SharpDocument _document;

        public PdfDocument() : this(new SharpDocument())
        {
        }

        internal PdfDocument(SharpDocument document)
        {
            _document = document;
            Pages = new PdfPageCollection(this);
        }

        public PdfPageCollection Pages { get; }

        internal SharpDocument Document
        {
            get
            {
                if (_document == null)
                {
                    throw new ObjectDisposedException(nameof(PdfDocument));
                }

                return _document;
            }
        }

        /// <summary>
        /// Imports the page at a 0-based index.
        /// </summary>
        public void ImportPage(PdfLoadedDocument ldDoc, int pageIndex)
        {
            ImportPageRange(ldDoc, pageIndex, pageIndex);
        }

        /// <summary>
        /// Imports the pages from startIndex to endIndex, both 0-based and included.
        /// </summary>
        public void ImportPageRange(PdfLoadedDocument ldDoc, int startIndex, int endIndex)
        {
            var source = ldDoc.ImportDocument;
            if (startIndex < 0 || endIndex >= source.PageCount || startIndex > endIndex)
            {
                throw new ArgumentOutOfRangeException(nameof(startIndex), $"Page range {startIndex}-{endIndex} is outside 0-{source.PageCount - 1}.");
            }

            for (int i = startIndex; i <= endIndex; i++)
            {
                Document.AddPage(source.Pages[i]);
            }
        }

        public void Save(string fileName)
        {
            Document.Save(fileName);
        }

        public void Close(bool completely)
        {
            Dispose();
        }

        public void Dispose()
        {
            _document?.Dispose();
            _document = null;
        }
    }

    public class PdfPageCollection
    {
        private readonly PdfDocument _owner;

        internal PdfPageCollection(PdfDocument owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Adds an A4 page (595 x 842 points).
        /// </summary>
        public PdfPage Add()
        {
            SharpPage page = _owner.Document.AddPage();
            page.Width = XUnit.FromPoint(595);
            page.Height = XUnit.FromPoint(842);
            return new PdfPage(page);
        }
    }

    /// <summary>
    /// A page with margins of 40 points on each side; its graphics start at the top-left margin.
    /// </summary>
    public class PdfPage
    {
        internal const float Margin = 40;

        internal PdfPage(SharpPage page)
        {
            Page = page;
            Graphics = new PdfGraphics(this);
        }

        internal SharpPage Page { get; }

        public PdfGraphics Graphics { get; }

        public SizeF GetClientSize()
        {
            return new SizeF((float)Page.Width.Point - 2 * Margin, (float)Page.Height.Point - 2 * Margin);
        }
    }
}
