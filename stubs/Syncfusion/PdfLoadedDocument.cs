// Stand-in for the Syncfusion PDF library (Syncfusion.Pdf.Parsing), written from its callers only:
// an existing PDF file read into memory, over PDFsharp. It keeps no file open.
using System;
using System.IO;
using PdfSharp.Pdf.IO;
using SharpDocument = PdfSharp.Pdf.PdfDocument;

namespace Syncfusion.Pdf.Parsing
{
    /// <summary>
    /// Pages are imported from a copy opened for import; removing pages and saving use a second copy
    /// opened for change, made on first use.
    /// </summary>
    public class PdfLoadedDocument
    {
        private readonly byte[] _data;
        private SharpDocument _modifyDocument;

        /// <exception cref="PdfException">The file cannot be read or is no PDF it can open.</exception>
        public PdfLoadedDocument(string file)
        {
            try
            {
                _data = File.ReadAllBytes(file);
                ImportDocument = PdfReader.Open(new MemoryStream(_data), PdfDocumentOpenMode.Import);
            }
            catch (Exception ex)
            {
                throw new PdfException($"Cannot load the PDF file {file}: {ex.Message}", ex);
            }

            Pages = new PdfLoadedPageCollection(this);
        }

        public PdfLoadedPageCollection Pages { get; }

        internal SharpDocument ImportDocument { get; }

        internal SharpDocument ModifyDocument
        {
            get
            {
                if (_modifyDocument == null)
                {
                    _modifyDocument = PdfReader.Open(new MemoryStream(_data), PdfDocumentOpenMode.Modify);
                }

                return _modifyDocument;
            }
        }

        internal SharpDocument CurrentDocument => _modifyDocument ?? ImportDocument;

        public void Save(string file)
        {
            ModifyDocument.Save(file);
        }
    }

    public class PdfLoadedPageCollection
    {
        private readonly PdfLoadedDocument _owner;

        internal PdfLoadedPageCollection(PdfLoadedDocument owner)
        {
            _owner = owner;
        }

        public int Count => _owner.CurrentDocument.PageCount;

        /// <summary>
        /// Removes the page at a 0-based index.
        /// </summary>
        public void RemoveAt(int index)
        {
            _owner.ModifyDocument.Pages.RemoveAt(index);
        }
    }
}
