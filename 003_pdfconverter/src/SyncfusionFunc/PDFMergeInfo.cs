/*
 * Holds one merge input, a PDF file path with a start and end page, and does no range checking
 * itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Animation;
namespace pdfconverter.SyncfusionFunc
{
    public class PDFMergeInfo
    {
        public string FilePath { get; set; }
        public int StartPage { get; set; }
        public int EndPage { get; set; }
    }
}
