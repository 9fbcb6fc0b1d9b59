/*
 * Builds DetectorObservation objects from archived detector data, either from an XML element whose
 * attributes and child elements hold the values, or from a JSON object whose keys may be shortened
 * by a caller-supplied mapping. Both entry points follow the same path. They read the observation
 * type and period time first, then the client address, the served flag and the data source. Next
 * they look up the detector's field list in a shared static cache, keyed by observation type.
 * Finally they fill the observation's extra-data bag by dispatching on each field's declared type
 * to a typed reader closure. The private TryGetToken helpers are used only by the JSON path.
 */
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Obvilin.Client.Repository
{
    /// <summary>
    /// Stateless apart from the static cache and the shared empty arrays, so both factory methods
    /// can be called without setup.
    /// </summary>
    public static class DetectorObservationFromArchiveData
    {
        /// <summary>
        /// Maps observation type to the field list reported by AllKnownDetectors, so each type's
        /// metadata is resolved once and then reused by both factory methods.
        /// </summary>
        static readonly Dictionary<string, DetectorExtraFieldInfo[]> _knownDetectorFields = new Dictionary<string, DetectorExtraFieldInfo[]>();

        /// <summary>
        /// Shared zero-length results returned by the JSON array readers and the JSON
        /// unknown-detector branch.
        /// </summary>
        static string[] _emptyStringArray = new string[0];
        static long[] _emptyLongArray = new long[0];
        static DetectorExtraFieldInfo[] _emptyDetectorFieldsArray = new DetectorExtraFieldInfo[0];

        /// <summary>
        /// Create a DetectorObservation from a database row (with ArchiveData in XML).
        /// </summary>
        internal static DetectorObservation CreateFromArchiveData(XElement archiveDataElement)
        {
            // DO and PT must be present as attributes: a missing one makes Attribute return null
            // and .Value throws a NullReferenceException.
            string observationType = archiveDataElement.Attribute("DO").Value;
            // The period time must match the seven-fraction-digit layout exactly, for example
            // "2020-01-02 03:04:05.1234567Z", or ParseExact throws FormatException.
            DateTime periodTimeUTC = DateTime.ParseExact(archiveDataElement.Attribute("PT").Value, "yyyy-MM-dd HH:mm:ss.fffffffZ", System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);

            // Reads a child element's text; a missing element gives null rather than an empty
            // string, and XElement.Value concatenates any nested text.
            Func<string, string> getStr = delegate (string name) {
                XElement el = archiveDataElement.Element(name);
                if (el == null) return null;
                else return el.Value;
            };
            // A missing element and unparsable text both give null, so the bag cannot tell
            // "absent" from "malformed".
            Func<string, long?> getLong = delegate (string name) {
                XElement el = archiveDataElement.Element(name);
                if (el == null) return null;
                else
                {
                    long tmp;
                    if (long.TryParse(el.Value, out tmp)) return tmp;
                    else return null;
                }
            };
            // AssumeUniversal makes the parsed value UTC-based, matching the DateTimeUTC field
            // type; text in any other layout yields null.
            Func<string, DateTime?> getDateTime = delegate (string name) {
                XElement el = archiveDataElement.Element(name);
                if (el == null) return null;
                else
                {
                    DateTime tmp;
                    if (DateTime.TryParseExact(el.Value, "yyyy-MM-dd HH:mm:ss.fffffffZ", System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AssumeUniversal, out tmp))
                    {
                        return tmp;
                    }
                    else
                    {
                        return null;
                    }
                }
            };
            // bool.TryParse accepts only "True"/"False" (case-insensitive, trimmed), so "1" or
            // "yes" become null.
            Func<string, bool?> getBool = delegate (string name) {
                XElement el = archiveDataElement.Element(name);
                if (el == null) return null;
                else
                {
                    bool tmp;
                    if (bool.TryParse(el.Value, out tmp))
                    {
                        return tmp;
                    }
                    else
                    {
                        return null;
                    }
                }
            };
            // A missing element gives null, while an element with no "i" children gives an empty
            // array, so the two cases stay distinguishable.
            Func<string, string[]> getStringArray = delegate (string name) {
                XElement el = archiveDataElement.Element(name);
                if (el == null) return null;
                else
                {
                    // Only direct children named "i" count as items; other child elements are
                    // ignored.
                    XElement[] elements = el.Elements("i").ToArray();
                    if (elements.Any())
                    {
                        return elements.Select(xe => xe.Value).ToArray();
                    }
                    else
                    {
                        return new string[0];
                    }
                }
            };
            // Integer lists use "x" item elements, unlike the "i" items of string lists.
            Func<string, long[]> getLongArray = delegate (string name) {
                XElement el = archiveDataElement.Element(name);
                if (el == null) return null;
                else
                {
                    XElement[] elements = el.Elements("x").ToArray();
                    if (elements.Any())
                    {
                        List<long> list = new List<long>();
                        foreach (XElement xel in elements)
                        {
                            if (xel == null) continue;
                            long tmp;
                            // Items that do not parse as long are dropped silently, so
                            // "<x>1</x><x>a</x><x>3</x>" yields [1, 3].
                            if (long.TryParse(xel.Value, out tmp))
                            {
                                list.Add(tmp);
                            }
                        }
                        return list.ToArray();
                    }
                    else
                    {
                        return new long[0];
                    }
                }
            };

            // The client address is stored as text under child element "A".
            string ip = getStr("A");

            // Only an IPv4 (InterNetwork) result is kept; anything else, including an IPv6 address
            // or unparsable text, leaves the address null.
            IPAddress tmpIP = IPInterning.TryParse(ip);
            if (tmpIP == null || tmpIP.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                tmpIP = null;
            }

            IPAddress address = tmpIP;
            // Convert.ToBoolean returns false for a null string, so a missing "S" element means
            // not served, but text other than "True"/"False" throws FormatException.
            bool served = System.Convert.ToBoolean(getStr("S"));
            string dataSource = getStr("Q");

            // The lambda ignores its parameter and uses observationType from the enclosing scope;
            // it returns null when AllKnownDetectors has no detector for this type.
            DetectorExtraFieldInfo[] detectorSpecificDataFields = _knownDetectorFields.GetOrAdd(observationType, delegate (string s) {
                AllKnownDetectors.DetectorMetadata metadata = AllKnownDetectors.GetDetectorByObservationType(observationType);
                if (metadata == null) return null;
                return metadata.ObservationFields.ToArray();
            });

            // For a known detector, the observation is created with its field list and every field
            // is then read from the XML by name.
            if (detectorSpecificDataFields != null)
            {
                // The same cached array is passed to every observation of this type.
                DetectorObservation retVal = new DetectorObservation(address, periodTimeUTC, served, dataSource, observationType, detectorSpecificDataFields);

                IDetectorExtraDataBag retBag = retVal.ExtraInfo;
                // Set all relevant data field values
                foreach (DetectorExtraFieldInfo fieldInfo in detectorSpecificDataFields)
                {
                    // Each case casts to the concrete field-info class matching its type tag and
                    // uses the reader for that value kind; a type not listed here leaves the bag
                    // entry unset.
                    switch (fieldInfo.Type)
                    {
                        case DetectorExtraFieldType.Boolean:
                            {
                                DetectorExtraBooleanFieldInfo field = (DetectorExtraBooleanFieldInfo)fieldInfo;
                                retBag[field] = getBool(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.String:
                            {
                                DetectorExtraStringFieldInfo field = (DetectorExtraStringFieldInfo)fieldInfo;
                                retBag[field] = getStr(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.Integer:
                            {
                                DetectorExtraIntegerFieldInfo field = (DetectorExtraIntegerFieldInfo)fieldInfo;
                                retBag[field] = getLong(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.DateTimeUTC:
                            {
                                DetectorExtraDateTimeUTCFieldInfo field = (DetectorExtraDateTimeUTCFieldInfo)fieldInfo;
                                retBag[field] = getDateTime(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.MultipleString:
                            {
                                DetectorExtraMultipleStringFieldInfo field = (DetectorExtraMultipleStringFieldInfo)fieldInfo;
                                retBag[field] = getStringArray(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.MultipleInteger:
                            {
                                DetectorExtraMultipleIntegerFieldInfo field = (DetectorExtraMultipleIntegerFieldInfo)fieldInfo;
                                retBag[field] = getLongArray(field.Name);
                            }
                            break;
                    }
                }
                return retVal;
            }
            else
            {
                // Unknown observation types still produce an observation with the common values
                // but no extra fields.
                DetectorObservation retVal = new DetectorObservation(address, periodTimeUTC, served, dataSource, observationType, new DetectorExtraFieldInfo[0]);
                return retVal;
            }
        }

        /// <summary>
        /// A missing key gives a null token, and a JSON null or a non-string scalar (number,
        /// boolean) also gives null.
        /// </summary>
        static string TryGetTokenString(Newtonsoft.Json.Linq.JToken token, string key)
        {
            Newtonsoft.Json.Linq.JToken t = token[key];
            if (t is Newtonsoft.Json.Linq.JValue)
            {
                Newtonsoft.Json.Linq.JValue val = (Newtonsoft.Json.Linq.JValue)t;
                // The as-cast turns any non-string JValue payload into null instead of throwing.
                return val.Value as string;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the key is absent or not an array; non-string scalar items stay in the
        /// result as null entries, so ["a", 5, "b"] becomes ["a", null, "b"].
        /// </summary>
        static string[] TryGetTokenStringArray(Newtonsoft.Json.Linq.JToken token, string key)
        {
            Newtonsoft.Json.Linq.JToken t = token[key];
            if (t is Newtonsoft.Json.Linq.JArray)
            {
                Newtonsoft.Json.Linq.JArray ar = (Newtonsoft.Json.Linq.JArray)t;
                // OfType keeps only scalar JValue items, so objects inside the array are skipped.
                return ar.Values().OfType<Newtonsoft.Json.Linq.JValue>().Select(delegate (Newtonsoft.Json.Linq.JValue el) {
                    object v = el.Value;
                    if (v is string)
                    {
                        return (string)v;
                    }
                    return null;
                }).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Accepts only integral payloads; Json.NET normally stores JSON integers as long, and the
        /// int branch covers JValues built from int. Floats and numeric strings give null.
        /// </summary>
        static long? TryGetTokenLong(Newtonsoft.Json.Linq.JToken token, string key)
        {
            Newtonsoft.Json.Linq.JToken t = token[key];
            if (t is Newtonsoft.Json.Linq.JValue)
            {
                Newtonsoft.Json.Linq.JValue val = (Newtonsoft.Json.Linq.JValue)t;
                object v = val.Value;
                if (v is long)
                {
                    return ((long)v);
                }
                else if (v is int)
                {
                    return (long)((int)v);
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the string-array reader, non-integer items are filtered out, so [1, "x", 2.5, 3]
        /// becomes [1, 3].
        /// </summary>
        static long[] TryGetTokenLongArray(Newtonsoft.Json.Linq.JToken token, string key)
        {
            Newtonsoft.Json.Linq.JToken t = token[key];
            if (t is Newtonsoft.Json.Linq.JArray)
            {
                Newtonsoft.Json.Linq.JArray ar = (Newtonsoft.Json.Linq.JArray)t;
                return ar.Values().OfType<Newtonsoft.Json.Linq.JValue>().Select(delegate (Newtonsoft.Json.Linq.JValue el) {
                    object v = el.Value;
                    if (v is long) {
                        return (long?)((long)v);
                    } else if (v is int) {
                        return (long?)((long)(int)v);
                    }
                    return null;
                }).Where(delegate (long? z) {
                    return z.HasValue;
                }).Select(delegate (long? z) {
                    return z.Value;
                }).ToArray();
            }
            return null;
        }

        /// <summary>
        /// Accepts true/false as well as the integers 1 and 0; any other number, such as 2, and any
        /// string give null.
        /// </summary>
        static bool? TryGetTokenBoolean(Newtonsoft.Json.Linq.JToken token, string key)
        {
            Newtonsoft.Json.Linq.JToken t = token[key];
            if (t is Newtonsoft.Json.Linq.JValue)
            {
                Newtonsoft.Json.Linq.JValue val = (Newtonsoft.Json.Linq.JValue)t;
                object v = val.Value;
                if (v is long) 
                {
                    long l = (long)v;
                    if (l == 1L) {
                        return true;
                    } else if (l == 0L) {
                        return false;
                    }
                } else if (v is int)
                {
                    int i = (int)v;
                    if (i == 1) {
                        return true;
                    } else if (i == 0) {
                        return false;
                    }
                } else if (v is bool) {
                    return (bool)v;
                }
            }
            return null;
        }

        /// <summary>
        /// Create a DetectorObservation from a JSON database with uncompressed JSON conditions.
        /// </summary>
        public static DetectorObservation CreateFromArchiveDataJSON(Newtonsoft.Json.Linq.JObject jCondition, Func<string, string> keyMinifier)
        {
            // A name N whose mapped key M differs is looked up under M first and falls back to N,
            // so both shortened and full-key JSON are read; when the mapping returns N unchanged,
            // a single lookup is done.
            Func<string, string> getStr = delegate (string name) {
                string minifiedName = keyMinifier(name);
                if (minifiedName == name)
                {
                    return TryGetTokenString(jCondition, name);
                }
                else
                {
                    // The full name is tried only when the shortened key yields null, which also
                    // covers a key that exists but holds a non-string.
                    string val = TryGetTokenString(jCondition, minifiedName);
                    if (val != null)
                    {
                        return val;
                    }
                    else
                    {
                        return TryGetTokenString(jCondition, name);
                    }
                }
            };
            // keyMinifier is called for the fixed keys too, so it must handle "DO", "PT", "A", "S"
            // and "Q" as well as detector field names.
            string observationType = getStr("DO");
            // A missing PT makes getStr return null, and ParseExact then throws
            // ArgumentNullException; a wrongly formatted value throws FormatException.
            DateTime periodTimeUTC = DateTime.ParseExact(getStr("PT"), "yyyy-MM-dd HH:mm:ss.fffffffZ", System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat);

            Func<string, long?> getLong = delegate (string name) {
                string minifiedName = keyMinifier(name);
                if (minifiedName == name)
                {
                    return TryGetTokenLong(jCondition, name);
                }
                else
                {
                    long? val = TryGetTokenLong(jCondition, minifiedName);
                    if (val != null)
                    {
                        return val;
                    }
                    else
                    {
                        return TryGetTokenLong(jCondition, name);
                    }
                }
            };
            // DateTimes are stored as strings, so this reuses getStr's key fallback; a null or
            // wrongly formatted string yields null.
            Func<string, DateTime?> getDateTime = delegate (string name) {
                string val = getStr(name);
                DateTime tmp;
                if (DateTime.TryParseExact(val, "yyyy-MM-dd HH:mm:ss.fffffffZ", System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat, System.Globalization.DateTimeStyles.AssumeUniversal, out tmp))
                {
                    return tmp;
                }
                else
                {
                    return null;
                }
            };
            // Same shortened-then-full lookup as getStr, built on the 1/0/true/false rules of
            // TryGetTokenBoolean.
            Func<string, bool?> getBool = delegate (string name) {
                string minifiedName = keyMinifier(name);
                if (minifiedName == name)
                {
                    return TryGetTokenBoolean(jCondition, name);
                }
                else
                {
                    bool? val = TryGetTokenBoolean(jCondition, minifiedName);
                    if (val != null)
                    {
                        return val;
                    }
                    else
                    {
                        return TryGetTokenBoolean(jCondition, name);
                    }
                }
            };
            // Unlike the XML path, a missing or non-array value gives the shared empty array
            // instead of null.
            Func<string, string[]> getStringArray = delegate (string name) {
                string minifiedName = keyMinifier(name);
                // The shared empty array is returned whenever nothing is found, so callers must
                // not write into the result.
                if (minifiedName == name) return TryGetTokenStringArray(jCondition, name) ?? _emptyStringArray;
                else
                {
                    string[] val = TryGetTokenStringArray(jCondition, minifiedName);
                    if (val != null)
                    {
                        return val;
                    }
                    else
                    {
                        return TryGetTokenStringArray(jCondition, name) ?? _emptyStringArray;
                    }
                }
            };
            // Same lookup order as getStringArray, with the shared empty long array as the
            // default.
            Func<string, long[]> getLongArray = delegate (string name) {
                string minifiedName = keyMinifier(name);
                if (minifiedName == name) return TryGetTokenLongArray(jCondition, name) ?? _emptyLongArray;
                else
                {
                    long[] val = TryGetTokenLongArray(jCondition, minifiedName);
                    if (val != null)
                    {
                        return val;
                    }
                    else
                    {
                        return TryGetTokenLongArray(jCondition, name) ?? _emptyLongArray;
                    }
                }
            };

            string ip = getStr("A");

            IPAddress tmpIP = IPInterning.TryParse(ip);
            if (tmpIP == null || tmpIP.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                tmpIP = null;
            }

            IPAddress address = tmpIP;
            // Unlike the XML path, a missing or unreadable "S" defaults to false instead of
            // throwing.
            bool served = getBool("S") ?? false;
            string dataSource = getStr("Q");

            // Shares the cache with the XML path, so whichever factory sees a type first resolves
            // its field list for both.
            DetectorExtraFieldInfo[] detectorSpecificDataFields = _knownDetectorFields.GetOrAdd(observationType, delegate (string s) {
                AllKnownDetectors.DetectorMetadata metadata = AllKnownDetectors.GetDetectorByObservationType(observationType);
                if (metadata == null) return null;
                return metadata.ObservationFields.ToArray();
            });

            // Fields are read in the cached metadata order, each through its type-specific reader
            // and the key mapping.
            if (detectorSpecificDataFields != null)
            {
                DetectorObservation retVal = new DetectorObservation(address, periodTimeUTC, served, dataSource, observationType, detectorSpecificDataFields);

                IDetectorExtraDataBag retBag = retVal.ExtraInfo;
                // Set all relevant data field values
                foreach (DetectorExtraFieldInfo fieldInfo in detectorSpecificDataFields)
                {
                    // Same dispatch as the XML path, except that the multi-value readers never
                    // return null here.
                    switch (fieldInfo.Type)
                    {
                        case DetectorExtraFieldType.Boolean:
                            {
                                DetectorExtraBooleanFieldInfo field = (DetectorExtraBooleanFieldInfo)fieldInfo;
                                retBag[field] = getBool(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.String:
                            {
                                DetectorExtraStringFieldInfo field = (DetectorExtraStringFieldInfo)fieldInfo;
                                retBag[field] = getStr(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.Integer:
                            {
                                DetectorExtraIntegerFieldInfo field = (DetectorExtraIntegerFieldInfo)fieldInfo;
                                retBag[field] = getLong(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.DateTimeUTC:
                            {
                                DetectorExtraDateTimeUTCFieldInfo field = (DetectorExtraDateTimeUTCFieldInfo)fieldInfo;
                                retBag[field] = getDateTime(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.MultipleString:
                            {
                                DetectorExtraMultipleStringFieldInfo field = (DetectorExtraMultipleStringFieldInfo)fieldInfo;
                                retBag[field] = getStringArray(field.Name);
                            }
                            break;

                        case DetectorExtraFieldType.MultipleInteger:
                            {
                                DetectorExtraMultipleIntegerFieldInfo field = (DetectorExtraMultipleIntegerFieldInfo)fieldInfo;
                                retBag[field] = getLongArray(field.Name);
                            }
                            break;
                    }
                }
                return retVal;
            }
            else
            {
                // Unknown observation types get the shared empty field array, so every such
                // observation refers to the same instance.
                DetectorObservation retVal = new DetectorObservation(address, periodTimeUTC, served, dataSource, observationType, _emptyDetectorFieldsArray);
                return retVal;
            }
        }
    }
}
