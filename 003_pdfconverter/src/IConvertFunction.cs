/*
 * Lists the conversion functions, and the contract a conversion panel implements: report its
 * function and accept a starting file.
 */
namespace pdfconverter
{
    public enum ConvertFunctionType
    {
        PDFtoFiles,

        WordToPDF,

        ExcelToPDF,

        PPTToPDF,

        ImageToPDF,

        Split,

        Merge,

        Compress,

        None,
    }
}

namespace pdfconverter.ConvertPanels
{
    public interface IConvertFunction
    {
        ConvertFunctionType GetPanelFunctionType();

        void SetInitialFileForConvert(string file);
    }


}
