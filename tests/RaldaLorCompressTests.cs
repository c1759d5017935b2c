using ImageMagick;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using RaldaLor.Utils;
using RaldaLor.Utils.Compress;
using RaldaLor.Utils.Compress.FFmpeg;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RaldaLor's compress jobs, entered where the compress view models hand over:
    /// CompressImageUtils.CompressImageSize2, pdfconverter's CompressPDFUtils.ComputePDFSize (with the
    /// output name from FileUtils.getPDFFileName), FFConverter.GetVideoInfo and
    /// CompressVideoUtils.CompressVideoCore with the formats of the shipped Doc/predefined.xml.
    /// The video tests run Debian's ffmpeg, linked as "ffmpegbin\ffmpeg.exe" in the output folder.
    /// </summary>
    public class RaldaLorCompressTests : IDisposable
    {
        private static readonly object FormatsLock = new object();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ralcompress-" + Guid.NewGuid().ToString("N"));

        public RaldaLorCompressTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        #region inputs

        private string MakeImage(string name, uint width = 800, uint height = 600)
        {
            string path = Path.Combine(_dir, name);
            using (var image = new MagickImage("plasma:fractal", width, height))
            {
                image.Quality = 98;
                image.Write(path);
            }
            return path;
        }

        private string MakePdfWithJpeg(string name, int pages)
        {
            string jpeg = MakeImage("page.jpg", 1600, 1200);
            var doc = new PdfDocument();
            for (int i = 0; i < pages; i++)
            {
                var page = doc.AddPage();
                using (var gfx = XGraphics.FromPdfPage(page))
                using (var image = XImage.FromFile(jpeg))
                {
                    gfx.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
                }
            }
            string path = Path.Combine(_dir, name);
            doc.Save(path);
            return path;
        }

        private static string RunFFmpeg(string args)
        {
            var psi = new ProcessStartInfo("ffmpeg", args) { RedirectStandardError = true, UseShellExecute = false };
            using (var p = Process.Start(psi))
            {
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, err);
                return err;
            }
        }

        private string MakeVideo(string name)
        {
            string path = Path.Combine(_dir, name);
            RunFFmpeg("-v error -y -f lavfi -i testsrc=size=320x240:rate=25 -f lavfi -i sine=frequency=440 -t 3 " +
                      "-vf noise=alls=30:allf=t -c:v libx264 -pix_fmt yuv420p -b:v 2000k -c:a aac \"" + path + "\"");
            return path;
        }

        /// <summary>
        /// FFConverter runs AppDomain.BaseDirectory + "ffmpegbin\ffmpeg.exe"; here that is one file
        /// name, linked to the system's ffmpeg. The formats come from the predefined.xml the build
        /// places in RaldaLor\Doc beside the output folder, loaded once per process.
        /// </summary>
        private static void PrepareVideo()
        {
            lock (FormatsLock)
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpegbin\\ffmpeg.exe");
                if (!File.Exists(exe))
                {
                    File.CreateSymbolicLink(exe, "/usr/bin/ffmpeg");
                }
                if (!SupportedFormats.bInitialzed)
                {
                    string predefined = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')).FullName,
                        "RaldaLor", "Doc", "predefined.xml");
                    Assert.True(File.Exists(predefined), predefined);
                    SupportedFormats.LoadFromXMLFile(predefined, null);
                    SupportedFormats.bInitialzed = SupportedFormats.VCFormats.Count > 0;
                }
            }
        }

        private static VideoFormat FormatOf(string path, VideoFile info)
        {
            return new VideoFormat
            {
                FormatName = Path.GetExtension(path).Substring(1),
                Duration = info.Duration,
                Framerate = info.Framerate,
                FilePath = path,
                PreviewImagePath = string.Empty,
                Resolution = new VideoResolution { Width = info.Width, Height = info.Height },
                VideoType = "",
            };
        }

        #endregion

        // Compress image: each level writes a valid copy of the same size under a free name ("photo 2.jpg"
        // when "photo.jpg" is taken), smaller than the input, and a higher level a smaller one; a PNG
        // stays a PNG.
        [Fact]
        public void CompressImage_EachLevel_WritesValidSmallerImageUnderFreeName()
        {
            string input = MakeImage("photo.jpg");
            string outDir = Path.Combine(_dir, "out");
            Directory.CreateDirectory(outDir);
            File.WriteAllText(Path.Combine(outDir, "photo.jpg"), "taken");
            long previous = new FileInfo(input).Length;
            int n = 2;

            foreach (var level in new[] { CompressionCustomLevel.Low, CompressionCustomLevel.Medium, CompressionCustomLevel.High })
            {
                Assert.True(CompressImageUtils.CompressImageSize2(input, level, ".jpg", outDir, "photo.jpg", out string output));

                Assert.Equal(Path.Combine(outDir, "photo " + n++ + ".jpg"), output);
                long size = new FileInfo(output).Length;
                Assert.True(size < previous, $"{level}: {size} >= {previous}");
                previous = size;
                using (var image = new MagickImage(output))
                {
                    Assert.Equal(800u, image.Width);
                    Assert.Equal(600u, image.Height);
                }
            }

            string png = MakeImage("shot.png");
            Assert.True(CompressImageUtils.CompressImageSize2(png, CompressionCustomLevel.Medium, ".png", outDir, "shot.png", out string pngOutput));
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(pngOutput)[..4]);
        }

        // Compress PDF: each level gives a valid PDF with every page under a free name, each level
        // smaller than the one before.
        [Fact]
        public async Task CompressPdf_EachLevel_GivesValidSmallerPdf_HigherLevelSmaller()
        {
            string input = MakePdfWithJpeg("scan.pdf", 2);
            string outDir = Path.Combine(_dir, "Compressed");
            Directory.CreateDirectory(outDir);
            long previous = new FileInfo(input).Length;

            for (int level = 0; level <= 2; level++)
            {
                string output = FileUtils.getPDFFileName(outDir, "scan.pdf");
                bool ok = await pdfconverter.Utils.CompressPDFUtils.ComputePDFSize(input, level, output, null, default);

                Assert.True(ok);
                long size = new FileInfo(output).Length;
                Assert.True(size < previous, $"level {level}: {size} >= {previous}");
                previous = size;
                using (var doc = PdfReader.Open(output, PdfDocumentOpenMode.Import))
                {
                    Assert.Equal(2, doc.PageCount);
                }
            }
            Assert.Equal(3, Directory.GetFiles(outDir, "scan*.pdf").Length);
        }

        // Compress video: the video's info is read, then it is written with the shipped formats as a
        // smaller, playable MP4 of the same length and width.
        [Fact]
        public async Task CompressVideo_WithShippedFormats_GivesPlayableSmallerMp4()
        {
            PrepareVideo();
            string input = MakeVideo("clip.mkv");
            string outDir = Path.Combine(_dir, "out");
            Directory.CreateDirectory(outDir);
            VideoFile info = await new FFConverter().GetVideoInfo(input);
            Assert.Equal(TimeSpan.FromSeconds(3), info.Duration);
            Assert.Equal((320, 240, 25.0), (info.Width, info.Height, info.Framerate));
            // The share the Medium level keeps (CompressVideoModel).
            int targetKB = (int)(info.BitRate / 100 * 50);

            OutputPackage result = CompressVideoUtils.CompressVideoCore(outDir, "", FormatOf(input, info),
                SupportedFormats.GetCompressFormat("mkv"), FormatOf(input, info), targetKB);

            Assert.True(result.Success);
            // mkv has no entry of its own: the MP4 entry names the output.
            Assert.Equal(Path.Combine(outDir, "clip.mp4"), result.OutputFile);
            Assert.True(result.FileLength < new FileInfo(input).Length);
            RunFFmpeg("-v error -i \"" + result.OutputFile + "\" -f null -");
            VideoFile compressed = await new FFConverter().GetVideoInfo(result.OutputFile);
            Assert.Equal(TimeSpan.FromSeconds(3), compressed.Duration);
            Assert.Equal(320, compressed.Width);
        }

        // Video conversion: a run stopped through KillConvertProcess is reported as killed, not as a
        // success with its partial file; a run that fails on its own is a failure, not a kill.
        [Fact]
        public async Task VideoConversion_StoppedRunIsKilled_FailedRunIsNot()
        {
            PrepareVideo();
            string outDir = Path.Combine(_dir, "out");
            FFConverter.SaveFolderPath = outDir;
            string input = Path.Combine(_dir, "long.mkv");
            RunFFmpeg("-v error -y -f lavfi -i testsrc=size=1280x720:rate=25 -t 10 -c:v libx264 -preset ultrafast \"" + input + "\"");
            string output = Path.Combine(outDir, "long.mkv");
            // RunProcess blocks the calling thread, so the conversion runs on its own.
            Task<OutputPackage> run = Task.Run(() => new FFConverter().ConvertVideoFile(input, "stop-test", "long", "-c:v libx264 -preset veryslow", "mkv"));
            var waited = Stopwatch.StartNew();
            while (!(FFConverter.ConvertingWorkerDict.ContainsKey("stop-test") && File.Exists(output)))
            {
                Assert.True(waited.Elapsed < TimeSpan.FromSeconds(60), "the conversion did not start");
                await Task.Delay(20);
            }
            FFConverter.KillConvertProcess("stop-test");
            OutputPackage stopped = await run;
            Assert.False(stopped.Success);
            Assert.True(stopped.IsKilled);

            OutputPackage failed = await Task.Run(() => new FFConverter().ConvertToMP4(new VideoFile(Path.Combine(_dir, "missing.mkv")) { infoGathered = true }, ""));
            Assert.False(failed.Success);
            Assert.False(failed.IsKilled);
        }

        // The format tables read back their numbers: a saved video format keeps its frame rate, and
        // decimal encoder bitrates read the same under a culture whose group separator is the dot.
        [Fact]
        public void VideoFormatAndEncoderXml_ReadBackTheirNumbers()
        {
            var doc = new XmlDocument();
            var format = new VideoFormat
            {
                VideoType = "h264", Duration = TimeSpan.FromSeconds(3), FileSize = 1000, Framerate = 29.97, FormatName = "mp4",
                FilePath = "a.mp4", PreviewImagePath = "", Resolution = new VideoResolution { Width = 320, Height = 240 },
            };
            Assert.Equal(29.97, VideoFormat.FromXmlElement(format.ToXmlElement(doc, "Target")).Framerate);

            XmlElement encoder = doc.CreateElement("Encoder");
            encoder.SetAttribute("name", "aac");
            encoder.SetAttribute("channels", "1,2");
            encoder.SetAttribute("samplerates", "44100");
            encoder.SetAttribute("bitrates", "96,127.5");
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new List<double> { 96, 127.5 }, AudioEncoder.FromXmlNode(encoder).SupportedBitratesKB);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        // Open from a list: a PDF goes to the PDF reader and a Word or Excel file (.csv too) to its
        // Office program, told by extension alone; anything else (PowerPoint too) to Explorer.
        [Theory]
        [InlineData("report.PDF", true, false)]
        [InlineData("table.CSV", false, true)]
        [InlineData("slides.pptx", false, false)]
        public void OpenFromList_PdfAndOfficeFilesAreToldByExtension(string name, bool pdf, bool office)
        {
            Assert.Equal(pdf, PDFUtils.IsPDFFile(Path.Combine(_dir, name)));
            Assert.Equal(office, OfficeHelper.IsOfficeFile(Path.Combine(_dir, name)));
        }

        // A file that is not what its name says, or a video gone before it is compressed, fails
        // without leaving output behind.
        [Fact]
        public async Task FilesThatAreNotImagePdfOrVideo_FailCleanly()
        {
            string outDir = Path.Combine(_dir, "out");
            Directory.CreateDirectory(outDir);
            string fakeImage = Path.Combine(_dir, "fake.jpg");
            string fakePdf = Path.Combine(_dir, "fake.pdf");
            string fakeVideo = Path.Combine(_dir, "fake.mp4");
            foreach (var f in new[] { fakeImage, fakePdf, fakeVideo })
            {
                File.WriteAllText(f, "not what the name says");
            }

            Assert.False(CompressImageUtils.CompressImageSize2(fakeImage, CompressionCustomLevel.Medium, ".jpg", outDir, "fake.jpg", out string imageOut));
            Assert.Equal(string.Empty, imageOut);

            string pdfOut = FileUtils.getPDFFileName(outDir, "fake.pdf");
            Assert.False(await pdfconverter.Utils.CompressPDFUtils.ComputePDFSize(fakePdf, (int)CompressionCustomLevel.Medium, pdfOut, null, default));

            PrepareVideo();
            Assert.False((await new FFConverter().GetVideoInfo(fakeVideo)).isValid);
            // A video that was read but is gone when the compression starts.
            string gone = MakeVideo("gone.mkv");
            VideoFile info = await new FFConverter().GetVideoInfo(gone);
            File.Delete(gone);
            OutputPackage video = CompressVideoUtils.CompressVideoCore(outDir, "", FormatOf(gone, info),
                SupportedFormats.GetCompressFormat("mkv"), FormatOf(gone, info), (int)(info.BitRate / 100 * 30));
            Assert.False(video.Success);

            Assert.Empty(Directory.GetFileSystemEntries(outDir));
            Assert.Equal("not what the name says", File.ReadAllText(fakePdf));
        }
    }
}
