/*
 * Backs the scan report screen: it holds two left-hand entries (junk results and big files), the
 * big-file list with its sort and size filter, and the byte totals shown on the right.
 * UpdateScanResultResource must run after each scan; it pulls SmartResults and BigFiles from the
 * MainViewModel singleton, rewires item events and recomputes every total. Selection changes on
 * items then flow into SmartSelectedSizeChange, BigSelectedSizeChange and
 * CheckedSmartCheckedState, which rebuild entry sizes and check states from scratch. The sort and
 * filter setters reorder or replace BigFiles and make the bound view refresh.
 */
using Cleaner.Models;
using Cleaner.Utils;
using Cleaner.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Cleaner.ViewModel
{
    public class ReporterViewModel : ObservableObject
    {
        private BigFilesSortType selectedSortType;
        private BigFilesSizeFilter selectedSizeFilter;
        private JunkInfo lsvSelectedItem;
        private RelayCommand<object> openFolderCMD;
        private RelayCommand filterMoreThan1G1CMD;
        private RelayCommand sortByNameCMD;
        private RelayCommand sortBySizeCMD;
        private ScanEntry selectedItem;
        private long allSelectedSize;
        private long allTotalSize;

        /// <summary>
        /// Resolved from Ioc.Default on each access, so ViewModelLocator must have configured the
        /// container before any member that reads this runs.
        /// </summary>
        private MainViewModel mainVM => Ioc.Default.GetRequiredService<MainViewModel>();
        /// <summary>
        /// The sort commands and UpdateScanResultResource look entries up here by SortType with
        /// FirstOrDefault, so each LastSortType they ask for needs an entry, or SelectedSortType
        /// becomes null.
        /// </summary>
        private readonly ObservableCollection<BigFilesSortType> sortTypes = new ObservableCollection<BigFilesSortType>
        {
            new BigFilesSortType(LastSortType.AscendingByName, Properties.Resources.BigFilesAscendingByNameContent),
            new BigFilesSortType(LastSortType.DescendingByName, Properties.Resources.BigFilesDescendingByNameContent),
            new BigFilesSortType(LastSortType.AscendingBySize, Properties.Resources.BigFilesAscendingBySizeContent),
            new BigFilesSortType(LastSortType.DescendingBySize, Properties.Resources.BigFilesDescendingBySizeContent),
        };
        /// <summary>
        /// Bounds are byte counts, lower inclusive and upper exclusive (524288000 is 500 × 1024 ×
        /// 1024); e.g. a 600 MB file of 629145600 bytes lands only in the middle range. The first
        /// entry is the default that UpdateScanResultResource selects.
        /// </summary>
        private readonly ObservableCollection<BigFilesSizeFilter> sizeFilter = new ObservableCollection<BigFilesSizeFilter>
        {
               new BigFilesSizeFilter(0, long.MaxValue, Properties.Resources.BigFilesFilterAllFile),
               new BigFilesSizeFilter(0, 524288000, "< 500 MB"),
               new BigFilesSizeFilter(524288000, 1048576000, "500 MB ~ 1 GB"),
               new BigFilesSizeFilter(1048576000, long.MaxValue, "> 1 GB"),
        };
        /// <summary>
        /// Holds the two entries added in the constructor; several methods fetch them by
        /// ScanEnrtyType with First(), which throws if an entry is missing.
        /// </summary>
        private ObservableCollection<ScanEntry> listBoxItems = new ObservableCollection<ScanEntry>();
        /// <summary>
        /// After UpdateScanResultResource this is the same List instance as MainViewModel.BigFiles,
        /// so in-place sorts reorder that list too, while choosing a size filter replaces it with a
        /// filtered copy.
        /// </summary>
        private List<JunkInfo> bigFiles = new List<JunkInfo>();
        private List<JunkInfo> smartResults = new List<JunkInfo>();

        /// <summary>
        /// Each entry's CheckedChangeEvent fans that entry's check state out to every item in its
        /// list.
        /// </summary>
        public ReporterViewModel()
        {
            var junkFile = new ScanEntry
            {
                Name = Properties.Resources.ReporterTypeJunkCollection,
                ScanEnrtyType = ScanEnrtyType.SmartScan,
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Cleaner;component/Images/BigFiles.png", UriKind.Relative)),
            };
            junkFile.CheckedChangeEvent += SmartCheckedChange;
            ListBoxItems.Add(junkFile);
            var bigFile = new ScanEntry
            {
                Name = Properties.Resources.ReporterTypeBigFileCollection,
                ScanEnrtyType = ScanEnrtyType.BitFiles,
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Cleaner;component/Images/BigFiles.png", UriKind.Relative)),
            };
            bigFile.CheckedChangeEvent += BigFilesCheckedChange;
            ListBoxItems.Add(bigFile);
        }

        /// <summary>
        /// Unlike the big-file handler, this raises no IsAllBigFileChecked change, since that
        /// property covers only big files.
        /// </summary>
        private void SmartCheckedChange(bool isSelected)
        {
            foreach (var i in SmartResults)
            {
                i.IsSelected = isSelected;
            }
        }

        private void BigFilesCheckedChange(bool isSelected)
        {
            foreach (var i in BigFiles)
            {
                i.IsSelected = isSelected;
            }
            OnPropertyChanged("IsAllBigFileChecked");
        }
        public RelayCommand<object> OpenFolderCMD
        {
            get 
            {
                // The parameter is the clicked item; anything that is not a JunkInfo, or one with
                // a blank FullName, is ignored.
                return openFolderCMD ?? (openFolderCMD = new RelayCommand<object>(o =>
                {
                    var model = o as JunkInfo;
                    if(model is not null && string.IsNullOrWhiteSpace(model.FullName) is false)
                    {
                        APIHelper.OpenFolderAndSelect(model.FullName);
                    }
                }));
            }
        }
        public RelayCommand SortByNameCMD
        {
            get
            {
                return sortByNameCMD ?? (sortByNameCMD = new RelayCommand(() =>
                {
                    // Toggles: any other current sort switches to descending by name and only a
                    // second press flips to ascending, e.g. AscendingBySize, then
                    // DescendingByName, then AscendingByName, then DescendingByName again.
                    if (SelectedSortType.SortType != LastSortType.DescendingByName)
                    {
                        SelectedSortType = SortTypes.Where(p => p.SortType == LastSortType.DescendingByName).FirstOrDefault();
                    }
                    else
                    {
                        SelectedSortType = SortTypes.Where(p => p.SortType == LastSortType.AscendingByName).FirstOrDefault();
                    }
                }));
            }
        }
        public RelayCommand SortBySizeCMD
        {
            get
            {
                return sortBySizeCMD ?? (sortBySizeCMD = new RelayCommand(() =>
                {
                    // Same toggle as SortByNameCMD, with descending by size as the first choice.
                    if (SelectedSortType.SortType != LastSortType.DescendingBySize)
                    {
                        SelectedSortType = SortTypes.Where(p => p.SortType == LastSortType.DescendingBySize).FirstOrDefault();
                    }
                    else 
                    {
                        SelectedSortType = SortTypes.Where(p => p.SortType == LastSortType.AscendingBySize).FirstOrDefault();
                    }
                }));
            }
        }
        
        public RelayCommand FilterMoreThan1G1CMD
        {
            get
            {
                return filterMoreThan1G1CMD ?? (filterMoreThan1G1CMD = new RelayCommand(() =>
                {
                    BigFiles = null;
                    var mainVM = Ioc.Default.GetRequiredService<MainViewModel>();
                    // 1 * 1024 * 1024 * 1024 is 1073741824 bytes and still fits in int; the test
                    // is strictly greater, SelectedSizeFilter is left as it was, and
                    // BigSelectedSizeChange(0) then recomputes the selected total.
                    BigFiles = mainVM.BigFiles.Where(p => p.TotalSize > 1 * 1024 * 1024 * 1024).ToList();
                    OnPropertyChanged("IsAllBigFileChecked");
                    BigSelectedSizeChange(0);
                }));
            }
        }

        #region 数据
        public ObservableCollection<BigFilesSortType> SortTypes => sortTypes;
        public ObservableCollection<BigFilesSizeFilter> SizeFilters => sizeFilter;

        public BigFilesSortType SelectedSortType
        {
            get => selectedSortType;
            set
            {
                // The sort runs after SetProperty because SortItemSource reads the backing field;
                // the view is then refreshed since an in-place List sort raises no change
                // notification.
                SetProperty(ref selectedSortType, value);
                SortItemSource();
                RefreshListView();
            }
        }
        public BigFilesSizeFilter SelectedSizeFilter
        {
            get => selectedSizeFilter;
            set
            {
                
                // No sort is applied here: Where keeps the current order of
                // MainViewModel.BigFiles.
                SetProperty(ref selectedSizeFilter, value);
                BigFiles = null;
                // The lower bound is inclusive and the upper exclusive, so each size falls in one range.
                // Filtering starts from the full MainViewModel list, so an earlier filter does not
                // narrow the next one.
                BigFiles = mainVM.BigFiles.Where(p => p.TotalSize >= selectedSizeFilter.From && p.TotalSize < selectedSizeFilter.To).ToList();
                OnPropertyChanged("IsAllBigFileChecked");
            }
        }

        public List<JunkInfo> BigFiles
        {
            get => bigFiles;
            set => SetProperty(ref bigFiles, value);
        }
        public JunkInfo LsvSelectedItem
        {
            get => lsvSelectedItem;
            set => SetProperty(ref lsvSelectedItem, value);
        }

        /// <summary>
        /// 按大小降序重排列表，刷新UI
        /// </summary>
        private void UpdateListViewSortType()
        {
            BigFiles.Sort(JunkInfo.CompareBySizeDesc);
            RefreshListView();
        }
        private void RefreshListView()
        {
            // The list view is bound to a plain List, so Items.Refresh is what makes it show a new
            // order; nothing is refreshed if the main window is not a MainWindow.
            if (Application.Current.MainWindow is MainWindow mainWindow)
                mainWindow.report.lsvFiles.Items.Refresh();
            // Selects the first row after a change; an empty or null list leaves the previous
            // selection in place.
            var firstItem = BigFiles?.FirstOrDefault();
            if (firstItem is not null)
                LsvSelectedItem = firstItem;
        }
        /// <summary>
        /// 更新数据在UI上的排序方式
        /// </summary>
        private void SortItemSource()
        {
            try
            {
                // Sorts BigFiles in place by the selected sort type; a type matching no branch
                // leaves the order as is, and an exception from a comparer is caught and the
                // method returns.
                if (BigFiles is null)
                    return;
                if(selectedSortType.SortType == LastSortType.DescendingByName)
                {
                    BigFiles.Sort(JunkInfo.CompareByNameDesc);
                }
                else if(selectedSortType.SortType == LastSortType.AscendingByName)
                {
                    BigFiles.Sort(JunkInfo.CompareByNameAsc);
                }
                else if (selectedSortType.SortType == LastSortType.DescendingBySize)
                {
                    BigFiles.Sort(JunkInfo.CompareBySizeDesc);
                }
                else if (selectedSortType.SortType == LastSortType.AscendingBySize)
                {
                    BigFiles.Sort(JunkInfo.CompareBySizeAsc);
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// the bigFiles is all checked?
        /// </summary>
        public bool? IsAllBigFileChecked
        {
            get
            {
                // Three-state value for the header checkbox: with 5 files, 0 selected gives false,
                // 5 gives true and 2 gives null (indeterminate); a null or empty list gives false.
                if(BigFiles is null || BigFiles.Count() <= 0)
                    return false;
                var count = BigFiles.Count();
                var selectedCount = BigFiles.Count(f => f.IsSelected == true);
                if (selectedCount <= 0)
                    return false;
                if (count == selectedCount)
                    return true;
                return null;
            }
            set
            {
                // A null from the checkbox unchecks every file; the BitFiles entry is then set to
                // the same value so the left-hand list matches.
                bool? check = value ?? false;
                foreach (var i in BigFiles)
                {
                    i.IsSelected = check;
                }
                ListBoxItems.Where(p => p.ScanEnrtyType == ScanEnrtyType.BitFiles).First().IsSelected = check;
                OnPropertyChanged("IsAllBigFileChecked");
            }
        }
        /// <summary>
        /// 结果有变化时 恢复数据至初始化状态
        /// </summary>
        public void UpdateScanResultResource()
        {
            //筛选数据正方式重置
            SelectedSortType = SortTypes.Where(p => p.SortType == LastSortType.DescendingBySize).FirstOrDefault();
            SelectedSizeFilter = SizeFilters.FirstOrDefault();
            //列表重置
            var smartItem = ListBoxItems.Where(p => p.ScanEnrtyType == ScanEnrtyType.SmartScan).First();
            var bigFilesItem = ListBoxItems.Where(p => p.ScanEnrtyType == ScanEnrtyType.BitFiles).First();
            SelectedItem = smartItem;
            // Handlers are detached from the old lists before they are replaced, so items from an
            // earlier scan stop updating these totals.
            foreach (var i in SmartResults)
            {
                i.CheckedChangeEvent -= SmartOnCheckChang;
                i.SelectedSizeChangeEvent -= SmartSelectedSizeChange;
            }
            foreach (var i in BigFiles)
            {
                i.CheckedChangeEvent -= SmartOnCheckChang;
                i.SelectedSizeChangeEvent -= BigSelectedSizeChange;
            }
            // Setting null first means the later assignments count as changes for SetProperty even
            // when MainViewModel hands back the same list instances, so bindings refresh.
            SmartResults = null;
            smartItem.TotalSize = 0;
            smartItem.SelectedSize = 0;
            BigFiles = null;
            bigFilesItem.TotalSize = 0;
            bigFilesItem.SelectedSize = 0;
            SmartResults = mainVM.SmartResults;
            foreach (var item in SmartResults)
            {
                item.ClearZeroByteChild();
            }
            BigFiles = mainVM.BigFiles;
            // Sorting here reorders MainViewModel.BigFiles as well, since both names now refer to
            // one list.
            BigFiles.Sort(JunkInfo.CompareBySizeDesc);
            // Unchecking all big files happens before SelectedSizeChangeEvent is attached below,
            // so it does not trigger BigSelectedSizeChange once per file.
            IsAllBigFileChecked = false;
            // Totals start from the zeros set above; e.g. results of 100 and 250 bytes give the
            // junk entry a TotalSize of 350.
            foreach (var i in SmartResults)
            {
                i.CheckedChangeEvent += SmartOnCheckChang;
                i.SelectedSizeChangeEvent += SmartSelectedSizeChange;
                smartItem.TotalSize += i.TotalSize;
                smartItem.SelectedSize += i.SelectedTotalSize;
            }
            foreach (var i in BigFiles)
            {
                i.SelectedSizeChangeEvent += BigSelectedSizeChange;
                bigFilesItem.TotalSize += i.TotalSize;
                bigFilesItem.SelectedSize += i.SelectedTotalSize;
            }
            // Right-hand totals are the sums over both left-hand entries.
            ALLTotalSize = ListBoxItems.Select(f => f.TotalSize).Sum();
            ALLSelectedSize = ListBoxItems.Select(f => f.SelectedSize).Sum();
        }

        /// <summary>
        /// 大文件选择发生变化 更新右侧信息
        /// </summary>
        /// <param name="size"></param>
        private void BigSelectedSizeChange(long size)
        {
            // The size argument is not used; the entry's selected size is rebuilt from
            // MainViewModel.BigFiles, the full list, so selected files hidden by the current size
            // filter still count, and only files with IsSelected == true are added.
            var bigItem = ListBoxItems.Where(p => p.ScanEnrtyType == ScanEnrtyType.BitFiles).First();
            bigItem.SelectedSize = 0;
            var selectItems = mainVM.BigFiles.Where(p => p.IsSelected == true);
            foreach (var item in selectItems)
            {
                bigItem.SelectedSize += item.SelectedTotalSize;
            }
            OnPropertyChanged("IsAllBigFileChecked");
            ALLSelectedSize = ListBoxItems.Select(f => f.SelectedSize).Sum();
        }
        /// <summary>
        /// 系统垃圾文件选择发生变化 更新右侧信息
        /// </summary>
        /// <param name="size"></param>
        private void SmartSelectedSizeChange(long size)
        {
            var junkItem = ListBoxItems.Where(p => p.ScanEnrtyType == ScanEnrtyType.SmartScan).First();
            junkItem.SelectedSize = 0;
            // Unlike big files, items with IsSelected null also count: A true with
            // SelectedTotalSize 100, B null with 40 and C false give the entry 140.
            var selectItems = SmartResults.Where(p => p.IsSelected == true || p.IsSelected is null);
            foreach (var item in selectItems)
            {
                junkItem.SelectedSize += item.SelectedTotalSize;
            }
            ALLSelectedSize = ListBoxItems.Select(f => f.SelectedSize).Sum();
        }
        //右侧统计界面
        public long ALLTotalSize
        {
            get => allTotalSize;
            set => SetProperty(ref allTotalSize, value);
        }
        public long ALLSelectedSize
        {
            get => allSelectedSize;
            set => SetProperty(ref allSelectedSize, value);
        }


        //单个垃圾扫描结果改变 更新左侧信息
        private void SmartOnCheckChang()
        {
            CheckedSmartCheckedState();
        }
        /// <summary>
        /// 如果垃圾文件所有的child 都被选中 父节点才被选中
        /// 通知左侧界面是否全选
        /// </summary>
        private void CheckedSmartCheckedState()
        {
            // Groups by the three-state IsSelected: more than one distinct value sets the entry to
            // null, a single value is copied to it, and an empty SmartResults leaves it unchanged;
            // e.g. true, true, null form two groups, so the entry becomes indeterminate.
            var smartGroups = SmartResults.GroupBy(p => p.IsSelected).ToList();
            var smartItem = ListBoxItems.Where(p => p.ScanEnrtyType == ScanEnrtyType.SmartScan).First();   
            if (smartGroups.Count > 1)
            {
                smartItem.IsSelected = null;
            }
            else if (smartGroups.Count == 1)
            {
                smartItem.IsSelected = smartGroups.First().Key;
            }
        }

        public ObservableCollection<ScanEntry> ListBoxItems
        {
            get => listBoxItems;
            set => SetProperty(ref listBoxItems, value);
        }

        public List<JunkInfo> SmartResults
        {
            get => smartResults;
            set => SetProperty(ref smartResults, value);
        }

        public ScanEntry SelectedItem
        {
            get=> selectedItem; 
            set => SetProperty(ref selectedItem, value);
        }
        #endregion
    }

}
