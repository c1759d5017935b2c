/*
 * Three WPF value converters turn an ArchiveExtractStatus into a Visibility, so one status
 * property can show or hide different parts of the extract UI; this one shows its element whenever
 * extraction is under way or has finished.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RaldaLor.ViewModels
{
    public class ExtractStatusToExtractingShowingProcessVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws on a null or non-enum value. The element is Visible for Checking,
            // Extracting, FinishedSucc and FinishedFail, and Collapsed for any other status.
            var v = (ArchiveExtractStatus)value;
            return v == ArchiveExtractStatus.Checking || v == ArchiveExtractStatus.Extracting || v == ArchiveExtractStatus.FinishedSucc || v == ArchiveExtractStatus.FinishedFail ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
