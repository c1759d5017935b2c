/*
 * Pairs a LastSortType value with a label. The private setters fix both after construction, and
 * ToString returns the label so a list control can show it without a template.
 */
namespace Cleaner.Models
{
    public class BigFilesSortType: CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        /// <summary>
        /// The DescendingBySize initializer is always overwritten, because the only constructor
        /// assigns sortType.
        /// </summary>
        private LastSortType sortType = LastSortType.DescendingBySize;
        private string displayName;

        public BigFilesSortType(LastSortType _type, string _name)
        {
            sortType = _type;
            displayName = _name;
        }

        public LastSortType SortType
        {
            get { return sortType; }
            private set { SetProperty(ref sortType, value); }
        }

        public string DisplayName
        {
            get { return displayName; }
            private set { SetProperty(ref displayName, value); }
        }

        public override string ToString()
        {
            return displayName;
        }

    }
}
