/*
 * Static helpers for analytics identity, opening files and folders in the shell, extension checks,
 * the Store rating dialog and unique output names. The extension table is built once from
 * ConvertManager's patterns with asterisks trimmed, and CheckFileType compares a file's extension
 * against the list for the requested type.
 */
using Newtonsoft.Json.Linq;
using Windows.ApplicationModel;
using Windows.Services.Store;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace pdfconverter
{
    internal class UtilsManager
    {

        /// <summary>
        /// Trimming removes '*' from both ends, so a pattern such as "*.docx" becomes ".docx",
        /// which matches what Path.GetExtension returns.
        /// </summary>
        private static Dictionary<SourceFileType, List<String>> FileTypeExtensions = new Dictionary<SourceFileType, List<String>>
        {
            { SourceFileType.Word, ConvertManager.WordDocumentExtensions.Select(ext => ext.Trim(new char[]{'*'})).ToList() },
            { SourceFileType.Excel, ConvertManager.ExcelDocumentExtensions.Select(ext => ext.Trim(new char[]{ '*' })).ToList() },
            { SourceFileType.Image, ConvertManager.ImageDocumentExtensions.Select(ext => ext.Trim(new char[]{ '*' })).ToList() },
            { SourceFileType.PPT, ConvertManager.PPTDocumentExtensions.Select(ext => ext.Trim(new char[]{ '*' })).ToList() },
            { SourceFileType.PDF, ConvertManager.PDFDocumentExtensions.Select(ext => ext.Trim(new char[]{ '*' })).ToList() },
        };


        public static String GetAppVersion()
        {
            var version = Package.Current.Id.Version;
            return String.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
        }

        public static String GetAppName()
        {
            return "BreeZip";
        }

        public static String GetUUID()
        {
            String uuid = ConfigManager.GetUserUUID();
            // When no UUID is stored yet, one is generated and re-read, so later calls return the
            // same stored value.
            if (uuid.Length == 0)
            {
                ConfigManager.GenerateUserUUID();
                uuid = ConfigManager.GetUserUUID();
            }
            return uuid;
        }

        public static void OpenFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return;
            try
            {
                // Shell execution opens the file with its associated application; any failure is
                // ignored.
                System.Diagnostics.Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            }
            catch
            {
            }
        }

        public static void OpenFileInExplore(string file, bool isFile = true)
        {
            if (string.IsNullOrWhiteSpace(file))
                return;
            try
            {
                // Trailing separators and spaces are removed so /select points at the item itself;
                // for example "C:\out\" becomes "C:\out", and Explorer selects that folder inside
                // its parent.
                var trimmed = file.TrimEnd(new char[] { '\\', '/', ' ' });
                var args = "/select, \"" + trimmed + "\"";
                System.Diagnostics.Process.Start("explorer.exe", args);
            }
            catch
            {
            }
        }
        public static bool IsPDFFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return false;


            String sExt = System.IO.Path.GetExtension(file);
            if (string.IsNullOrWhiteSpace(sExt))
                return false;

            // The comparison ignores case, so "a.PDF" counts as a PDF.
            if (sExt.Equals(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }


        public static bool CheckFileType(SourceFileType fileType, string file)
        {
            if (string.IsNullOrWhiteSpace(file))
                return false;


            String sExt = System.IO.Path.GetExtension(file);
            if (string.IsNullOrWhiteSpace(sExt))
                return false;

            // A file type with no entry in the table makes this indexer throw
            // KeyNotFoundException.
            List<String> fileExtensions = FileTypeExtensions[fileType];

            foreach (var ext in fileExtensions)
            {
                if (sExt.Equals(ext, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
        public static bool IsWordFile(string file)
        {
            return false;
        }


        public static async Task<bool> ShowRatingReviewDialog()
        {
            var context = StoreContext.GetDefault();
            // The Store context is tied to this process's main window handle, because a desktop
            // app must supply an owner window for Store UI.
            WinRT.Interop.InitializeWithWindow.Initialize(context, Process.GetCurrentProcess().MainWindowHandle);
            StoreSendRequestResult result = await StoreRequestHelper.SendRequestAsync(context, 16, string.Empty);

            // The method returns true only when the request had no extended error and the JSON
            // response's status is "success".
            if (result.ExtendedError == null)
            {
                JObject jsonObject = JObject.Parse(result.Response);
                var msg = jsonObject.SelectToken("status");
                if (msg != null && msg.ToString() == "success") return true;
            }
            return false;

        }


        /// <summary>
        /// if file existed in directory, return file_1 ....
        /// </summary>
        public static string GetUniqueOutputName(string fileName, string destDir, string ext = "pdf")
        {
            // Returns null when either input is blank.
            if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(destDir))
            {
                return null;
            }

            String srcFileName = fileName + "."+ext;
            // Example: fileName "report" when report.pdf and report_1.pdf already exist. At i=1
            // report.pdf is taken, so the candidate becomes report_1.pdf. At i=2 that is taken
            // too, giving report_2.pdf, which is free at i=3 and is returned. Both files and
            // directories count as taken. Candidates run from report.pdf to report_98.pdf, and
            // null is returned if all are taken.
            for (int i = 1; i < 100; i++)
            {
                String tgtPath = Path.Combine(destDir, srcFileName);
                if (!Directory.Exists(tgtPath) && !File.Exists(tgtPath))
                {
                    return tgtPath;
                }

                srcFileName = string.Format("{0}_{1}.{2}", fileName, i, ext);
            }
            return null;
        }

    }
}
