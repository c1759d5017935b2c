using SevenZip;
using System;
using System.Linq;

namespace RaldaLor.Utils
{
    public static class ArchiveUtils
    {
        /// <summary>
        /// 可以写回的格式；只有 zip 可写，其他格式返回负值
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
        /// 压缩包中是否已有同名条目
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
