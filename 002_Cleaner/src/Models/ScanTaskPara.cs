/*
 * Describes one scan task as a node in a tree with a path, label, icon, scan type and child tasks.
 * Only the path, label, icon and children raise change notifications; the flags and tag are plain
 * values.
 */
using RaldaLor.Utils;
using System.Collections.Generic;
using System.Windows.Media;

namespace Cleaner.Models
{
    public class ScanTaskPara : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private ImageSource icon;
        private string displayName;
        private string path;
        /// <summary>
        /// The list starts empty, so Children is never null unless it is set to null.
        /// </summary>
        List<ScanTaskPara> children = new List<ScanTaskPara>();

        public List<ScanTaskPara> Children { get => children; set => SetProperty(ref children, value); }
        public ScanEnrtyType ScanType { get; set; }
        /// <summary>
        /// Defaults to checked and raises no change notification.
        /// </summary>
        public bool IsSelected { get; set; } = true;
        public string Tag { get; set; } = string.Empty;
        /// <summary>
        /// A public field rather than a property, so WPF bindings cannot target it and changing it
        /// notifies nothing.
        /// </summary>
        public int DisplayIndex = -1;
        public bool IsRecycleBin { get; set; }
        public bool IsSendGA { get; set; }

        public string DisplayName
        {
            get { return displayName; }
            set { SetProperty(ref displayName, value); }
        }

        public string Path
        {
            get { return path; }
            set { SetProperty(ref path, value); }
        }

        public ImageSource Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value); }
        }
    }
}
