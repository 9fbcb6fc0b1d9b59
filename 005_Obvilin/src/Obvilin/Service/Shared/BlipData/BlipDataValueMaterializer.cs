using System;

// ReSharper disable once CheckNamespace
namespace Obvilin.Service.Shared.BlipData;

/// <summary>
///     Materializes encoded BlipData values into .NET object instances.
/// </summary>
public static class BlipDataValueMaterializer {

    /// <summary>
    ///     Returns the underlying value of the specified <see cref="BlipDataPropValueModel"/>.
    /// </summary>
    /// <param name="value">
    ///     The abstract value for which the underlying value is requested.
    /// </param>
    /// <param name="context">
    ///     The <see cref="BlipDataContext"/> that is used to encode/decode abstract BlipData models.
    /// </param>
    /// <returns>
    ///     The underlying value. If the underlying value is a complex BlipData object, it will be the BlipData object's
    ///     corresponding .NET shapeType.
    /// </returns>
    public static object? GetValue(BlipDataPropValueModel value, BlipDataContext context) {
        // Scalar models return their value directly, which may be null.
        return value switch {
            BlipDataPropValueBoolModel valueBool => valueBool.Value,
            BlipDataPropValueBytesModel valueBytes => valueBytes.Value,
            BlipDataPropValueDateTimeUTCModel valueDateTimeUTC => valueDateTimeUTC.Value,
            BlipDataPropValueGuidModel valueGuid => valueGuid.Value,
            BlipDataPropValueLongModel valueLong => valueLong.Value,
            BlipDataPropValueStringModel valueString => valueString.Value,
            BlipDataPropValueShapeKeyedCollectionModel valueKeyedCollection => context
                                                                                 .Lookup(
                                                                                         valueKeyedCollection
                                                                                            .ShapeType)?.FormKeyedCollection(
                                                                                                                             valueKeyedCollection),
            BlipDataPropValueShapeCollectionModel valueCollection => context.Lookup(valueCollection.ShapeType)?.FormCollection(
                                                                                                                               valueCollection),
            BlipDataPropValueShapeModel valueShape => context.Lookup(valueShape.ShapeType)?.FormShape(valueShape),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

}
