/*
 * Turns a value model back into a runtime value: primitive models yield their stored value. Shape,
 * collection and keyed-collection models are rebuilt by the shape type the context returns for
 * their recorded shape. BlipDataShapeType.FormType calls it to fill each constructor argument, so
 * the two recurse through each other.
 */
using System;
using System.Collections.Immutable;

namespace Obvilin.Service.Shared.BlipData;

public static class BlipDataValueMaterializer
{
    public static object GetValue(BlipDataPropValueModel value, BlipDataContext context)
    {
        switch (value)
        {
            case BlipDataPropValueBoolModel typed:
                return typed.Value;
            case BlipDataPropValueBytesModel typed:
                return typed.Value;
            case BlipDataPropValueDateTimeUTCModel typed:
                return typed.Value;
            case BlipDataPropValueGuidModel typed:
                return typed.Value;
            case BlipDataPropValueLongModel typed:
                return typed.Value;
            case BlipDataPropValueStringModel typed:
                return typed.Value;
            // When the lookup returns null, the value materializes as null instead of throwing.
            case BlipDataPropValueShapeKeyedCollectionModel typed:
            {
                var shapeType = context.Lookup(typed.ShapeType);
                if (shapeType == null)
                    return null;

                return shapeType.FormKeyedCollection(typed);
            }
            case BlipDataPropValueShapeCollectionModel typed:
            {
                var shapeType = context.Lookup(typed.ShapeType);
                if (shapeType == null)
                    return null;

                return shapeType.FormCollection(typed);
            }
            case BlipDataPropValueShapeModel typed:
            {
                var shapeType = context.Lookup(typed.ShapeType);
                if (shapeType == null)
                    return null;

                return shapeType.FormShape(typed);
            }
        }

        // A null value matches no type pattern and ends here, as does any unlisted model type.
        throw new ArgumentOutOfRangeException();
    }
}
