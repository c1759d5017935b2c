using Cleaner.Utils;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Cleaner.Converter
{
    /// <summary>
    /// Shows a size in bytes as text, e.g. 1536 as "1.50 KB".
    /// </summary>
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is long size ? UtilsManager.GetFileSizeString(size) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }
    }
}
