/*
 * Models one node in a tree of scan results, with a path, size totals and a three-state check box.
 * Setting IsSelected pushes a true or false value down to the children, then asks the parent to
 * recompute its check state and selected size, so each change ripples up to the root. TotalSize
 * comes from summing the children, and ClearZeroByteChild prunes empty branches. Children must be
 * attached through AppendChild or the Children setter so Parent is set, or the upward updates stop
 * at that node.
 */
using RaldaLor.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace Cleaner.Models
{
    public class JunkInfo: CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public delegate void CheckedChange();
        public delegate void SelectedSizeChange(long size);
        public event CheckedChange CheckedChangeEvent;
        /// <summary>
        /// Every raise in this class passes 0, so handlers must read sizes from the nodes
        /// themselves.
        /// </summary>
        public event SelectedSizeChange SelectedSizeChangeEvent;

        /// <summary>
        /// New nodes start checked, and null means some children are checked and some are not.
        /// </summary>
        private bool? isSelected = true;
        private bool isFirst;
        private bool isFile;
        private bool isRealPath;
        private bool isDefaultPath;
        private long totalSize = 0;
        private long selectedTotalSize = 0;
        private string parentName;
        private string dafaultDisplayName;

        private string fullName;
        private string name;
        public string Tag { get; set; } = string.Empty;
        private JunkInfo parent;
        private ImageSource icon;
        private List<JunkInfo> children;
        public bool IsRecycleBin { get; set; }

        public bool IsDefaultPath
        {
            get => isDefaultPath;
            set
            {
                SetProperty(ref isDefaultPath, value);
            }
        }

        public string DafaultDisplayName
        {
            get => dafaultDisplayName;
            set
            {
                SetProperty(ref dafaultDisplayName, value);
            }
        }

        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(dafaultDisplayName))
                {
                    return Name;
                }
                else
                {
                    return DafaultDisplayName;
                }
            }
        }

        public bool IsRealPath
        {
            get { return isRealPath; }
            set { SetProperty(ref isRealPath, value); }
        }

        /// <summary>
        /// A non-empty list makes HasHideChildren true and keeps a zero-size node from being pruned
        /// by ClearZeroByteChild.
        /// </summary>
        public List<string> JunkFilePaths = new List<string>();

        public bool IsFile
        {
            get { return isFile; }
            set { SetProperty(ref isFile, value); }
        }

        public bool IsFirst
        {
            get { return isFirst; }
            set { SetProperty(ref isFirst, value); }
        }

        public bool HasChildren
        {
            // Children creates its list on first access, so this never sees a null list.
            get => Children.Count > 0;
        }

        public bool HasHideChildren
        {
            get => JunkFilePaths.Count > 0;
        }

        public bool IsSendGA { get; set; }

        public JunkInfo Parent
        {
            get { return parent; }
            set { SetProperty(ref parent, value); }
        }

        /// <summary>
        /// Sums only one level, so the children's totals must already be current. Setting TotalSize
        /// also resets SelectedTotalSize.
        /// </summary>
        public void UpdateTotalSize()
        {
            TotalSize = Children.Select(p => p.TotalSize).Sum();
        }

        public bool? IsSelected
        {
            get => isSelected;
            set
            {
                // The early return ends the back-and-forth between parent and child: when a parent
                // pushes a value to a child that already holds it, nothing further happens.
                if (isSelected == value)
                {
                    return;
                }
                SetProperty(ref isSelected, value);
                // A null (partial) state is not pushed down, so the children keep their mixed
                // states. Example: unchecking child A of a parent whose children A and B are
                // checked makes the parent's groups {false, true}, so the parent becomes null and
                // B stays checked.
                if (value.HasValue)
                {
                    foreach (var info in Children)
                    {
                        info.IsSelected = value;
                    }
                }
                SelectedSizeChangeEvent?.Invoke(0);
                CheckedChangeEvent?.Invoke();
                // The check state is updated before the size because the parent's
                // SelectedTotalSize getter returns 0 once the parent itself is false.
                Parent?.UpdateCheckStatuss();
                Parent?.UpdateSelectedSize();
            }
        }

        /// <summary>
        /// A leaf keeps its stored value because its getter returns TotalSize, and the call climbs
        /// to the root. Example: a checked child of 100, an unchecked child of 50 and a partial
        /// child with 10 selected sum to 110.
        /// </summary>
        public void UpdateSelectedSize()
        {
            if (Children.Count > 0)
            {
                // Resetting to 0 first makes the next SetProperty see a change whenever the sum is
                // nonzero, so listeners are notified even when the sum equals the old value.
                SelectedTotalSize = 0;
                SelectedTotalSize = Children.Where(c => c.IsSelected != false).Select(f => f.SelectedTotalSize).Sum();
            }
            Parent?.UpdateSelectedSize();
        }

        /// <summary>
        /// Reads the children field rather than the lazy property, so the list must already exist
        /// before this is called.
        /// </summary>
        public void ClearZeroByteChild()
        {
            long total = 0;
            List<JunkInfo> delList = null;
            foreach (var child in children)
            {
                if (child.children != null && child.children.Count > 0)
                {
                    // Children are pruned depth-first, so a branch whose leaves are all empty ends
                    // with a total of 0 and is itself removed unless it has JunkFilePaths.
                    child.ClearZeroByteChild();
                }
                if (child.totalSize == 0 && child.JunkFilePaths.Count == 0)
                {
                    if (delList == null)
                    {
                        delList = new List<JunkInfo>();
                    }
                    // Removal is deferred until after the loop because removing from a List while
                    // enumerating it throws.
                    delList.Add(child);
                    continue;
                }
                total += child.totalSize;
            }
            if (delList != null)
            {
                foreach (var item in delList)
                {
                    children.Remove(item);
                }
            }
            // Only this node's total changes here; its ancestors are not updated, and the setter
            // also resets SelectedTotalSize to the full total.
            TotalSize = total;
            // The list was changed in place, which SetProperty cannot detect, so the notification
            // is raised by hand.
            OnPropertyChanged(nameof(Children));
        }

        public void UpdateCheckStatuss()
        {
            if (Children.Count > 0)
            {
                // Example: children in states {true, null} form two groups, so this node becomes
                // null, while {false, false} forms one group and gives false.
                var checkList = Children.GroupBy(p => p.IsSelected).ToList();
                if (checkList.Count > 1)
                {
                    IsSelected = null;
                }
                else if (checkList.Count == 1)
                {
                    IsSelected = checkList.First().Key;
                }
            }
        }

        public long TotalSize
        {
            get => totalSize;
            set
            {
                SetProperty(ref totalSize, value);
                // Overwrites any partial selection with the full total, so UpdateSelectedSize must
                // run again to reapply unchecked children.
                SelectedTotalSize = totalSize;
            }
        }

        public long SelectedTotalSize
        {
            // An unchecked node counts as 0, a node with children uses the stored sum, and a leaf
            // uses TotalSize. Example: a checked leaf of 200 reports 200, and reports 0 once it is
            // unchecked.
            get => IsSelected != false ? (HasChildren ? selectedTotalSize : TotalSize) : 0;
            set
            {
                SetProperty(ref selectedTotalSize, value);
                // Only the root raises the size event from here, so one listener on the root sees
                // changes from the whole tree.
                if (Parent == null)
                {
                    SelectedSizeChangeEvent?.Invoke(0);
                }
            }
        }

        public string ParentName
        {
            get { return parentName; }
            private set { SetProperty(ref parentName, value); }
        }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public ImageSource Icon
        {
            get
            {
                if (icon == null)
                {
                    // Falls back to a directory icon whenever no icon was set, which includes
                    // files whose icon lookup failed.
                    icon = FileIconUtils.GetDirectoryIcon(FullName, true);
                }
                return icon;
            }
            set { SetProperty(ref icon, value); }
        }

        public string FullName
        {
            get
            {
                return fullName;
            }
            set
            {
                SetProperty(ref fullName, value);
                // Name and ParentName are derived only when the path exists on disk; for any other
                // path they keep their old values.
                if (Directory.Exists(fullName))
                {
                    var dirInfo = new DirectoryInfo(fullName);
                    Name = dirInfo.Name;
                    // The Parent of a drive root is null, so ParentName is null for a root path.
                    ParentName = dirInfo.Parent?.FullName;
                }
                else if (File.Exists(fullName))
                {
                    var fileInfo = new FileInfo(fullName);
                    var dirInfo = new DirectoryInfo(fullName);
                    try
                    {
                        // A failed icon lookup is ignored, which leaves the Icon getter to supply
                        // a directory icon later.
                        Icon = FileIconUtils.GetFileIcon(FullName, true);
                    }
                    catch { }
                    Name = fileInfo.Name;
                    ParentName = dirInfo.Parent.FullName;
                }
            }
        }

        public List<JunkInfo> Children
        {
            get { return children == null ? children = new List<JunkInfo>() : children; }
            set
            {
                SetProperty(ref children, value);
                // Each assigned child gets this node as Parent so that its selection changes reach
                // this node.
                foreach (var child in children)
                {
                    child.Parent = this;
                }
            }
        }

        /// <summary>
        /// Adds the child and sets its Parent, but recomputes no totals or check state, so callers
        /// must run UpdateTotalSize and the related updates afterwards.
        /// </summary>
        public void AppendChild(JunkInfo junk)
        {
            Children.Add(junk);
            junk.Parent = this;
        }

        /// <summary>
        /// Raises CheckedChangeEvent without changing any state.
        /// </summary>
        public void OnCheckedChange()
        {
            if (CheckedChangeEvent != null)
            {
                CheckedChangeEvent();
            }
        }

        /// <summary>
        /// These four methods match Comparison&lt;JunkInfo&gt; for List.Sort; the descending
        /// versions swap their arguments. The size comparers use TotalSize, not the selected size.
        /// </summary>
        public static int CompareByNameDesc(JunkInfo info1, JunkInfo info2)
        {
            return string.Compare(info2.Name, info1.Name);
        }

        /// <summary>
        /// Sorts by name ascending.
        /// </summary>
        public static int CompareByNameAsc(JunkInfo info1, JunkInfo info2)
        {
            return string.Compare(info1.Name, info2.Name);
        }

        public static int CompareBySizeDesc(JunkInfo city1, JunkInfo city2)
        {
            return city2.TotalSize.CompareTo(city1.TotalSize);
        }

        public static int CompareBySizeAsc(JunkInfo city1, JunkInfo city2)
        {
            return city1.TotalSize.CompareTo(city2.TotalSize);
        }
    }
}
