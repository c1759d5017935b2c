using Cleaner.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cleaner.Converter
{
    /// <summary>
    /// Shows an element only once the scan has succeeded (ScanStatus.Succ); any other value
    /// collapses it.
    /// </summary>
    public class ScanSuccToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ScanStatus ss && ss == ScanStatus.Succ ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
