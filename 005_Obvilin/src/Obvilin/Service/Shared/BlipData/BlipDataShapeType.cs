using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Obvilin.BlipData.Common;

// ReSharper disable once CheckNamespace
namespace Obvilin.Service.Shared.BlipData;

/// <summary>
///     <para>
///         Represents a BlipData shape type. Once initialized, this class provides the means for snapshotting
///         shape instances into <see cref="BlipDataPropValueShapeModel"/> objects, and for forming shape
///         instances, immutable lists of shapes and immutable dictionaries of shapes back from those models.
///     </para>
///     <para>
///         The <see cref="BlipDataShapeType"/> class exposes two additional logical properties:
///         * <see cref="BlipDataShapeType.ShapeName" /> is the shape name assigned to this type.
///         * <see cref="BlipDataShapeType.ShapeType" /> is the shape type.
///     </para>
/// </summary>
public class BlipDataShapeType {

    /// <summary>
    /// Kept so that snapshots and rebuilt lists and dictionaries can name and construct the
    /// concrete shape type.
    /// </summary>
    private readonly Type _shapeType;
    private readonly BlipDataContext _context;
    private readonly string _shapeName;

    /// <summary>
    /// Maps each C# property name to its declared type and a getter; the declared type, not the
    /// runtime value, decides how Snapshot encodes the property.
    /// </summary>
    private IReadOnlyDictionary<string, (Type propType, Func<ShapeBase, object> getValue)> _allParts;

    /// <summary>
    ///     Instantiates the <see cref="BlipDataShapeType"/> class for the given shape type. The shape name and the
    ///     names of all shape properties are read from the shape type, and a value accessor is prepared for each
    ///     property.
    /// </summary>
    /// <param name="shapeType">
    ///     The shape type.
    /// </param>
    /// <param name="context">
    ///    The instance of a <see cref="BlipDataContext"/> that contains this type.
    /// </param>
    public BlipDataShapeType(
        Type shapeType,
        BlipDataContext context) {

        _shapeType = shapeType;
        _context = context;

        // The shape type must expose a static non-public property under this name; if it is
        // absent, GetProperty returns null and the constructor throws a NullReferenceException.
        _shapeName = (string) shapeType
                                .GetProperty(
                                             BlipDataShapeAttribute.ShapeNamePropertyName,
                                             BindingFlags.Static | BindingFlags.NonPublic)
                                .GetValue(null);

        // The property list comes from a static non-public method on the shape type, so only the
        // names it returns are snapshotted, in the order it yields them.
        var allParts = (IEnumerable<string>) shapeType
                                                .GetMethod(
                                                           BlipDataShapeAttribute.GetAllPropertyNamesMethodName,
                                                           BindingFlags.Static | BindingFlags.NonPublic)
                                                .Invoke(
                                                        null,
                                                        null);

        // ToDictionary throws on a duplicate name, so the shape's property name list must be
        // unique.
        _allParts =
            allParts.ToDictionary(p => p,
                                  p => {
                                      // Looks up a public instance property; a name with no such
                                      // property gives null here, and the failure only surfaces
                                      // when the accessor is first used.
                                      var prop = shapeType.GetProperty(p);

                                      return (prop.PropertyType,
                                              new Func<ShapeBase, object>(o
                                                                              => prop
                                                                                .GetValue(o)));
                                  });

    }

    /// <summary>
    ///     Gets the blipDataShapeModel name of this shape type.
    /// </summary>
    public string ShapeName => _shapeName;

    /// <summary>
    ///     Gets the <see cref="System.Type"/> of this shape type.
    /// </summary>
    public Type ShapeType => _shapeType;

