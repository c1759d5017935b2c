using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace pdfconverter
{
    /// <summary>
    /// The source extensions of each function, the file and folder dialogs of the panels, and the
    /// check that keeps a file from being listed twice.
    /// </summary>
    internal static class ConvertManager
    {
        public static readonly string[] WordDocumentExtensions = { "*.doc", "*.docx" };
        public static readonly string[] ExcelDocumentExtensions = { "*.xls", "*.xlsx" };
        public static readonly string[] PPTDocumentExtensions = { "*.ppt", "*.pptx" };
        public static readonly string[] ImageDocumentExtensions = { "*.jpg", "*.jpeg", "*.png", "*.bmp" };
        public static readonly string[] PDFDocumentExtensions = { "*.pdf" };

        private static string[] GetExtensions(SourceFileType fileType)
        {
            switch (fileType)
            {
                case SourceFileType.Word: return WordDocumentExtensions;
                case SourceFileType.Excel: return ExcelDocumentExtensions;
                case SourceFileType.PPT: return PPTDocumentExtensions;
                case SourceFileType.Image: return ImageDocumentExtensions;
                default: return PDFDocumentExtensions;
            }
        }

        /// <summary>
        /// Several files of the type; null when the dialog is cancelled.
        /// </summary>
        public static string[] selectSourceFiles(SourceFileType fileType)
        {
            string patterns = string.Join(";", GetExtensions(fileType));
            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = true,
                Filter = string.Format("{0} ({1})|{1}", fileType, patterns),
            };
            return dialog.ShowDialog() == true ? dialog.FileNames : null;
        }

        /// <summary>
        /// The files of the type in a chosen folder (not its subfolders); null when the dialog is
        /// cancelled.
        /// </summary>
        public static string[] selectMultiSourceFilesFromFolder(SourceFileType fileType)
        {
            OpenFolderDialog dialog = new OpenFolderDialog();
            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            return Directory.GetFiles(dialog.FolderName).Where(f => UtilsManager.CheckFileType(fileType, f)).ToArray();
        }

        /// <summary>
        /// A folder chosen from currentFolder; null when the dialog is cancelled.
        /// </summary>
        public static string selectOutputFolder(string currentFolder)
        {
            OpenFolderDialog dialog = new OpenFolderDialog();
            if (Directory.Exists(currentFolder))
            {
                dialog.InitialDirectory = currentFolder;
            }
            return dialog.ShowDialog() == true ? dialog.FolderName : null;
        }

        public static bool IsFileAddedInList(IEnumerable<FileToPDFItem> list, string file)
        {
            return IsFileAdded(list.Select(item => item.ConvertFile), file);
        }

        public static bool IsFileAddedInList(IEnumerable<PDFMergeItem> list, string file)
        {
            return IsFileAdded(list.Select(item => item.ConvertFile), file);
        }

        public static bool IsFileAddedInList(IEnumerable<PDFSplitItem> list, string file)
        {
            return IsFileAdded(list.Select(item => item.ConvertFile), file);
        }

        private static bool IsFileAdded(IEnumerable<string> files, string file)
        {
            return files.Any(f => string.Equals(f, file, StringComparison.OrdinalIgnoreCase));
        }
    }
}
