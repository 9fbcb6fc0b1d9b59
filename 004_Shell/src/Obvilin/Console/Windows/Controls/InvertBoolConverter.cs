/*
 * Converts a bool to its negation in both directions, for bindings that need the opposite of a
 * flag. Any input that is not a bool becomes false in either direction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace Obvilin.Console.Windows.Controls
{
    public class InvertBoolConverter : IValueConverter
    {
        public InvertBoolConverter()
        {
        }

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            var val = false;
            // A null or non-bool value yields false here, not true, so an unset source reads as
            // off.
            if (value is bool bValue)
            {
                val = !bValue;
            }
            else
            {
                return false;
            }

            return val;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            if (value is bool bValue)
            {
                return !bValue;
            }
            else
            {
                return false;
            }
        }
    }
}
