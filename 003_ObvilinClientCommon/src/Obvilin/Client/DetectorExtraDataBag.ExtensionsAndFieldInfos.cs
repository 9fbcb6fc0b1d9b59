/*
 * Moves the values of a detector extra-data bag between forms and describes the typed fields those
 * values live in. DetectorExtraDataBagExtensions copies values bag-to-bag, writes a bag to XML and
 * reads it back, and does the same with an RDataBag of typed entries. In each direction the
 * field's type chooses which typed field-info class and indexer is used.
 * DetectorExtraDataBagReadExtensions flattens a bag into a name-sorted text for hashing.
 * DetectorExtraFieldInfo is the abstract field descriptor; its static factories check the field
 * name against one pattern before building the concrete field-info subclasses, whose constructors
 * are internal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.Client
{

    /// <summary>
    /// Conversion helpers on bags. The Populate methods write only into fields the target bag
    /// already knows. The To methods walk every base field of the source, so their output lists
    /// fields in BaseFields order.
    /// </summary>
    public static class DetectorExtraDataBagExtensions
    {
        /// <summary>
        /// Copies each value from values into receiver, in values.BaseFields order. A field is
        /// copied only when its info object casts to the class matching its Type and
        /// receiver.BaseFields contains that same info. A null value is copied too, so it clears
        /// whatever receiver held for that field. Each continue below skips to the next field, not
        /// out of the switch.
        /// </summary>
        public static void PopulateFromOther(this IDetectorExtraDataBag receiver, IDetectorExtraDataBagRead values)
        {
            foreach (DetectorExtraFieldInfo fieldInfo in values.BaseFields)
            {
                // A field whose Type is none of the six cases throws. Fields copied before it in
                // the loop stay copied.
                switch (fieldInfo.Type)
                {
                    case DetectorExtraFieldType.Boolean:
                        {
                            DetectorExtraBooleanFieldInfo fieldInfo2 = fieldInfo as DetectorExtraBooleanFieldInfo;
                            if (fieldInfo2 == null)
                            {
                                continue;
                            }
                            // Membership is checked with Contains on the receiver's field list, so
                            // a field known only to values is skipped rather than written.
                            if (!receiver.BaseFields.Contains(fieldInfo2))
                            {
                                continue;
                            }
                            bool? value = values[fieldInfo2];
                            receiver[fieldInfo2] = value;
                            break;
                        }
                    case DetectorExtraFieldType.String:
                        {
                            DetectorExtraStringFieldInfo fieldInfo2 = fieldInfo as DetectorExtraStringFieldInfo;
                            if (fieldInfo2 == null)
                            {
                                continue;
                            }
                            if (!receiver.BaseFields.Contains(fieldInfo2))
                            {
                                continue;
                            }
                            string value = values[fieldInfo2];
                            receiver[fieldInfo2] = value;
                            break;
                        }
                    case DetectorExtraFieldType.Integer:
                        {
                            DetectorExtraIntegerFieldInfo fieldInfo2 = fieldInfo as DetectorExtraIntegerFieldInfo;
                            if (fieldInfo2 == null)
                            {
                                continue;
                            }
                            if (!receiver.BaseFields.Contains(fieldInfo2))
                            {
                                continue;
                            }
                            long? value = values[fieldInfo2];
                            receiver[fieldInfo2] = value;
                            break;
                        }
                    case DetectorExtraFieldType.DateTimeUTC:
                        {
                            DetectorExtraDateTimeUTCFieldInfo fieldInfo2 = fieldInfo as DetectorExtraDateTimeUTCFieldInfo;
                            if (fieldInfo2 == null)
                            {
                                continue;
                            }
                            if (!receiver.BaseFields.Contains(fieldInfo2))
                            {
                                continue;
                            }
                            DateTime? value = values[fieldInfo2];
                            receiver[fieldInfo2] = value;
                            break;
                        }
                    case DetectorExtraFieldType.MultipleString:
                        {
                            DetectorExtraMultipleStringFieldInfo fieldInfo2 = fieldInfo as DetectorExtraMultipleStringFieldInfo;
                            if (fieldInfo2 == null)
                            {
                                continue;
                            }
                            if (!receiver.BaseFields.Contains(fieldInfo2))
                            {
                                continue;
                            }
                            string[] value = values[fieldInfo2];
                            receiver[fieldInfo2] = value;
                            break;
                        }
                    case DetectorExtraFieldType.MultipleInteger:
                        {
                            DetectorExtraMultipleIntegerFieldInfo fieldInfo2 = fieldInfo as DetectorExtraMultipleIntegerFieldInfo;
                            if (fieldInfo2 == null)
                            {
                                continue;
                            }
                            if (!receiver.BaseFields.Contains(fieldInfo2))
                            {
                                continue;
                            }
                            long[] value = values[fieldInfo2];
                            receiver[fieldInfo2] = value;
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Reads the XML written by ToXElement back into dataBag. The root must be named
        /// elementName. Each child element names its field with a Name attribute and its type with
        /// its own element name. Children without a Name, with a name dataBag does not resolve, or
        /// with an element name that is not one of the six cases are ignored.
        /// </summary>
        public static void PopulateFromXElement(this IDetectorExtraDataBag dataBag, string elementName, string fullXML)
        {
            //WARNING, if the string to deserialize is corrupt, a System.Xml.XmlException: Unexpected end of file or a similar exception will be thrown
            XElement fullRoot = XElement.Parse(fullXML);
            // The root's name is compared against elementName as a whole name with no namespace,
            // so a root in any namespace is rejected with ArgumentOutOfRangeException before any
            // field is touched.
            if (fullRoot.Name != elementName) { throw new ArgumentOutOfRangeException("fullXML"); }
            IEnumerable<XElement> fieldNodes = fullRoot.Elements();
            foreach (XElement fieldElement in fieldNodes)
            {
                XAttribute nameAttribute = fieldElement.Attribute("Name");
                if (nameAttribute != null)
                {
                    string fieldName = nameAttribute.Value;
                    // Fields are looked up by name on the target bag. Only fields it already
                    // defines can be filled, and unknown names in the XML are dropped.
                    DetectorExtraFieldInfo fieldInfo = dataBag.GetFieldInfo(fieldName);
                    if (fieldInfo != null)
                    {
                        XAttribute valueAttribute = fieldElement.Attribute("Value");
                        // A missing Value attribute gives null here, which the cases below turn
                        // into a stored null. ToXElement omits the attribute for null values, so
                        // nulls round-trip.
                        string fieldValue = valueAttribute == null ? null : valueAttribute.Value;
                        // The element name, not the field info, picks the parser. If the two
                        // disagree, for example an Integer element naming a Boolean field, the
                        // as-cast below fails and the element is skipped.
                        switch (fieldElement.Name.LocalName)
                        {
                            case "Boolean":
                                {
                                    bool? value = null;
                                    bool parsedValue;
                                    // bool.TryParse ignores case, so the lowercase true/false that
                                    // XAttribute writes is accepted. Any other text leaves value
                                    // null, and that null is still written, clearing the field.
                                    if (bool.TryParse(fieldValue, out parsedValue))
                                    {
                                        value = parsedValue;
                                    }
                                    DetectorExtraBooleanFieldInfo finfo = fieldInfo as DetectorExtraBooleanFieldInfo;
                                    if (finfo == null)
                                    {
                                        continue;
                                    }
                                    dataBag[finfo] = value;
                                    break;
                                }
                            case "String":
                                {
                                    DetectorExtraStringFieldInfo finfo = fieldInfo as DetectorExtraStringFieldInfo;
                                    if (finfo == null)
                                    {
                                        continue;
                                    }
                                    dataBag[finfo] = fieldValue;
                                    break;
                                }
                            case "Integer":
                                {
                                    long? value = null;
                                    long parsedValue;
                                    // Text that is not a whole number in long range, such as
                                    // "12.5" or a value past long.MaxValue, fails TryParse and
                                    // stores null rather than leaving the old value.
                                    if (long.TryParse(fieldValue, out parsedValue))
                                    {
                                        value = parsedValue;
                                    }
                                    DetectorExtraIntegerFieldInfo finfo = fieldInfo as DetectorExtraIntegerFieldInfo;
                                    if (finfo == null)
                                    {
                                        continue;
                                    }
                                    dataBag[finfo] = value;
                                    break;
                                }
                            case "DateTimeUTC":
                                {
                                    DateTime? value = null;
                                    DateTime parsedValue;
                                    // Accepts only the round-trip "o" pattern that ToXElement
                                    // writes. A timestamp carrying an offset is shifted to UTC,
                                    // and one with no offset is read as already UTC. Either way
                                    // the stored value's Kind is Utc. Any other layout stores
                                    // null.
                                    if (DateTime.TryParseExact(fieldValue, "o", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out parsedValue))
                                    {
                                        value = parsedValue;
                                    }
                                    DetectorExtraDateTimeUTCFieldInfo finfo = fieldInfo as DetectorExtraDateTimeUTCFieldInfo;
                                    if (finfo == null)
                                    {
                                        continue;
                                    }
                                    dataBag[finfo] = value;
                                    break;
                                }
                            case "MultipleString":
                                {
                                    // Each String child contributes its text. An element with no
                                    // String children yields an empty array, never null, so a
                                    // field written from a null array reads back as an empty
                                    // array. A null entry inside an array was written as an empty
                                    // String element, so it reads back as "".
                                    string[] values = fieldElement.Elements("String").Select(a => a.Value).Where(a => a != null).ToArray();
                                    DetectorExtraMultipleStringFieldInfo finfo = fieldInfo as DetectorExtraMultipleStringFieldInfo;
                                    if (finfo == null)
                                    {
                                        continue;
                                    }
                                    dataBag[finfo] = values;
                                    break;
                                }
                            case "MultipleInteger":
                                {
                                    // Entries that do not parse are dropped, not stored as zero.
                                    // Children "1", "x" and "3" give the array {1, 3}.
                                    string[] parsedValues = fieldElement.Elements("Integer").Select(a => a.Value).Where(a => a != null).ToArray();
                                    List<long> values = new List<long>();
                                    foreach (string parsedValue in parsedValues)
                                    {
                                        long intValue;
                                        if (long.TryParse(parsedValue, out intValue))
                                        {
                                            values.Add(intValue);
                                        }
                                    }
                                    DetectorExtraMultipleIntegerFieldInfo finfo = fieldInfo as DetectorExtraMultipleIntegerFieldInfo;
                                    // On a failed cast this falls through to break, which skips
                                    // the field just like the continue used in the other cases.
                                    if (finfo != null)
                                    {
                                        dataBag[finfo] = values.ToArray();
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an XElement named elementName with one child per base field. The child element is
        /// named after the field type, carries a Name attribute, and carries the value as a Value
        /// attribute or, for the two multiple types, as child elements. This is the layout
        /// PopulateFromXElement parses.
        /// </summary>
        public static XElement ToXElement(this IDetectorExtraDataBagRead dataBagRead, string elementName)
        {
            XElement root = new XElement(elementName);

            foreach (DetectorExtraFieldInfo fieldInfo in dataBagRead.BaseFields)
            {
                // A new XAttribute is built for each field so every child element gets its own
                // attribute instance.
                XAttribute nameAttribute = new XAttribute("Name", fieldInfo.Name);
                switch (fieldInfo.Type)
                {
                    case DetectorExtraFieldType.Boolean:
                        {
                            // These direct casts throw InvalidCastException if a field's info
                            // object is not the class its Type implies. The Populate methods skip
                            // such a field instead.
                            bool? value = dataBagRead[(DetectorExtraBooleanFieldInfo)fieldInfo];
                            // A null value passes null as content, which XElement ignores, so the
                            // element carries only Name and no Value attribute.
                            root.Add(new XElement("Boolean", nameAttribute, value == null ? null : new XAttribute("Value", value)));
                            break;
                        }
                    case DetectorExtraFieldType.String:
                        {
                            string value = dataBagRead[(DetectorExtraStringFieldInfo)fieldInfo];
                            root.Add(new XElement("String", nameAttribute, value == null ? null : new XAttribute("Value", value)));
                            break;
                        }
                    case DetectorExtraFieldType.Integer:
                        {
                            long? value = dataBagRead[(DetectorExtraIntegerFieldInfo)fieldInfo];
                            root.Add(new XElement("Integer", nameAttribute, value == null ? null : new XAttribute("Value", value)));
                            break;
                        }
                    case DetectorExtraFieldType.DateTimeUTC:
                        {
                            DateTime? value = dataBagRead[(DetectorExtraDateTimeUTCFieldInfo)fieldInfo];
                            // Written with the "o" round-trip pattern, which PopulateFromXElement
                            // requires exactly.
                            root.Add(new XElement("DateTimeUTC", nameAttribute, value == null ? null : new XAttribute("Value", ((DateTime)value).ToString("o"))));
                            break;
                        }
                    case DetectorExtraFieldType.MultipleString:
                        {
                            string[] values = dataBagRead[(DetectorExtraMultipleStringFieldInfo)fieldInfo];
                            // A null array produces a MultipleString element with no children.
                            // Each string becomes a String child, and a null string becomes an
                            // empty String element. The array is cast to object[] so XElement
                            // receives each child as separate content.
                            root.Add(new XElement("MultipleString", nameAttribute, values == null ? null : values.Select(a => new XElement("String", a)).Cast<object>().ToArray()));
                            break;
                        }
                    case DetectorExtraFieldType.MultipleInteger:
                        {
                            long[] values = dataBagRead[(DetectorExtraMultipleIntegerFieldInfo)fieldInfo];
                            // Each long becomes an Integer child whose text PopulateFromXElement
                            // parses back with long.TryParse.
                            root.Add(new XElement("MultipleInteger", nameAttribute, values == null ? null : values.Select(a => new XElement("Integer", a)).Cast<object>().ToArray()));
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return root;
        }

        /// <summary>
        /// Fills dataBag from the entries of an RDataBag. Each entry is matched to a field by name,
        /// and its Type selects which entry subclass and field-info class both must cast to. An
        /// unknown name, a failed cast on either side, or an entry Type outside the six cases skips
        /// the entry silently. Unlike the other methods here, there is no throwing default.
        /// </summary>
        public static void PopulateFromRDataBag(this IDetectorExtraDataBag dataBag, RDataBag bag)
        {
            foreach (RDataBagEntry entry in bag.Entries)
            {
                string name = entry.Name;
                DetectorExtraFieldInfo fieldInfo = dataBag.GetFieldInfo(name);
                if (fieldInfo == null) { continue; }
                switch (entry.Type)
                {
                    case DetectorExtraFieldType.Boolean:
                        {
                            RDataBagEntryBoolean entryT = entry as RDataBagEntryBoolean;
                            if (entryT == null) { continue; }
                            DetectorExtraBooleanFieldInfo finfo = fieldInfo as DetectorExtraBooleanFieldInfo;
                            if (finfo == null) { continue; }
                            // The entry's value is written as is, including null, so a null entry
                            // clears the field.
                            dataBag[finfo] = entryT.Value;
                            break;
                        }
                    case DetectorExtraFieldType.String:
                        {
                            RDataBagEntryString entryT = entry as RDataBagEntryString;
                            if (entryT == null) { continue; }
                            DetectorExtraStringFieldInfo finfo = fieldInfo as DetectorExtraStringFieldInfo;
                            if (finfo == null) { continue; }
                            dataBag[finfo] = entryT.Value;
                            break;
                        }
                    case DetectorExtraFieldType.Integer:
                        {
                            RDataBagEntryInteger entryT = entry as RDataBagEntryInteger;
                            if (entryT == null) { continue; }
                            DetectorExtraIntegerFieldInfo finfo = fieldInfo as DetectorExtraIntegerFieldInfo;
                            if (finfo == null) { continue; }
                            dataBag[finfo] = entryT.Value;
                            break;
                        }
                    case DetectorExtraFieldType.DateTimeUTC:
                        {
                            RDataBagEntryDateTimeUTC entryT = entry as RDataBagEntryDateTimeUTC;
                            if (entryT == null) { continue; }
                            DetectorExtraDateTimeUTCFieldInfo finfo = fieldInfo as DetectorExtraDateTimeUTCFieldInfo;
                            if (finfo == null) { continue; }
                            dataBag[finfo] = entryT.Value;
                            break;
                        }
                    case DetectorExtraFieldType.MultipleString:
                        {
                            RDataBagEntryMultipleString entryT = entry as RDataBagEntryMultipleString;
                            if (entryT == null) { continue; }
                            DetectorExtraMultipleStringFieldInfo finfo = fieldInfo as DetectorExtraMultipleStringFieldInfo;
                            if (finfo == null) { continue; }
                            // The multiple types carry an array in Values rather than Value. That
                            // array reference is what gets assigned.
                            dataBag[finfo] = entryT.Values;
                            break;
                        }
                    case DetectorExtraFieldType.MultipleInteger:
                        {
                            RDataBagEntryMultipleInteger entryT = entry as RDataBagEntryMultipleInteger;
                            if (entryT == null) { continue; }
                            DetectorExtraMultipleIntegerFieldInfo finfo = fieldInfo as DetectorExtraMultipleIntegerFieldInfo;
                            if (finfo == null) { continue; }
                            dataBag[finfo] = entryT.Values;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Builds one RDataBag entry per base field, in BaseFields order, holding the field's name,
        /// type and current value, nulls included. Type is set on every entry because
        /// PopulateFromRDataBag dispatches on entry.Type, not on the entry's class.
        /// </summary>
        public static RDataBag ToRDataBag(this IDetectorExtraDataBagRead dataBagRead)
        {
            List<RDataBagEntry> entries = new List<RDataBagEntry>();
            foreach (DetectorExtraFieldInfo fieldInfo in dataBagRead.BaseFields)
            {
                string name = fieldInfo.Name;
                switch (fieldInfo.Type)
                {
                    case DetectorExtraFieldType.Boolean:
                        {
                            // As in ToXElement, these casts throw if a field info's class does not
                            // match its Type.
                            bool? value = dataBagRead[(DetectorExtraBooleanFieldInfo)fieldInfo];
                            entries.Add(new RDataBagEntryBoolean { Name = name, Type = DetectorExtraFieldType.Boolean, Value = value });
                            break;
                        }
                    case DetectorExtraFieldType.String:
                        {
                            string value = dataBagRead[(DetectorExtraStringFieldInfo)fieldInfo];
                            entries.Add(new RDataBagEntryString { Name = name, Type = DetectorExtraFieldType.String, Value = value });
                            break;
                        }
                    case DetectorExtraFieldType.Integer:
                        {
                            long? value = dataBagRead[(DetectorExtraIntegerFieldInfo)fieldInfo];
                            entries.Add(new RDataBagEntryInteger { Name = name, Type = DetectorExtraFieldType.Integer, Value = value });
                            break;
                        }
                    case DetectorExtraFieldType.DateTimeUTC:
                        {
                            DateTime? value = dataBagRead[(DetectorExtraDateTimeUTCFieldInfo)fieldInfo];
                            entries.Add(new RDataBagEntryDateTimeUTC { Name = name, Type = DetectorExtraFieldType.DateTimeUTC, Value = value });
                            break;
                        }
                    case DetectorExtraFieldType.MultipleString:
                        {
                            string[] values = dataBagRead[(DetectorExtraMultipleStringFieldInfo)fieldInfo];
                            entries.Add(new RDataBagEntryMultipleString { Name = name, Type = DetectorExtraFieldType.MultipleString, Values = values });
                            break;
                        }
                    case DetectorExtraFieldType.MultipleInteger:
                        {
                            long[] values = dataBagRead[(DetectorExtraMultipleIntegerFieldInfo)fieldInfo];
                            entries.Add(new RDataBagEntryMultipleInteger { Name = name, Type = DetectorExtraFieldType.MultipleInteger, Values = values });
                            break;
                        }
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return new RDataBag { Entries = entries.ToArray() };
        }
    }

    /// <summary>
    /// Read-only helpers that do not change the bag.
    /// </summary>
    public static class DetectorExtraDataBagReadExtensions
    {
        /// <summary>
        /// Appends one "#Name=value" segment per base field to sb, sorted by Name. The resulting
        /// text is then independent of the order BaseFields enumerates. A null value appends only
        /// "#Name=", so Boolean A=true and String B=null give "#A=t#B=". Strings and string arrays
        /// go through MD.GetMD5Hash and only its result is appended. Other types append their raw
        /// text. The segment's prefix is appended before the cast check, so a field whose info
        /// fails the cast still leaves "#Name=" with nothing after it.
        /// </summary>
        public static void AppendFieldNamesAndValuesForHashing(this IDetectorExtraDataBagRead dataBag, StringBuilder sb)
        {
            IOrderedEnumerable<DetectorExtraFieldInfo> fields = dataBag.BaseFields.OrderBy(a => a.Name);
            foreach (DetectorExtraFieldInfo fieldInfo in fields)
            {
                sb.Append('#');
                sb.Append(fieldInfo.Name);
                sb.Append('=');
                switch (fieldInfo.Type)
                {
                    case DetectorExtraFieldType.Boolean:
                        {
                            DetectorExtraBooleanFieldInfo finfo = fieldInfo as DetectorExtraBooleanFieldInfo;
                            if (finfo == null) { continue; }
                            bool? value = dataBag[finfo];
                            if (value != null)
                            {
                                // A Boolean contributes a single character, t or f.
                                sb.Append(((bool)value) ? 't' : 'f');
                            }
                        }
                        break;
                    case DetectorExtraFieldType.String:
                        {
                            DetectorExtraStringFieldInfo finfo = fieldInfo as DetectorExtraStringFieldInfo;
                            if (finfo == null) { continue; }
                            string value = dataBag[finfo];
                            if (value != null)
                            {
                                // The string is not appended directly, only what MD.GetMD5Hash
                                // returns for it. An empty string still goes through
                                // MD.GetMD5Hash, so it differs from null, which appends nothing.
                                string MD5Hash = MD.GetMD5Hash(value);
                                sb.Append(MD5Hash);
                            }
                        }
                        break;
                    case DetectorExtraFieldType.Integer:
                        {
                            DetectorExtraIntegerFieldInfo finfo = fieldInfo as DetectorExtraIntegerFieldInfo;
                            if (finfo == null) { continue; }
                            long? value = dataBag[finfo];
                            if (value != null)
                            {
                                sb.Append((long)value);
                            }
                        }
                        break;
                    case DetectorExtraFieldType.DateTimeUTC:
                        {
                            DetectorExtraDateTimeUTCFieldInfo finfo = fieldInfo as DetectorExtraDateTimeUTCFieldInfo;
                            if (finfo == null) { continue; }
                            DateTime? value = dataBag[finfo];
                            if (value != null)
                            {
                                // Only Ticks are appended, so two values with the same ticks but
                                // different DateTimeKind produce the same text.
                                sb.Append(((DateTime)value).Ticks);
                            }
                        }
                        break;
                    case DetectorExtraFieldType.MultipleString:
                        {
                            DetectorExtraMultipleStringFieldInfo finfo = fieldInfo as DetectorExtraMultipleStringFieldInfo;
                            if (finfo == null) { continue; }
                            string[] value = dataBag[finfo];
                            if (value != null)
                            {
                                // Each element is prefixed with a comma, then the whole joined
                                // text goes through MD.GetMD5Hash once. {"a", null} becomes ","
                                // plus MD.GetMD5Hash("a") plus ",", so a null element still counts
                                // toward position. An empty array passes the empty string.
                                StringBuilder sb2 = new StringBuilder();
                                foreach (string s in value)
                                {
                                    sb2.Append(',');
                                    if (s != null)
                                    {
                                        string MD5Hash = MD.GetMD5Hash(s);
                                        sb2.Append(MD5Hash);
                                    }
                                }
                                string md = MD.GetMD5Hash(sb2.ToString());
                                sb.Append(md);
                            }
                        }
                        break;
                    case DetectorExtraFieldType.MultipleInteger:
                        {
                            DetectorExtraMultipleIntegerFieldInfo finfo = fieldInfo as DetectorExtraMultipleIntegerFieldInfo;
                            if (finfo == null) { continue; }
                            long[] value = dataBag[finfo];
                            if (value != null)
                            {
                                // {1, -2} builds ",1,-2" before being passed to MD.GetMD5Hash. The
                                // leading commas keep {12} and {1, 2} apart.
                                StringBuilder sb2 = new StringBuilder();
                                foreach (long s in value)
                                {
                                    sb2.Append(',');
                                    sb2.Append(s);
                                }
                                string md = MD.GetMD5Hash(sb2.ToString());
                                sb.Append(md);
                            }
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }

    /// <summary>
    /// Describes a field holding a DateTime? that the XML path always stores with Kind Utc. Its
    /// constructor is internal, so code outside this assembly obtains one through
    /// DetectorExtraFieldInfo.DateTimeUTCField, which validates the name.
    /// </summary>
    [Serializable()]
    public class DetectorExtraDateTimeUTCFieldInfo : DetectorExtraFieldInfo
    {
        private readonly string _name;
        private readonly string _displayName;

        internal DetectorExtraDateTimeUTCFieldInfo(string name, string displayName)
        {
            _name = name;
            _displayName = displayName;
        }

        public override DetectorExtraFieldType Type { get { return DetectorExtraFieldType.DateTimeUTC; } }

        public override string DisplayName { get { return _displayName; } }

        public override string Name { get { return _name; } }
    }

    /// <summary>
    /// Base descriptor for a typed field. Every conversion above dispatches on Type and then
    /// as-casts or casts to the matching subclass, so each subclass must return the Type that
    /// matches its own class. Name is the key that GetFieldInfo, the XML Name attribute, the
    /// RDataBag entry name and the hash ordering all use.
    /// </summary>
    [Serializable()]
    public abstract class DetectorExtraFieldInfo
    {
        public abstract DetectorExtraFieldType Type { get; }
        public abstract string Name { get; }
        public abstract string DisplayName { get; }

        private const string _nameRestrictions = "Name must start with a letter (A-Z or a-z), contain only letters or numbers (0-9) and not be longer than 50 characters";
        /// <summary>
        /// One letter followed by at most 49 letters, digits or underscores, for 50 characters at
        /// most. "Field_1" passes, while "1Field" and a 51-character name throw ArgumentException
        /// with the message above.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex _validName = new System.Text.RegularExpressions.Regex(@"^[a-zA-Z]([a-zA-Z0-9_]){0,49}$");

        /// <summary>
        /// Not set by any factory here. It stays null until SetPropertyName is called from inside
        /// the assembly, and unlike Name it can change after construction.
        /// </summary>
        private string _propertyName;
        public string PropertyName { get { return _propertyName; } }
        internal void SetPropertyName(string value) { _propertyName = value; }

        /// <summary>
        /// Each factory checks for null first, then matches the name against the pattern, and only
        /// then calls the internal constructor. displayName is stored unchecked and may be null.
        /// The optional converter is kept on the field info for formatting its values as text, and
        /// nothing in these conversions calls it.
        /// </summary>
        public static DetectorExtraBooleanFieldInfo BooleanField([NotNull] string name, string displayName = null, Func<bool?, string> readableTextConverter = null)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            if (!_validName.IsMatch(name)) { throw new ArgumentException(_nameRestrictions, "name"); }
            return new DetectorExtraBooleanFieldInfo(name, displayName, readableTextConverter);
        }

        public static DetectorExtraStringFieldInfo StringField([NotNull] string name, string displayName = null, Func<string, string> readableTextConverter = null)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            if (!_validName.IsMatch(name)) { throw new ArgumentException(_nameRestrictions, "name"); }
            return new DetectorExtraStringFieldInfo(name, displayName, readableTextConverter);
        }

        public static DetectorExtraIntegerFieldInfo IntegerField([NotNull] string name, string displayName = null, Func<long?, string> readableTextConverter = null)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            if (!_validName.IsMatch(name)) { throw new ArgumentException(_nameRestrictions, "name"); }
            return new DetectorExtraIntegerFieldInfo(name, displayName, readableTextConverter);
        }

        /// <summary>
        /// The multiple-value and date factories take no text converter, because their field-info
        /// classes have nowhere to keep one.
        /// </summary>
        public static DetectorExtraMultipleStringFieldInfo MultipleStringField([NotNull] string name, string displayName = null)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            if (!_validName.IsMatch(name)) { throw new ArgumentException(_nameRestrictions, "name"); }
            return new DetectorExtraMultipleStringFieldInfo(name, displayName);
        }

        public static DetectorExtraMultipleIntegerFieldInfo MultipleIntegerField([NotNull] string name, string displayName = null)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            if (!_validName.IsMatch(name)) { throw new ArgumentException(_nameRestrictions, "name"); }
            return new DetectorExtraMultipleIntegerFieldInfo(name, displayName);
        }

        public static DetectorExtraDateTimeUTCFieldInfo DateTimeUTCField([NotNull] string name, string displayName = null)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            if (!_validName.IsMatch(name)) { throw new ArgumentException(_nameRestrictions, "name"); }
            return new DetectorExtraDateTimeUTCFieldInfo(name, displayName);
        }
    }

    /// <summary>
    /// Describes a field holding a long?, with an optional converter from the value to readable
    /// text.
    /// </summary>
    [Serializable()]
    public class DetectorExtraIntegerFieldInfo : DetectorExtraFieldInfo
    {
        private readonly string _name;
        private readonly string _displayName;
        /// <summary>
        /// May be null when the factory was called without a converter, so callers must check
        /// before invoking it.
        /// </summary>
        private readonly Func<long?, string> _readableTextConverter;

        internal DetectorExtraIntegerFieldInfo(string name, string displayName, Func<long?, string> readableTextConverter)
        {
            _name = name;
            _displayName = displayName;
            _readableTextConverter = readableTextConverter;
        }

        public override DetectorExtraFieldType Type { get { return DetectorExtraFieldType.Integer; } }

        public override string DisplayName { get { return _displayName; } }

        public override string Name { get { return _name; } }

        public Func<long?, string> ReadableTextConverter { get { return _readableTextConverter; } }
    }

    /// <summary>
    /// Describes a field holding a long[]. In XML each item is an Integer child, and in the hash
    /// text the items are comma-joined.
    /// </summary>
    [Serializable()]
    public class DetectorExtraMultipleIntegerFieldInfo : DetectorExtraFieldInfo
    {
        private readonly string _name;
        private readonly string _displayName;

        internal DetectorExtraMultipleIntegerFieldInfo(string name, string displayName)
        {
            _name = name;
            _displayName = displayName;
        }

        public override DetectorExtraFieldType Type { get { return DetectorExtraFieldType.MultipleInteger; } }

        public override string DisplayName { get { return _displayName; } }

        public override string Name { get { return _name; } }
    }

    /// <summary>
    /// Describes a field holding a string[]. In XML each item is a String child, and in the hash
    /// text each item is passed to MD.GetMD5Hash before joining.
    /// </summary>
    [Serializable()]
    public class DetectorExtraMultipleStringFieldInfo : DetectorExtraFieldInfo
    {
        private readonly string _name;
        private readonly string _displayName;

        internal DetectorExtraMultipleStringFieldInfo(string name, string displayName)
        {
            _name = name;
            _displayName = displayName;
        }

        public override DetectorExtraFieldType Type { get { return DetectorExtraFieldType.MultipleString; } }

        public override string DisplayName { get { return _displayName; } }

        public override string Name { get { return _name; } }
    }
}
