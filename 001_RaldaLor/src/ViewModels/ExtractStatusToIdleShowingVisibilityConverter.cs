/*
 * Shows an element only while the status is Idle and collapses it for every other status; a null
 * or non-enum value throws on unboxing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RaldaLor.ViewModels
{
    public class ExtractStatusToIdleShowingVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (ArchiveExtractStatus)value == ArchiveExtractStatus.Idle ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
