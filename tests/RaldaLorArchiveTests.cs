using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Formats.Tar;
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
    // which hold WPF-typed members. ArchiveManager and the password view models take the password
    // view models from SimpleIoc; Locator.RegisterInstance (run by AppManager.Startup) registers
    // them, but it also resolves MainWindowViewModel, so they are registered here directly.
    // Archives are made by the 7z command and .NET's TarWriter, not by the code under test.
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

        // The tree packed by the 7z command into _dir/name (zip or 7z by the extension).
        private string Make7z(string name, string options = "")
        {
            string archive = Path.Combine(_dir, name);
            var psi = new ProcessStartInfo("7z", "a -bd " + options + " \"" + archive + "\" .") { WorkingDirectory = _tree, RedirectStandardOutput = true };
            using (var p = Process.Start(psi))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            return archive;
        }

        private static string[] FileNames(SevenZipExtractor extractor)
        {
            return extractor.ArchiveFileData.Where(f => !f.IsDirectory).Select(f => f.FileName.TrimStart('\\')).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        // An archive opened by double-click, dialog, drop or argument is read through
        // ArchiveManager.GetFileExtractor, which makes it the current archive; the list splits
        // entry names on '\'. The tar is PAX: its header records are not entries.
        [Fact]
        public void OpenArchiveListsItsEntries()
        {
            string tar = Path.Combine(_dir, "tree.tar");
            using (var writer = new TarWriter(File.Create(tar), TarEntryFormat.Pax, false))
            {
                foreach (var name in TreeFiles)
                {
                    writer.WriteEntry(Path.Combine(_tree, name.Replace('\\', Path.DirectorySeparatorChar)), name.Replace('\\', '/'));
                }
            }

            using (var extractor = ArchiveManager.GetFileExtractor(tar))
            {
                Assert.Equal(TreeFiles, FileNames(extractor));
                Assert.Equal(tar, ArchiveManager.ArchiveFile);
            }
        }

        // A file that is not an archive by its extension, and an unreadable ".zip",
        // give no extractor, and the failed file is not kept as the current one.
        [Theory]
        [InlineData("notes.txt")]
        [InlineData("broken.zip")]
        public void OpenArchiveFailsWithoutExtractor(string name)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, "this is not an archive");

            Assert.Null(ArchiveManager.GetFileExtractor(path));
            Assert.Equal("", ArchiveManager.ArchiveFile);
        }

        // What the double-click does with a name: archives by extension in any case
        // (an APK among them), programs that need the whole archive, images that get a preview.
        [Theory]
        [InlineData("x.ZIP", true, false, false)]
        [InlineData("setup.EXE", false, true, false)]
        [InlineData("photo.Png", false, false, true)]
        public void EntryNamesAreSortedByWhatOpensThem(string name, bool isArchive, bool needsAll, bool isImage)
        {
            int type;
            Assert.Equal(isArchive, ArchiveHelps.isArchiveFile(name, out type));
            Assert.Equal(isArchive, type >= 0);
            Assert.Equal(needsAll, ArchiveHelps.IsFileNeedExtractAll(name));
            Assert.Equal(isImage, ImageUtils.IsImageFile(name));
        }

        // An entry opened from the list, like the entries chosen in the extract window,
        // is extracted alone by its path in the archive; an opened entry goes to the archive's
        // temporary folder (LocalApplicationData\Temp\RaldaLor\Temp1|2\RaldaLor0-9).
        [Fact]
        public void ChosenEntryIsExtractedAlone()
        {
            string zip = Make7z("tree.zip");
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                string tempDir = ArchiveManager.TemporaryDirectory;
                try
                {
                    Assert.True(Directory.Exists(tempDir));
                    Assert.Contains("RaldaLor", tempDir);
                    extractor.ExtractFiles(tempDir, "sub\\deep\\c.txt");

                    Assert.Equal("gamma", File.ReadAllText(Path.Combine(tempDir, "sub", "deep", "c.txt")));
                    Assert.Single(Directory.GetFiles(tempDir, "*", SearchOption.AllDirectories));
                }
                finally
                {
                    DirUtils.removeDirectoryIgnoreException(tempDir);
                }
            }
        }

        // Extract all writes every entry, and nothing else, into the folder named after the
        // archive, and reports its progress up to 100 to the handler the unzip window sets.
        [Fact]
        public void ExtractAllWritesEveryEntry()
        {
            string zip = Make7z("tree.zip");
            string dest = Path.Combine(_dir, DirUtils.getValidArchiveExtractFolder(_dir, zip));

            using (var extractor = ArchiveManager.GetFileExtractor(zip))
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

        // An entry whose stored bytes were overwritten fails its extraction and
        // leaves no file (the callers then delete, offer support or the repair); undamaged, the
        // same entry extracts byte for byte.
        [Fact]
        public void DamagedEntryFailsItsExtraction()
        {
            var data = new byte[4096];
            new Random(12).NextBytes(data);
            File.WriteAllBytes(Path.Combine(_tree, "a.txt"), data);
            string zip = Make7z("tree.zip", "-mx0");
            string dest = Path.Combine(_dir, "out");
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                extractor.ExtractFiles(dest, "a.txt");
            }
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dest, "a.txt")));

            // Stored (-mx0), the overwritten bytes reach the output.
            byte[] bytes = File.ReadAllBytes(zip);
            int at = bytes.AsSpan().IndexOf(data.AsSpan(1000, 64));
            Assert.True(at > 0);
            Array.Fill(bytes, (byte)0, at, 64);
            File.WriteAllBytes(zip, bytes);
            File.Delete(Path.Combine(dest, "a.txt"));
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                Assert.ThrowsAny<Exception>(() => extractor.ExtractFiles(dest, "a.txt"));
            }
            Assert.False(File.Exists(Path.Combine(dest, "a.txt")));
        }

        // The extract folder and the new zip are named after the archive or folder and
        // count up past folders and files already there; a long name in a long path is cut to 32
        // characters; no folder or no base name gives "".
        [Fact]
        public void NewNamesTakeTheNextFreeName()
        {
            Assert.Equal("fresh", DirUtils.getValidArchiveExtractFolder(_dir, "fresh.zip"));
            Assert.Equal("tree 2", DirUtils.getValidArchiveExtractFolder(_dir, "tree.zip"));
            File.WriteAllText(Path.Combine(_dir, "tree 2"), "");
            Assert.Equal("tree 3", DirUtils.getValidArchiveExtractFolder(_dir, "tree.7z"));
            Assert.Equal("", DirUtils.getValidArchiveExtractFolder(_dir, ".zip"));
            Assert.Equal("", DirUtils.getValidArchiveExtractFolder("", "tree.zip"));
            string longPath = Path.Combine(_dir, new string('p', 100));
            Assert.Equal(new string('n', 32), DirUtils.getValidArchiveExtractFolder(longPath, new string('n', 40) + ".zip"));

            Assert.Equal("tree.zip", DirUtils.getValidFileNameInFolder(_dir, "tree"));
            File.WriteAllText(Path.Combine(_dir, "tree.zip"), "");
            Assert.Equal("tree 2.zip", DirUtils.getValidFileNameInFolder(_dir, "tree"));
        }

        // "breezipowcm:?…" from the Explorer menu, as App.OnStartup hands it on (the '?'
        // kept): the action in any case, the URL-decoded paths, and Compress's target name.
        [Theory]
        [InlineData("?action=ExtractHere&path=C%3A%5Cd%5Ca.zip", CMAction.ExtractHere, "C:\\d\\a.zip", null)]
        [InlineData("?action=compress&path=C%3A%5Cd%5Ca.zip&path=C%3A%5Cd%5Cb+c.txt&target=d.zip", CMAction.Compress, "C:\\d\\a.zip|C:\\d\\b c.txt", "d.zip")]
        public void ContextMenuParametersAreParsed(string query, CMAction action, string paths, string target)
        {
            var parameters = WindowsContextMenuParameters.ParseParameters(query);

            Assert.Equal(action, parameters.Action);
            Assert.Equal(paths, string.Join("|", parameters.PathList));
            Assert.Equal(target, parameters.TargetName);
        }

        // Input the start-up code must refuse (it then exits): no action, an unknown action
        // name, a number outside the actions, no usable path, Compress without its target.
        [Theory]
        [InlineData("?path=C%3A%5Ca.zip")]
        [InlineData("?action=Format&path=C%3A%5Ca.zip")]
        [InlineData("?action=7&path=C%3A%5Ca.zip")]
        [InlineData("?action=ExtractHere&path=")]
        [InlineData("?action=Compress&path=C%3A%5Ca.txt")]
        public void ContextMenuParametersRefuseBadInput(string query)
        {
            Assert.Null(WindowsContextMenuParameters.ParseParameters(query));
        }

        // A password zip opens with the password the user gave (ArchiveManager keeps it for
        // the same archive only) and fails with a wrong one.
        [Fact]
        public void PasswordZipExtractsOnlyWithTheRightPassword()
        {
            string zip = Make7z("secret.zip", "-ps3cret -mem=AES256");
            string good = Path.Combine(_dir, "good");

            ArchiveManager.ArchiveFile = zip;
            ArchiveManager.IsPasswordAsked = true;
            ArchiveManager.ArchivePassword = "s3cret";
            Assert.Equal("s3cret", ArchiveManager.GetArchivePassword(zip));
            Assert.Equal("", ArchiveManager.GetArchivePassword(zip + ".other"));
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                extractor.ExtractArchive(good);
            }
            Assert.Equal("gamma", File.ReadAllText(Path.Combine(good, "sub", "deep", "c.txt")));

            ArchiveManager.ArchivePassword = "wrong";
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                Assert.ThrowsAny<Exception>(() => extractor.ExtractArchive(Path.Combine(_dir, "bad")));
            }
        }

        // Remembered passwords are found by the archive's size, replaced in place, and removed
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


        // Files added to the open zip join its entries through the compressor
        // ArchiveManager.CreateCompressor makes for it (it appends); a name already there is
        // refused, and only zip can be written back (no compressor for a 7z or a missing file).
        [Fact]
        public void AddFilesToTheOpenZip()
        {
            string zip = Make7z("tree.zip");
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

        // An entry deleted from the open zip is removed by the index its list item carries,
        // through the compressor ArchiveManager.CreateCompressor makes; the other entries stay.
        [Fact]
        public void DeleteAnEntryFromTheOpenZip()
        {
            string zip = Make7z("tree.zip");
            int index;
            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                index = extractor.ArchiveFileData.Single(f => f.FileName == "sub\\b.txt").Index;
            }

            ArchiveManager.CreateCompressor(zip, OutArchiveFormat.Zip).ModifyArchive(zip, new Dictionary<int, string> { { index, null } }, "");

            using (var extractor = ArchiveManager.GetFileExtractor(zip))
            {
                Assert.Equal(new[] { "a.txt", "sub\\deep\\c.txt" }, FileNames(extractor));
            }
        }

        // Read-only files (archive entries are opened read-only) and folders holding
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

        // After a failed extraction a zip is repaired from its local headers; a zip that lost
        // its central directory gives back its entries, a file with none gives nothing.
        [Fact]
        public void RepairRecoversEntriesOfADamagedZip()
        {
            string zip = Make7z("tree.zip");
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

        // The password manager edits copies of the saved and recent lists; adding needs a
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

        // The quick links and the default folder come from the special-folder lookup; a
        // folder that is not there gives "" (the shell lookup behind it does not run here), and
        // a type with no special folder gives "".
        [Fact]
        public void SpecialFoldersResolveToExistingFolders()
        {
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DirUtils.GetPathOfSpecialFolder(FileType.SpecialFolderMyDocuments));
            string downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Assert.Equal(Directory.Exists(downloads) ? downloads : "", DirUtils.GetPathOfSpecialFolder(FileType.SpecialFolderMyDownloads));
            Assert.Equal("", DirUtils.GetPathOfSpecialFolder(FileType.File));
        }
    }
}
