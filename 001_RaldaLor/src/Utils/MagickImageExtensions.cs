using ImageMagick;
using System.Drawing;
using System.IO;

namespace RaldaLor.Utils
{
    public static class MagickImageExtensions
    {
        /// <summary>
        /// A System.Drawing bitmap of the image, read from its PNG bytes; the caller disposes it.
        /// GDI+ reads from the stream for the bitmap's lifetime, so the stream is not closed here.
        /// </summary>
        public static Bitmap ToBitmap(this MagickImage image)
        {
            return new Bitmap(new MemoryStream(image.ToByteArray(MagickFormat.Png)));
        }
    }
}
