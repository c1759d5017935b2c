/*
 * Gives each ListBox item container an alternating background, in the same way as the ListView
 * converter. The item's index is read from its parent ListBox, so the bound value must be the
 * ListBoxItem.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Controls;

namespace RaldaLor.Utils.Converters
{
    public class ListBoxBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as ListBoxItem;
            // Needs the item to be hosted in a ListBox, since the index comes from that control's
            // ItemContainerGenerator.
            var control = ItemsControl.ItemsControlFromItemContainer(item) as ListBox;
            int index = control.ItemContainerGenerator.IndexFromContainer(item);//获得当前Item的Index值
            BrushConverter brushConverter = new BrushConverter();
            // Even indexes get #FFFFFF and odd indexes get #F5F5F5, so neighbouring items differ.
            if (index % 2 == 0)
            {
                return brushConverter.ConvertFromString("#FFFFFF") as Brush;
            }
            else
                return brushConverter.ConvertFromString("#F5F5F5") as Brush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the brush's text rather than an item.
            return (value as Brush).ToString();
        }
    }
}
