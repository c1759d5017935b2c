using System;
using System.IO;
using System.Linq;

namespace RaldaLor.Utils
{
    public static class ImageUtils
    {
        private static readonly string[] _imageExts = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff", ".webp", ".ico", ".heic" };

        /// <summary>
        /// Whether the extension is that of an image that can be previewed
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
