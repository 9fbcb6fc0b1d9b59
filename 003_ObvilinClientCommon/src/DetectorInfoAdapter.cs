using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using Obvilin.Client;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon
{
    /// <summary>
    /// A detector's names and fields, and the conversions between its own rule and observation
    /// classes and the engine's IDetectorRule / IDetectorObservation, whatever the detector.
    /// </summary>
    public interface IDetectorInfoAdapterGeneric
    {
        string DetectorType { get; }
        string ObservationType { get; }
        bool IsMetaDetector { get; }
        DetectorExtraFieldInfo[] RuleCriteriaFields { get; }
        DetectorExtraFieldInfo[] ObservationFields { get; }
        IDetectorRule ToIDetectorRule(BaseRule rule);
        BaseRule ReadBackRule(IDetectorRule rule);
        IDetectorObservation ToIDetectorObservation(BaseObservation observation);
        BaseObservation ReadBackObservation(IDetectorObservation observation);
        string GetAccessReportFormattedAccount(BaseObservation observation);
        string GetAccessReportFormattedExtra(BaseObservation observation);
    }

    /// <summary>
    /// The extra fields are the rule's and observation's properties marked with ExtraInfo: the
    /// property type gives the field type (bool?, string, long?, DateTime?, string[], long[]).
    /// One adapter per detector class.
    /// </summary>
    public class DetectorInfoAdapter<TRule, TObservation> : IDetectorInfoAdapterGeneric
        where TRule : BaseRule, new()
        where TObservation : BaseObservation, new()
    {
        private static readonly ConcurrentDictionary<Type, DetectorInfoAdapter<TRule, TObservation>> _adapters = new ConcurrentDictionary<Type, DetectorInfoAdapter<TRule, TObservation>>();

        private readonly IDetector<TRule, TObservation> _detector;
        private readonly string _observationType;
        private readonly DetectorExtraFieldInfo[] _ruleCriteriaFields;
        private readonly DetectorExtraFieldInfo[] _observationFields;

        private DetectorInfoAdapter(IDetector<TRule, TObservation> detector)
        {
            _detector = detector;
            _observationType = detector.GetObservationType();
            _ruleCriteriaFields = FieldsOf(typeof(TRule));
            _observationFields = FieldsOf(typeof(TObservation));
        }

        public static DetectorInfoAdapter<TRule, TObservation> Get(IDetector<TRule, TObservation> detector)
        {
            return _adapters.GetOrAdd(detector.GetType(), t => new DetectorInfoAdapter<TRule, TObservation>(detector));
        }

        public IDetector<TRule, TObservation> Detector { get { return _detector; } }
        public string DetectorType { get { return _detector.DetectorType; } }
        public string ObservationType { get { return _observationType; } }
        public bool IsMetaDetector { get { return _detector is ICanHaveOtherDetectorObservations; } }
        public DetectorExtraFieldInfo[] RuleCriteriaFields { get { return _ruleCriteriaFields; } }
        public DetectorExtraFieldInfo[] ObservationFields { get { return _observationFields; } }

        public IDetectorRule ToIDetectorRule(BaseRule rule)
        {
            var result = new DetectorRule(rule.Name, rule.Priority, rule.IsEnabled, rule.TriggerWindow, rule.OccurrencesCount, rule.LockoutDuration, _observationType, _ruleCriteriaFields);
            CopyToBag(rule, _ruleCriteriaFields, result.Criteria);
            return result;
        }

        public BaseRule ReadBackRule(IDetectorRule rule)
        {
            var result = new TRule
            {
                Name = rule.Name,
                Priority = rule.Priority,
                IsEnabled = rule.IsEnabled,
                TriggerWindow = rule.TriggerWindow,
                OccurrencesCount = rule.OccurrencesCount,
                LockoutDuration = rule.LockoutDuration
            };
            CopyFromBag(rule.Criteria, _ruleCriteriaFields, result);
            return result;
        }

        public IDetectorObservation ToIDetectorObservation(BaseObservation observation)
        {
            var result = new DetectorObservation(observation.IPAddress, observation.UTCTimestamp, observation.Success, observation.User, _observationType, _observationFields);
            CopyToBag(observation, _observationFields, result.ExtraInfo);
            return result;
        }

        public BaseObservation ReadBackObservation(IDetectorObservation observation)
        {
            var result = new TObservation
            {
                IPAddress = observation.SourceIPAddress,
                UTCTimestamp = observation.UTCTimestamp,
                Success = observation.IsSuccess,
                User = observation.UserName
            };
            CopyFromBag(observation.ExtraInfo, _observationFields, result);
            return result;
        }

        public string GetAccessReportFormattedAccount(BaseObservation observation)
        {
            return _detector.FormatCompositeAccountName((TObservation)observation);
        }

        public string GetAccessReportFormattedExtra(BaseObservation observation)
        {
            return _detector.GetAccessReportFormattedExtra((TObservation)observation);
        }

        private static DetectorExtraFieldInfo[] FieldsOf(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Select(p => new { p, a = (ExtraInfoAttribute)p.GetCustomAttributes(typeof(ExtraInfoAttribute), true).FirstOrDefault() })
                .Where(x => x.a != null)
                .Select(x =>
                {
                    var field = MakeField(x.p.PropertyType, x.a.FieldName, x.a.FriendlyName);
                    field.SetPropertyName(x.p.Name);
                    return field;
                })
                .ToArray();
        }

        private static DetectorExtraFieldInfo MakeField(Type propertyType, string name, string displayName)
        {
            if (propertyType == typeof(bool?)) return DetectorExtraFieldInfo.BooleanField(name, displayName);
            if (propertyType == typeof(string)) return DetectorExtraFieldInfo.StringField(name, displayName);
            if (propertyType == typeof(long?)) return DetectorExtraFieldInfo.IntegerField(name, displayName);
            if (propertyType == typeof(DateTime?)) return DetectorExtraFieldInfo.DateTimeUTCField(name, displayName);
            if (propertyType == typeof(string[])) return DetectorExtraFieldInfo.MultipleStringField(name, displayName);
            if (propertyType == typeof(long[])) return DetectorExtraFieldInfo.MultipleIntegerField(name, displayName);
            throw new NotSupportedException("ExtraInfo property type " + propertyType + " of field " + name);
        }

        private static void CopyToBag(object source, DetectorExtraFieldInfo[] fields, IDetectorExtraDataBag bag)
        {
            foreach (var field in fields)
            {
                object value = source.GetType().GetProperty(field.PropertyName).GetValue(source, null);
                switch (field.Type)
                {
                    case DetectorExtraFieldType.Boolean: bag[(DetectorExtraBooleanFieldInfo)field] = (bool?)value; break;
                    case DetectorExtraFieldType.String: bag[(DetectorExtraStringFieldInfo)field] = (string)value; break;
                    case DetectorExtraFieldType.Integer: bag[(DetectorExtraIntegerFieldInfo)field] = (long?)value; break;
                    case DetectorExtraFieldType.DateTimeUTC: bag[(DetectorExtraDateTimeUTCFieldInfo)field] = (DateTime?)value; break;
                    case DetectorExtraFieldType.MultipleString: bag[(DetectorExtraMultipleStringFieldInfo)field] = (string[])value; break;
                    case DetectorExtraFieldType.MultipleInteger: bag[(DetectorExtraMultipleIntegerFieldInfo)field] = (long[])value; break;
                }
            }
        }

        /// <summary>
        /// Fields are found in the bag by name, so a bag made with other field objects of the same
        /// names (a stored rule or observation) reads back too; a field the bag lacks stays unset.
        /// </summary>
        private static void CopyFromBag(IDetectorExtraDataBagRead bag, DetectorExtraFieldInfo[] fields, object target)
        {
            foreach (var field in fields)
            {
                var bagField = bag.GetFieldInfo(field.Name);
                if (bagField == null || bagField.Type != field.Type) continue;
                object value = null;
                switch (field.Type)
                {
                    case DetectorExtraFieldType.Boolean: value = bag[(DetectorExtraBooleanFieldInfo)bagField]; break;
                    case DetectorExtraFieldType.String: value = bag[(DetectorExtraStringFieldInfo)bagField]; break;
                    case DetectorExtraFieldType.Integer: value = bag[(DetectorExtraIntegerFieldInfo)bagField]; break;
                    case DetectorExtraFieldType.DateTimeUTC: value = bag[(DetectorExtraDateTimeUTCFieldInfo)bagField]; break;
                    case DetectorExtraFieldType.MultipleString: value = bag[(DetectorExtraMultipleStringFieldInfo)bagField]; break;
                    case DetectorExtraFieldType.MultipleInteger: value = bag[(DetectorExtraMultipleIntegerFieldInfo)bagField]; break;
                }
                target.GetType().GetProperty(field.PropertyName).SetValue(target, value, null);
            }
        }
    }
}
