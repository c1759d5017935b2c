/*
 * Sets the UI culture and registers the component license at startup, then picks the conversion
 * mode for the session. It defaults the mode to Word-to-PDF and then reads the packaged app's
 * local settings for a launch type, a preselected file and a paid flag. The results are stored in
 * static properties so any window can read them after startup. An exception while reading settings
 * is swallowed, so whatever was assigned before the failure stays in place.
 */
using Syncfusion.Licensing;
using pdfconverter.Utils;
using System.Globalization;
using System.Windows;
using Windows.Foundation.Collections;
using Windows.Storage;

namespace pdfconverter
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static FileCovertType ConvertType { get; set; }
        public static string SelectedFile { get; set; }
        public static bool IsPaid { get; set; }

        public App()
        {
            // Culture setup runs before the resource culture is assigned, so localized strings
            // follow the culture it selects.
            CultureInfoUtils.Initialize();
            pdfconverter.Properties.Resources.Culture = CultureInfo.CurrentUICulture;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");
            // The default is set before the settings are read, so a missing or unrecognized launch
            // type leaves Word-to-PDF in effect.
            ConvertType = FileCovertType.WordToPDF;

            try
            {
                GetTaskInfo();
            }
            catch
            {

            }
        }

        private void GetTaskInfo()
        {
            IPropertySet s = ApplicationData.Current.LocalSettings.Values;
            string type = s["type"]?.ToString();
            // An empty or absent type returns early, so SelectedFile and IsPaid keep their
            // defaults (null and false).
            if (string.IsNullOrEmpty(type))
                return;

            // The raw type string is reported, including values that match no case below.
            GAManager.SendEvent("App", "LaunchConverter", type, 1);

            switch (type)
            {
                case "PdfToWord":
                    ConvertType = FileCovertType.PDFToWord;
                    break;
                case "PdfToExcel":
                    ConvertType = FileCovertType.PDFToXls;
                    break;
                case "PdfToJpeg":
                    ConvertType = FileCovertType.PDFToJpeg;
                    break;
                case "PdfToPng":
                    ConvertType = FileCovertType.PDFToPng;
                    break;
                case "PdfToRtf":
                    ConvertType = FileCovertType.PDFToRtf;
                    break;
                case "PdfToTxt":
                    ConvertType = FileCovertType.PDFToText;
                    break;
                case "PdfToWebPage":
                    ConvertType = FileCovertType.PDFToHtml;
                    break;
                case "PdfToXml":
                    ConvertType = FileCovertType.PDFToXml;
                    break;
                case "WordToPdf":
                    ConvertType = FileCovertType.WordToPDF;
                    break;
                case "ImageToPdf":
                    ConvertType = FileCovertType.ImageToPDF;
                    break;
                case "ExcelToPdf":
                    ConvertType = FileCovertType.ExcelToPDF;
                    break;
                case "PPTToPdf":
                    ConvertType = FileCovertType.PPTToPDF;
                    break;
                // Both spellings are accepted for merge, and for split below.
                case "PDFMerge":
                case "PdfMerge":
                    ConvertType = FileCovertType.PDFMerge;
                    break;
                case "PDFSplit":
                case "PdfSplit":
                    ConvertType = FileCovertType.PDFSplit;
                    break;
                // An unknown type keeps the current mode, but the file and paid flag are still
                // read.
                default:
                    break;
            }

            SelectedFile = s["file"]?.ToString();
            // Only the exact, case-sensitive string "yes" marks the user as paid; null or any
            // other value gives false.
            if(s["IsPaid"]?.ToString() == "yes")
            {
                IsPaid = true;
            }
            else
            {
                IsPaid = false;
            }
        }

    }
}
