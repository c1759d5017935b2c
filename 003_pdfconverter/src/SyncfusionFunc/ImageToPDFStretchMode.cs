/*
 * Names the ways an image can be stretched onto a PDF page.
 */
using Syncfusion.Pdf;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;

namespace pdfconverter.SyncfusionFunc
{
    public enum ImageToPDFStretchMode
    {
        None = 0,

        Fill, 

        Uniform, 

        UniformToFill,
    }
}
