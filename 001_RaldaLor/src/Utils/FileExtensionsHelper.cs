/*
 * Holds two public, writable arrays of archive extensions. The short list is the set offered for
 * becoming the default app.
 */
using RaldaLor.Models;
using System.Security.Cryptography;


namespace RaldaLor.Utils
{
    internal class FileExtensionsHelper
    {
        //显示检测是否需要询问设置默认（【.7z .rar .zip .001 .dmg .gz .tar】到AweZip）
        public static string[] compressExtArray_ExtDefaultApp_Suggest = { ".7z", ".rar", ".zip", ".001", ".dmg", ".gz", ".tar" };

        /// <summary>
        /// The broader list adds split parts .002 to .009 and disk images such as .iso and .vdi.
        /// </summary>
        public static string[] compressExtArray_ExtDefaultApp_All =
            { ".zip", ".rar", ".7z",".001", ".002", ".003", ".004", ".005", ".006", ".007", ".008", ".009",".apk",".cbr",".cbz",
            ".cramfs",".dmg",".gz",".gzip",".hfs",".jar",".lzh",".lzma",".gpt",".mbr",".nsis",".vdi",".cab",".rpm",".squashfs",
            ".ar",".tar",".arj",".cpio",".fat",".xar",".udf",".war",".wim",".iso"
            };
    }
}
