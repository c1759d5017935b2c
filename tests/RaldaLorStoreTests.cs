using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RaldaLor;
using RaldaLor.Models;
using RaldaLor.Utils;
using Xunit;
using Log = Cleaner.Utils.Log;

namespace Tests
{
    // Settings, feedback and Cleaner jobs of RaldaLor, entered below the windows (WPF) and below
    // ConfigManager / StoreManager (they need package identity, so the store and ads are not reached).
    public class RaldaLorStoreTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "raldalor-store-" + Guid.NewGuid().ToString("N"));

        public RaldaLorStoreTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        // Feedback post: RequestHelper makes the window's request, a POST to <server>/feedback as
        // multipart/form-data with the window's boundary, and frames each part; with no usable
        // address (blank, not absolute, not http(s)) it makes none, and the window sends nothing.
        [Fact]
        public async Task FeedbackRequestPostsMultipartBodyToServer()
        {
            Assert.Null(RequestHelper.CreateRequest("   ", "feedback", "b"));
            Assert.Null(RequestHelper.CreateRequest("not an address", "feedback", "b"));
            Assert.Null(RequestHelper.CreateRequest("ftp://example.com", "feedback", "b"));

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(server);
                listener.Start();
                var received = listener.GetContextAsync();
                HttpWebRequest wr = RequestHelper.CreateRequest(server, "feedback", "B0");
                var send = Task.Run(() =>
                {
                    using (Stream rs = wr.GetRequestStream())
                    {
                        RequestHelper.WriteBoundaryBytes(rs, "B0", false);
                        RequestHelper.WriteContentDispositionFileHeader(rs, "attachment", "debug.zip", "text/plain");
                        RequestHelper.WriteString(rs, "Größe");
                        RequestHelper.WriteCRLF(rs);
                        RequestHelper.WriteBoundaryBytes(rs, "B0", true);
                    }
                    using (var resp = (HttpWebResponse)wr.GetResponse())
                    {
                        return resp.StatusCode;
                    }
                });

                var ctx = await received;
                string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                Assert.Equal("POST", ctx.Request.HttpMethod);
                Assert.Equal("/feedback", ctx.Request.Url.AbsolutePath);
                Assert.Equal("multipart/form-data; boundary=B0", ctx.Request.ContentType);
                Assert.Equal("--B0\r\nContent-Disposition: form-data; name=\"attachment\"; filename=\"debug.zip\"\r\n" +
                             "Content-Type: text/plain\r\n\r\nGröße\r\n--B0--\r\n", body);
                ctx.Response.Close();
                Assert.Equal(HttpStatusCode.OK, await send);
            }
        }

        // Feedback: a non-empty e-mail must look like an address, or the window does not send.
        [Fact]
        public void FeedbackEmailCheck()
        {
            Assert.True(UtilManager.IsEmailValid("first.last+tag@mail.example.org"));
            Assert.False(UtilManager.IsEmailValid("user@example"));
        }

        // Settings › default apps: nothing to set or reset gives false; without package identity
        // nothing is ours, so a reset skips every extension and no extension counts as ours.
        [Fact]
        public void DefaultAppsWithoutExtensionsOrPackage()
        {
            Assert.False(DefaultAppManager.SetDefaultAppForExts());
            Assert.False(DefaultAppManager.ResetDefaultAppForExts());

            Assert.True(DefaultAppManager.ResetDefaultAppForExts(".zip", ".7z"));
            Assert.False(DefaultAppManager.SetDefaultAppForExts(".zip"));
            Assert.False(DefaultAppManager.IsDefaultAppForExt(".zip"));
            Assert.False(DefaultAppManager.IsNeedToSetDefaultAppForSuggestExts());
        }

        // Open Cleaner: a folder without Cleaner.exe starts nothing and throws nothing (the main
        // window's command has no try); otherwise Cleaner starts from that folder as a separate
        // process, with the UI culture's LCID as its only argument.
        [Fact]
        public void ShowCleanerStartsCleanerWithLcid()
        {
            Assert.Null(AppManager.StartCleaner(_dir, 1033));

            string outFile = Path.Combine(_dir, "args.txt");
            string cleaner = Path.Combine(_dir, "Cleaner.exe");
            File.WriteAllText(cleaner, "#!/bin/sh\nprintf '%s|%s' \"$#\" \"$1\" > \"" + outFile + "\"\n");
            if (!OperatingSystem.IsWindows())
            {
                File.SetUnixFileMode(cleaner, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }

            using (var process = AppManager.StartCleaner(_dir, 1031))
            {
                Assert.NotNull(process);
                Assert.True(process.WaitForExit(10000));
            }

            Assert.Equal("1|1031", File.ReadAllText(outFile));
        }
    }

    // The culture (DefaultThreadCurrent*) and %AppData% are process-wide, so these run apart from
    // the parallel tests.
    [CollectionDefinition("RaldaLorStoreSerial", DisableParallelization = true)]
    public class RaldaLorStoreSerialCollection
    {
    }

    [Collection("RaldaLorStoreSerial")]
    public class RaldaLorStoreSerialTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "raldalor-store-" + Guid.NewGuid().ToString("N"));

        public RaldaLorStoreSerialTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch { }
        }

        // Feedback attachment (Cleaner's Log, which RaldaLor uses): without the log folder
        // (%AppData%\RaldaLor\log) nothing is packed (""); with it, the folder and the sample file
        // go into an AES-encrypted debug.zip, the sample under "archive"; samples of one name from
        // two folders are both packed.
        [Fact]
        public void LogPacksLogFolderAndSampleForFeedback()
        {
            string old = Environment.GetEnvironmentVariable("AppData");
            Environment.SetEnvironmentVariable("AppData", _dir);
            try
            {
                string sample = Path.Combine(_dir, "broken.zip");
                File.WriteAllText(sample, "not a zip");
                Assert.Equal("", Log.GetLogFile(sample));

                string logDir = Path.Combine(_dir, "RaldaLor", "log");
                Directory.CreateDirectory(logDir);
                File.WriteAllText(Path.Combine(logDir, "RaldaLor.log"), "line");

                string zip = Log.GetLogFile(sample);

                Assert.Equal(Path.Combine(_dir, "RaldaLor", "debug.zip"), zip);
                using (var z = Ionic.Zip.ZipFile.Read(zip))
                {
                    var names = z.Entries.Select(e => e.FileName).ToList();
                    Assert.Contains("RaldaLor.log", names);
                    Assert.Contains("archive/broken.zip", names);
                    Assert.All(z.Entries, e => Assert.Equal(Ionic.Zip.EncryptionAlgorithm.WinZipAes256, e.Encryption));
                }

                string sameName = Path.Combine(_dir, "other", "broken.zip");
                Directory.CreateDirectory(Path.GetDirectoryName(sameName));
                File.WriteAllText(sameName, "also not a zip");
                zip = Log.GetLogFiles(new List<string> { sample, sameName });
                using (var z = Ionic.Zip.ZipFile.Read(zip))
                {
                    Assert.Equal(2, z.Entries.Count(e => e.FileName.EndsWith("/broken.zip")));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("AppData", old);
            }
        }

        // Settings › language: the list holds one entry per culture folder that ships RaldaLor's
        // texts; the chosen culture, applied at start, sets the UI culture and the resources'
        // culture; an empty or unknown name leaves them as they are.
        [Fact]
        public void ShippedLanguageIsListedAndSetsCulturesAtStart()
        {
            foreach (var (folder, file) in new[] { ("de-DE", "RaldaLor"), ("fr", "Other"), ("ffmpegbin", "RaldaLor") })
            {
                Directory.CreateDirectory(Path.Combine(_dir, folder));
                File.WriteAllText(Path.Combine(_dir, folder, file + ".resources.dll"), "");
            }
            var ui = CultureInfo.CurrentUICulture;
            var cur = CultureInfo.CurrentCulture;
            try
            {
                var languages = LanguageModel.FindShippedLanguages(_dir);
                Assert.Equal(new[] { "de-DE" }, languages.Select(c => c.Name).ToArray());

                Assert.Null(CultureInfoUtils.ApplyLanguage(""));
                Assert.Null(CultureInfoUtils.ApplyLanguage("xx-not-a-culture"));
                Assert.Same(ui, CultureInfo.CurrentUICulture);

                var applied = CultureInfoUtils.ApplyLanguage(languages[0].Name);

                Assert.Equal("de-DE", CultureInfo.CurrentUICulture.Name);
                Assert.Equal("de-DE", CultureInfo.DefaultThreadCurrentUICulture.Name);
                Assert.Same(applied, RaldaLor.Properties.Resources.Culture);
            }
            finally
            {
                CultureInfo.CurrentUICulture = ui;
                CultureInfo.CurrentCulture = cur;
                CultureInfo.DefaultThreadCurrentCulture = null;
                CultureInfo.DefaultThreadCurrentUICulture = null;
                RaldaLor.Properties.Resources.Culture = null;
            }
        }
    }
}
