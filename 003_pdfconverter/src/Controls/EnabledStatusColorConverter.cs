/*
 * Turns a bool binding into a text brush: dark grey (52, 52, 52) for true and lighter grey (128,
 * 128, 128) for false; converting back is refused.
 */
using System;
using System.Windows.Data;

namespace pdfconverter.Controls
{
    public class EnabledStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is unboxed directly, so a null or non-bool source throws instead of
            // choosing a colour.
            if ((bool)value)
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(52, 52, 52));
            }
            else
            {
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(128, 128, 128));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
