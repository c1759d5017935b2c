// Stand-in for the Syncfusion Excel libraries (Syncfusion.XlsIO, Syncfusion.ExcelToPdfConverter),
// written from their callers only: a workbook is its file, and LibreOffice turns it into PDF. Its
// worksheets are the pages of calc's export with one page per sheet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion
    {
        Excel2013,
    }

    public enum ExcelOpenType
    {
        Automatic,
    }

    public interface IApplication
    {
        ExcelVersion DefaultVersion { get; set; }

        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(string filename, ExcelOpenType openType);
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
    }

    public interface IWorksheets : IEnumerable<IWorksheet>
    {
        int Count { get; }

        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        IPageSetup PageSetup { get; }
    }

    public interface IPageSetup
    {
        /// <summary>
        /// Accepted and not applied: LibreOffice prints the file's own setting.
        /// </summary>
        bool PrintGridlines { get; set; }
    }

    public class ExcelEngine : IDisposable
    {
        public IApplication Excel { get; } = new Application();

        /// <summary>
        /// Empty in this stub. Syncfusion's ExcelEngine.Dispose releases the engine, so nothing
        /// here ends what Open started.
        /// </summary>
        public void Dispose()
        {
        }

        private class Application : IApplication, IWorkbooks
        {
            public ExcelVersion DefaultVersion { get; set; }

            public IWorkbooks Workbooks => this;

            public IWorkbook Open(string filename, ExcelOpenType openType)
            {
                return new Workbook(filename);
            }
        }
    }

    internal class Workbook : IWorkbook, IWorksheets
    {
        private readonly List<IWorksheet> _worksheets = new List<IWorksheet>();

        internal Workbook(string fileName)
        {
            FileName = fileName;
            SheetPages = LibreOffice.ConvertToPdf(fileName, LibreOffice.SinglePageSheetsFilter);
            using (var pages = PdfReader.Open(new MemoryStream(SheetPages), PdfDocumentOpenMode.Import))
            {
                for (int i = 0; i < pages.PageCount; i++)
                {
                    _worksheets.Add(new Worksheet(this, i));
                }
            }
        }

        internal string FileName { get; }

        /// <summary>
        /// The PDF with one page per sheet.
        /// </summary>
        internal byte[] SheetPages { get; }

        public IWorksheets Worksheets => this;

        public int Count => _worksheets.Count;

        public IWorksheet this[int index] => _worksheets[index];

        public IEnumerator<IWorksheet> GetEnumerator()
        {
            return _worksheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    internal class Worksheet : IWorksheet, IPageSetup
    {
        internal Worksheet(Workbook workbook, int index)
        {
            Workbook = workbook;
            Index = index;
        }

        internal Workbook Workbook { get; }

        internal int Index { get; }

        public IPageSetup PageSetup => this;

        public bool PrintGridlines { get; set; }
    }
}

namespace Syncfusion.ExcelToPdfConverter
{
    using Syncfusion.XlsIO;

    public class ExcelToPdfConverter : IDisposable
    {
        private readonly Workbook _workbook;
        private readonly Worksheet _worksheet;

        /// <summary>
        /// Converts the whole workbook, paged as calc prints it.
        /// </summary>
        public ExcelToPdfConverter(IWorkbook workbook)
        {
            _workbook = (Workbook)workbook;
        }

        /// <summary>
        /// Converts one worksheet onto one page.
        /// </summary>
        public ExcelToPdfConverter(IWorksheet worksheet)
        {
            _worksheet = (Worksheet)worksheet;
        }

        public PdfDocument Convert()
        {
            if (_workbook != null)
            {
                return new PdfDocument(LibreOffice.Open(LibreOffice.ConvertToPdf(_workbook.FileName)));
            }

            // Unlike Syncfusion, which pages a single sheet by its own print setup, this stub
            // reduces the sheet to exactly one page. It takes the page at the sheet's index in the
            // one-page-per-sheet export and removes all the others.
            var document = LibreOffice.Open(_worksheet.Workbook.SheetPages);
            for (int i = document.PageCount - 1; i >= 0; i--)
            {
                if (i != _worksheet.Index)
                {
                    document.Pages.RemoveAt(i);
                }
            }

            return new PdfDocument(document);
        }

        public void Dispose()
        {
        }
    }
}
