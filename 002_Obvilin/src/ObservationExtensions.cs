/*
 * Turns observations into two output forms: a JSON object whose keys all pass through a
 * caller-supplied name function, and an archive XML element wrapped in ArchiveData. Both detector
 * converters write the fixed fields first, then walk the extra-data bag's fields, dispatching on
 * each field's type and skipping absent values. For generic observations, ToArchiveData instead
 * hands a private writer to the observation, which builds the XML through callbacks in whatever
 * order the observation makes them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Obvilin.Client;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface.Annotations;

/// <summary>
/// Extension methods to store observations in the archive and to provide them in JSON format.
/// </summary>
internal static class ObservationExtensions
{
	/// <summary>
	/// Shared values for booleans, which the JSON output encodes as the integers 1 and 0 rather
	/// than true/false; used for IsSuccess and for Boolean extra fields.
	/// </summary>
	private static readonly JValue _jsonTrue = new JValue(1L);
	private static readonly JValue _jsonFalse = new JValue(0L);

	/// <summary>
	/// Archives an observation.
	/// </summary>
	/// <param name="observation">Observation.</param>
	/// <returns>The archive data for the observation.</returns>
	public static ArchiveData ToArchiveData(this IObservation observation)
	{
		XmlObservationWriter xmlWriter = new XmlObservationWriter();
		// The observation drives the writer; its element exists only after
		// WriteTypeAndUTCTimestamp has run, so that call must precede every other write.
		observation.WriteData(xmlWriter);
		// If WriteData never called WriteTypeAndUTCTimestamp, GetArchiveElement returns null and
		// ArchiveData is built from that null.
		return new ArchiveData(xmlWriter.GetArchiveElement());
	}

	/// <summary>
	/// Creates a JSON object of the observation.
	/// </summary>
	/// <param name="observation">Observation.</param>
	/// <param name="nameGeneratorFunction">Field name generator function.</param>
	/// <returns>The JSON object for the observation.</returns>
	public static JObject ToJson
	(
		[NotNull] this IDetectorObservation observation,
		Func<string, string> nameGeneratorFunction
	)
	{
		// Only the observation is checked here; a null nameGeneratorFunction fails at its first
		// call below.
		if (observation == null) throw new ArgumentNullException(StringResolver.GetString(2036260820));
		JObject result = new JObject();

		result[nameGeneratorFunction(StringResolver.GetString(2036260825))] = JValue.CreateString(observation.ObservationType);
		// The timestamp uses the same resolved format string as the DateTimeUTC extra fields here
		// and in the XML archive.
		result[nameGeneratorFunction(StringResolver.GetString(2036260855))] = JValue.CreateString(observation.UTCTimestamp.ToString(StringResolver.GetString(2036258816)));
		result[nameGeneratorFunction(StringResolver.GetString(2036260777))] = JValue.CreateString(IPInterning.ToString(observation.SourceIPAddress));
		result[nameGeneratorFunction(StringResolver.GetString(2036258842))] = observation.IsSuccess ? _jsonTrue : _jsonFalse;
		result[nameGeneratorFunction(StringResolver.GetString(2036260793))] = JValue.CreateString(observation.UserName);

		// Without an extra bag the result holds only the five fixed fields.
		IDetectorExtraDataBag extraInfo = observation.ExtraInfo;
		if (extraInfo != null)
		{
			foreach (DetectorExtraFieldInfo fieldInfo in extraInfo.BaseFields)
			{
				// Each field is cast to the info subclass matching its Type, whose indexer returns
				// a nullable or reference value; null means the field is absent and no key is
				// written.
				switch (fieldInfo.Type)
				{
					case DetectorExtraFieldType.Boolean:
					{
						DetectorExtraBooleanFieldInfo booleanFieldInfo = (DetectorExtraBooleanFieldInfo)fieldInfo;
						bool? boolean = extraInfo[booleanFieldInfo];

						if (boolean.HasValue)
							result[nameGeneratorFunction(booleanFieldInfo.Name)] = boolean.Value ? _jsonTrue : _jsonFalse;
					}
					break;

					case DetectorExtraFieldType.String:
					{
						DetectorExtraStringFieldInfo stringFieldInfo = (DetectorExtraStringFieldInfo)fieldInfo;
						string @string = extraInfo[stringFieldInfo];

						if (@string != null)
							result[nameGeneratorFunction(stringFieldInfo.Name)] = JValue.CreateString(@string);
					}
					break;

					case DetectorExtraFieldType.Integer:
					{
						DetectorExtraIntegerFieldInfo integerFieldInfo = (DetectorExtraIntegerFieldInfo)fieldInfo;
						long? integer = extraInfo[integerFieldInfo];

						if (integer.HasValue)
							result[nameGeneratorFunction(integerFieldInfo.Name)] = new JValue(integer);
					}
					break;

					case DetectorExtraFieldType.DateTimeUTC:
					{
						DetectorExtraDateTimeUTCFieldInfo dateTimeUTCFieldInfo = (DetectorExtraDateTimeUTCFieldInfo)fieldInfo;
						DateTime? dateTimeUTC = extraInfo[dateTimeUTCFieldInfo];

						if (dateTimeUTC.HasValue)
							result[nameGeneratorFunction(dateTimeUTCFieldInfo.Name)] = JValue.CreateString(dateTimeUTC.Value.ToString(StringResolver.GetString(2036258816)));
					}
					break;

					case DetectorExtraFieldType.MultipleString:
					{
						DetectorExtraMultipleStringFieldInfo multipleStringFieldInfo = (DetectorExtraMultipleStringFieldInfo)fieldInfo;
						string[] multipleString = extraInfo[multipleStringFieldInfo];

						if (multipleString != null)
						{
							// Null entries become JSON nulls, so positions are kept: {"a", null}
							// gives ["a", null]. Because CreateNull returns a JValue object, the
							// check below passes for any non-empty array and only an empty array
							// is left out.
							JValue[] jObjects = multipleString.Select(s => s == null ? JValue.CreateNull() : JValue.CreateString(s)).ToArray();
							if (jObjects.Any(bi => bi != null))
								result[nameGeneratorFunction(multipleStringFieldInfo.Name)] = new JArray(jObjects.Cast<Object>().ToArray());
						}
					}
					break;

					case DetectorExtraFieldType.MultipleInteger:
					{
						DetectorExtraMultipleIntegerFieldInfo multipleIntegerFieldInfo = (DetectorExtraMultipleIntegerFieldInfo)fieldInfo;
						long[] multipleInteger = extraInfo[multipleIntegerFieldInfo];

						if (multipleInteger != null)
						{
							JValue[] jObjects = multipleInteger.Select(i => new JValue(i)).ToArray();
							// An empty array writes no key.
							if (jObjects.Any())
								result[nameGeneratorFunction(multipleIntegerFieldInfo.Name)] = new JArray(jObjects.Cast<Object>().ToArray());
						}
					}
					break;

					default:
						// An unrecognized field type aborts the whole conversion instead of
						// skipping that field.
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Creates the archive XML of an observation.
	/// </summary>
	/// <param name="observation">Observation.</param>
	/// <returns>The archive data for the observation.</returns>
	public static ArchiveData ToXmlArchive([NotNull] this IDetectorObservation observation)
	{
		// Unlike ToJson, no name function is involved: the resolved names become element names as
		// they are.
		if (observation == null) throw new ArgumentNullException(StringResolver.GetString(2036258858));

		// CreateArchiveElement builds the root from type and timestamp; the remaining fields are
		// added as child elements, reusing the names used as JSON keys.
		XElement xElement = ArchiveData.CreateArchiveElement(observation.ObservationType, observation.UTCTimestamp);

		// The address object is passed as content, so LINQ to XML writes its ToString text.
		xElement.Add(new XElement(StringResolver.GetString(2036260777), observation.SourceIPAddress));
		// LINQ to XML writes a bool as "true" or "false", whereas the JSON form uses 1 and 0.
		xElement.Add(new XElement(StringResolver.GetString(2036258842), observation.IsSuccess));
		xElement.Add(new XElement(StringResolver.GetString(2036260793), observation.UserName));

		IDetectorExtraDataBag extraInfo = observation.ExtraInfo;
		if (extraInfo != null)
		{
			foreach (DetectorExtraFieldInfo fieldInfo in extraInfo.BaseFields)
			{
				switch (fieldInfo.Type)
				{
					case DetectorExtraFieldType.Boolean:
					{
						DetectorExtraBooleanFieldInfo booleanFieldInfo = (DetectorExtraBooleanFieldInfo)fieldInfo;
						bool? boolean = extraInfo[booleanFieldInfo];

						if (boolean.HasValue)
							xElement.Add(new XElement(booleanFieldInfo.Name, boolean.Value));
					}
					break;

					case DetectorExtraFieldType.String:
					{
						DetectorExtraStringFieldInfo stringFieldInfo = (DetectorExtraStringFieldInfo)fieldInfo;
						string @string = extraInfo[stringFieldInfo];

						if (@string != null)
							xElement.Add(new XElement(stringFieldInfo.Name, @string));
					}
					break;

					case DetectorExtraFieldType.Integer:
					{
						DetectorExtraIntegerFieldInfo integerFieldInfo = (DetectorExtraIntegerFieldInfo)fieldInfo;
						long? integer = extraInfo[integerFieldInfo];

						if (integer.HasValue)
							xElement.Add(new XElement(integerFieldInfo.Name, integer));
					}
					break;

					case DetectorExtraFieldType.DateTimeUTC:
					{
						DetectorExtraDateTimeUTCFieldInfo dateTimeUTCFieldInfo = (DetectorExtraDateTimeUTCFieldInfo)fieldInfo;
						DateTime? dateTimeUTC = extraInfo[dateTimeUTCFieldInfo];

						if (dateTimeUTC.HasValue)
							xElement.Add(new XElement(dateTimeUTCFieldInfo.Name, dateTimeUTC.Value.ToString(StringResolver.GetString(2036258816))));
					}
					break;

					case DetectorExtraFieldType.MultipleString:
					{
						DetectorExtraMultipleStringFieldInfo multipleStringFieldInfo = (DetectorExtraMultipleStringFieldInfo)fieldInfo;
						string[] multipleString = extraInfo[multipleStringFieldInfo];

						if (multipleString != null)
						{
							// Null entries become null content, which the XElement constructor
							// ignores: {"a", null, "b"} yields two child elements, and an all-null
							// array fails the check below, so the field is omitted.
							XElement[] elements = multipleString.Select(s => s == null ? null : new XElement(StringResolver.GetString(2036258879), s)).ToArray();
							if (elements.Any(bi => bi != null))
								xElement.Add(new XElement(multipleStringFieldInfo.Name, elements.Cast<object>().ToArray()));
						}
					}
					break;

					case DetectorExtraFieldType.MultipleInteger:
					{
						DetectorExtraMultipleIntegerFieldInfo multipleIntegerFieldInfo = (DetectorExtraMultipleIntegerFieldInfo)fieldInfo;
						long[] multipleInteger = extraInfo[multipleIntegerFieldInfo];

						if (multipleInteger != null)
						{
							// Each integer becomes its own child element; an empty array adds
							// nothing.
							XElement[] elements = multipleInteger.Select(i => new XElement(StringResolver.GetString(2036258882), i)).ToArray();
							if (elements.Any())
								xElement.Add(new XElement(multipleIntegerFieldInfo.Name, elements.Cast<object>().ToArray()));
						}
					}
					break;

					default:
						// As in ToJson, an unrecognized type aborts the whole archive.
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		return new ArchiveData(xElement);
	}

	#region Internal

	/// <summary>
	/// Archive XML writer.
	/// </summary>
	private sealed class XmlObservationWriter : IObservationDataWriting
	{
		/// <summary>
		/// Null until WriteTypeAndUTCTimestamp creates it; every other write adds a child to it.
		/// </summary>
		private XElement _xElement;

		public void WriteString(string fieldName, string value)
		{
			// Null values are dropped, so for example a null username produces no element.
			if (value == null) return;
			_xElement.Add(new XElement(fieldName, value));
		}

		public void WriteLong(string fieldName, long value)
		{
			// Longs are always written, having no null case.
			_xElement.Add(new XElement(fieldName, value));
		}

		public void WriteTypeAndUTCTimestamp(string observationType, DateTime utcTimestamp)
		{
			// Replaces any element built so far, so a repeated call discards the fields written
			// before it.
			_xElement = ArchiveData.CreateArchiveElement(observationType, utcTimestamp);
		}

		public void WriteIsSuccess(bool isSuccess)
		{
			// The flag goes through WriteString as "True" or "False" text, under its own resolved
			// name.
			WriteString(StringResolver.GetString(2036260763), isSuccess.ToString(CultureInfo.InvariantCulture));
		}

		public void WriteIPAddress(System.Net.IPAddress address)
		{
			// ToString runs before WriteString's null check, so the address must not be null.
			WriteString(StringResolver.GetString(2036260777), address.ToString());
		}

		public void WriteUsername(string username)
		{
			WriteString(StringResolver.GetString(2036260793), username);
		}

		public XElement GetArchiveElement()
		{
			// Returns null if WriteTypeAndUTCTimestamp was never called.
			return _xElement;
		}
	}

	#endregion
}
