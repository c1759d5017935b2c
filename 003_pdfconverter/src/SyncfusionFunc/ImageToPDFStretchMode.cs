using Syncfusion.Pdf;
using Syncfusion.Pdf.General;
using Syncfusion.Pdf.Graphics;
using Syncfusion.Pdf.Parsing;
using Syncfusion.XlsIO.Parser.Biff_Records.Formula;

namespace pdfconverter.SyncfusionFunc
{
    /// <summary>
    /// None is 0, so an unset mode means None.
    /// </summary>
    public enum ImageToPDFStretchMode
    {
        None = 0,

        Fill, 

        Uniform, 

        UniformToFill,
    }
}
