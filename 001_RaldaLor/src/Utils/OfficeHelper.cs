/*
 * Treats a path as a Word or Excel type file by its extension alone, lowercased, so ".DOCX"
 * matches; whether the file exists is not checked.
 */
using System;
using System.Linq;

namespace RaldaLor.Utils
{
    public class OfficeHelper
    {
        public readonly static String[] wordExtArray = new String[] { ".doc", ".docx", ".rtf" };
        public readonly static String[] excelExtArray = new string[] { ".xls", ".xlsx", ".xlsm", ".csv" };

        public static bool IsOfficeFile(String file)
        {
            // The FileInfo constructor throws for a null, empty or malformed path, so such input
            // raises an exception instead of returning false.
            var fi = new System.IO.FileInfo(file);
            var ext = fi.Extension.ToLower();
            if (wordExtArray.Contains(ext) || excelExtArray.Contains(ext))
                return true;
            else
                return false;
        }
    }
}
