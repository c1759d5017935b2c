/*
 * Holds a pair of long bounds and a label, and each setter raises a change notification. ToString
 * returns the label, so a list control that shows items by their string form displays it.
 */
using System.Linq;

namespace Cleaner.Models
{
    public class BigFilesSizeFilter : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        private long from;
        private long to;
        private string displayName;

        /// <summary>
        /// The constructor writes the fields directly, so building an instance raises no
        /// property-change notifications.
        /// </summary>
        public BigFilesSizeFilter(long min,long max,string _displayName)
        {
            from = min;
            to = max;
            displayName = _displayName;
        }

        public long From
        {
            get { return from; }
            set { SetProperty(ref from, value); }
        }

        public long To
        {
            get { return to; }
            set { SetProperty(ref to, value); }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { SetProperty(ref displayName, value); }
        }

        public override string ToString()
        {
            return displayName;
        }

    }
}
