/*
 * Converts observations into archive records, either as XML wrapped in ArchiveData or as a JSON
 * JObject. GetArchiveDataFromObservation lets the observation push its own fields through the
 * private XElementWriting writer. The two detector methods read the fields directly: first a fixed
 * set of core values, then each typed field in the optional extra-data bag. Both detector methods
 * leave absent values out rather than writing empty ones, and they throw on an unrecognised field
 * type.
 */
namespace Obvilin.Client
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    using Newtonsoft.Json.Linq;

    using Obvilin.ClientCommon.Core;
    using Obvilin.ClientCommon.WPF;
    using Obvilin.ProviderInterface;
    using Obvilin.ProviderInterface.Annotations;

    /// <summary>
    /// Defines extension methods for <see cref="ArchiveData"/>.
    /// </summary>
    /// <remarks>
    /// Logically, these methods would fit into <see cref="ArchiveData"/> itself.
    /// They have been put here for technical reasons: this file references obvilin.com-specific API
    /// that is not available to providers, which use older builds of the library.
    /// </remarks>
    internal static class ArchiveDataExtensions
    {
        /// <summary>
        /// In JSON, booleans are written as the integers 1 and 0, not as true or false. These two
        /// shared values back both the core isSuccess key and the Boolean extra fields.
        /// </summary>
        private static readonly JValue _boolYes = new JValue(1);
        private static readonly JValue _boolNo = new JValue(0);

        /// <summary>
        /// Returns an <see cref="ArchiveData"/> instance that represents
        /// the specified <see cref="IObservation"/> instance.
        /// </summary>
        public static ArchiveData GetArchiveDataFromObservation(this IObservation observation)
        {
            // The observation drives the writer and must call WriteTypeAndUTCTimestamp before any
            // other write method, because that call creates the element the other calls add to. If
            // it never does, Element stays null and ArchiveData receives null.
            var writer = new XElementWriting();
            observation.WriteData(writer);
            return new ArchiveData(writer.Element);
        }

        /// <summary>
        /// Returns a JSON <see cref="JObject"/> that represents the specified <see cref="IDetectorObservation"/> instance.
        /// </summary>
        public static JObject GetJsonArchiveDataFromDetectorObservation(
            [NotNull] this IDetectorObservation detectorObservation,
            Func<string, string> keyMinifier)
        {
            if (detectorObservation == null) throw new ArgumentNullException("detectorObservation");

            JObject jobject = new JObject();
            // Every key, including extra-field names, passes through keyMinifier, so the caller
            // decides the final spelling. If two names map to the same key, the later assignment
            // overwrites the earlier one.
            jobject[keyMinifier("observationType")] = JValue.CreateString(detectorObservation.ObservationType);
            // The timestamp is written as text to whole seconds, so any fractional seconds are
            // dropped.
            jobject[keyMinifier("timestampUTC")] = JValue.CreateString(detectorObservation.UTCTimestamp.ToString("yyyy-MM-dd HH:mm:ss"));
            jobject[keyMinifier("ipAddress")] = JValue.CreateString(IPInterning.ToString(detectorObservation.SourceIPAddress));
            jobject[keyMinifier("isSuccess")] = detectorObservation.IsSuccess ? _boolYes : _boolNo;
            jobject[keyMinifier("targetUserName")] = JValue.CreateString(detectorObservation.UserName);

            // Without an extra bag, only the five core keys are returned.
            IDetectorExtraDataBag bag = detectorObservation.ExtraInfo;
            if (bag != null)
            {
                // The order of BaseFields sets the order of the keys that follow the core ones.
                foreach (DetectorExtraFieldInfo fieldInfo in bag.BaseFields)
                {
                    // Each case casts fieldInfo to the info subclass that matches its Type and
                    // reads the bag through that typed indexer. If a field's Type does not match
                    // its actual subclass, the cast throws InvalidCastException.
                    switch (fieldInfo.Type)
                    {
                        case DetectorExtraFieldType.Boolean:
                            DetectorExtraBooleanFieldInfo boolInfo = (DetectorExtraBooleanFieldInfo)fieldInfo;
                            bool? boolValue = bag[boolInfo];
                            // A missing (null) value leaves the key out entirely instead of
                            // writing JSON null; the same applies in every case below.
                            if (boolValue.HasValue)
                            {
                                jobject[keyMinifier(boolInfo.Name)] = boolValue.Value ? _boolYes : _boolNo;
                            }
                            break;

                        case DetectorExtraFieldType.String:
                            DetectorExtraStringFieldInfo stringInfo = (DetectorExtraStringFieldInfo)fieldInfo;
                            string stringValue = bag[stringInfo];
                            if (stringValue != null)
                            {
                                jobject[keyMinifier(stringInfo.Name)] = JValue.CreateString(stringValue);
                            }
                            break;

                        case DetectorExtraFieldType.Integer:
                            DetectorExtraIntegerFieldInfo intInfo = (DetectorExtraIntegerFieldInfo)fieldInfo;
                            long? intValue = bag[intInfo];
                            if (intValue.HasValue)
                            {
                                jobject[keyMinifier(intInfo.Name)] = new JValue(intValue);
                            }
                            break;

                        case DetectorExtraFieldType.DateTimeUTC:
                            DetectorExtraDateTimeUTCFieldInfo dateTimeInfo = (DetectorExtraDateTimeUTCFieldInfo)fieldInfo;
                            DateTime? dateTimeValue = bag[dateTimeInfo];
                            if (dateTimeValue.HasValue)
                            {
                                jobject[keyMinifier(dateTimeInfo.Name)] = JValue.CreateString(dateTimeValue.Value.ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            break;

                        case DetectorExtraFieldType.MultipleString:
                            DetectorExtraMultipleStringFieldInfo multiStringInfo = (DetectorExtraMultipleStringFieldInfo)fieldInfo;
                            string[] stringArray = bag[multiStringInfo];
                            if (stringArray != null)
                            {
                                // Null entries become JSON nulls, so positions are kept: {"a",
                                // null} becomes ["a", null].
                                JValue[] children = stringArray
                                    .Select(
                                        str => str == null
                                            ? JValue.CreateNull()
                                            : JValue.CreateString(str))
                                    .ToArray();

                                // No element of children is a null reference, so this check passes
                                // for any non-empty array. Only an empty array leaves the key out,
                                // while an all-null array is written as an array of nulls.
                                if (children.Any(c => c != null))
                                {
                                    jobject[keyMinifier(multiStringInfo.Name)] = new JArray(children.Cast<object>().ToArray());
                                }
                            }
                            break;

                        case DetectorExtraFieldType.MultipleInteger:
                            DetectorExtraMultipleIntegerFieldInfo multiIntInfo = (DetectorExtraMultipleIntegerFieldInfo)fieldInfo;
                            long[] intArray = bag[multiIntInfo];
                            if (intArray != null)
                            {
                                JValue[] children = intArray
                                    .Select(lng => new JValue(lng))
                                    .ToArray();

                                // An empty integer array writes no key.
                                if (children.Any())
                                {
                                    jobject[keyMinifier(multiIntInfo.Name)] = new JArray(children.Cast<object>().ToArray());
                                }
                            }
                            break;

                        default:
                            // An unknown field type aborts the whole conversion, so no partial
                            // JObject is returned.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            return jobject;
        }

        /// <summary>
        /// Returns an <see cref="ArchiveData"/> instance that represents the specified <see cref="IDetectorObservation"/> instance.
        /// </summary>
        public static ArchiveData GetArchiveDataFromDetectorObservation([NotNull] this IDetectorObservation detectorObservation)
        {
            if (detectorObservation == null) throw new ArgumentNullException("detectorObservation");
            // CreateArchiveElement supplies the root element from the type and timestamp. The
            // remaining core values are appended as child elements in a fixed order.
            XElement result = ArchiveData.CreateArchiveElement(detectorObservation.ObservationType, detectorObservation.UTCTimestamp);
            result.Add(new XElement("ipAddress", detectorObservation.SourceIPAddress));
            // LINQ to XML writes the bool as "true" or "false", unlike the 1/0 used by the JSON
            // form.
            result.Add(new XElement("isSuccess", detectorObservation.IsSuccess));
            result.Add(new XElement("targetUserName", detectorObservation.UserName));

            IDetectorExtraDataBag bag = detectorObservation.ExtraInfo;
            if (bag != null)
            {
                foreach (DetectorExtraFieldInfo fieldInfo in bag.BaseFields)
                {
                    switch (fieldInfo.Type)
                    {
                        case DetectorExtraFieldType.Boolean:
                            DetectorExtraBooleanFieldInfo boolInfo = (DetectorExtraBooleanFieldInfo)fieldInfo;
                            bool? boolValue = bag[boolInfo];
                            if (boolValue.HasValue)
                            {
                                result.Add(new XElement(boolInfo.Name, boolValue.Value));
                            }
                            break;

                        case DetectorExtraFieldType.String:
                            DetectorExtraStringFieldInfo stringInfo = (DetectorExtraStringFieldInfo)fieldInfo;
                            string stringValue = bag[stringInfo];
                            if (stringValue != null)
                            {
                                result.Add(new XElement(stringInfo.Name, stringValue));
                            }
                            break;

                        case DetectorExtraFieldType.Integer:
                            DetectorExtraIntegerFieldInfo intInfo = (DetectorExtraIntegerFieldInfo)fieldInfo;
                            long? intValue = bag[intInfo];
                            if (intValue.HasValue)
                            {
                                // The long is written as its plain decimal text.
                                result.Add(new XElement(intInfo.Name, intValue));
                            }
                            break;

                        case DetectorExtraFieldType.DateTimeUTC:
                            DetectorExtraDateTimeUTCFieldInfo dateTimeInfo = (DetectorExtraDateTimeUTCFieldInfo)fieldInfo;
                            DateTime? dateTimeValue = bag[dateTimeInfo];
                            if (dateTimeValue.HasValue)
                            {
                                // Formatted text is passed instead of the DateTime, so the value
                                // reads the same as in the JSON form rather than in the XML date
                                // format LINQ to XML would produce.
                                result.Add(new XElement(dateTimeInfo.Name, dateTimeValue.Value.ToString("yyyy-MM-dd HH:mm:ss")));
                            }
                            break;

                        case DetectorExtraFieldType.MultipleString:
                            DetectorExtraMultipleStringFieldInfo multiStringInfo = (DetectorExtraMultipleStringFieldInfo)fieldInfo;
                            string[] stringArray = bag[multiStringInfo];
                            if (stringArray != null)
                            {
                                // Null strings become null children, which the XElement
                                // constructor ignores. Example: {null, "x"} yields a single
                                // <string>x</string> child.
                                XElement[] children = stringArray
                                    .Select(
                                        str => str == null
                                            ? (XElement)null
                                            : new XElement("string", str))
                                    .ToArray();

                                // The field is written only when at least one string is non-null,
                                // so an empty array or an all-null array adds nothing.
                                if (children.Any(c => c != null))
                                {
                                    result.Add(new XElement(multiStringInfo.Name, children.Cast<object>().ToArray()));
                                }
                            }
                            break;

                        case DetectorExtraFieldType.MultipleInteger:
                            DetectorExtraMultipleIntegerFieldInfo multiIntInfo = (DetectorExtraMultipleIntegerFieldInfo)fieldInfo;
                            long[] intArray = bag[multiIntInfo];
                            if (intArray != null)
                            {
                                // Each value becomes an <integer> child under the field's own
                                // element, and an empty array adds nothing.
                                XElement[] children = intArray
                                    .Select(lng => new XElement("integer", lng))
                                    .ToArray();

                                if (children.Any())
                                {
                                    result.Add(new XElement(multiIntInfo.Name, children.Cast<object>().ToArray()));
                                }
                            }
                            break;

                        default:
                            // As in the JSON form, an unknown field type throws and no ArchiveData
                            // is built.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            return new ArchiveData(result);
        }

        #region Types

        /// <summary>
        /// Receives the observation's write calls and collects them into one XElement; the element
        /// is its only state.
        /// </summary>
        private class XElementWriting : IObservationDataWriting
        {
            private XElement _element;

            public void WriteString(string key, string value)
            {
                // Null strings are skipped, so a null username adds no targetUserName element.
                if (value == null) return;
                this._element.Add(new XElement(key, value));
            }

            public void WriteLong(string key, long value)
            {
                // Unlike WriteString, this always adds an element, because a long cannot be null.
                this._element.Add(new XElement(key, value));
            }

            public void WriteTypeAndUTCTimestamp(string type, DateTime dateTime)
            {
                // This replaces any element built so far, so children added before a repeated call
                // are lost.
                this._element = ArchiveData.CreateArchiveElement(type, dateTime);
            }

            public void WriteIsSuccess(bool success)
            {
                // Written as the text "True" or "False" under the key "success", which differs
                // from the "isSuccess" element written by the detector method.
                this.WriteString("success", success.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            public void WriteIPAddress(System.Net.IPAddress address)
            {
                this.WriteString("ipAddress", address.ToString());
            }

            public void WriteUsername(string username)
            {
                this.WriteString("targetUserName", username);
            }

            /// <summary>
            /// Stays null until WriteTypeAndUTCTimestamp has run.
            /// </summary>
            public XElement Element
            {
                get { return this._element; }
            }
        }

        #endregion
    }
}
