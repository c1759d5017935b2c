/*
 * Turns a byte count and a FileType from a multi-binding into size text in KB, MB or GB with one
 * decimal place. Directory and SpecialFolderMyComputer entries get an empty string.
 */
using System;
using System.Windows.Data;
using RaldaLor.Models;

namespace RaldaLor.Utils.Converters
{
    public class FileSizeReadableConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string result = "";
            // values[0] must be a boxed ulong and values[1] a boxed FileType; unboxing to any
            // other type throws.
            var bytes = (ulong)values[0];
            var type = (FileType)values[1];
            if (type == FileType.Directory || type == FileType.SpecialFolderMyComputer)
            {
                return result;
            }
            // The largest unit the size reaches is used: 1536 bytes gives "1.5 KB", 5242880 gives
            // "5.0 MB", and 1073741824 gives "1.0 GB".
            if (bytes >= 1024 * 1024 * 1024)
            {
                result = (bytes * 1d / 1024 / 1024 / 1024).ToString("F1") + " GB";
            }
            else if (bytes >= 1024 * 1024)
            {
                result = (bytes * 1d / 1024 / 1024).ToString("F1") + " MB";
            }
            else if (bytes >= 1024)
            {
                result = (bytes * 1d / 1024).ToString("F1") + " KB";
            }
            else if (bytes == 0)
            {
                // Zero gives "0" with no unit.
                result = bytes.ToString();
            }
            else
                result = "1 KB";
            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The text is for display only, so no conversion back to bytes is offered.
            throw new NotSupportedException();
        }
    }
}
