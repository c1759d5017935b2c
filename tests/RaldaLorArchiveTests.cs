using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Ioc;
using RaldaLor.ArchiveRepair;
using RaldaLor.Models;
using RaldaLor.Utils;
using RaldaLor.ViewModels;
using SevenZip;
using Xunit;

namespace Tests
{
    // Archive jobs of RaldaLor (open, extract, zip, add, delete, passwords, repair, Explorer menu),
    // entered below the windows and MainWindowViewModel / UnzipWindowViewModel / ZipWindowViewModel,
    // which hold WPF-typed members. The password view models ArchiveManager and the windows take
    // from SimpleIoc are registered as Locator.RegisterInstance (run by AppManager.Startup)
    // registers them; RegisterInstance itself resolves MainWindowViewModel, so it cannot run here.
    public class RaldaLorArchiveTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "raldalor-archive-" + Guid.NewGuid().ToString("N"));
        private readonly string _tree;

        static RaldaLorArchiveTests()
        {
            if (!SimpleIoc.Default.IsRegistered<ArchiveCachedPasswordViewModel>())
            {
                SimpleIoc.Default.Register<ArchiveCachedPasswordViewModel>();
            }
            if (!SimpleIoc.Default.IsRegistered<ArchiveSavedPasswordViewModel>())
            {
                SimpleIoc.Default.Register<ArchiveSavedPasswordViewModel>();
            }
        }

        public RaldaLorArchiveTests()
        {
            _tree = Path.Combine(_dir, "tree");
            Directory.CreateDirectory(Path.Combine(_tree, "sub", "deep"));
            File.WriteAllText(Path.Combine(_tree, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(_tree, "sub", "b.txt"), "beta");
            File.WriteAllText(Path.Combine(_tree, "sub", "deep", "c.txt"), "gamma");
            ArchiveManager.ClearCurArchiveInfo();
        }

        public void Dispose()
        {
            ArchiveManager.ClearCurArchiveInfo();
            try { Directory.Delete(_dir, true); } catch { }
        }

        private static readonly string[] TreeFiles = { "a.txt", "sub\\b.txt", "sub\\deep\\c.txt" };

        // The tree as MainWindowViewModel.GetAllFilesInViewingExploreFolder hands it to the
        // compressor: name in the archive -> source file, folders -> null.
        private Dictionary<string, string> TreeDictionary()
        {
            return new Dictionary<string, string>
            {
                { "sub", null },
                { "sub\\deep", null },
                { "a.txt", Path.Combine(_tree, "a.txt") },
                { "sub\\b.txt", Path.Combine(_tree, "sub", "b.txt") },
                { "sub\\deep\\c.txt", Path.Combine(_tree, "sub", "deep", "c.txt") },
            };
        }

        // A zip as ZipWindowViewModel.CompressArchiveAsync writes it.
        private string MakeZip(string name, string password = "")
        {
            string zip = Path.Combine(_dir, name);
            var cmp = new SevenZipCompressor();
            cmp.ArchiveFormat = (OutArchiveFormat)Enum.Parse(typeof(OutArchiveFormat), "Zip");
            cmp.CompressionLevel = CompressionLevel.Fast;
            cmp.CompressionMode = CompressionMode.Create;
            cmp.CompressFileDictionary(TreeDictionary(), zip, password);
            return zip;
        }

        private string MakeArchive(string format)
        {
            switch (format)
            {
                case "zip":
                    return MakeZip("tree.zip");
                case "tar":
                    string tar = Path.Combine(_dir, "tree.tar");
                    using (var stream = File.Create(tar))
                    using (var writer = new System.Formats.Tar.TarWriter(stream, System.Formats.Tar.TarEntryFormat.Pax, false))
                    {
                        foreach (var name in TreeFiles)
                        {
                            writer.WriteEntry(Path.Combine(_tree, name.Replace('\\', Path.DirectorySeparatorChar)), name.Replace('\\', '/'));
                        }
                    }
                    return tar;
                default:
                    string sevenZip = Path.Combine(_dir, "tree.7z");
                    var psi = new ProcessStartInfo("7z", "a -bd \"" + sevenZip + "\" .") { WorkingDirectory = _tree, RedirectStandardOutput = true };
                    using (var p = Process.Start(psi))
                    {
                        p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                    }
                    return sevenZip;
            }
        }

        private static string[] FileNames(SevenZipExtractor extractor)
        {
            return extractor.ArchiveFileData.Where(f => !f.IsDirectory).Select(f => f.FileName.TrimStart('\\')).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        // J2: an archive opened by double-click, dialog, drop or argument is read through
        // ArchiveManager.GetFileExtractor; the list splits entry names on '\'.
        [Theory]
        [InlineData("zip")]
        [InlineData("7z")]
        [InlineData("tar")]
        public void OpenArchiveListsItsEntries(string format)
        {
            string archive = MakeArchive(format);

            using (var extractor = ArchiveManager.GetFileExtractor(archive))
            {
                Assert.NotNull(extractor);
                Assert.Equal(TreeFiles, FileNames(extractor));
                Assert.Equal(archive, ArchiveManager.ArchiveFile);
            }
        }

        // J2, failures: a blank path, a file that is not an archive by its extension, and an
        // unreadable ".zip" give no extractor, and the failed file is not kept as the current one.
        [Theory]
        [InlineData("")]
        [InlineData("notes.txt")]
        [InlineData("broken.zip")]
        public void OpenArchiveFailsWithoutExtractor(string name)
        {
            string path = name.Length > 0 ? Path.Combine(_dir, name) : "";
            if (path.Length > 0)
            {
                File.WriteAllText(path, "this is not an archive");
            }

            Assert.Null(ArchiveManager.GetFileExtractor(path));
            Assert.True(string.IsNullOrEmpty(ArchiveManager.ArchiveFile));
        }

        // J2: the archive comment the main window shows comes from ArchiveProperties "Comment".
        [Fact]
        public void OpenArchiveReadsItsComment()
        {
            string zip = Path.Combine(_dir, "commented.zip");
            using (var z = new Ionic.Zip.ZipFile())
            {
                z.AddFile(Path.Combine(_tree, "a.txt"), "");
                z.Comment = "read me first";
                z.Save(zip);
            }

            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                var comment = extractor.ArchiveProperties.FirstOrDefault(p => p.Name.Equals("Comment", StringComparison.OrdinalIgnoreCase));
                Assert.Equal("read me first", comment.Value?.ToString());
            }
        }

        // J3: one entry opened from the list is extracted into the archive's temporary folder
        // (LocalApplicationData\Temp\RaldaLor\Temp1|2\RaldaLor0-9) by its path in the archive.
        [Fact]
        public void OpenEntryExtractsItToTheTemporaryFolder()
        {
            string zip = MakeZip("tree.zip");
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                string tempDir = ArchiveManager.TemporaryDirectory;
                Assert.True(Directory.Exists(tempDir));
                Assert.Contains("RaldaLor", tempDir);

                var entry = new FileItemModel("sub\\deep", "c.txt", 5, DateTime.Now, FileType.File, true, 2, "sub\\deep\\c.txt");
                string slash = ArchiveManager.IsSlashAtHeader(extractor) ? "\\" : "";
                extractor.ExtractFiles(tempDir, new[] { slash + entry.FullName });

                Assert.Equal("gamma", File.ReadAllText(Path.Combine(tempDir, "sub", "deep", "c.txt")));
                Assert.False(File.Exists(Path.Combine(tempDir, "a.txt")));
                DirUtils.removeDirectoryIgnoreException(tempDir);
            }
        }

        // J3 / J14: what the double-click does with a name: archives by extension (an APK too,
        // which goes to ApkWindow), programs that need the whole archive, images that get a preview.
        [Theory]
        [InlineData("x.ZIP", true, false, false)]
        [InlineData("app.apk", true, false, false)]
        [InlineData("setup.exe", false, true, false)]
        [InlineData("photo.Png", false, false, true)]
        [InlineData("readme", false, false, false)]
        public void EntryNamesAreSortedByWhatOpensThem(string name, bool isArchive, bool needsAll, bool isImage)
        {
            int type;
            Assert.Equal(isArchive, ArchiveHelps.isArchiveFile(name, out type));
            Assert.Equal(isArchive, type >= 0);
            Assert.Equal(needsAll, ArchiveHelps.IsFileNeedExtractAll(name));
            Assert.Equal(isImage, ImageUtils.IsImageFile(name));
        }

        // J4: extract all writes every entry, and nothing else (the tar is PAX: its header records
        // are not entries), under <archive folder>\<archive name>.
        [Theory]
        [InlineData("zip")]
        [InlineData("7z")]
        [InlineData("tar")]
        public void ExtractAllWritesEveryEntry(string format)
        {
            string archive = MakeArchive(format);
            string folder = DirUtils.getValidArchiveExtractFolder(_dir, archive);
            Assert.Equal("tree 2", folder);
            string dest = Path.Combine(_dir, folder);

            using (var extractor = ArchiveManager.GetFileExtractor(archive))
            {
                int lastPercent = -1;
                ArchiveManager._updatePercentHandle = p => lastPercent = p;
                try
                {
                    extractor.ExtractArchive(dest);
                }
                finally
                {
                    ArchiveManager._updatePercentHandle = null;
                }
                Assert.Equal(100, lastPercent);
            }

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(dest, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));
            Assert.Equal("gamma", File.ReadAllText(Path.Combine(dest, "sub", "deep", "c.txt")));
            Assert.Equal(3, Directory.GetFiles(dest, "*", SearchOption.AllDirectories).Length);
        }

        // J3 / J5 / J12: an entry whose stored bytes were overwritten fails its extraction and
        // leaves no file (the callers then delete, offer support or the repair); undamaged, the
        // same entry extracts byte for byte.
        [Theory]
        [InlineData("zip")]
        [InlineData("7z")]
        public void DamagedEntryFailsItsExtraction(string format)
        {
            var data = new byte[4096];
            new Random(12).NextBytes(data);
            File.WriteAllBytes(Path.Combine(_tree, "a.txt"), data);
            string archive = MakeArchive(format);
            string dest = Path.Combine(_dir, "out");
            using (var extractor = ArchiveManager.GetFileExtractor(archive))
            {
                extractor.ExtractFiles(dest, "a.txt");
            }
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dest, "a.txt")));

            // Random bytes are stored as they are, so the overwritten ones reach the output.
            byte[] bytes = File.ReadAllBytes(archive);
            int at = bytes.AsSpan().IndexOf(data.AsSpan(1000, 64));
            Assert.True(at > 0);
            Array.Fill(bytes, (byte)0, at, 64);
            File.WriteAllBytes(archive, bytes);
            File.Delete(Path.Combine(dest, "a.txt"));
            using (var extractor = ArchiveManager.GetFileExtractor(archive))
            {
                Assert.ThrowsAny<Exception>(() => extractor.ExtractFiles(dest, "a.txt"));
            }
            Assert.False(File.Exists(Path.Combine(dest, "a.txt")));
        }

        // J4: the destination name counts up past folders and files already there, cuts a long
        // name to 32 characters in a long path, and is empty for an archive without a base name.
        [Fact]
        public void ExtractFolderNameTakesTheNextFreeName()
        {
            Assert.Equal("fresh", DirUtils.getValidArchiveExtractFolder(_dir, "fresh.zip"));
            Assert.Equal("tree 2", DirUtils.getValidArchiveExtractFolder(_dir, "tree.zip"));
            File.WriteAllText(Path.Combine(_dir, "tree 2"), "");
            Assert.Equal("tree 3", DirUtils.getValidArchiveExtractFolder(_dir, "tree.7z"));
            Assert.Equal("", DirUtils.getValidArchiveExtractFolder(_dir, ".zip"));
            Assert.Equal("", DirUtils.getValidArchiveExtractFolder("", "tree.zip"));

            string longName = new string('n', 40);
            string longPath = Path.Combine(_dir, new string('p', 100));
            Assert.Equal(new string('n', 32), DirUtils.getValidArchiveExtractFolder(longPath, longName + ".zip"));
        }

        // J5: extract selected writes only the chosen entries, with their paths in the archive.
        [Fact]
        public void ExtractSelectedWritesOnlyTheChosenEntries()
        {
            string zip = MakeZip("tree.zip");
            string dest = Path.Combine(_dir, "out");
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                var selected = new[] { new ExtractFileInfo("sub\\b.txt", 4) };
                extractor.ExtractFiles(dest, selected.Select(f => f.FileName).ToArray());
            }

            Assert.Equal("beta", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(dest, "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(dest, "sub", "deep")));
        }

        // J6: "breezipowcm:?…" from the Explorer menu, as App.OnStartup hands it on (the '?' kept).
        [Theory]
        [InlineData("?action=OpenWith&path=C%3A%5Cd%5Ca.zip", CMAction.OpenWith, 1, null)]
        [InlineData("?action=ExtractFiles&path=C%3A%5Cd%5Ca.zip", CMAction.ExtractFiles, 1, null)]
        [InlineData("?action=ExtractHere&path=C%3A%5Cd%5Ca.zip", CMAction.ExtractHere, 1, null)]
        [InlineData("?action=compress&path=C%3A%5Cd%5Ca.txt&path=C%3A%5Cd%5Cb%20c.txt&target=d.zip", CMAction.Compress, 2, "d.zip")]
        public void ContextMenuParametersAreParsed(string query, CMAction action, int paths, string target)
        {
            var parameters = WindowsContextMenuParameters.ParseParameters(query);

            Assert.Equal(action, parameters.Action);
            Assert.Equal(paths, parameters.PathList.Count);
            Assert.Equal("C:\\d\\a." + (action == CMAction.Compress ? "txt" : "zip"), parameters.PathList.First());
            Assert.Equal(target, parameters.TargetName);
            if (paths == 2)
            {
                Assert.Equal("C:\\d\\b c.txt", parameters.PathList[1]);
            }
        }

        // J6: input the start-up code must refuse (it then exits): no action, an unknown action,
        // no path, Compress without its target, nothing at all.
        [Theory]
        [InlineData("?path=C%3A%5Ca.zip")]
        [InlineData("?action=Format&path=C%3A%5Ca.zip")]
        [InlineData("?action=7&path=C%3A%5Ca.zip")]
        [InlineData("?action=ExtractHere")]
        [InlineData("?action=Compress&path=C%3A%5Ca.txt")]
        [InlineData("?")]
        [InlineData("")]
        public void ContextMenuParametersRefuseBadInput(string query)
        {
            Assert.Null(WindowsContextMenuParameters.ParseParameters(query));
        }

        // J7: a password zip opens with the password the user gave (ArchiveManager keeps it for
        // the same archive) and fails with a wrong one.
        [Fact]
        public void PasswordZipExtractsOnlyWithTheRightPassword()
        {
            string zip = MakeZip("secret.zip", "s3cret");
            string good = Path.Combine(_dir, "good");
            string bad = Path.Combine(_dir, "bad");

            ArchiveManager.ArchiveFile = zip;
            ArchiveManager.IsPasswordAsked = true;
            ArchiveManager.ArchivePassword = "s3cret";
            Assert.Equal("s3cret", ArchiveManager.GetArchivePassword(zip));
            Assert.Equal("", ArchiveManager.GetArchivePassword(zip + ".other"));
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                Assert.All(extractor.ArchiveFileData.Where(f => !f.IsDirectory), f => Assert.True(f.Encrypted));
                extractor.ExtractArchive(good);
            }
            Assert.Equal("gamma", File.ReadAllText(Path.Combine(good, "sub", "deep", "c.txt")));

            ArchiveManager.ArchivePassword = "wrong";
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                Assert.ThrowsAny<Exception>(() => extractor.ExtractArchive(bad));
            }
            Assert.False(File.Exists(Path.Combine(bad, "a.txt")) && File.ReadAllText(Path.Combine(bad, "a.txt")) == "alpha");
        }

        // J7: remembered passwords are found by the archive's size, replaced in place, and removed
        // by path; the drop-down offers the three newest distinct recent ones, then the saved ones.
        [Fact]
        public void CachedPasswordsAreMatchedBySizeAndOffered()
        {
            var cached = SimpleIoc.Default.GetInstance<ArchiveCachedPasswordViewModel>();
            var saved = SimpleIoc.Default.GetInstance<ArchiveSavedPasswordViewModel>();
            cached.CachedPasswordList.Clear();
            saved.SavedPasswordList.Clear();

            string first = Path.Combine(_dir, "first.zip");
            string sameSize = Path.Combine(_dir, "same.zip");
            string other = Path.Combine(_dir, "other.zip");
            File.WriteAllText(first, "12345");
            File.WriteAllText(sameSize, "abcde");
            File.WriteAllText(other, "123");

            cached.SaveOrUpdateArchivePassword(first, "p1");
            Assert.Equal("p1", cached.GetArchivePassword(sameSize).Password);
            Assert.Null(cached.GetArchivePassword(other));
            cached.SaveOrUpdateArchivePassword(sameSize, "p2");
            Assert.Single(cached.CachedPasswordList);
            Assert.Equal("p2", cached.GetArchivePassword(first).Password);

            cached.CachedPasswordList.Add(new FilePasswordModel { FileFullName = "x", FileSize = 9, Password = "old", LastUpdateTime = 1 });
            cached.CachedPasswordList.Add(new FilePasswordModel { FileFullName = "y", FileSize = 8, Password = "p2", LastUpdateTime = 2 });
            cached.CachedPasswordList.Add(new FilePasswordModel { FileFullName = "z", FileSize = 7, Password = "p3", LastUpdateTime = 3 });
            cached.CachedPasswordList.Add(new FilePasswordModel { FileFullName = "w", FileSize = 6, Password = "oldest", LastUpdateTime = 0 });
            saved.SavedPasswordList.Add(new SavedPasswordModel { Password = "fav", DisplayName = "Work" });

            var picker = new ArchivePasswordInfoViewModel();
            picker.LoadPassword();
            Assert.Equal(new[] { "p2", "p3", "old", "fav" }, picker.ArchivePasswordInfoList.Select(p => p.Password).ToArray());
            Assert.Equal("[Work]", picker.ArchivePasswordInfoList.Last().ViewName);

            cached.RemoveArchivePassword(sameSize);
            Assert.NotNull(cached.GetArchivePassword(first));
            cached.RemoveArchivePassword(first);
            Assert.Null(cached.GetArchivePassword(first));
            cached.CachedPasswordList.Clear();
            saved.SavedPasswordList.Clear();
        }

        // J8: a new zip from the selected files, named after the folder (then "name 2"), written
        // as ZipWindowViewModel writes it, with and without a password.
        [Theory]
        [InlineData("")]
        [InlineData("pw")]
        public void CreateZipFromSelectedFiles(string password)
        {
            Assert.Equal("tree.zip", DirUtils.getValidFileNameInFolder(_dir, "tree"));
            MakeZip("tree.zip");
            string name = DirUtils.getValidFileNameInFolder(_dir, "tree");
            Assert.Equal("tree 2.zip", name);

            bool finished = false;
            var cmp = new SevenZipCompressor();
            cmp.CompressionFinished += (s, e) => finished = true;
            cmp.ArchiveFormat = (OutArchiveFormat)Enum.Parse(typeof(OutArchiveFormat), "Zip");
            cmp.CompressionLevel = CompressionLevel.Fast;
            cmp.CompressionMode = CompressionMode.Create;
            cmp.CompressFileDictionary(TreeDictionary(), Path.Combine(_dir, name), password);
            Assert.True(finished);

            string dest = Path.Combine(_dir, "check");
            ArchiveManager.ArchiveFile = Path.Combine(_dir, name);
            ArchiveManager.IsPasswordAsked = password.Length > 0;
            ArchiveManager.ArchivePassword = password;
            using (var extractor = ArchiveManager.GetFileExtractor(Path.Combine(_dir, name)))
            {
                Assert.Equal(TreeFiles, FileNames(extractor));
                Assert.Equal(password.Length > 0, extractor.ArchiveFileData.First(f => !f.IsDirectory).Encrypted);
                extractor.ExtractArchive(dest);
            }
            Assert.Equal("beta", File.ReadAllText(Path.Combine(dest, "sub", "b.txt")));
        }

        // J9: files added to the open zip join its entries; a name already there is refused, and
        // only zip can be written back.
        [Fact]
        public void AddFilesToTheOpenZip()
        {
            string zip = MakeZip("tree.zip");
            string added = Path.Combine(_dir, "new.txt");
            File.WriteAllText(added, "delta");

            OutArchiveFormat outFormat;
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                outFormat = ArchiveUtils.ArchiveInFormatConvertToSupporttedOutFormat(extractor.Format);
                Assert.Equal(OutArchiveFormat.Zip, outFormat);
                Assert.True(ArchiveUtils.IsFileInArchiveFile(extractor, "sub\\b.txt"));
                Assert.False(ArchiveUtils.IsFileInArchiveFile(extractor, "sub\\new.txt"));
            }

            var compressor = ArchiveManager.CreateCompressor(zip, outFormat);
            compressor.CompressFileDictionary(new Dictionary<string, string> { { "sub\\new.txt", added } }, zip, ArchiveManager.GetArchivePassword(zip));

            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                Assert.Equal(new[] { "a.txt", "sub\\b.txt", "sub\\deep\\c.txt", "sub\\new.txt" }, FileNames(extractor));
            }
            Assert.True(ArchiveUtils.ArchiveInFormatConvertToSupporttedOutFormat(InArchiveFormat.SevenZip) < 0);
            Assert.Null(ArchiveManager.CreateCompressor(Path.Combine(_dir, "missing.zip"), OutArchiveFormat.Zip));
        }

        // J10: deleting a folder inside the open zip removes its own entry and every entry below
        // it, by the indices DeleteFilesInArchive collects.
        [Fact]
        public void DeleteAFolderFromTheOpenZip()
        {
            string zip = MakeZip("tree.zip");
            var indices = new Dictionary<int, string>();
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                string fullPath = "sub" + "\\";
                foreach (var entry in extractor.ArchiveFileData)
                {
                    if ((entry.FileName + "\\").StartsWith(fullPath))
                    {
                        indices.Add(entry.Index, null);
                    }
                }
            }
            Assert.Equal(4, indices.Count);

            ArchiveManager.CreateCompressor(zip, OutArchiveFormat.Zip).ModifyArchive(zip, indices, "");

            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                Assert.Equal(new[] { "a.txt" }, extractor.ArchiveFileData.Select(f => f.FileName).ToArray());
            }
        }

        // J10 on disk: read-only files (archive entries are opened read-only) and folders holding
        // them are deleted; a missing one throws, which the main window reports.
        [Fact]
        public void DeleteFilesOnDisk()
        {
            string file = Path.Combine(_tree, "a.txt");
            File.SetAttributes(file, FileAttributes.ReadOnly);
            File.SetAttributes(Path.Combine(_tree, "sub", "b.txt"), FileAttributes.ReadOnly);

            FileUtils.DeleteFile(file, FileType.File);
            FileUtils.DeleteFile(Path.Combine(_tree, "sub"), FileType.Directory);

            Assert.Empty(Directory.GetFileSystemEntries(_tree));
            Assert.ThrowsAny<IOException>(() => FileUtils.DeleteFile(Path.Combine(_tree, "sub"), FileType.Directory));
        }

        // J12: after a failed extraction a zip is repaired from its local headers; a zip that lost
        // its central directory gives back its entries, a file with none gives nothing.
        [Fact]
        public void RepairRecoversEntriesOfADamagedZip()
        {
            string zip = MakeZip("tree.zip");
            byte[] bytes = File.ReadAllBytes(zip);
            int central = Enumerable.Range(0, bytes.Length - 4).First(i => bytes[i] == 0x50 && bytes[i + 1] == 0x4B && bytes[i + 2] == 1 && bytes[i + 3] == 2);
            string damaged = Path.Combine(_dir, "damaged.zip");
            File.WriteAllBytes(damaged, bytes.Take(central).ToArray());
            using (var extractor = ArchiveManager.GetFileExtractor(damaged))
            {
                Assert.ThrowsAny<Exception>(() => extractor.ExtractArchive(Path.Combine(_dir, "failed")));
            }

            Assert.True(ArchiveHelps.isFileSupportRepair(damaged));
            Assert.False(ArchiveHelps.isFileSupportRepair(Path.Combine(_dir, "tree.7z")));
            string repaired = Path.GetTempFileName();
            try
            {
                Assert.True(new RepairWorker().RepairZipFile(damaged, repaired));
                string checkZip = Path.Combine(_dir, "repaired.zip");
                File.Copy(repaired, checkZip);
                using (var extractor = ArchiveManager.GetFileExtractor(checkZip))
                {
                    Assert.Equal(TreeFiles, FileNames(extractor));
                }

                string garbage = Path.Combine(_dir, "garbage.zip");
                File.WriteAllText(garbage, "no zip here");
                Assert.False(new RepairWorker().RepairZipFile(garbage, repaired));
            }
            finally
            {
                File.Delete(repaired);
            }
        }

        // J13: the password manager edits copies of the saved and recent lists; adding needs a
        // password, and nothing reaches the stored lists before Save.
        [Fact]
        public void PasswordManagerEditsCopiesOfTheLists()
        {
            var cached = SimpleIoc.Default.GetInstance<ArchiveCachedPasswordViewModel>();
            var saved = SimpleIoc.Default.GetInstance<ArchiveSavedPasswordViewModel>();
            cached.CachedPasswordList.Clear();
            saved.SavedPasswordList.Clear();
            saved.SavedPasswordList.Add(new SavedPasswordModel { Password = "fav", DisplayName = "Work" });
            cached.CachedPasswordList.Add(new FilePasswordModel { FileFullName = "a.zip", FileSize = 3, Password = "recent", LastUpdateTime = 5 });

            var vm = new PasswordMgmtWindowViewModel();
            Assert.Equal("fav", vm.TempSavedPasswordList.Single().Password);
            Assert.Equal("recent", vm.TempCachedPasswordList.Single().Password);
            Assert.False(vm.IsContentEdited);

            vm.AddNewSavedPassword(" ", "blank");
            Assert.Single(vm.TempSavedPasswordList);
            vm.AddNewSavedPassword("new", "Home");
            Assert.Equal(2, vm.TempSavedPasswordList.Count);
            Assert.Equal("new", vm.SelectedSavedPasswordItem.Password);
            Assert.True(vm.IsContentEdited);

            vm.RemoveSavedPassword(vm.TempSavedPasswordList.First());
            Assert.Equal(new[] { "new" }, vm.TempSavedPasswordList.Select(p => p.Password).ToArray());
            Assert.Equal(new[] { "fav" }, saved.SavedPasswordList.Select(p => p.Password).ToArray());
            cached.CachedPasswordList.Clear();
            saved.SavedPasswordList.Clear();
        }

        // J1: the quick links and the default folder come from the special-folder lookup; a type
        // with no special folder gives "".
        [Fact]
        public void SpecialFoldersResolveToExistingFolders()
        {
            string documents = DirUtils.GetPathOfSpecialFolder(FileType.SpecialFolderMyDocuments);
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), documents);
            string downloads = DirUtils.GetPathOfSpecialFolder(FileType.SpecialFolderMyDownloads);
            Assert.True(downloads == "" || Directory.Exists(downloads));
            Assert.Equal("", DirUtils.GetPathOfSpecialFolder(FileType.File));
        }
    }
}
