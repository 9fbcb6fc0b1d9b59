using System;
using System.Globalization;
using System.Windows.Data;

namespace Obvilin.Client.Wpf
{
    /// <summary>
    /// Maps true to false and false to true both ways; any other value gives false.
    /// </summary>
    public class InvertBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool ? !(bool)value : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool ? !(bool)value : false;
        }
    }
}
