/*
 * Holds one row of bindable data: a name, label, icon, type value, total and selected sizes, and a
 * nullable check state. Setting IsSelected to true or false raises CheckedChangeEvent with that
 * value, while null raises nothing.
 */
using System.Windows.Media;

namespace Cleaner.Models
{
    public class ScanEntry : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public delegate void CheckedChange(bool selected);
        public event CheckedChange CheckedChangeEvent;

        /// <summary>
        /// Rows start checked.
        /// </summary>
        private bool? isSelected = true;
        private long totalSize;
        private long selectedSize;
        private string name;
        private string disPlayName;
        private ImageSource icon;
        private ScanEnrtyType scanEnrtyType;

        public ScanEnrtyType ScanEnrtyType
        {
            get => scanEnrtyType;
            set => SetProperty(ref scanEnrtyType, value);
        }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public string DisPlayName
        {
            get { return disPlayName; }
            set { SetProperty(ref disPlayName, value); }
        }

        public bool? IsSelected
        {
            get => isSelected; set
            {
                // The result of SetProperty is ignored, so the event fires even when the value did
                // not change.
                SetProperty(ref isSelected, value);
                if (isSelected != null)
                    OnCheckedChange((bool)isSelected);
            }
        }

        public long TotalSize
        {
            get => totalSize;
            set { SetProperty(ref totalSize, value); }
        }

        /// <summary>
        /// SelectedSize is stored apart from TotalSize, and nothing here keeps it at or below the
        /// total.
        /// </summary>
        public long SelectedSize
        {
            get => selectedSize;
            set { SetProperty(ref selectedSize, value); }
        }

        public ImageSource Icon { get => icon;
            set { SetProperty(ref icon, value); } }

        public void OnCheckedChange(bool selected)
        {
            if (CheckedChangeEvent != null)
            {
                CheckedChangeEvent(selected);
            }
        }
    }
}
