/*
 * Converts between shape objects and property models, using reflection to read a shape's listed
 * properties and to call the constructor that rebuilds it. Snapshot walks each listed property,
 * turns scalars into typed value models, and recurses through the context for nested shapes,
 * immutable lists and immutable dictionaries. The Form methods go the other way, matching stored
 * property names to constructor parameters and materializing each value. Non-generic entry points
 * bind this instance's CLR type to the generic methods at runtime, which are found by name string,
 * so those methods must stay public and keep their names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.Service.Shared.BlipData;

public class BlipDataShapeType
{
    private readonly Type _shapeType;
    private readonly BlipDataContext _context;
    private readonly string _shapeName;

    /// <summary>
    /// Maps each property name listed by the shape to its declared type and a reflection getter;
    /// the declared type, not the runtime value, chooses the Snapshot branch.
    /// </summary>
    private IReadOnlyDictionary<string, (Type Type, Func<IBlipDataShape?, object?> FuncValue)> _allParts;

    public BlipDataShapeType(Type shapeType, BlipDataContext context)
    {
        this._shapeType = shapeType;
        this._context = context;
        // The shape type must declare a static non-public ShapeName property and EnumerateSubItems
        // method; a missing one fails at the null-forgiving dereference with
        // NullReferenceException.
        this._shapeName = (string)shapeType.GetProperty("ShapeName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null)!;
        var properties = (IEnumerable<string>)shapeType.GetMethod("EnumerateSubItems", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.Invoke(null, null)!;
        // Each listed name must be a public property, and a name listed twice makes ToDictionary
        // throw.
        this._allParts = properties.ToDictionary(p => p, p =>
        {
            var prop = shapeType.GetProperty(p)!;
            return (prop.PropertyType, new Func<IBlipDataShape?, object?>((IBlipDataShape? o) => prop.GetValue(o)));
        });
    }

    public string ShapeName => this._shapeName;

    public Type ShapeType => this._shapeType;

    public BlipDataPropValueShapeModel Snapshot(IBlipDataShape? sh)
    {
        if (sh == null) // Special case if we reference null, in which case we return a null-model.
        {
            return new BlipDataPropValueShapeModel(this._shapeName, null);
        }

        // Each property key is converted to its vocabulary form before it is stored, and FormType
        // converts it back.
        var props = _allParts
            .Select(kvp =>
            {
                var propShortName = kvp.Key;
                var propLongName = this._context.ToVocabularyName(propShortName);
                var prop = kvp.Value;
                var propType = prop.Type;
                var getProp = prop.FuncValue;

                if (propType == typeof(System.String))
                {
                    var model = new BlipDataPropValueStringModel((System.String?)getProp(sh));
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (propType == typeof(System.DateTime?))
                {
                    var model = new BlipDataPropValueDateTimeUTCModel((System.DateTime?)getProp(sh));
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (propType == typeof(System.DateTime))
                {
                    // Non-nullable value types are unboxed, so the model always holds a value for
                    // them.
                    var model = new BlipDataPropValueDateTimeUTCModel((System.DateTime)getProp(sh)!);
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (propType == typeof(System.Boolean?))
                {
                    var model = new BlipDataPropValueBoolModel((System.Boolean?)getProp(sh));
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (propType == typeof(System.Boolean))
                {
                    var model = new BlipDataPropValueBoolModel((System.Boolean)getProp(sh)!);
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (propType == typeof(System.Int64?))
                {
                    var model = new BlipDataPropValueLongModel((System.Int64?)getProp(sh));
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (propType == typeof(System.Int64))
                {
                    var model = new BlipDataPropValueLongModel((System.Int64)getProp(sh)!);
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (propType == typeof(System.Byte[]))
                {
                    var model = new BlipDataPropValueBytesModel((System.Byte[])getProp(sh)!);
                    return new BlipDataPropModel(propLongName, model);
                }

                else if (propType == typeof(System.Guid?))
                {
                    var model = new BlipDataPropValueGuidModel((System.Guid?)getProp(sh));
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (propType == typeof(System.Guid))
                {
                    var model = new BlipDataPropValueGuidModel((System.Guid)getProp(sh)!);
                    return new BlipDataPropModel(propLongName, model);
                }
                else if (typeof(IBlipDataShape).IsAssignableFrom(propType))
                {
                    // The runtime type is looked up rather than the declared type, so a derived
                    // shape is snapshotted under its own shape name.
                    var val = (IBlipDataShape)getProp(sh)!;
                    if (val == null)
                    {
                        throw new Exception($"Snapshotting {this.ShapeName} {this.ShapeType} prop {kvp.Key} of {kvp.Value.Type} resulted in unexpected null");
                    }
                    var type = this._context.Lookup(val.GetType());
                    return new BlipDataPropModel(propLongName, type.Snapshot(val));
                }
                else if (propType.GetGenericTypeDefinition() == typeof(System.Collections.Immutable.ImmutableList<>))
                {
                    // Elements use the shape type of the declared element type, not each element's
                    // runtime type.
                    var elementType = propType.GetGenericArguments()[0];
                    var collectionType = this._context.Lookup(elementType);
                    var elements = new List<BlipDataPropValueShapeModel>();
                    foreach (IBlipDataShape v in (System.Collections.IEnumerable)getProp(sh)!)
                    {
                        var element = collectionType.Snapshot(v);
                        elements.Add(element);
                    }

                    // Only each element's properties are kept; the collection stores the shape
                    // name once, and a null element leaves a null entry.
                    return new BlipDataPropModel(propLongName, new BlipDataPropValueShapeCollectionModel(collectionType.ShapeName, elements.Select(e => e.Properties).ToArray()));
                }
                else if (propType.GetGenericTypeDefinition() == typeof(System.Collections.Immutable.ImmutableDictionary<,>))
                {
                    var elementType = propType.GetGenericArguments()[1];
                    var keyType = propType.GetGenericArguments()[0];
                    BlipDataPropKeyedCollectionKeyType keyDataType;
                    // Only Guid, string and long keys are accepted; any other key type throws
                    // before elements are read.
                    if (keyType == typeof(Guid)) { keyDataType = BlipDataPropKeyedCollectionKeyType.Guid; }
                    else if (keyType == typeof(String)) { keyDataType = BlipDataPropKeyedCollectionKeyType.String; }
                    else if (keyType == typeof(Int64)) { keyDataType = BlipDataPropKeyedCollectionKeyType.Long; }
                    else { throw new ArgumentException("Key types other than string, long and Guid is not supported"); }

                    var collectionType = this._context.Lookup(elementType);
                    var elements = new Dictionary<BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>>();
                    foreach (object v in (System.Collections.IEnumerable)getProp(sh)!)
                    {
                        // Each entry is a boxed KeyValuePair, which is unpacked through the
                        // generic method below.
                        var (objKey, objData) = GetKeyedCollectionKeyAndEntry(v, keyType, elementType, collectionType);
                        // Assigning by index lets a later entry overwrite an earlier one with an
                        // equal key model.
                        elements[objKey] = objData;
                    }

                    return new BlipDataPropModel(propLongName, new BlipDataPropValueShapeKeyedCollectionModel(collectionType.ShapeName, keyDataType, elements));
                }
                else
                {
                    throw new ArgumentException($"snapshotting value of type {propType} not implemented");
                }
            })
            .OfType<BlipDataPropModel>()
            .Where(t => t != null)
            .ToArray();
        return new BlipDataPropValueShapeModel(this._shapeName, props);
    }

    public (BlipDataPropValueModel key, IReadOnlyList<BlipDataPropModel> data) GetKeyedCollectionKeyAndEntry(object kvp, Type keyType, Type elementType, BlipDataShapeType shapeType)
    {
        var kvpType = typeof(KeyValuePair<,>).MakeGenericType(keyType, elementType);
        // Reflection supplies the concrete type arguments so the boxed pair can be taken as a
        // typed KeyValuePair.
        var method = this.GetType().GetMethod("GetTypedKeyedCollectionKeyAndEntry")!.MakeGenericMethod(keyType, elementType);

        return ((BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>))method.Invoke(this, new object[] { kvp, shapeType })!;
    }

    public (BlipDataPropValueModel key, IReadOnlyList<BlipDataPropModel> data) GetTypedKeyedCollectionKeyAndEntry<TKey, TElement>(KeyValuePair<TKey, TElement> kvp, BlipDataShapeType shapeType)
    {
        BlipDataPropValueModel objKey;
        // Casting through object converts the generic key to its concrete type.
        if (typeof(TKey) == typeof(Guid)) { objKey = new BlipDataPropValueGuidModel(((Guid)(object)kvp.Key!)); }
        else if (typeof(TKey) == typeof(String)) { objKey = new BlipDataPropValueStringModel(((String)(object)kvp.Key!)); }
        else if (typeof(TKey) == typeof(Int64)) { objKey = new BlipDataPropValueLongModel(((Int64)(object)kvp.Key!)); }
        else { throw new ArgumentException("Key types other than string, Guid and long is not supported"); }

        // The value is snapshotted with the collection's shape type and only its properties are
        // returned, matching the list layout.
        var objData = shapeType.Snapshot((IBlipDataShape)(object)kvp.Value!);
        return (objKey, objData.Properties);
    }


    public System.Collections.Immutable.ImmutableList<T> FormTypedCollection<T>(BlipDataPropValueShapeCollectionModel blipDataPropValueShapeCollectionModel)
    {
        // Convert to T[] before we call ImmutableList.Create to allow it to include covariance cast from base types (e.g., interfaces) that the typed instance list holds.

        var elements = new T[blipDataPropValueShapeCollectionModel.Objects.Count];
        var idx = 0;
        // Elements keep their stored order in the array.
        foreach (var elementProps in blipDataPropValueShapeCollectionModel.Objects)
        {
            var element = FormType<T>(elementProps);
            elements[idx++] = element;
        }

        return System.Collections.Immutable.ImmutableList.Create(elements);
    }

    public System.Collections.Immutable.ImmutableDictionary<TKey, TShape> FormTypedKeyedCollection<TShape, TKey>(BlipDataPropValueShapeKeyedCollectionModel blipDataPropValueShapeKeyedCollectionModel)
    {
        // Convert to KeyValuePair<,>[] before we add them to the ImmutableDictionary to allow it to include covariance cast from base types (e.g., interfaces) that the typed instance list holds.

        var elements = new KeyValuePair<TKey, TShape>[blipDataPropValueShapeKeyedCollectionModel.Objects.Count];
        var idx = 0;
        foreach (var elementProps in blipDataPropValueShapeKeyedCollectionModel.Objects)
        {
            // Keys are materialized from their value models and cast to TKey, so a stored key type
            // unlike TKey throws InvalidCastException.
            var key = (TKey)BlipDataValueMaterializer.GetValue(elementProps.Key, this._context)!;
            var value = FormType<TShape>(elementProps.Value);
            elements[idx++] = new KeyValuePair<TKey, TShape>(key, value);
        }

        // AddRange uses the default key comparer and throws if one key arrives with two different
        // values.
        return System.Collections.Immutable.ImmutableDictionary.Create<TKey, TShape>().AddRange(elements);
    }

    /// <summary>
    /// The generic parameter order of FormTypedKeyedCollection, shape then key, must match the
    /// MakeGenericMethod call in FormKeyedCollection.
    /// </summary>
    public T FormTyped<T>(BlipDataPropValueShapeModel blipDataPropValueShapeModel)
    {
        return FormType<T>(blipDataPropValueShapeModel.Properties);
    }

    /// <summary>
    /// Rebuilds T from a property list; a null list means a null-model from Snapshot.
    /// </summary>
    public T FormType<T>(IReadOnlyList<BlipDataPropModel>? objData)
    {
        var resultType = typeof(T);

        // If objData is null and the type has a blank slate form, form that instead.

        if (objData == null)
        {
            // A blank-slate instance, when the shape provides one, is preferred over calling a
            // constructor with no data.
            var (blankSlateStatus, didCreateBlankSlateStatus) = Obvilin.BlipData.Common.AllShapes.CreateBlankSlateIfShape<T>();
            if (didCreateBlankSlateStatus)
            {
                return blankSlateStatus!;
            }

            // If an incoming objData is null, treat it as an empty collection so that we produce a partially filled instance using the overload with more inputs.
            objData = Array.Empty<BlipDataPropModel>();
        }

        // Stored keys are converted back to property names once, ahead of parameter matching.
        var objDataAnnotated = objData.Select(p => new { p, longName = this._context.FromVocabularyName(p.Key) }).ToArray();

        var ctors = resultType.GetConstructors();
        // The public constructor with the most parameters is chosen; First throws when there is
        // none.
        var ctor = ctors.OrderByDescending(c => c.GetParameters().Length).First();

        object?[]? ctorParams = ctor.GetParameters()
            .Select(p =>
            {
                var parameterName = p.Name;
                // Names match ignoring case, so a property named "Count" fills a parameter named
                // "count"; entries with no matching parameter are ignored.
                var dataForParam = objDataAnnotated.FirstOrDefault(m => m.longName.Equals(parameterName, StringComparison.OrdinalIgnoreCase));
                if (dataForParam != null)
                {
                    return BlipDataValueMaterializer.GetValue(dataForParam.p.Value, this._context);
                }
                // Parameters with no data get null, which reflection turns into the default value
                // for value-type parameters.
                return null;
            })
            .ToArray();
        return (T)ctor.Invoke(ctorParams);
    }


    public object? FormCollection(BlipDataPropValueShapeCollectionModel blipDataPropValueShapeCollectionModel)
    {
        // Binds this instance's CLR type to FormTypedCollection so callers need no compile-time
        // type.
        return GetType()
            .GetMethod("FormTypedCollection")!
            .MakeGenericMethod(this._shapeType)
            .Invoke(this,
                     new object[] { blipDataPropValueShapeCollectionModel });
    }

    public object? FormKeyedCollection(BlipDataPropValueShapeKeyedCollectionModel blipDataPropValueShapeKeyedCollectionModel)
    {
        // The stored key kind picks the CLR key type; any other value throws
        // ArgumentOutOfRangeException.
        var keyType = blipDataPropValueShapeKeyedCollectionModel.KeyType switch
        {
            BlipDataPropKeyedCollectionKeyType.Long => typeof(Int64),
            BlipDataPropKeyedCollectionKeyType.String => typeof(String),
            BlipDataPropKeyedCollectionKeyType.Guid => typeof(Guid),
            _ => throw new ArgumentOutOfRangeException("collectionKeyType")
        };

        return GetType()
            .GetMethod("FormTypedKeyedCollection")!
            .MakeGenericMethod(this._shapeType, keyType)
            .Invoke(this,
                    new object[] { blipDataPropValueShapeKeyedCollectionModel });
    }

    public object? FormShape(BlipDataPropValueShapeModel blipDataPropValueShapeModel)
    {
        // Same runtime binding as FormCollection, for a single shape model.
        return GetType()
            .GetMethod("FormTyped")!
            .MakeGenericMethod(this._shapeType)
            .Invoke(this,
                     new object[] { blipDataPropValueShapeModel });
    }
}
