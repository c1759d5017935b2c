/*
 * Maps a ScanStatus binding value to a packed image resource. Scanning and Generating each get
 * their own image, Idle, Cleanning and Cleanned share one, and any other status yields null.
 * Conversion is one-way.
 */
using Cleaner.Models;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Cleaner.Converter
{
    public class StatusToImageSourceConverter : IValueConverter
    {

        #region Convert method
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The direct cast throws if the bound value is null or not a ScanStatus, such as a
            // string.
            ScanStatus ss = (ScanStatus)value;
            if (ss == ScanStatus.Scanning)
            {
                // Each call builds a new BitmapImage from a pack URI inside the Cleaner assembly.
                return new BitmapImage(new Uri("/Cleaner;component/Images/Scanning.png", UriKind.Relative));
            }
            else if (ss == ScanStatus.Generating)
            {
                return new BitmapImage(new Uri("/Cleaner;component/Images/Generating.png", UriKind.Relative));
            }
            else if (ss == ScanStatus.Cleanning || ss == ScanStatus.Idle || ss == ScanStatus.Cleanned)
            {
                return new BitmapImage(new Uri("/Cleaner;component/Images/Cleanning.png", UriKind.Relative));
            }
            else
            {
                // Succ and Error land here, so the bound image is cleared.
                return null;
            }
        }
        #endregion

        #region ConvertBack method
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
