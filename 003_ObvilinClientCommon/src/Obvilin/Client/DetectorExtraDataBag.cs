namespace Obvilin.Client
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using Obvilin.ClientCommon;
    using Obvilin.ProviderInterface.Annotations;

    /// <summary>
    ///     Contains extra fields of a detector.
    /// </summary>
    [Serializable]
    public class DetectorExtraDataBag : IDetectorExtraDataBag, IDetectorExtraDataBagRead
    {
        private readonly Dictionary<string, DetectorExtraFieldInfo> _fields;
        private readonly HashSet<DetectorExtraFieldInfo> _fieldsHashSet;
        private ReadOnlyCollection<DetectorExtraFieldInfo> _fieldsReadonly;

        private readonly Dictionary<DetectorExtraFieldInfo, string> _strings;
        private readonly Dictionary<DetectorExtraFieldInfo, bool?> _booleans;
        private readonly Dictionary<DetectorExtraFieldInfo, DateTime?> _dateTimes;
        private readonly Dictionary<DetectorExtraFieldInfo, long?> _integers;
        private readonly Dictionary<DetectorExtraFieldInfo, string[]> _multipleStrings;
        private readonly Dictionary<DetectorExtraFieldInfo, long[]> _multipleIntegers;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DetectorExtraDataBag" /> class.
        /// </summary>
        /// <param name="fields">Extra fields of this bag.</param>
        public DetectorExtraDataBag([NotNull] IEnumerable<DetectorExtraFieldInfo> fields)
        {
            if (fields == null)
                throw new ArgumentNullException("fields");

            // ToDictionary throws ArgumentException when two fields share a name, so every name in
            // the bag is unique and the lookup in GetFieldInfo cannot be ambiguous.
            _fields = fields.ToDictionary(a => a.Name);
            // Membership is checked by field object, not by name, so a different field object
            // carrying the same name is rejected by CheckField even though GetFieldInfo would find
            // the original.
            _fieldsHashSet = new HashSet<DetectorExtraFieldInfo>();
            foreach (DetectorExtraFieldInfo fieldInfo in _fields.Values)
            {
                _fieldsHashSet.Add(fieldInfo);

                // A value dictionary is created only for types that at least one field uses; the
                // others stay null, which is harmless because CheckField rejects any field whose
                // type is absent before the dictionary is touched.
                switch (fieldInfo.Type)
                {
                    case DetectorExtraFieldType.Boolean:
                        if (_booleans == null)
                            _booleans = new Dictionary<DetectorExtraFieldInfo, bool?>();
                        break;
                    case DetectorExtraFieldType.String:
                        if (_strings == null)
                            _strings = new Dictionary<DetectorExtraFieldInfo, string>();
                        break;
                    case DetectorExtraFieldType.Integer:
                        if (_integers == null)
                            _integers = new Dictionary<DetectorExtraFieldInfo, long?>();
                        break;
                    case DetectorExtraFieldType.DateTimeUTC:
                        if (_dateTimes == null)
                            _dateTimes = new Dictionary<DetectorExtraFieldInfo, DateTime?>();
                        break;
                    case DetectorExtraFieldType.MultipleInteger:
                        if (_multipleIntegers == null)
                            _multipleIntegers = new Dictionary<DetectorExtraFieldInfo, long[]>();
                        break;
                    case DetectorExtraFieldType.MultipleString:
                        if (_multipleStrings == null)
                            _multipleStrings = new Dictionary<DetectorExtraFieldInfo, string[]>();
                        break;
                    // Any type value outside the six handled here makes construction fail, so
                    // every field the bag holds has a backing dictionary.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        ///     Gets infos of contained extra fields.
        /// </summary>
        /// <value>
        ///     Infos of contained extra fields.
        /// </value>
        public ReadOnlyCollection<DetectorExtraFieldInfo> BaseFields
        {
            get
            {
                // Built once on first read and then shared; if two threads race, one of the
                // created collections may be discarded but both callers get the same stored
                // instance.
                LazyInitializer.EnsureInitialized(
                    ref _fieldsReadonly,
                    () => new ReadOnlyCollection<DetectorExtraFieldInfo>(_fieldsHashSet.ToArray()));
                return _fieldsReadonly;
            }
        }

        /// <summary>
        ///     Gets the <see cref="DetectorExtraFieldInfo" /> object for the field named <paramref name="name" />.
        /// </summary>
        /// <param name="name">Name of field to retrieve <see cref="DetectorExtraFieldInfo" /> object for.</param>
        /// <returns>
        ///     <see cref="DetectorExtraFieldInfo" /> object for the field named <paramref name="name" />;
        ///     <c>null</c> if no such field exists.
        /// </returns>
        public DetectorExtraFieldInfo GetFieldInfo(string name)
        {
            DetectorExtraFieldInfo field;
            // Throws ArgumentNullException for a null name, since dictionary lookups reject null
            // keys.
            if (!_fields.TryGetValue(name, out field))
                return null;
            return field;
        }

        /// <summary>
        /// Shared guard for every typed accessor, checked in this order: null, then membership in
        /// this bag, then type; each failure raises a distinct exception type so callers can tell
        /// them apart.
        /// </summary>
        private void CheckField(DetectorExtraFieldInfo field, DetectorExtraFieldType type)
        {
            if (field == null)
                throw new ArgumentNullException("field");
            if (!_fieldsHashSet.Contains(field))
                throw new ArgumentOutOfRangeException("field");
            // Guards against a field object whose subclass and reported Type disagree, since the
            // accessor overload is picked by the static type of the argument.
            if (field.Type != type)
                throw new ArgumentException(
                    "Invalid accessor type for the field: " + field.Type + " not " + type,
                    "field");
        }
        
        /// <summary>
        ///     Gets the value for the String extra field <paramref name="field" />.
        /// </summary>
        /// <value>
        ///     The value for the String extra field <paramref name="field" />.
        /// </value>
        /// <param name="field">Field to query.</param>
        /// <returns>Value of the property in <paramref name="field" /></returns>
        /// <exception cref="ArgumentNullException"><paramref name="field" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="field" /> is not a part of this bag.</exception>
        /// <exception cref="ArgumentException"><paramref name="field" /> is not of required type.</exception>
        public string this[[NotNull] DetectorExtraStringFieldInfo field]
        {
            get
            {
                CheckField(field, DetectorExtraFieldType.String);
                // A field that was declared but never set reads as null, the same as one
                // explicitly set to null.
                return _strings.GetOrDefault(field);
            }
            set
            {
                CheckField(field, DetectorExtraFieldType.String);
                // Setting null stores a null entry rather than removing the key; reads cannot tell
                // the two apart.
                _strings[field] = value;
            }
        }

        /// <summary>
        ///     Gets the value for the Integer extra field <paramref name="field" />.
        /// </summary>
        /// <value>
        ///     The value for the Integer extra field <paramref name="field" />.
        /// </value>
        /// <param name="field">Field to query.</param>
        /// <returns>Value of the property in <paramref name="field" /></returns>
        /// <exception cref="ArgumentNullException"><paramref name="field" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="field" /> is not a part of this bag.</exception>
        /// <exception cref="ArgumentException"><paramref name="field" /> is not of required type.</exception>
        public long? this[DetectorExtraIntegerFieldInfo field]
        {
            get
            {
                CheckField(field, DetectorExtraFieldType.Integer);
                return _integers.GetOrDefault(field);
            }
            set
            {
                CheckField(field, DetectorExtraFieldType.Integer);
                _integers[field] = value;
            }
        }

        /// <summary>
        ///     Gets the value for the MultipleString extra field <paramref name="field" />.
        /// </summary>
        /// <value>
        ///     The value for the MultipleString extra field <paramref name="field" />.
        /// </value>
        /// <param name="field">Field to query.</param>
        /// <returns>Value of the property in <paramref name="field" /></returns>
        /// <exception cref="ArgumentNullException"><paramref name="field" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="field" /> is not a part of this bag.</exception>
        /// <exception cref="ArgumentException"><paramref name="field" /> is not of required type.</exception>
        public string[] this[[NotNull] DetectorExtraMultipleStringFieldInfo field]
        {
            get
            {
                CheckField(field, DetectorExtraFieldType.MultipleString);
                return _multipleStrings.GetOrDefault(field);
            }
            set
            {
                CheckField(field, DetectorExtraFieldType.MultipleString);
                // The array is stored by reference, so later changes the caller makes to it are
                // visible through the bag.
                _multipleStrings[field] = value;
            }
        }

        /// <summary>
        ///     Gets the value for the MultipleInteger extra field <paramref name="field" />.
        /// </summary>
        /// <value>
        ///     The value for the MultipleInteger extra field <paramref name="field" />.
        /// </value>
        /// <param name="field">Field to query.</param>
        /// <returns>Value of the property in <paramref name="field" /></returns>
        /// <exception cref="ArgumentNullException"><paramref name="field" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="field" /> is not a part of this bag.</exception>
        /// <exception cref="ArgumentException"><paramref name="field" /> is not of required type.</exception>
        public long[] this[[NotNull] DetectorExtraMultipleIntegerFieldInfo field]
        {
            get
            {
                CheckField(field, DetectorExtraFieldType.MultipleInteger);
                return _multipleIntegers.GetOrDefault(field);
            }
            set
            {
                CheckField(field, DetectorExtraFieldType.MultipleInteger);
                // The array is stored by reference, so later changes the caller makes to it are
                // visible through the bag.
                _multipleIntegers[field] = value;
            }
        }

        /// <summary>
        ///     Gets the value for the extra field <paramref name="field" /> except it it's a multiple field, then returns
        ///     <c>null</c>.
        /// </summary>
        /// <param name="field">Field to query.</param>
        /// <returns>Value for the field, or <c>null</c> if the field is multiple.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="field" /> is not a part of this bag.</exception>
        public object GetObjectNotMultiple(DetectorExtraFieldInfo field)
        {
            // A null field throws NullReferenceException here rather than ArgumentNullException,
            // because Type is read before any check runs.
            switch (field.Type)
            {
                case DetectorExtraFieldType.Boolean:
                    // If the object's runtime class does not match its reported Type, the cast
                    // yields null and the indexer then throws ArgumentNullException.
                    var booleanField = field as DetectorExtraBooleanFieldInfo;
                    return this[booleanField];
                case DetectorExtraFieldType.String:
                    var stringField = field as DetectorExtraStringFieldInfo;
                    return this[stringField];
                case DetectorExtraFieldType.Integer:
                    var integerField = field as DetectorExtraIntegerFieldInfo;
                    return this[integerField];
                case DetectorExtraFieldType.DateTimeUTC:
                    var dateTimeUTCField = field as DetectorExtraDateTimeUTCFieldInfo;
                    return this[dateTimeUTCField];
                // Multiple fields give null, which cannot be told apart from an unset
                // single-valued field.
                case DetectorExtraFieldType.MultipleString:
                case DetectorExtraFieldType.MultipleInteger:
                    return null;
                default:
                    // Unknown types are rejected even though the constructor would already have
                    // refused them for fields of this bag.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        ///     Gets the value for the Boolean extra field <paramref name="field" />.
        /// </summary>
        /// <value>
        ///     The value for the Boolean extra field <paramref name="field" />.
        /// </value>
        /// <param name="field">Field to query.</param>
        /// <returns>Value of the property in <paramref name="field" /></returns>
        /// <exception cref="ArgumentNullException"><paramref name="field" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="field" /> is not a part of this bag.</exception>
        /// <exception cref="ArgumentException"><paramref name="field" /> is not of required type.</exception>
        public bool? this[[NotNull] DetectorExtraBooleanFieldInfo field]
        {
            get
            {
                CheckField(field, DetectorExtraFieldType.Boolean);
                return _booleans.GetOrDefault(field);
            }
            set
            {
                CheckField(field, DetectorExtraFieldType.Boolean);
                _booleans[field] = value;
            }
        }

        /// <summary>
        ///     Gets the value for the DateTimeUTC extra field <paramref name="field" />.
        /// </summary>
        /// <value>
        ///     The value for the DateTimeUTC extra field <paramref name="field" />.
        /// </value>
        /// <param name="field">Field to query.</param>
        /// <returns>Value of the property in <paramref name="field" /></returns>
        /// <exception cref="ArgumentNullException"><paramref name="field" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="field" /> is not a part of this bag.</exception>
        /// <exception cref="ArgumentException"><paramref name="field" /> is not of required type.</exception>
        public DateTime? this[[NotNull] DetectorExtraDateTimeUTCFieldInfo field]
        {
            get
            {
                CheckField(field, DetectorExtraFieldType.DateTimeUTC);
                return _dateTimes.GetOrDefault(field);
            }
            set
            {
                CheckField(field, DetectorExtraFieldType.DateTimeUTC);
                // The stored value is not converted or checked for DateTimeKind, so a local or
                // unspecified time is kept as given.
                _dateTimes[field] = value;
            }
        }
    }
}
