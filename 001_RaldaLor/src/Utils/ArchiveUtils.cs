using SevenZip;
using System;
using System.Linq;

namespace RaldaLor.Utils
{
    public static class ArchiveUtils
    {
        /// <summary>
        /// The format to write back in; only zip is writable, other formats give a negative value
        /// </summary>
        public static OutArchiveFormat ArchiveInFormatConvertToSupporttedOutFormat(InArchiveFormat inFormat)
        {
            if (inFormat == InArchiveFormat.Zip)
            {
                return OutArchiveFormat.Zip;
            }
            return (OutArchiveFormat)(-1);
        }

        /// <summary>
        /// Whether the archive already has an entry of that name
        /// </summary>
        public static bool IsFileInArchiveFile(SevenZipExtractor extractor, string fileName)
        {
            if (extractor == null || string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            return extractor.ArchiveFileData.Any(t => string.Equals(t.FileName, fileName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
