/*
 * Gives each ListView row container an alternating background for striped rows. The row's position
 * in its parent ListView is found from the container itself, so the converter expects the bound
 * value to be the ListViewItem.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace RaldaLor.Utils.Converters
{
    public class BackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var item = value as ListViewItem;
            // The owning ListView is found from the container, so the converter only works when
            // bound to a ListViewItem that is already inside a ListView.
            var control = ItemsControl.ItemsControlFromItemContainer(item) as ListView;
            int index = control.ItemContainerGenerator.IndexFromContainer(item);//获得当前Item的Index值
            BrushConverter brushConverter = new BrushConverter();
            // Rows at positions 0, 2, 4 get #FFFFFF and rows at 1, 3, 5 get #F5F5F5.
            if (index % 2 == 0)
            {
                return brushConverter.ConvertFromString("#FFFFFF") as Brush;
            }
            else
                return brushConverter.ConvertFromString("#F5F5F5") as Brush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Gives back the brush's text form rather than a row.
            return (value as Brush).ToString();
        }
    }
}
