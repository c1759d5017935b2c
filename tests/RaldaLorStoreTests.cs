using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RaldaLor;
using RaldaLor.Models;
using RaldaLor.Utils;
using Xunit;
using Log = Cleaner.Utils.Log;

namespace Tests
{
    // Settings, feedback, store, analytics and Cleaner jobs of RaldaLor, entered below the windows
    // (WPF) and below ConfigManager / StoreManager (they need package identity).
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

        // Feedback: the request the feedback window posts, written as btnSend_Click writes it, reaches
        // <server>/feedback as one multipart/form-data body.
        [Fact]
        public async Task FeedbackRequestPostsMultipartBodyToServer()
        {
            var listener = new HttpListener();
            int port = 0;
            for (int p = 18000 + new Random().Next(2000); port == 0; p++)
            {
                try
                {
                    listener = new HttpListener();
                    listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
                    listener.Start();
                    port = p;
                }
                catch (HttpListenerException)
                {
                }
            }
            try
            {
                var received = listener.GetContextAsync();
                string attachment = Path.Combine(_dir, "debug.zip");
                File.WriteAllBytes(attachment, new byte[] { 0x50, 0x4B, 0x03, 0x04 });
                string boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");

                HttpWebRequest wr = RequestHelper.CreateRequest("http://127.0.0.1:" + port + "/", "feedback", boundary);
                var send = Task.Run(() =>
                {
                    using (Stream rs = wr.GetRequestStream())
                    {
                        RequestHelper.WriteBoundaryBytes(rs, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs, "email");
                        RequestHelper.WriteString(rs, "user@example.com");
                        RequestHelper.WriteCRLF(rs);
                        RequestHelper.WriteBoundaryBytes(rs, boundary, false);
                        RequestHelper.WriteContentDispositionFormDataHeader(rs, "description");
                        RequestHelper.WriteString(rs, "Größe ändern");
                        RequestHelper.WriteCRLF(rs);
                        RequestHelper.WriteBoundaryBytes(rs, boundary, false);
                        RequestHelper.WriteContentDispositionFileHeader(rs, "attachment", "debug.zip", "text/plain");
                        byte[] bytes = File.ReadAllBytes(attachment);
                        rs.Write(bytes, 0, bytes.Length);
                        RequestHelper.WriteCRLF(rs);
                        RequestHelper.WriteBoundaryBytes(rs, boundary, true);
                    }
                    using (var resp = (HttpWebResponse)wr.GetResponse())
                    {
                        return resp.StatusCode;
                    }
                });

                var ctx = await received;
                string body;
                using (var ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    body = Encoding.UTF8.GetString(ms.ToArray());
                }
                Assert.Equal("POST", ctx.Request.HttpMethod);
                Assert.Equal("/feedback", ctx.Request.Url.AbsolutePath);
                Assert.Equal("multipart/form-data; boundary=" + boundary, ctx.Request.ContentType);
                ctx.Response.StatusCode = 200;
                ctx.Response.Close();
                Assert.Equal(HttpStatusCode.OK, await send);

                string expected =
                    "--" + boundary + "\r\n" +
                    "Content-Disposition: form-data; name=\"email\"\r\n\r\nuser@example.com\r\n" +
                    "--" + boundary + "\r\n" +
                    "Content-Disposition: form-data; name=\"description\"\r\n\r\nGröße ändern\r\n" +
                    "--" + boundary + "\r\n" +
                    "Content-Disposition: form-data; name=\"attachment\"; filename=\"debug.zip\"\r\nContent-Type: text/plain\r\n\r\n" +
                    "PK\u0003\u0004\r\n" +
                    "--" + boundary + "--\r\n";
                Assert.Equal(expected, body);
            }
            finally
            {
                listener.Close();
            }
        }

        // With no server address (the setting is empty by default, and unreadable here) no request is
        // made: null, never an exception, for the feedback window and the push-channel thread.
        [Theory]
        [InlineData(null)]
        [InlineData("   ")]
        [InlineData("not an address")]
        [InlineData("ftp://example.com")]
        public void RequestWithoutUsableAddressIsNull(string address)
        {
            Assert.Null(RequestHelper.CreateRequest(address, "feedback", "b"));
        }

        [Fact]
        public void RequestFromUnsetSettingIsNull()
        {
            Assert.Null(RequestHelper.CreateRequest("wnstoken", "b"));
        }

