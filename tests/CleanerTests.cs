using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Cleaner.Models;
using Cleaner.Utils;
using Cleaner.ViewModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Cleaner's jobs entered at the deepest own-code call that runs without WPF or WinRT.
    /// </summary>
    public class CleanerTests : IDisposable
    {
        // The locator configures Ioc.Default, which may happen once per process (App.xaml holds the
        // program's single instance).
        private static readonly ViewModelLocator Locator = new ViewModelLocator();

        private readonly string _root = Path.Combine(Path.GetTempPath(), "cleaner-" + Guid.NewGuid().ToString("N"));

        public CleanerTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string MakeFile(string relative, long size)
        {
            var path = Path.Combine(_root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var fs = File.Create(path))
            {
                // Sparse on Linux, so the large-file cases cost no disk space.
                fs.SetLength(size);
            }
            return path;
        }

        private static object Call(object target, string name, params object[] args)
        {
            var method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            return method.Invoke(target, args);
        }

        private static JunkInfo Leaf(string name, long size, bool selected = true)
        {
            return new JunkInfo { Name = name, TotalSize = size, IsSelected = selected };
        }

        private static JunkInfo Node(params JunkInfo[] children)
        {
            var node = new JunkInfo { Children = children.ToList() };
            node.UpdateTotalSize();
            return node;
        }

        // The LCID argument RaldaLor passes (CultureInfoUtils.Initialize hands the command
        // line after the program name to GlobalUtils.InitCultureUInfo): a number sets the cultures;
        // a blank one, and a missing one (the thrown error is caught), leave them unchanged.
        [Theory]
        [InlineData(new[] { "1031" }, "de-DE")]
        [InlineData(new[] { " " }, null)]
        [InlineData(new string[0], null)]
        public void LcidArgument_SetsCultureOrLeavesItUnchanged(string[] args, string expected)
        {
            var culture = CultureInfo.CurrentCulture;
            var uiCulture = CultureInfo.CurrentUICulture;
            var resourceCulture = Cleaner.Properties.Resources.Culture;
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("en-US");
                GlobalUtils.InitCultureUInfo(args);

                Assert.Equal(expected ?? "en-US", CultureInfo.CurrentUICulture.Name);
                Assert.Equal(expected, Cleaner.Properties.Resources.Culture?.Name);
                if (expected != null)
                {
                    Assert.Equal(expected, CultureInfo.CurrentCulture.Name);
                    Assert.Equal(expected, CultureInfo.DefaultThreadCurrentUICulture.Name);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                CultureInfo.CurrentUICulture = uiCulture;
                CultureInfo.DefaultThreadCurrentCulture = null;
                CultureInfo.DefaultThreadCurrentUICulture = null;
                Cleaner.Properties.Resources.Culture = resourceCulture;
            }
        }

        // A junk location is sized on disk; hidden files are left out of the sum, and the
        // live total grows with it.
        [Fact]
        public void ScanSizeWalk_SumsVisibleFilesAndLiveTotal()
        {
            MakeFile("a.txt", 10);
            MakeFile(Path.Combine("sub", "b.bin"), 20);
            MakeFile(Path.Combine("sub", "deeper", "c.bin"), 30);
            MakeFile(".hidden", 7);
            var single = MakeFile("single.log", 5);
            var vm = new MainViewModel();

            var (size, entries) = ((long, List<string>))Call(vm, "GetAllFileSize", _root, new CancellationTokenSource());

            Assert.Equal(65, size);
            Assert.Equal(65, vm.TotalSize);
            Assert.NotEmpty(entries);

            var (fileSize, fileEntries) = ((long, List<string>))Call(vm, "GetAllFileSize", single, new CancellationTokenSource());
            Assert.Equal(5, fileSize);
            Assert.Equal(new[] { single }, fileEntries);
        }

        // The scan and the clean rest on this: every file below the scanned folder collapses to its first
        // entry there, which is what the clean later deletes; a file right below it stays itself.
        // "a\a" is the case where a segment repeats its parent's name.
        [Theory]
        [InlineData(@"C:\T", @"C:\T\a\a", @"C:\T\a\")]
        [InlineData(@"C:\a", @"C:\a\x.txt", @"C:\a\x.txt")]
        public void TopPathGrouping_KeepsFirstSegmentBelowParent(string parent, string child, string expected)
        {
            Assert.Equal(expected, Call(new MainViewModel(), "GetTopPath", parent, child));
        }

        // Large files are the visible files strictly larger than the size limit the
        // settings window sets.
        [Fact]
        public void BigFileWalk_KeepsVisibleFilesAboveSetLimit()
        {
            var settings = Locator.BigFileSettingViewModel;
            var saved = settings.LimitSize;
            const long limit = 1000;
            settings.LimitSize = limit;
            try
            {
                var big = MakeFile("big.bin", limit + 1);
                MakeFile("exact.bin", limit);
                var nested = MakeFile(Path.Combine("sub", "nested.bin"), 2 * limit);
                MakeFile(".hiddenbig", 3 * limit);
                var vm = new MainViewModel();

                var args = new object[] { _root, 0L, new CancellationTokenSource() };
                var files = (List<string>)Call(vm, "GetAllDirFiles", args);

                Assert.Equal(new[] { big, nested }.OrderBy(f => f), files.OrderBy(f => f));
                Assert.Equal(3 * limit + 1, (long)args[1]);
            }
            finally
            {
                settings.LimitSize = saved;
            }
        }

        // A stopped scan sizes and collects nothing more.
        [Fact]
        public void StoppedScan_ReturnsNothing()
        {
            MakeFile("a.txt", 10);
            MakeFile("big.bin", Locator.BigFileSettingViewModel.LimitSize + 1);
            var token = new CancellationTokenSource();
            token.Cancel();
            var vm = new MainViewModel();

            var (size, entries) = ((long, List<string>))Call(vm, "GetAllFileSize", _root, token);
            var args = new object[] { _root, 0L, token };
            var files = (List<string>)Call(vm, "GetAllDirFiles", args);

            Assert.Equal(0, size);
            Assert.Empty(entries);
            Assert.Equal(0, vm.TotalSize);
            Assert.Empty(files);
            Assert.Equal(0L, (long)args[1]);
        }

        // A tick goes down to the children and back up as a mixed state, and the selected
        // size follows it.
        [Fact]
        public void TriStateSelection_PushesDownAndUpWithSelectedSize()
        {
            var a = Leaf("a", 10);
            var b = Leaf("b", 20);
            var c = Leaf("c", 40);
            var group = Node(a, b);
            var root = Node(group, c);

            b.IsSelected = false;
            Assert.Null(group.IsSelected);
            Assert.Null(root.IsSelected);
            Assert.Equal(10, group.SelectedTotalSize);
            Assert.Equal(50, root.SelectedTotalSize);
            Assert.Equal(70, root.TotalSize);

            root.IsSelected = false;
            Assert.All(new[] { group, a, b, c }, j => Assert.False(j.IsSelected));
            Assert.Equal(0, root.SelectedTotalSize);

            group.IsSelected = true;
            Assert.True(a.IsSelected);
            Assert.True(b.IsSelected);
            Assert.Null(root.IsSelected);
            Assert.Equal(30, root.SelectedTotalSize);
        }

        // The report drops empty entries and sums what is left.
        [Fact]
        public void ReportTree_DropsZeroByteChildrenAndResums()
        {
            var kept = new JunkInfo { Name = "kept", JunkFilePaths = new List<string> { "x" } };
            var inner = Node(Leaf("empty", 0), Leaf("full", 15));
            var root = Node(Leaf("zero", 0), inner, kept, Leaf("five", 5));

            root.ClearZeroByteChild();

            Assert.Equal(new[] { "full" }, inner.Children.Select(j => j.Name));
            Assert.Equal(3, root.Children.Count);
            Assert.DoesNotContain(root.Children, j => j.Name == "zero");
            Assert.Equal(20, root.TotalSize);
        }

        // A size range keeps its lower bound and leaves out its upper one, so every size
        // falls in exactly one range.
        [Fact]
        public void BigFileSizeFilter_KeepsFilesInRange()
        {
            Locator.MainViewModel.BigFiles = new long[] { 524287999, 524288000, 1048575999, 1048576000 }
                .Select(s => new JunkInfo { Name = s.ToString(), TotalSize = s }).ToList();
            // The constructor loads a WPF image, so the view model is taken without it.
            var reporter = (ReporterViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ReporterViewModel));

            reporter.SelectedSizeFilter = new BigFilesSizeFilter(524288000, 1048576000, "range");

            Assert.Equal(new long[] { 524288000, 1048575999 }, reporter.BigFiles.Select(j => j.TotalSize));
        }

        // Each sort order of the large-file list.
        [Theory]
        [InlineData(LastSortType.AscendingByName, "a,b,c")]
        [InlineData(LastSortType.DescendingByName, "c,b,a")]
        [InlineData(LastSortType.AscendingBySize, "c,a,b")]
        [InlineData(LastSortType.DescendingBySize, "b,a,c")]
        public void BigFileSort_OrdersList(LastSortType sortType, string expected)
        {
            var reporter = (ReporterViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ReporterViewModel));
            reporter.BigFiles = new List<JunkInfo> { Leaf("b", 30), Leaf("a", 20), Leaf("c", 10) };
            typeof(ReporterViewModel).GetField("selectedSortType", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(reporter, new BigFilesSortType(sortType, "sort"));

            Call(reporter, "SortItemSource");

            Assert.Equal(expected, string.Join(",", reporter.BigFiles.Select(j => j.Name)));
        }

        // The clean's progress counts one step per path it will delete: each listed path of
        // an ordinary leaf, one per ticked entry of a recycle-bin group (Downloads), none for an
        // unticked branch.
        [Fact]
        public async Task CleanCount_CountsWhatTheDeleteWillVisit()
        {
            var cache = new JunkInfo { JunkFilePaths = new List<string> { "p1", "p2", "p3" }, TotalSize = 3 };
            var skipped = new JunkInfo { JunkFilePaths = new List<string> { "q1" }, TotalSize = 1 };
            var system = Node(cache, skipped);
            skipped.IsSelected = false;
            var downloads = new JunkInfo { IsRecycleBin = true };
            downloads.Children = new List<JunkInfo> { Leaf("d1", 1), Leaf("d2", 1, false), Leaf("d3", 1) };
            var off = Node(Leaf("o", 1));
            off.IsSelected = false;
            var vm = new MainViewModel();

            Assert.Equal(3, await (Task<int>)Call(vm, "GetChildCount", system));
            Assert.Equal(2, await (Task<int>)Call(vm, "GetChildCount", downloads));
            Assert.Equal(0, await (Task<int>)Call(vm, "GetChildCount", off));
        }
    }
}
