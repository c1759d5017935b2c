// Stand-in for the Syncfusion PDF library (Syncfusion.Pdf.Graphics), written from its callers only:
// an image read from a file and drawn onto a page, over PDFsharp (JPEG, PNG and BMP files).
using System;
using System.Drawing;
using System.IO;
using PdfSharp.Drawing;

namespace Syncfusion.Pdf.Graphics
{
    public class PdfGraphics
    {
        private readonly PdfPage _page;

        internal PdfGraphics(PdfPage page)
        {
            _page = page;
        }

        /// <summary>
        /// Draws the image into bounds given in points from the page's top-left margin.
        /// </summary>
        public void DrawImage(PdfBitmap image, RectangleF bounds)
        {
            using (XGraphics graphics = XGraphics.FromPdfPage(_page.Page, XGraphicsPdfPageOptions.Append))
            {
                graphics.DrawImage(image.Image, bounds.X + PdfPage.Margin, bounds.Y + PdfPage.Margin, bounds.Width, bounds.Height);
            }
        }
    }

    public class PdfBitmap : IDisposable
    {
        public PdfBitmap(string path)
        {
            Image = XImage.FromStream(new MemoryStream(File.ReadAllBytes(path)));
        }

        internal XImage Image { get; }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int Width => Image.PixelWidth;

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public int Height => Image.PixelHeight;

        public void Dispose()
        {
            Image.Dispose();
        }
    }
}
