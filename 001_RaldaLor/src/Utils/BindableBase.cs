using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RaldaLor.Utils
{
    /// <summary>
    /// Base class for property change notification
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When the default comparer finds the values equal, nothing is stored or raised and false
        /// is returned, so callers can tell whether to raise dependent properties.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Without an argument the caller's member name is used.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
