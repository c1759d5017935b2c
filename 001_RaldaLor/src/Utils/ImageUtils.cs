using System;
using System.IO;
using System.Linq;

namespace RaldaLor.Utils
{
    public static class ImageUtils
    {
        private static readonly string[] _imageExts = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".webp", ".ico", ".heic" };

        /// <summary>
        /// 按扩展名判断是否为可预览的图片
        /// </summary>
        public static bool IsImageFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return false;
            }
            return _imageExts.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase);
        }
    }
}
