/*
 * Maps a bound value to WPF visibility: null collapses the element and any other value shows it,
 * with no conversion back.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Obvilin.ClientCommon.Wpf
{
    public class CollapsedIfNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue tells the binding that no value was produced, so the source is left
            // unchanged.
            return DependencyProperty.UnsetValue;
        }
    }
}