    /// <summary>
    ///     <para>
    ///         Returns a serialization-ready BlipData shape object, a <see cref="BlipDataPropValueShapeModel"/>
    ///         instance. This serialization process is recursive, and the types of each property in the sharp
    ///         language shape object are pattern-matched to decide which data type will be used in the message.
    ///     </para>
    ///     <para>
    ///         Immutable list properties are serialized assuming that the items are also BlipData shapes. Immutable
    ///         dictionary properties can only have the following parameter types: &lt;long, T>, &lt;string, T>, or
    ///         &lt;<see cref="System.Guid"/>, T>, where the symbol <c>T</c> is a BlipData shape type. Any other
    ///         immutable dictionary key type will raise a <see cref="System.ArgumentException"/> exception.
    ///     </para>
    /// </summary>
    /// <param name="sh">The sharp language value containing the shape data you want to serialize.</param>
    /// <returns>A  serialization-ready BlipData shape object.</returns>
    /// <exception cref="Exception">
    ///     Signals that a serialization failure has occured. Typically, some property type is not recognized.
    /// </exception>
    public BlipDataPropValueShapeModel Snapshot(ShapeBase? sh) {

        // A null shape still carries its shape name, with null properties; FormType turns null
        // properties back into a blank shape.
        if(sh == null) {
            return new BlipDataPropValueShapeModel(_shapeName,
                                                   null);
        }

        // Enumerated lazily; the type checks and the getters run only when ToArray is called at
        // the end.
        var props = _allParts.Select(kvp => {

                                         var name = kvp.Key;
                                         // The wire key is the vocabulary form of the C# name;
                                         // FormType maps it back with FromVocabularyName before
                                         // matching constructor parameters.
                                         var name_special = VocabularyConversion.ToVocabularyName(_context,
                                                                                                  name);

                                         var (t, get) = kvp.Value;

                                         // Checks go by exact declared type, so a property typed
                                         // as int, double or another unlisted primitive falls
                                         // through to the ArgumentException at the end.
                                         if(t == typeof(string)) {
                                             var v = (string) get(sh);

                                             var value = new BlipDataPropValueStringModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         if(t == typeof(DateTime?)) {
                                             var v = (DateTime?) get(sh);

                                             var value = new BlipDataPropValueDateTimeUTCModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         // A non-nullable DateTime is boxed into DateTime?, so it
                                         // shares the nullable model and is always written with a
                                         // value.
                                         if(t == typeof(DateTime)) {
                                             var v = (DateTime?) get(sh);

                                             var value = new BlipDataPropValueDateTimeUTCModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         if(t == typeof(bool?)) {
                                             var v = (bool?) get(sh);

                                             var value = new BlipDataPropValueBoolModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         // Non-nullable bool shares the nullable bool model; the
                                         // boxed value unboxes to bool? without loss.
                                         if(t == typeof(bool)) {
                                             var v = (bool?) get(sh);

                                             var value = new BlipDataPropValueBoolModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         if(t == typeof(long?)) {
                                             var v = (long?) get(sh);

                                             var value = new BlipDataPropValueLongModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         // Only long maps to the number model; int properties are
                                         // rejected, not widened.
                                         if(t == typeof(long)) {
                                             var v = (long?) get(sh);

                                             var value = new BlipDataPropValueLongModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         if(t == typeof(byte[])) {
                                             var v = (byte[]) get(sh);

                                             var value = new BlipDataPropValueBytesModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         if(t == typeof(Guid?)) {
                                             var v = (Guid?) get(sh);

                                             var value = new BlipDataPropValueGuidModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         if(t == typeof(Guid)) {
                                             var v = (Guid?) get(sh);

                                             var value = new BlipDataPropValueGuidModel(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         // Matches any ShapeBase-derived type, so a nested shape
                                         // is encoded using its runtime type's metadata, which may
                                         // be a subclass of the declared type.
                                         if(typeof(ShapeBase).IsAssignableFrom(t)) {
                                             var v = (ShapeBase) get(sh);

                                             // Nested shapes must be non-null, unlike top-level
                                             // Snapshot, which accepts null.
                                             if(v == null) {
                                                 throw new Exception(
                                                            $"Shape type {_shapeType} for property {kvp.Key} "
                                                            + $"of shape type {kvp.Value.Item1} is null "
                                                            + $"and can't be serialized.");
                                             }

                                             var tt = _context.Lookup(v.GetType());

                                             var value = tt.Snapshot(v);

                                             return new BlipDataPropModel(name_special,
                                                                          value);
                                         }

                                         // List items are snapshotted with the declared element
                                         // type's metadata, not each item's runtime type.
                                         if(t.IsGenericType
                                            && t
                                              .GetGenericTypeDefinition() ==
                                            typeof(ImmutableList<>)) {
                                             var st = t.GetGenericArguments()[0];

                                             var tt = _context.Lookup(st);

                                             var l = new List<BlipDataPropValueShapeModel>();

                                             // Each item is cast to ShapeBase, so a list of
                                             // non-shapes throws InvalidCastException; a null list
                                             // throws on enumeration.
                                             foreach(ShapeBase o in (IEnumerable) get(sh)) {
                                                 var value = tt.Snapshot(o);
                                                 l.Add(value);
                                             }

                                             // Only each item's properties are kept; the element
                                             // shape name is stored once on the collection, and a
                                             // null item is stored as null properties.
                                             var value2 =
                                                 new
                                                     BlipDataPropValueShapeCollectionModel(tt.ShapeName,
                                                                                           l
                                                                                              .Select(e
                                                                                                          => e
                                                                                                            .Properties)
                                                                                              .ToArray());

                                             return new BlipDataPropModel(name_special,
                                                                          value2);
                                         }

                                         // Key type is checked before any entry is read, so an
                                         // unsupported key type fails even for an empty
                                         // dictionary.
                                         if(t.IsGenericType
                                            && t
                                              .GetGenericTypeDefinition() ==
                                            typeof(ImmutableDictionary<,>)) {
                                             var st = t.GetGenericArguments()[1];
                                             var kt = t.GetGenericArguments()[0];

                                             BlipDataPropKeyedCollectionKeyType kt1;

                                             if(kt == typeof(Guid)) {
                                                 kt1 =
                                                     BlipDataPropKeyedCollectionKeyType.Guid;
                                             } else if(kt == typeof(string)) {
                                                 kt1 =
                                                     BlipDataPropKeyedCollectionKeyType.String;
                                             } else if(kt == typeof(long)) {
                                                 kt1 =
                                                     BlipDataPropKeyedCollectionKeyType.Long;
                                             } else {
                                                 throw new
                                                     ArgumentException($"Shape type immutable dictionaries are only allowed to have "
                                                                     + "Guid, string, or long keys. The first parameter "
                                                                     + "type of an ImmutableDictionary can only be Guid, string, "
                                                                     + "or long.");
                                             }

                                             var tt = _context.Lookup(st);

                                             var l =
                                                 new
                                                     Dictionary<BlipDataPropValueModel,
                                                         IReadOnlyList<BlipDataPropModel>>();

                                             foreach(var e in (IEnumerable) get(sh)) {
                                                 var
                                                 (key,
                                                     value) =
                                                 GetKeyedCollectionKeyAndEntry(e,
                                                                               kt,
                                                                               st,
                                                                               tt);

                                                 // Indexer assignment makes a repeated key overwrite
                                                 // rather than throw, which depends on key models
                                                 // comparing by value.
                                                 l[key] = value;
                                             }

                                             var value2 =
                                                 new
                                                     BlipDataPropValueShapeKeyedCollectionModel(tt.ShapeName,
                                                                                                kt1,
                                                                                                l);

                                             return new BlipDataPropModel(name_special,
                                                                          value2);
                                         }

                                         throw new
                                             ArgumentException($"Unrecognized type for shape {_shapeName}, "
                                                             + $"type {t}, "
                                                             + $"for snapshotting.");
                                     })
                                   .Where(t => t != null);

        // The Where above never removes anything, because every branch returns a property or
        // throws.
        return new(_shapeName,
                   props.ToArray());
    }

    /// <summary>
    ///     Extracts the key object and the value immutable list of a keyed-collection entry from a sharp language
    ///     <see cref="KeyValuePair{TKey,TValue}"/> object, performs any necessary transformations on the key and the
    ///     value, and returns the transformed key and value. This is a runtime method that uses reflection.
    /// </summary>
    /// <param name="kvp">
    ///     An entry in a keyed collection containing the sharp language key-value object to be described in the message.
    /// </param>
    /// <param name="keyType">
    ///     The <see cref="System.Type"/> of the object implementing the key.
    /// </param>
    /// <param name="elementType">
    ///     The <see cref="System.Type"/> of the element in the collection.
    /// </param>
    /// <param name="shapeType">
    ///     The element <see cref="BlipDataShapeType"/> containing the nested shape meta-data.
    /// </param>
    /// <returns>
    ///     The key and value properties in the destination message wrapped in an <see cref="BlipDataPropModel"/>
    ///     transport vehicle.
    /// </returns>
    public (BlipDataPropValueModel entryKey, IReadOnlyList<BlipDataPropModel> entryValue)
        GetKeyedCollectionKeyAndEntry(
            object kvp,
            Type keyType,
            Type elementType,
            BlipDataShapeType shapeType) {

        // This constructed KeyValuePair type is never used; the generic method below does the
        // work.
        var t = typeof(KeyValuePair<,>).MakeGenericType(keyType,
                                                        elementType);

        // Reflection bridges from runtime Type objects to the generic typed method, so the boxed
        // entry is unboxed as KeyValuePair<TKey, TElement> without per-type code.
        return ((
            BlipDataPropValueModel entryKey,
            IReadOnlyList<BlipDataPropModel> entryValue)) GetType()
                                                         .GetMethod(nameof(GetTypedKeyedCollectionKeyAndEntry))
                                                         .MakeGenericMethod(keyType,
                                                                            elementType)
                                                         .Invoke(this,
                                                                 new object[] {
                                                                     kvp,
                                                                     shapeType
                                                                 });
    }

    /// <summary>
    ///     Extracts the key object and the value immutable list of a keyed-collection entry from sharp language objects
    ///     that implement the <see cref="KeyValuePair{TKey,TValue}"/> struct, performs any necessary transformations on
    ///     the key and the value, and returns the transformed key and value. This is a runtime method that does not use
    ///     reflection.
    /// </summary>
    /// <param name="kvp">
    ///     An entry in a keyed collection containing the sharp language key-value object to be described in the message.
    /// </param>
    /// <param name="shapeType">
    ///     The element <see cref="BlipDataShapeType"/> containing the nested shape meta-data.
    /// </param>
    /// <typeparam name="TKey">
    ///     The <see cref="System.Type"/> of the object implementing the key.
    /// </typeparam>
    /// <typeparam name="TElement">
    ///     The <see cref="System.Type"/> of the element in the collection.
    /// </typeparam>
    /// <returns>
    ///     The key and value properties in the destination message wrapped in an <see cref="BlipDataPropModel"/>
    ///     transport vehicle.
    /// </returns>
    public (BlipDataPropValueModel entryKey, IReadOnlyList<BlipDataPropModel> entryValue)
        GetTypedKeyedCollectionKeyAndEntry<TKey, TElement>(
            KeyValuePair<TKey, TElement> kvp,
            BlipDataShapeType shapeType) {

        BlipDataPropValueModel key;

        // The double cast through object lets a generic TKey be treated as the concrete key type
        // once the type check has passed.
        if(typeof(TKey) == typeof(Guid) ) {
            key = new BlipDataPropValueGuidModel((Guid?) (object) kvp.Key);
        } else if(typeof(TKey) == typeof(string) ) {
            key = new BlipDataPropValueStringModel((string) (object) kvp.Key);
        } else if(typeof(TKey) == typeof(long) ) {
            key = new BlipDataPropValueLongModel((long?) (object) kvp.Key);
        } else {
            // Only reachable when called directly; Snapshot rejects other key types first.
            throw new ArgumentException("The type of the key in the destination dictionary is neither Guid, int, nor string.");
        }

        // Values are snapshotted with the element type's metadata; only the properties are kept,
        // and the shape name sits on the collection model.
        var value = shapeType.Snapshot((ShapeBase) (object) kvp.Value);

        return (key, value.Properties);
    }

    /// <summary>
    ///     Creates an <see cref="ImmutableList{T}"/> of the given shape type from an array of transport
    ///     vehicles containing the collection elements.
    /// </summary>
    /// <param name="blipDataPropValueShapeCollectionModel"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public ImmutableList<T> FormTypedCollection<T>(BlipDataPropValueShapeCollectionModel blipDataPropValueShapeCollectionModel) {
        // The array is sized from Objects.Count, so the model's count must match what it
        // enumerates.
        var l = new T[blipDataPropValueShapeCollectionModel.Objects.Count];
        var i = 0;

        foreach(var p in blipDataPropValueShapeCollectionModel.Objects) {
            var o = FormType<T>(p);
            l[i++] = o;
        }

        return ImmutableList.Create(l);
    }

    /// <summary>
    ///     Creates an <see cref="ImmutableDictionary{TKey,TValue}"/> of the given shape type from an array of transport
    ///     vehicles containing the key-value pairs in the dictionary.
    /// </summary>
    /// <param name="blipDataPropValueShapeKeyedCollectionModel"></param>
    /// <typeparam name="TShape"></typeparam>
    /// <typeparam name="TKey"></typeparam>
    /// <returns></returns>
    public ImmutableDictionary<TKey, TShape>
        FormTypedKeyedCollection<TShape, TKey>(BlipDataPropValueShapeKeyedCollectionModel blipDataPropValueShapeKeyedCollectionModel) {

        var l = new KeyValuePair<TKey, TShape>[blipDataPropValueShapeKeyedCollectionModel.Objects.Count];
        var i = 0;

        foreach(var (k, v) in blipDataPropValueShapeKeyedCollectionModel.Objects) {
            // The decoded key must unbox to TKey exactly; a long key model yields long, which
            // matches the long dictionary produced by FormKeyedCollection.
            var key = (TKey) BlipDataValueMaterializer.GetValue(k, _context);
            var value = FormType<TShape>(v);

            l[i++] = new(key,
                         value);
        }

        // AddRange throws if two entries share a key, unlike Snapshot, where a later key
        // overwrites.
        return ImmutableDictionary.Create<TKey, TShape>()
                                  .AddRange(l);
    }

    /// <summary>
    ///     Populates a value with a shape.
    /// </summary>
    /// <param name="blipDataPropValueShapeModel"></param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T FormTyped<T>(BlipDataPropValueShapeModel blipDataPropValueShapeModel) {
        return FormType<T>(blipDataPropValueShapeModel.Properties);
    }

    /// <summary>
    ///     <para>
    ///         Creates an instance of the given type from a list of BlipData properties. The constructor with the
    ///         most parameters is used, and each constructor parameter is matched case-insensitively by name against
    ///         the properties. Parameters without a matching property receive <c>null</c>.
    ///     </para>
    ///     <para>
    ///         If the list of properties is <c>null</c> and the type is a shape, a blank shape instance is returned.
    ///     </para>
    /// </summary>
    /// <param name="objData">The BlipData properties of the object.</param>
    /// <returns>The created instance.</returns>
    public T FormType<T>(IReadOnlyList<BlipDataPropModel>? objData) {

        var objType = typeof(T);

        if(objData == null) {
            // Null properties give a blank shape for shape types; other types are built from an
            // empty property list, so every constructor argument is null.
            var (blankSlate, isShape) = AllShapes.CreateBlankSlateIfShape<T>();
            if(isShape) {
                return blankSlate;
            }

            objData = Array.Empty<BlipDataPropModel>();
        }

        var objDataAnnotated = objData.Select(p => new AnnotatedProperty<BlipDataPropModel, string>(p,
                                                                          VocabularyConversion
                                                                             .FromVocabularyName(
                                                                                                 _context,
                                                                                                 p
                                                                                                    .Key)))
                                      .ToArray();

        // Takes the constructor with the most parameters; with two of equal length the choice
        // depends on the order reflection returns them in, and a type with no public constructor
        // throws.
        var ctorInfo = objType
                      .GetConstructors()
                      .OrderByDescending(c => c.GetParameters().Length)
                      .First();

        var l = ctorInfo
               .GetParameters()
               .Select(p => {
                           var parameterName = p.Name;
                           // Matching ignores case, so a parameter named "id" binds to property
                           // "Id"; if two properties differ only in case, the first wins.
                           var v
                               = objDataAnnotated
                                   .FirstOrDefault(
                                                   m => m.longName.Equals(parameterName,
                                                                          StringComparison
                                                                              .OrdinalIgnoreCase));
                           if(v != null) {
                               var o = BlipDataValueMaterializer.GetValue(v.p.Value,
                                                                          _context);
                               return o;
                           }

                           // A missing property passes null; Invoke throws if the parameter is a
                           // non-nullable value type such as long or bool.
                           return null;
                       })
               .ToArray();

        return (T) ctorInfo.Invoke(l);

    }

    /// <summary>
    ///     Creates an <see cref="ImmutableList{T}" /> of this shape type from a
    ///     <see cref="BlipDataPropValueShapeCollectionModel" />.
    /// </summary>
    /// <param name="blipDataPropValueShapeCollectionModel"></param>
    public object FormCollection(BlipDataPropValueShapeCollectionModel blipDataPropValueShapeCollectionModel) {
        // Reflection bridges from the runtime _shapeType to the generic builder, so callers
        // holding only a Type get a typed ImmutableList back as object.
        var method = GetType().GetMethod(nameof(FormTypedCollection)).MakeGenericMethod(_shapeType);
        var result = method.Invoke(this,
                                   new object[] {
                                       blipDataPropValueShapeCollectionModel
                                   });
        return result;
    }

    /// <summary>
    ///     Creates an <see cref="ImmutableDictionary{TKey,TValue}" /> of this shape type from a
    ///     <see cref="BlipDataPropValueShapeKeyedCollectionModel" />. The dictionary key type is <see cref="long" />,
    ///     <see cref="string" />, or <see cref="Guid" />, depending on the key type of the model.
    /// </summary>
    public object FormKeyedCollection(BlipDataPropValueShapeKeyedCollectionModel blipDataPropValueShapeKeyedCollectionModel) {

        // Must stay in step with the key types Snapshot accepts (Guid, string, long), or keyed
        // collections cannot be rebuilt.
        var keyType = blipDataPropValueShapeKeyedCollectionModel.KeyType switch {
            BlipDataPropKeyedCollectionKeyType.Long => typeof(long),
            BlipDataPropKeyedCollectionKeyType.String => typeof(string),
            BlipDataPropKeyedCollectionKeyType.Guid => typeof(Guid),
            _ => throw new ArgumentOutOfRangeException()
        };

        var method = GetType()
                    .GetMethod(nameof(FormTypedKeyedCollection))
                    .MakeGenericMethod(_shapeType,
                                       keyType);

        var result = method.Invoke(this,
                                   new object[] {
                                       blipDataPropValueShapeKeyedCollectionModel
                                   });

        return result;
    }

    /// <summary>
    ///     Creates an instance of this shape type from a <see cref="BlipDataPropValueShapeModel" />.
    /// </summary>
    public object FormShape(BlipDataPropValueShapeModel blipDataPropValueShapeModel) {
        var method = GetType().GetMethod(nameof(FormTyped)).MakeGenericMethod(_shapeType);
        var result = method.Invoke(this,
                                   new object[] {
                                       blipDataPropValueShapeModel
                                   });
        return result;
    }
}
