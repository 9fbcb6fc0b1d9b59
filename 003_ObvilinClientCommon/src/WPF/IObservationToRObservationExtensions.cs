/*
 * Converts detector observations, detector rules and extra-data bags into the R model types.
 * Detector observations and rules are mapped field by field, with timestamps moved from UTC to
 * local time. Generic observations are replayed into a private Writer that collects their values,
 * which then become typed bag entries. ExtraDataBagToDictionary flattens a bag into a
 * name-to-value dictionary by dispatching on each field's declared type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.ClientCommon.WPF.RadarModels;
using Obvilin.Client;
using System.Net;

namespace Obvilin.ClientCommon.WPF
{
    public static class IObservationToRObservationExtensions
    {
        public static RObservation ToRObservation(this IDetectorObservation obs)
        {
            // The timestamp is converted to local time, and the extra info is converted separately
            // through ToRDataBag.
            return new RObservation(obs.ObservationType, obs.SourceIPAddress, obs.UTCTimestamp.ToLocalTime(), obs.IsSuccess, obs.UserName, obs.ExtraInfo.ToRDataBag());
        }

        /// <summary>
        /// The observation writes its data into a Writer; the values it writes become the String
        /// and Integer entries of the extra information.
        /// </summary>
        public static RObservation ToRObservation(this IObservation obs)
        {
            var writer = new Writer();
            obs.WriteData(writer);
            // Writer only stores long or string values, so anything that is not a long is cast to
            // string. A null string passes the cast and becomes a string entry with a null value.
            var entries = writer.Data.Select(kv => kv.Value is long
                ? (RDataBagEntry)new RDataBagEntryInteger { Name = kv.Key, Type = DetectorExtraFieldType.Integer, Value = (long)kv.Value }
                : new RDataBagEntryString { Name = kv.Key, Type = DetectorExtraFieldType.String, Value = (string)kv.Value });
            // Fields the observation never wrote keep their defaults: null type, IP and username,
            // false for success and the default DateTime for the timestamp.
            return new RObservation(writer.Type, writer.SourceIPAddress, writer.UTCTimestamp.ToLocalTime(), writer.IsSuccess, writer.Username, new RDataBag { Entries = entries.ToArray() });
        }

        /// <summary>
        /// The detector type and id are not read from the rule; the caller supplies them.
        /// </summary>
        public static RRuleModel ToRRuleModel(this IDetectorRule rule, string detectorType, Guid id)
        {
            return new RRuleModel(detectorType, rule.IsEnabled, rule.Priority, id, rule.Name, rule.LockoutDuration, rule.TriggerWindow, rule.OccurrencesCount, rule.Criteria.ToRDataBag());
        }

        private static Dictionary<string, object> ExtraDataBagToDictionary(IDetectorExtraDataBag info)
        {
            var data = new Dictionary<string, object>();
            foreach (var item in info.BaseFields)
            {
                // Each field's declared type selects the matching field-info subtype, so the typed
                // indexer returns a value of that kind. A field whose class disagrees with its
                // declared type makes the cast throw InvalidCastException, and an unlisted type
                // throws ArgumentOutOfRangeException. When two fields share a name, the later
                // one's value is kept.
                switch (item.Type)
                {
                    case DetectorExtraFieldType.Boolean:
                        DetectorExtraBooleanFieldInfo tbool = (DetectorExtraBooleanFieldInfo)item;
                        data[item.Name] = info[tbool];
                        break;
                    case DetectorExtraFieldType.String:
                        DetectorExtraStringFieldInfo tstring = (DetectorExtraStringFieldInfo)item;
                        data[item.Name] = info[tstring];
                        break;
                    case DetectorExtraFieldType.Integer:
                        DetectorExtraIntegerFieldInfo tint = (DetectorExtraIntegerFieldInfo)item;
                        data[item.Name] = info[tint];
                        break;
                    case DetectorExtraFieldType.DateTimeUTC:
                        DetectorExtraDateTimeUTCFieldInfo ttime = (DetectorExtraDateTimeUTCFieldInfo)item;
                        data[item.Name] = info[ttime];
                        break;
                    case DetectorExtraFieldType.MultipleString:
                        DetectorExtraMultipleStringFieldInfo multstring = (DetectorExtraMultipleStringFieldInfo)item;
                        data[item.Name] = info[multstring];
                        break;
                    case DetectorExtraFieldType.MultipleInteger:
                        DetectorExtraMultipleIntegerFieldInfo mulint = (DetectorExtraMultipleIntegerFieldInfo)item;
                        data[item.Name] = info[mulint];
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return data;
        }

        /// <summary>
        /// Receives an observation's data through the IObservationDataWriting callbacks and exposes
        /// it through read-only properties for ToRObservation.
        /// </summary>
        private class Writer : IObservationDataWriting
        {
            public string Type { get { return _type; } }
            public DateTime UTCTimestamp { get { return _utcTimestamp; } }
            public IPAddress SourceIPAddress { get { return _sourceIPAddress; } }
            public bool IsSuccess { get { return _isSuccess; } }
            public string Username { get { return _username; } }
            public Dictionary<string, object> Data { get { return _data; } }

            private string _type;
            private DateTime _utcTimestamp;
            private IPAddress _sourceIPAddress;
            private bool _isSuccess;
            private string _username;
            private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

            public void WriteString(string key, string value)
            {
                // Writing the same key twice keeps the last value, and because strings and longs
                // share one dictionary, a long can replace a string under the same key and the
                // reverse.
                _data[key] = value;
            }

            public void WriteLong(string key, long value)
            {
                _data[key] = value;
            }

            public void WriteTypeAndUTCTimestamp(string type, DateTime dateTime)
            {
                // Type and timestamp can only be set together. ToRObservation later calls
                // ToLocalTime on the timestamp, treating it as UTC.
                _type = type;
                _utcTimestamp = dateTime;
            }

            public void WriteIsSuccess(bool success)
            {
                _isSuccess = success;
            }

            public void WriteIPAddress(IPAddress address)
            {
                _sourceIPAddress = address;
            }

            public void WriteUsername(string username)
            {
                _username = username;
            }
        }
    }
}
