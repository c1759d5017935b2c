/*
 * Maps an ArchiveExtractStatus to Visible for Checking, Extracting or FinishedFail and to
 * Collapsed otherwise; unlike the process variant it hides on FinishedSucc.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RaldaLor.ViewModels
{
    public class ExtractStatusToExtractingShowingVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var v = (ArchiveExtractStatus)value;
            return v == ArchiveExtractStatus.Checking || v == ArchiveExtractStatus.Extracting || v == ArchiveExtractStatus.FinishedFail ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The converter only works one way, so any attempt to convert back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
