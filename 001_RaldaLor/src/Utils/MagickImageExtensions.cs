using ImageMagick;
using System.Drawing;
using System.IO;

namespace RaldaLor.Utils
{
    public static class MagickImageExtensions
    {
        /// <summary>
        /// A System.Drawing copy of the image, made from its PNG bytes; the caller disposes it
        /// </summary>
        public static Bitmap ToBitmap(this MagickImage image)
        {
            using (var stream = new MemoryStream(image.ToByteArray(MagickFormat.Png)))
            using (var decoded = new Bitmap(stream))
            {
                return new Bitmap(decoded);
            }
        }
    }
}
