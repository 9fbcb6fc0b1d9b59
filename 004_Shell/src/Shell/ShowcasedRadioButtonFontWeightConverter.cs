/*
 * Maps a boolean binding value to a bold or normal FontWeight. The conversion runs one way only.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Shell;

public sealed class ShowcasedRadioButtonFontWeightConverter : IValueConverter
{
    #region METHODS

    public object? Convert(object? value, Type? type, object? parameter, CultureInfo? culture)
    {
        // This yields null when the target type is not FontWeight or the value is not a bool,
        // including a null value.
        if (type != typeof(FontWeight) || value is not bool useBoldFont)
            return null;
        else
        {
            return useBoldFont ? FontWeights.Bold : FontWeights.Normal;
        }
    }

    public object? ConvertBack(object? value, Type? type, object? parameter, CultureInfo? culture)
    {
        // Conversion back always throws, so bindings that use this converter must be one-way.
        throw new NotSupportedException();
    }

    #endregion
}
