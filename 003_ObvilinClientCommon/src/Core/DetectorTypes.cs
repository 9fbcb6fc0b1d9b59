/*
 * Maps detector type names to the names of their observation types.
 */
using System;
using System.Collections.Generic;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.ClientCommon.Core
{
    public static class DetectorTypes
    {
        public const string WinlogonDetector = "Winlogon";
        public const string SMTPExchangeDetector = "SMTPExchange";
        public const string SQLLogonDetector = "SQLLogon";
        public const string CountryMetaDetector = "CountryMeta";

        public static string GetObservationType(string providerName)
        {
            // null maps to null, and Winlogon, SQLLogon and SMTPExchange take their names from
            // helper classes. Any other name gets "Observation" appended, so "CountryMeta" becomes
            // "CountryMetaObservation".
            switch (providerName)
            {
                case null:
                    return null;
                case WinlogonDetector:
                    return WinRDPRDSLogonObservationHelper.ObservationType;
                case SQLLogonDetector:
                    return SQLLogonObservationHelper.ObservationType;
                case SMTPExchangeDetector:
                    return SMTPExchangeObservationHelper.ObservationType;
                default:
                    return providerName + @"Observation";
            }
        }

        private static readonly Dictionary<string, string> _observationTypesByDetectorType = new Dictionary<string, string>();

        public static string GetObservationType<TDetectorRule, TDetectorObservation>([NotNull] this IDetector<TDetectorRule, TDetectorObservation> detector)
            where TDetectorRule : BaseRule
            where TDetectorObservation : BaseObservation, new()
        {
            // Checked explicitly because an extension method can be called on a null reference.
            if (detector == null)
            {
                throw new ArgumentNullException(@"detector");
            }

            // The detector's DetectorType is the key into _observationTypesByDetectorType, and
            // GetObservationType(string) supplies the value for a key that is not yet present.
            return _observationTypesByDetectorType.GetOrAdd(detector.DetectorType, dt => GetObservationType(dt));
        }
    }
}
