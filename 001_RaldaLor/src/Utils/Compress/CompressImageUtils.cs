/*
 * Shrinks image files by copying the source to a new path and re-encoding the copy in place with
 * Magick.NET. The JPEG quality comes from a CompressionCustomLevel. CompressImageSize writes to an
 * output path the caller gives and runs on a background task. CompressImageSize2 and ParesFileInfo
 * first pick a free name in an output folder through getValidFileNameInFolder, which appends a
 * number when the plain name is taken. Both compress paths report failure as false instead of
 * throwing, and CompressImageSize2 removes its partial copy when it fails.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RaldaLor.Models;
using ImageMagick;

namespace RaldaLor.Utils.Compress
{
    public static class CompressImageUtils
    {
        public static async Task<bool> CompressImageSize(string inputFile, CompressionCustomLevel level, string extName, string outputFile, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token is checked only here and when Task.Run schedules the delegate; once the
            // delegate has started, it runs to the end whatever the token does.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                await Task.Run(TaskExceptionHelper.ExceptionBoundary(new Action(() =>
                {
                    var sourceInfo = new FileInfo(inputFile);
                    // CopyTo does not overwrite, so an existing outputFile throws, and the catch
                    // below turns that into false.
                    sourceInfo.CopyTo(outputFile);
                    var optimizer = new ImageOptimizer();
                    var outputInfo = new FileInfo(outputFile);
                    var image = new MagickImage(outputInfo)
                    {
                        Format = GetMagickFormat(extName),
                        Quality = GetCompressLevel(level)
                    };
                    optimizer.LosslessCompress(outputInfo);
                    image.Write(outputInfo);
                    outputInfo.Refresh();
                    image.Dispose();
                })), cancellationToken);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // Every failure other than cancellation becomes false; an
                // OperationCanceledException fails the filter and propagates to the caller.
                return false;
            }
            return true;
        }

        private static MagickFormat GetMagickFormat(string extName)
        {
            // The comparison is exact and case-sensitive: only ".jpeg" yields Jpeg, and every
            // other extension, including ".png" and ".JPEG", is written as Jpg.
            if (extName == ".jpg")
            {
                return MagickFormat.Jpg;
            }
            if (extName == ".jpeg")
            {
                return MagickFormat.Jpeg;
            }
            return MagickFormat.Jpg;
        }

        private static MagickFormat GetMagickFormat2(string extName)
        {
            // Same mapping as GetMagickFormat with ".png" added; unknown extensions still fall
            // back to Jpg.
            if (extName == ".jpg")
            {
                return MagickFormat.Jpg;
            }
            if (extName == ".jpeg")
            {
                return MagickFormat.Jpeg;
            }
            if (extName == ".png")
            {
                return MagickFormat.Png;
            }
            return MagickFormat.Jpg;
        }

        private static uint GetCompressLevel(CompressionCustomLevel level)
        {
            // More compression means lower JPEG quality: Low is 80, Medium 75 and High 60, and any
            // other value takes Medium's 75.
            if (level == CompressionCustomLevel.Low)
            {
                return 80;
            }
            if (level == CompressionCustomLevel.Medium)
            {
                return 75;
            }
            if (level == CompressionCustomLevel.High)
            {
                return 60;
            }
            return 75;
        }

        /// <summary>
        /// Copies inputFile into outputPath under a free name built from fileName and extName,
        /// re-encodes it at the chosen quality and format, and reports the final path through
        /// outCompressFilePath.
        /// </summary>
        public static bool CompressImageSize2(string inputFile, CompressionCustomLevel level, string extName, string outputPath, string fileName, out string outCompressFilePath)
        {
            string createdFilePath = string.Empty;
            try
            {
                var sourceInfo = new FileInfo(inputFile);
                // Any extension on fileName is dropped and replaced by extName; for example,
                // fileName "a.png" with extName ".jpg" gives the base "a" and the name "a.jpg".
                var shortName = Path.GetFileNameWithoutExtension(Path.Combine(outputPath, fileName));
                var validName = getValidFileNameInFolder(outputPath, shortName, extName);
                sourceInfo.CopyTo(Path.Combine(outputPath, validName));
                var optimizer = new ImageOptimizer();
                var outputInfo = new FileInfo(Path.Combine(outputPath, validName));
                // This is recorded right after the copy exists, so the catch deletes only a file
                // this call created; if CopyTo itself fails, the path is still empty and nothing
                // is removed.
                createdFilePath = outputInfo.FullName;
                var image = new MagickImage(outputInfo);
                image.Quality = GetCompressLevel(level);
                image.Format = GetMagickFormat2(extName);
                optimizer.Compress(outputInfo);
                image.Write(outputInfo);
                outCompressFilePath = outputInfo.FullName;
                outputInfo.Refresh();
                image.Dispose();
                return true;
            }
            catch (Exception)
            {
                if (!string.IsNullOrEmpty(createdFilePath) && File.Exists(createdFilePath))
                {
                    File.Delete(createdFilePath);
                }
                // The out parameter must be assigned on every path, so failure reports an empty
                // path alongside false.
                outCompressFilePath = string.Empty;
                return false;
            }
        }

        public static FileInfo ParesFileInfo(MagickFormat fileFormat, FileInfo sourceFileInfo, string outPutPath)
        {
            // Returns null for any format other than Png, Jpeg or Jpg; only the path is computed
            // and no file is created.
            FileInfo result = null;
            var shortName = Path.GetFileNameWithoutExtension(sourceFileInfo.FullName);
            if (fileFormat == MagickFormat.Png)
            {
                var validName = getValidFileNameInFolder(outPutPath, shortName, ".png");
                result = new FileInfo(Path.Combine(outPutPath, validName));
            }
            else if (fileFormat == MagickFormat.Jpeg)
            {
                var validName = getValidFileNameInFolder(outPutPath, shortName, ".jpeg");
                result = new FileInfo(Path.Combine(outPutPath, validName));
            }
            else if (fileFormat == MagickFormat.Jpg)
            {
                var validName = getValidFileNameInFolder(outPutPath, shortName, ".jpg");
                result = new FileInfo(Path.Combine(outPutPath, validName));
            }
            return result;
        }

        public static string getValidFileNameInFolder(string path, string fileName, string extName)
        {
            // A blank folder or name skips the search and returns an empty string.
            if (!string.IsNullOrWhiteSpace(path) && !string.IsNullOrWhiteSpace(fileName))
            {
                var candidate = fileName + extName;
                // Trace for "photo" and ".jpg": the first pass checks "photo.jpg", then "photo
                // 2.jpg", "photo 3.jpg" and so on; the last candidate tested is "photo 98.jpg",
                // and after it the empty string is returned.
                for (int index = 2; index < 100; index++)
                {
                    var fullPath = Path.Combine(path, candidate);
                    // A directory with the candidate's name counts as taken, just like a file.
                    if (!Directory.Exists(fullPath) && !File.Exists(fullPath))
                    {
                        return candidate;
                    }
                    candidate = string.Format("{0} {1}{2}", fileName, index, extName);
                }
            }
            return "";
        }
    }
}
