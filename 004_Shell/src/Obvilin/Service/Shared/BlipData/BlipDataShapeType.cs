/*
 * Converts between strongly typed shape objects and the property-model tree of blip data, in both
 * directions, by reflection. Snapshot walks each part the shape type declares. It maps primitives
 * to value models and recurses through the shared context for nested shapes, lists and
 * dictionaries, writing each part under its vocabulary name. The Form methods go the other way:
 * BlipDataValueMaterializer rebuilds each value, and for shape models it calls back into
 * FormShape, FormCollection or FormKeyedCollection on the instance the context finds for the
 * recorded shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obvilin.Service.Shared.BlipData;

public class BlipDataShapeType
{
    private readonly Type _shapeType;
    private readonly BlipDataContext _context;
    private readonly string _shapeName;

    /// <summary>
    /// Calls a static non-public method on shapeType to discover the part
    /// names.
    /// Constructs a map of getter functions for shape parts by calling
    /// GetValue(name) on shapeType's properties.
    /// These two facts mean that shapeType must be publicly accessible.
    /// </summary>
    public BlipDataShapeType(Type shapeType, BlipDataContext context)
    {
        _shapeType = shapeType;
        _context = context;
        // nameof(_shapeName) evaluates to the literal "_shapeName" and nameof(partNames) to
        // "partNames". So shapeType must declare a static non-public property and a static
        // non-public method with exactly those names, or GetProperty or GetMethod returns null and
        // the chained call throws.
        _shapeName = (string)shapeType
            .GetProperty(
                nameof(_shapeName),
                BindingFlags.NonPublic | BindingFlags.Static)
            .GetValue(null);

        IEnumerable<string> partNames = (IEnumerable<string>)shapeType
            .GetMethod(
                nameof(partNames),
                BindingFlags.NonPublic | BindingFlags.Static)
            .Invoke(null, null);

        // Holds one entry per part name, with the declared property type and a getter. A repeated
        // part name makes ToDictionary throw, and a name with no public property fails here when
        // PropertyType is read, so a mismatch surfaces at construction rather than during
        // Snapshot.
        _allParts = partNames
            .ToDictionary(
                p => p,
                p =>
                {
                    var prop = shapeType.GetProperty(p);
                    return (
                        prop.PropertyType,
                        (Func<BlipDataShapeInstance, object>)(o => prop.GetValue(o))
                    );
                });
    }

    /// <summary>
    /// The Type in each tuple is the declared property type that Snapshot dispatches on, not the
    /// runtime type of the value.
    /// </summary>
    private readonly IReadOnlyDictionary<
        string, (Type, Func<BlipDataShapeInstance, object>)> _allParts;

    public string ShapeName => _shapeName;
    public Type ShapeType => _shapeType;

    /// <summary>
    /// Converts a strongly-typed shape object to a property value shape.
    /// </summary>
    public BlipDataPropValueShapeModel Snapshot(BlipDataShapeInstance sh)
    {
        // A null instance yields a shape model with null properties, which FormType later answers
        // with a blank-slate or all-null construction.
        if (sh == null)
            return new BlipDataPropValueShapeModel(_shapeName, null);

        // Each part becomes one property model in the dictionary's enumeration order; the type
        // checks below run in sequence and the first match wins.
        var props = _allParts
                    .Select(kvp =>
                    {
                        var longPartName = kvp.Key;
                        // Only the short vocabulary name is written; FormType maps it back with
                        // FromVocabularyName and matches it against constructor parameter names.
                        var shortPartName =
                            VocabularyConversion.ToVocabularyName(
                                _context, longPartName);

                        var (partType, getter) = kvp.Value;

                        // Nullable and non-nullable forms of a primitive give the same model type.
                        // For example, a long? part holding null gives a long model built from
                        // null, while a long part holding 5 gives one built from 5.
                        if (partType == typeof(string))
                        {
                            var typedValue = (string)getter(sh);
                            var value = new BlipDataPropValueStringModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(Nullable<DateTime>))
                        {
                            var typedValue = (Nullable<DateTime>)getter(sh);
                            var value = new BlipDataPropValueDateTimeUTCModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(DateTime))
                        {
                            var typedValue = (DateTime)getter(sh);
                            var value = new BlipDataPropValueDateTimeUTCModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(Nullable<bool>))
                        {
                            var typedValue = (Nullable<bool>)getter(sh);
                            var value = new BlipDataPropValueBoolModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(bool))
                        {
                            var typedValue = (bool)getter(sh);
                            var value = new BlipDataPropValueBoolModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(Nullable<long>))
                        {
                            var typedValue = (Nullable<long>)getter(sh);
                            var value = new BlipDataPropValueLongModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(long))
                        {
                            var typedValue = (long)getter(sh);
                            var value = new BlipDataPropValueLongModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(byte[]))
                        {
                            var typedValue = (byte[])getter(sh);
                            var value = new BlipDataPropValueBytesModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(Nullable<Guid>))
                        {
                            var typedValue = (Nullable<Guid>)getter(sh);
                            var value = new BlipDataPropValueGuidModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        if (partType == typeof(Guid))
                        {
                            var typedValue = (Guid)getter(sh);
                            var value = new BlipDataPropValueGuidModel(typedValue);
                            return new BlipDataPropModel(shortPartName, value);
                        }
                        // Checked after the exact primitive types, so any part whose declared type
                        // derives from BlipDataShapeInstance is written as a nested shape.
                        if (typeof(BlipDataShapeInstance).IsAssignableFrom(partType))
                        {
                            var typedValue = (BlipDataShapeInstance)getter(sh);
                            if (typedValue == null)
                            {
                                throw new Exception(
                                    $"When recursing through {_shapeName} ({_shapeType}), " +
                                    $"we found null for {kvp.Key} " +
                                    $"({kvp.Value.Item1}), which is of the IAspectPart type.  " +
                                    $"If a property is of the IAspectPart type, it must not " +
                                    $"be null.");
                            }

                            // Looks up by the value's runtime type, not the declared part type, so
                            // a derived shape in a base-typed part is written with the derived
                            // shape's name and parts.
                            var aspectProps =
                                _context
                                .Lookup(typedValue.GetType())
                                .Snapshot(typedValue);

                            return new BlipDataPropModel(shortPartName, aspectProps);
                        }
                        if (
                            partType.IsGenericType &&
                            partType.GetGenericTypeDefinition() ==
                            typeof(System.Collections.Immutable.ImmutableList<>))
                        {
                            // The element shape comes from the declared generic argument, so every
                            // element uses one reader; a null element becomes a shape model with
                            // null properties.
                            var itemShapeType =
                                partType.GetGenericArguments()[0];

                            var reader = _context.Lookup(itemShapeType);

                            var snaps = new List<BlipDataPropValueShapeModel>();
                            foreach (BlipDataShapeInstance elem in (System.Collections.IEnumerable)getter(sh))
                            {
                                var snap = reader.Snapshot(elem);
                                snaps.Add(snap);
                            }
                            // Only each element's property list is kept; the shared shape name is
                            // stored once on the collection model.
                            return new BlipDataPropModel(
                                shortPartName,
                                new BlipDataPropValueShapeCollectionModel(
                                    reader.ShapeName,
                                    snaps.Select(e => e.Properties).ToArray()));
                        }
                        if (
                            partType.IsGenericType &&
                            partType.GetGenericTypeDefinition() ==
                            typeof(System.Collections.Immutable.ImmutableDictionary<,>))
                        {
                            // For ImmutableDictionary<TKey, TValue>, argument 0 is the key type
                            // and argument 1 the shape. So ImmutableDictionary<Guid, X> gets key
                            // code Guid and the reader for X, and any key type other than Guid,
                            // string or long throws.
                            var itemShapeType =
                                partType.GetGenericArguments()[1];

                            var keyType =
                                partType.GetGenericArguments()[0];

                            var keyTypeCode =
                                (keyType == typeof(Guid))
                                ? BlipDataPropKeyedCollectionKeyType.Guid
                                : (keyType == typeof(string))
                                    ? BlipDataPropKeyedCollectionKeyType.String
                                    : (keyType == typeof(long))
                                        ? BlipDataPropKeyedCollectionKeyType.Long
                                        : throw new ArgumentException();

                            var reader = _context.Lookup(itemShapeType);

                            var dict = new Dictionary<
                                BlipDataPropValueModel,
                                IReadOnlyList<BlipDataPropModel>>();

                            // Enumerating through the non-generic IEnumerable yields boxed
                            // KeyValuePair values, which GetKeyedCollectionKeyAndEntry hands to a
                            // generic method by reflection.
                            foreach (var collKvp in (System.Collections.IEnumerable)getter(sh))
                            {
                                var (key, keyedObjProps) =
                                    GetKeyedCollectionKeyAndEntry(
                                        collKvp,
                                        keyType,
                                        itemShapeType,
                                        reader);

                                // Indexer assignment, so a key equal to an earlier one replaces
                                // that entry instead of throwing.
                                dict[key] = keyedObjProps;
                            }
                            return new BlipDataPropModel(
                                shortPartName,
                                new BlipDataPropValueShapeKeyedCollectionModel(
                                    reader.ShapeName,
                                    keyTypeCode,
                                    dict));
                        }

                        // Reached for any declared type not matched above, including enums and
                        // other numeric types such as int.
                        throw new ArgumentException(
                            $"The shape type {partType} is probably an enum, if so, they must be of type long to be recorded properly.");
                    })
                    .OfType<BlipDataPropModel>()
                    .Where(t => t != null)
                    .ToArray();

        return new BlipDataPropValueShapeModel(_shapeName, props);
    }

    public (BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>)
        GetKeyedCollectionKeyAndEntry(
            object kvp,
            Type keyType,
            Type elementType,
            BlipDataShapeType shapeType)
    {
        var typeOfKvpType = typeof(KeyValuePair<,>)
            .MakeGenericType(keyType, elementType);

        // Calls the generic overload closed over the key and element types, so the reflection call
        // converts the boxed pair to the matching KeyValuePair parameter; shapeType is the element
        // reader.
        return (
            (BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>)
            (GetType()
            .GetMethod(
                nameof(GetTypedKeyedCollectionKeyAndEntry))
            .MakeGenericMethod(keyType, elementType)
            .Invoke(
                this,
                new object[] { kvp, shapeType}))
        );
    }

    public (BlipDataPropValueModel, IReadOnlyList<BlipDataPropModel>)
        GetTypedKeyedCollectionKeyAndEntry<
            TKey, TElement>(
        KeyValuePair<TKey, TElement> kvp, BlipDataShapeType shapeType)
    {
        BlipDataPropValueModel key;
        // The casts through object turn the generic key into its concrete type once the typeof
        // check has fixed TKey; the three key types match the ones Snapshot accepts.
        if (typeof(TKey) == typeof(Guid))
            key = new BlipDataPropValueGuidModel((Guid)(object)kvp.Key);
        else
            if (typeof(TKey) == typeof(string))
            key = new BlipDataPropValueStringModel((string)(object)kvp.Key);
        else
            if (typeof(TKey) == typeof(long))
            key = new BlipDataPropValueLongModel((long)(object)kvp.Key);
        else
        {
            throw new ArgumentException(
                $"Expected a Guid, String, or Long key.");
        }

        // The value is written by the given element reader, so its properties follow the element
        // shape's parts, not this instance's.
        var snap = shapeType.Snapshot((BlipDataShapeInstance)(object)kvp.Value);

        return (key, snap.Properties);
    }

    public System.Collections.Immutable.ImmutableList<T> FormTypedCollection<T>
        (BlipDataPropValueShapeCollectionModel blipDataPropValueShapeCollectionModel)
    {
        // Fills an array in the model's order, so the list keeps the recorded element order. A
        // null property list, as Snapshot writes for a null element, goes through FormType's
        // blank-shape path instead of producing null.
        var arr = new T[blipDataPropValueShapeCollectionModel.Objects.Count];

        int i = 0;
        foreach (var objData in blipDataPropValueShapeCollectionModel.Objects)
        {
            var blankShape = FormType<T>(objData);
            arr[i++] = blankShape;
        }

        var list = System.Collections.Immutable.ImmutableList.Create(arr);

        return list;
    }

    public System.Collections.Immutable.ImmutableDictionary<TKey, TShape> FormTypedKeyedCollection
        <TShape, TKey>
        (BlipDataPropValueShapeKeyedCollectionModel blipDataPropValueShapeKeyedCollectionModel)
    {
        var arr = new KeyValuePair<TKey, TShape>[blipDataPropValueShapeKeyedCollectionModel.Objects.Count];

        int i = 0;
        foreach (var kvp in blipDataPropValueShapeKeyedCollectionModel.Objects)
        {
            // Keys are materialized and cast to TKey, so the recorded key type must match TKey; a
            // repeated key with a different value makes AddRange throw.
            var key = (TKey)BlipDataValueMaterializer.GetValue(kvp.Key, _context);
            var blankShape = FormType<TShape>(kvp.Value);
            arr[i++] = new KeyValuePair<TKey, TShape>(key, blankShape);
        }

        return
            System.Collections.Immutable.ImmutableDictionary
            .Create<TKey, TShape>()
            .AddRange(arr);
    }

    public T FormTyped<T>(BlipDataPropValueShapeModel blipDataPropValueShapeModel)
    {
        return FormType<T>(blipDataPropValueShapeModel.Properties);
    }

    public T FormType<T>(
        IReadOnlyList<BlipDataPropModel> objData)
    {
        var type = typeof(T);

        // Only a null list, as Snapshot writes for a null instance, reaches the blank-slate path;
        // an empty list skips it.
        if (objData == null)
        {
            // Check to see if there's a zero-data constructor.

            var unvBlankOpt = Obvilin.BlipData.Common.AllShapes
                .CreateBlankSlateIfShape<T>();
            if (unvBlankOpt.hasValue)
                return unvBlankOpt.value;

            // We can't find a zero-data constructor, so we just give in an
            // stuff an empty materialized shape.

            objData = Array.Empty<BlipDataPropModel>();
        }

        var objDataAnnotated = objData
            .Select(
                p => new
                {
                    p,
                    longName = VocabularyConversion.FromVocabularyName(
                        _context, p.Key)
                })
            .ToArray();

        // Uses the public constructor with the most parameters. Ties go to whichever
        // GetConstructors lists first, and a type with no public constructor makes First throw.
        var constructor = type.GetConstructors()
            .OrderByDescending(c => c.GetParameters().Length)
            .First();

        var parameterValues = constructor
            .GetParameters()
            .Select(p =>
            {
                var parameterName = p.Name;

                // Names are compared ignoring case, so a part named OwnerId feeds a parameter
                // ownerId; if two properties map to the same long name, the first wins.
                var match = objDataAnnotated
                    .FirstOrDefault(m => m.longName.Equals(
                        parameterName, StringComparison.OrdinalIgnoreCase));

                if (match != null)
                {
                    return BlipDataValueMaterializer.GetValue(
                        match.p.Value, _context);
                }

                // A parameter with no matching recorded property gets null in the argument array.
                return null;
            })
            .ToArray();

        return (T)constructor.Invoke(parameterValues);
    }

    public object FormCollection(BlipDataPropValueShapeCollectionModel blipDataPropValueShapeCollectionModel)
    {
        // Closes FormTypedCollection over _shapeType, so this must be called on the element
        // shape's instance, which is what BlipDataValueMaterializer looks up from the recorded
        // shape.
        var generic = GetType()
            .GetMethod(nameof(FormTypedCollection))
            .MakeGenericMethod(_shapeType);

        return generic.Invoke(this, new[] { blipDataPropValueShapeCollectionModel });
    }

    public object FormKeyedCollection(BlipDataPropValueShapeKeyedCollectionModel blipDataPropValueShapeKeyedCollectionModel)
    {
        // The key code written by Snapshot selects the key type; the dictionary's value type is
        // again this instance's _shapeType.
        var keyType =
            blipDataPropValueShapeKeyedCollectionModel.KeyType switch
            {
                BlipDataPropKeyedCollectionKeyType.Guid => typeof(Guid),
                BlipDataPropKeyedCollectionKeyType.String => typeof(string),
                BlipDataPropKeyedCollectionKeyType.Long => typeof(long),
                _ => throw new ArgumentOutOfRangeException(),
            };

        var generic = GetType()
            .GetMethod(
                nameof(FormTypedKeyedCollection))
            .MakeGenericMethod(_shapeType, keyType);

        return generic.Invoke(this, new[] { blipDataPropValueShapeKeyedCollectionModel });
    }

    public object FormShape(BlipDataPropValueShapeModel blipDataPropValueShapeModel)
    {
        var generic = GetType()
            .GetMethod(nameof(FormTyped))
            .MakeGenericMethod(_shapeType);

        return generic.Invoke(this, new[] { blipDataPropValueShapeModel });
    }
}
