using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syvaza.UI.Components
{
    /// <summary>
    /// Shows what is on at full opacity and what is off dimmed.
    /// </summary>
    public class BoolToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value ? 1.0 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value >= 1.0;
        }
    }
}
