using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syvaza.UI.Converters
{
    /// <summary>
    /// Picks an image by a bool: the parameter "off.png,on.png" gives on.png for true.
    /// </summary>
    public class SelectedImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var images = ((string)parameter).Split(',');
            return (FileImageSource)images[(bool)value ? 1 : 0].Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
