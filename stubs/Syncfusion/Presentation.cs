// Stand-in for the Syncfusion PowerPoint libraries (Syncfusion.Presentation,
// Syncfusion.PresentationToPdfConverter), written from their callers only: a presentation is its
// file, and LibreOffice turns it into PDF.
using System.IO;
using Syncfusion.Pdf;

namespace Syncfusion.Presentation
{
    public interface IPresentation
    {
        void Close();
    }

    public class Presentation : IPresentation
    {
        private Presentation(string fileName)
        {
            FileName = fileName;
        }

        internal string FileName { get; }

        public static IPresentation Open(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("File not found.", fileName);
            }

            return new Presentation(fileName);
        }

        public void Close()
        {
        }
    }
}

namespace Syncfusion.PresentationToPdfConverter
{
    public static class PresentationToPdfConverter
    {
        public static PdfDocument Convert(Syncfusion.Presentation.IPresentation presentation)
        {
            var file = ((Syncfusion.Presentation.Presentation)presentation).FileName;
            return new PdfDocument(LibreOffice.Open(LibreOffice.ConvertToPdf(file)));
        }
    }
}
