using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Obvilin.ProviderInterface
{
    /// <summary>
    /// One event seen by a detector: who tried, from where, when, and whether it succeeded. The
    /// engine locks an observation when it records it, and a locked one is not taken again.
    /// </summary>
    [Serializable]
    public abstract class BaseObservation
    {
        private int _locked;

        public string User { get; set; }
        public IPAddress IPAddress { get; set; }

        /// <summary>
        /// IPAddress as text; setting it parses the text (null when it does not parse).
        /// </summary>
        public string IP
        {
            get { return IPAddress == null ? null : Obvilin.ClientCommon.Core.IPInterning.ToString(IPAddress); }
            set { IPAddress = Obvilin.ClientCommon.Core.IPInterning.TryParse(value); }
        }
        public bool Success { get; set; }
        public DateTime UTCTimestamp { get; set; }

        /// <summary>
        /// Returns true only for the call that locks it.
        /// </summary>
        public bool LockForChanges()
        {
            return Interlocked.Exchange(ref _locked, 1) == 0;
        }
    }

    /// <summary>
    /// A detector rule: OccurrencesCount matching observations within TriggerWindow lock the
    /// address out for LockoutDuration.
    /// </summary>
    [Serializable]
    public abstract class BaseRule
    {
        public string Name { get; set; }
        public int Priority { get; set; }
        public bool IsEnabled { get; set; }
        public TimeSpan TriggerWindow { get; set; }
        public int OccurrencesCount { get; set; }
        public TimeSpan LockoutDuration { get; set; }
    }

    public interface IDetectorObservationListener<in TObservation> where TObservation : BaseObservation
    {
        void RecordObservation(TObservation observation);
        CancellationToken CancellationToken { get; }
    }

    /// <summary>
    /// The detector plug-in contract. Classes with a DetectorAttribute that implement it are found
    /// by DetectorBundleDiscovery.
    /// </summary>
    public interface IDetector<TRule, TObservation>
        where TRule : BaseRule
        where TObservation : BaseObservation, new()
    {
        void UseLocation(string pathToDetectorFolder);
        string UsageWarning { get; }
        string FriendlyDetectorName { get; }
        string DetectorType { get; }
        string ObservationType { get; }
        TRule[] GetDefaultRules();
        KeyValuePair<string, string>[] FormatObservationInfo(TObservation observation);
        string UserOrOtherOriginDescription(TObservation observation);
        KeyValuePair<string, string>[] FormatRuleInfo(TRule rule);
        string FormatCompositeAccountName(TObservation observation);
        string GetAccessReportFormattedExtra(TObservation observation);
        void StartObserver(IDetectorObservationListener<TObservation> observationListener);
        bool RuleMatchesObservation(TRule rule, TObservation observation);
        ProviderAvailabilityResult CanRunInEnvironment { get; }
        bool IsIgnorableDuplicate(TObservation earlierObservation, TObservation laterObservation);
        bool IsIgnorableOtherReason(TObservation observation);
    }

    public static class DetectorFormattingExtensions
    {
        /// <summary>
        /// One line for an observation (in a list of earlier ones): its time, address, account and the detector's info pairs.
        /// </summary>
        public static string FormatObservationInfoBrief<TRule, TObservation>(this IDetector<TRule, TObservation> detector, TObservation observation)
            where TRule : BaseRule
            where TObservation : BaseObservation, new()
        {
            var parts = new List<string> { observation.UTCTimestamp.ToString("u"), observation.IP, detector.UserOrOtherOriginDescription(observation) };
            foreach (var kv in detector.FormatObservationInfo(observation))
                parts.Add(kv.Key + ": " + kv.Value);
            return string.Join("; ", parts);
        }
    }

    public static class DetectorPriority
    {
        public const int List = 1;
    }

    /// <summary>
    /// Marks a detector or blacklist provider class; lower priorities come first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DetectorAttribute : Attribute
    {
        public DetectorAttribute()
        {
        }

        public DetectorAttribute(int priority)
        {
            Priority = priority;
        }

        public int Priority { get; private set; }
    }

    public static class ObvilinDetectorRegistrationAttribute
    {
        public const int GlobalBlacklist = 2;
        public const int LocalBlacklist = 3;
    }

    /// <summary>
    /// Marks a rule or observation property that is stored and shown as extra data, under
    /// FieldName, with FriendlyName as its label.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExtraInfoAttribute : Attribute
    {
        public ExtraInfoAttribute(string fieldName)
            : this(fieldName, fieldName)
        {
        }

        public ExtraInfoAttribute(string friendlyName, string fieldName)
        {
            FriendlyName = friendlyName;
            FieldName = fieldName;
        }

        public string FriendlyName { get; private set; }
        public string FieldName { get; private set; }
    }
}
