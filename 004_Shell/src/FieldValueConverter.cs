#nullable enable
using System;
using System.Globalization;
using System.Windows.Data;
using Obvilin.Service.Shared;

/// <summary>
/// Shows one extra field of an observation row (the observation itself or its row model); the
/// field and its detector type come as the converter parameter.
/// </summary>
internal sealed class FieldValueConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        BlipObservation? observation = value switch
        {
            BlipObservation o => o,
            ObservationViewModel row => row.GetObservation(),
            _ => null,
        };
        if (observation is null || parameter is not ConverterArguments arguments)
        {
            return null;
        }
        return DetectorFieldView.FormatExtraFieldValue(observation, arguments.DetectorType, arguments.Field);
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// The field a converted value is read from, with its detector type.
/// </summary>
internal sealed record ConverterArguments(ExtraFieldModel Field, DetectorTypeModel DetectorType);