        // Feedback: an empty e-mail is allowed by the window; a non-empty one must look like an address.
        [Theory]
        [InlineData("user@example.com", true)]
        [InlineData("first.last+tag@mail.example.org", true)]
        [InlineData("user@example", false)]
        [InlineData("user.example.com", false)]
        [InlineData("@example.com", false)]
        public void FeedbackEmailCheck(string email, bool valid)
        {
            Assert.Equal(valid, UtilManager.IsEmailValid(email));
        }

        // Settings › language: the empty choice follows Windows; the list holds one entry per culture
        // folder that ships RaldaLor's texts.
        [Fact]
        public void LanguageListHoldsFallbackAndShippedCultures()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "de-DE"));
            File.WriteAllText(Path.Combine(_dir, "de-DE", "RaldaLor.resources.dll"), "");
            Directory.CreateDirectory(Path.Combine(_dir, "fr"));
            File.WriteAllText(Path.Combine(_dir, "fr", "Other.resources.dll"), "");
            Directory.CreateDirectory(Path.Combine(_dir, "ffmpegbin"));
            File.WriteAllText(Path.Combine(_dir, "ffmpegbin", "RaldaLor.resources.dll"), "");

            var languages = LanguageModel.FindShippedLanguages(_dir);

            Assert.Equal("", LanguageModel.Fallback.Name);
            Assert.Equal(new[] { "de-DE" }, languages.Select(c => c.Name).ToArray());
            Assert.False(string.IsNullOrEmpty(languages[0].DisplayName));
        }

        // Restore: the restore server's replies read into the types StoreManager.RestorePurchase uses.
        [Fact]
        public void RestoreRepliesReadIntoLicenceItems()
        {
            var token = JsonConvert.DeserializeObject<RestoreGetCollectionTokenResponse>("{\"success\":true,\"token\":\"abc\"}");
            var reply = JsonConvert.DeserializeObject<RestoreQueryProductsResponse>(
                "{\"success\":true,\"data\":{\"items\":[{\"productId\":\"9NZPTD4HZXKS\",\"status\":\"Active\",\"endDate\":\"2030-01-02T03:04:05+02:00\"}]}}");
            var empty = JsonConvert.DeserializeObject<RestoreQueryProductsResponse>("{\"success\":false}");

            Assert.True(token.success);
            Assert.Equal("abc", token.token);
            var item = Assert.Single(reply.data.items);
            Assert.Equal("9NZPTD4HZXKS", item.productId);
            Assert.Equal("Active", item.status);
            Assert.Equal(new DateTimeOffset(2030, 1, 2, 1, 4, 5, TimeSpan.Zero), item.endDate.ToUniversalTime());
            Assert.False(empty.success);
            Assert.Null(empty.data);
        }

        // Default apps: nothing to set or reset gives false; without package identity nothing is ours,
        // so a reset skips every extension and no extension counts as ours.
        [Fact]
        public void DefaultAppsWithoutExtensionsOrPackage()
        {
            Assert.False(DefaultAppManager.SetDefaultAppForExts());
            Assert.False(DefaultAppManager.ResetDefaultAppForExts());
            Assert.False(DefaultAppManager.SetDefaultAppForExts(null));
            Assert.False(DefaultAppManager.ResetDefaultAppForExts(null));

            Assert.True(DefaultAppManager.ResetDefaultAppForExts(".zip", ".7z"));
            Assert.False(DefaultAppManager.SetDefaultAppForExts(".zip"));
            Assert.False(DefaultAppManager.IsDefaultAppForExt(".zip"));
            Assert.False(DefaultAppManager.IsNeedToSetDefaultAppForSuggestExts());
        }

        // Settings' file-type list: a tick by the user sets or resets at once; the batch changes of
        // "select suggested / all" do not, and the list makes one call for all of them instead.
        [Fact]
        public void FileTypeTickCallsBackButBatchDoesNot()
        {
            var calls = new List<bool>();
            var ext = new DefaultAppExtention() { ExtName = ".zip" };
            ext.checkedChange = c => calls.Add(c.IsChecked);

            ext.SetCheckedInBatch(true);
            ext.SetCheckedInBatch(false);
            Assert.Empty(calls);

            ext.IsChecked = true;
            ext.IsChecked = false;
            Assert.Equal(new[] { true, false }, calls);
        }

        // Open Cleaner: its program is started from the given folder as a separate process, with the
        // UI culture's LCID as its only argument.
        [Fact]
        public void ShowCleanerStartsCleanerWithLcid()
        {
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

        // A folder without Cleaner starts nothing and throws nothing (the main window's command has no
        // try); the build puts Cleaner beside RaldaLor.
        [Fact]
        public void CleanerMissingStartsNothingAndBuildPlacesIt()
        {
            Assert.Null(AppManager.StartCleaner(_dir, 1033));
            Assert.Null(AppManager.StartCleaner(Path.Combine(_dir, "none"), 1033));

            string bin = AppContext.BaseDirectory;
            Assert.True(File.Exists(Path.Combine(bin, "RaldaLor.dll")));
            Assert.True(File.Exists(Path.Combine(bin, "Cleaner.dll")));
            Assert.True(File.Exists(Path.Combine(bin, "Cleaner.runtimeconfig.json")));
        }

        // Promote: only .pdf and .apk have a partner app; anything else returns before any Windows call.
        [Theory]
        [InlineData("report.txt")]
        [InlineData(null)]
        public void PromoteAppOnlyForPdfAndApk(string file)
        {
            Assert.False(PromoteUtils.CheckAndShowPromoteApp(file));
            PromoteUtils.CheckAndShowPromoteWindow(file);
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

        // Feedback attachment: the log folder (%AppData%\RaldaLor\log) and the sample file are packed
        // into debug.zip; the sample goes under "archive".
        [Fact]
        public void LogPacksLogFolderAndSampleForFeedback()
        {
            string old = Environment.GetEnvironmentVariable("AppData");
            Environment.SetEnvironmentVariable("AppData", _dir);
            try
            {
                string logDir = Path.Combine(_dir, "RaldaLor", "log");
                Directory.CreateDirectory(logDir);
                File.WriteAllText(Path.Combine(logDir, "RaldaLor.log"), "line");
                string sample = Path.Combine(_dir, "broken.zip");
                File.WriteAllText(sample, "not a zip");

                string zip = Log.GetLogFile(sample);

                Assert.Equal(Path.Combine(_dir, "RaldaLor", "debug.zip"), zip);
                using (var z = Ionic.Zip.ZipFile.Read(zip))
                {
                    var names = z.Entries.Select(e => e.FileName).ToList();
                    Assert.Contains("RaldaLor.log", names);
                    Assert.Contains("archive/broken.zip", names);
                    Assert.All(z.Entries, e => Assert.Equal(Ionic.Zip.EncryptionAlgorithm.WinZipAes256, e.Encryption));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("AppData", old);
            }
        }

        // The list form skips paths that do not exist; without a log folder nothing is packed ("").
        [Fact]
        public void LogFilesSkipsMissingSamplesAndNeedsLogFolder()
        {
            string old = Environment.GetEnvironmentVariable("AppData");
            Environment.SetEnvironmentVariable("AppData", _dir);
            try
            {
                string sample = Path.Combine(_dir, "a.7z");
                File.WriteAllText(sample, "x");
                var samples = new List<string> { sample, Path.Combine(_dir, "gone.rar") };

                Assert.Equal("", Log.GetLogFiles(samples));

                Directory.CreateDirectory(Path.Combine(_dir, "RaldaLor", "log"));
                string zip = Log.GetLogFiles(samples);
                using (var z = Ionic.Zip.ZipFile.Read(zip))
                {
                    Assert.Equal(new[] { "archive/a.7z" }, z.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).ToArray());
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("AppData", old);
            }
        }

        // Start-up culture step: a stored culture name sets the UI culture and the resources' culture;
        // an empty or unknown name leaves them as they are.
        [Fact]
        public void StoredLanguageSetsCulturesAtStart()
        {
            var ui = CultureInfo.CurrentUICulture;
            var cur = CultureInfo.CurrentCulture;
            try
            {
                Assert.Null(CultureInfoUtils.ApplyLanguage(""));
                Assert.Null(CultureInfoUtils.ApplyLanguage("xx-not-a-culture"));
                Assert.Same(ui, CultureInfo.CurrentUICulture);

                var applied = CultureInfoUtils.ApplyLanguage("en-GB");

                Assert.Equal("en-GB", applied.Name);
                Assert.Equal("en-GB", CultureInfo.CurrentUICulture.Name);
                Assert.Equal("en-GB", CultureInfo.DefaultThreadCurrentUICulture.Name);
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
