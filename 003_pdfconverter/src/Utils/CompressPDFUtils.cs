using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ImageMagick;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace pdfconverter.Utils
{
    /// <summary>
    /// Compresses a PDF by re-encoding its plain JPEG images at a lower quality and saving the
    /// document with compressed streams. The source file is never changed.
    /// </summary>
    public static class CompressPDFUtils
    {
        /// <summary>
        /// Writes a compressed copy of srcFile to outFile. level is 0 Low, 1 Medium, 2 High (others as
        /// Medium). Returns false on any failure or cancellation, leaving no file at outFile.
        /// </summary>
        public static Task<bool> ComputePDFSize(string srcFile, int level, string outFile, IProgress<int> progress, CancellationToken cancellationToken)
        {
            return Task.Run(() =>
            {
                bool writing = false;
                try
                {
                    var document = PdfReader.Open(srcFile, PdfDocumentOpenMode.Modify);
                    var objects = document.Internals.GetAllObjects();
                    for (int i = 0; i < objects.Length; i++)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        if (objects[i] is PdfDictionary dict)
                        {
                            RecompressImage(dict, GetQuality(level));
                        }
                        progress?.Report((i + 1) * 100 / objects.Length);
                    }
                    document.Options.CompressContentStreams = true;
                    document.Options.FlateEncodeMode = PdfFlateEncodeMode.BestCompression;
                    using (var stream = new MemoryStream())
                    {
                        document.Save(stream, false);
                        writing = true;
                        File.WriteAllBytes(outFile, stream.ToArray());
                    }
                    return true;
                }
                catch (Exception)
                {
                    try
                    {
                        if (writing && File.Exists(outFile))
                        {
                            File.Delete(outFile);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    return false;
                }
            });
        }

        /// <summary>
        /// Higher compression gives a lower JPEG quality, as the image compression does.
        /// </summary>
        private static uint GetQuality(int level)
        {
            if (level == 0)
            {
                return 80;
            }
            if (level == 2)
            {
                return 60;
            }
            return 75;
        }

        /// <summary>
        /// Only 8-bit DCT images in gray or RGB without Decode, DecodeParms or mask flags are
        /// re-encoded; their size and component count stay the same. Other objects are left as they are.
        /// </summary>
        private static void RecompressImage(PdfDictionary dict, uint quality)
        {
            if (dict.Stream == null || dict.Elements.GetName("/Subtype") != "/Image")
            {
                return;
            }
            var filter = Resolve(dict.Elements["/Filter"]);
            if (filter is PdfArray filters && filters.Elements.Count == 1)
            {
                filter = Resolve(filters.Elements[0]);
            }
            if (!(filter is PdfName name) || name.Value != "/DCTDecode"
                || dict.Elements.GetInteger("/BitsPerComponent") != 8
                || dict.Elements.ContainsKey("/Decode") || dict.Elements.ContainsKey("/DecodeParms")
                || dict.Elements.ContainsKey("/ImageMask") && dict.Elements.GetBoolean("/ImageMask"))
            {
                return;
            }
            int components = GetComponents(Resolve(dict.Elements["/ColorSpace"]));
            if (components != 1 && components != 3)
            {
                return;
            }

            using (var image = new MagickImage(dict.Stream.Value))
            {
                if (image.Width != (uint)dict.Elements.GetInteger("/Width") || image.Height != (uint)dict.Elements.GetInteger("/Height"))
                {
                    return;
                }
                image.Strip();
                image.Quality = quality;
                image.Settings.ColorType = components == 1 ? ColorType.Grayscale : ColorType.TrueColor;
                dict.Stream.Value = image.ToByteArray(MagickFormat.Jpeg);
            }
        }

        /// <summary>
        /// Component count of DeviceGray, DeviceRGB or an ICCBased space; 0 for any other space.
        /// </summary>
        private static int GetComponents(PdfItem colorSpace)
        {
            if (colorSpace is PdfName name)
            {
                return name.Value == "/DeviceGray" ? 1 : name.Value == "/DeviceRGB" ? 3 : 0;
            }
            if (colorSpace is PdfArray array && array.Elements.Count == 2 && Resolve(array.Elements[0]) is PdfName family
                && family.Value == "/ICCBased" && Resolve(array.Elements[1]) is PdfDictionary profile)
            {
                return profile.Elements.GetInteger("/N");
            }
            return 0;
        }

        private static PdfItem Resolve(PdfItem item)
        {
            return item is PdfReference reference ? reference.Value : item;
        }
    }
}
