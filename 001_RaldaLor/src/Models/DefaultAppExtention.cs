/*
 * Represents one file extension with a check state. It reports check changes to an optional
 * callback, and SetCheckedInBatch lets one update change the state without calling it.
 */
namespace RaldaLor.Models
{
    public class DefaultAppExtention:Utils.BindableBase
    {
        public delegate void CheckedChange(DefaultAppExtention defaultApp);

        string extName;

        public string ExtName
        {
            get { return extName; }
            set { SetProperty(ref extName, value); }
        }

        bool isChecked;

        public bool IsChecked
        {
            get { return isChecked; }
            set {
                SetProperty(ref isChecked, value);
                if (!inBatch)
                {
                    checkedChange?.Invoke(this);
                }
                // The flag covers a single set and is cleared even when the value did not change.
                // Outside a batch, the callback fires even for an unchanged value.
                inBatch = false;
            }
        }

        bool inBatch = false;
        public void SetCheckedInBatch(bool value)
        {
            inBatch = true;
            IsChecked = value;
        }

        public CheckedChange checkedChange;
    }
}
