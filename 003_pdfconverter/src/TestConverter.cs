/*
 * Multi-value converter that returns Visible only when the first two bound values are equal. With
 * fewer than two values it returns Collapsed, and any values after the second are ignored;
 * conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace pdfconverter
{
    public class TestConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2)
            {
                // object.Equals treats two nulls as equal, and two boxed 3s as equal, so both
                // cases give Visible.
                if (object.Equals(values[0], values[1]))
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
