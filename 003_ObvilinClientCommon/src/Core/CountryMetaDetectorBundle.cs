/*
 * Turns observations recorded by other detectors into country meta observations and matches them
 * against per-country rules. SetOtherDetectorObservations subscribes to the other detectors'
 * stream and waits until a country lookup is available. For each source observation,
 * MakeMetaObservation copies the IP, status, timestamp and user, resolves a country code and
 * passes the result to the listener given to StartObserver. RuleMatchesObservation combines a
 * rule's enabled flag, its failure-only setting and CountryMetaDetectorRule.CheckCountry, which
 * hands set membership to SpeedyCountryLookup. StartObserver has to run before source observations
 * arrive, because meta observations made while no listener is set are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using Obvilin.ClientCommon.WPF;
using Obvilin.ProviderInterface;
using Obvilin.ProviderInterface.Annotations;

namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// DetectorBundleDiscovery.Discover only instantiates classes that carry this attribute
    /// directly, so without it this bundle is never found; Activator.CreateInstance also needs the
    /// class to keep a parameterless constructor.
    /// </summary>
    [Detector(int.MaxValue)]
    public class CountryMetaDetectorBundle : IDetector<CountryMetaDetectorBundle.CountryMetaDetectorRule, CountryMetaDetectorObservation>, ICanHaveOtherDetectorObservations
    {
        /// <summary>
        /// A zero-length array has no elements to change, so this one instance is handed out for
        /// every default-rules request and no country rule exists until one is configured.
        /// </summary>
        private static readonly CountryMetaDetectorRule[] _empty = { };

        /// <summary>
        /// Set by StartObserver and read once per meta observation; null until then.
        /// </summary>
        private IDetectorObservationListener<CountryMetaDetectorObservation> _observationListener;

        public void UseLocation(string pathToDetectorFolder)
        {
            // nothing to do here
        }

        public string UsageWarning
        {
            get { return null; }
        }

        public string FriendlyDetectorName
        {
            get { return ClientTools.Loc(@"Detectors.CountryMeta.FriendlyName"); }
        }

        public CountryMetaDetectorRule[] GetDefaultRules()
        {
            return _empty;
        }

        public string DetectorType
        {
            get { return DetectorTypes.CountryMetaDetector; }
        }

        public string ObservationType
        {
            get { return DetectorObservationConstants.CountryMetaObservationType; }
        }

        /// <summary>
        /// Gives a single localized country-code row, or an empty array when the lookup produced
        /// null, empty or whitespace.
        /// </summary>
        public KeyValuePair<string, string>[] FormatObservationInfo(CountryMetaDetectorObservation observation)
        {
            var info = new List<KeyValuePair<string, string>>();

            var countryCode = observation.CountryCode;
            if (!string.IsNullOrWhiteSpace(countryCode))
            {
                info.Add(new KeyValuePair<string, string>(ClientTools.Loc(@"Detectors.CountryMeta.CountryCode"), countryCode));
            }

            return info.ToArray();
        }

        public string UserOrOtherOriginDescription(CountryMetaDetectorObservation observation)
        {
            return observation.User;
        }

        /// <summary>
        /// A null Countries adds no country row, but an empty array still adds one with an empty
        /// value. The status row is always added: OnlyFailed when OnlyFailure is true, and All when
        /// it is false or null.
        /// </summary>
        public KeyValuePair<string, string>[] FormatRuleInfo(CountryMetaDetectorRule rule)
        {
            var info = new List<KeyValuePair<string, string>>();

            var countries = rule.Countries;
            if (countries != null)
            {
                info.Add(new KeyValuePair<string, string>(ClientTools.Loc(@"Detectors.CountryMeta.Countries"), string.Join(@", ", countries)));
            }

            if (rule.OnlyFailure == true)
            {
                info.Add(new KeyValuePair<string, string>(ClientTools.Loc(@"Detectors.CountryMeta.HandleFailedAndSucceededStatuses"), ClientTools.Loc(@"Detectors.CountryMeta.HandleFailedAndSucceededStatuses.OnlyFailed")));
            }
            else
            {
                info.Add(new KeyValuePair<string, string>(ClientTools.Loc(@"Detectors.CountryMeta.HandleFailedAndSucceededStatuses"), ClientTools.Loc(@"Detectors.CountryMeta.HandleFailedAndSucceededStatuses.All")));
            }

            return info.ToArray();
        }

        public string FormatCompositeAccountName(CountryMetaDetectorObservation observation)
        {
            return observation.User;
        }

        public string GetAccessReportFormattedExtra(CountryMetaDetectorObservation observation)
        {
            return null;
        }

        public bool RuleMatchesObservation(CountryMetaDetectorRule rule, CountryMetaDetectorObservation observation)
        {
            // A null OnlyFailure counts as false, so the rule then handles both failed and
            // successful observations.
            var onlyFailed = rule.OnlyFailure == true;
            // Equivalent to !onlyFailed || !Success. For example, OnlyFailure true with a
            // successful source observation gives false, and the rule cannot match.
            var shouldHandleObservation = (onlyFailed && !observation.Success) || (!onlyFailed);

            // All three must hold, and CheckCountry returns false for a rule without countries,
            // even an inverse one.
            return rule.IsEnabled && shouldHandleObservation && rule.CheckCountry(observation.CountryCode);
        }

        public ProviderAvailabilityResult CanRunInEnvironment
        {
            get { return ProviderAvailabilityResult.IsAvailable; }
        }

        public bool IsIgnorableDuplicate(CountryMetaDetectorObservation earlierObservation, CountryMetaDetectorObservation laterObservation)
        {
            return false;
        }

        public bool IsIgnorableOtherReason(CountryMetaDetectorObservation observation)
        {
            return false;
        }

        /// <summary>
        /// Only stores the listener; the meta observations themselves come from the subscription
        /// made in SetOtherDetectorObservations.
        /// </summary>
        public void StartObserver(IDetectorObservationListener<CountryMetaDetectorObservation> observationListener)
        {
            _observationListener = observationListener;
        }

        private void MakeMetaObservation(BaseObservationAndID otherObservationAndID, string observationType, CurrentValue<IGeographicalCountryLookup> countryLookup)
        {
            // Copied to a local so the null check and the RecordObservation call use the same
            // reference.
            var observationListener = _observationListener;
            if (observationListener == null)
            {
                return;
            }

            var otherObservation = otherObservationAndID.Observation;
            // RealObservationID and RealObservationType point the meta observation back at the
            // source observation it was derived from, and the country code is resolved from that
            // source's IP address.
            var metaObservation = new CountryMetaDetectorObservation()
            {
                IP = otherObservation.IP,
                Success = otherObservation.Success,
                UTCTimestamp = otherObservation.UTCTimestamp,
                User = otherObservation.User,

                RealObservationID = otherObservationAndID.ObservationID,
                RealObservationType = observationType,

                CountryCode = GetCountry(otherObservation.IPAddress, countryLookup)
            };

            observationListener.RecordObservation(metaObservation);
        }

        private string GetCountry(IPAddress otherObservationIPAddress, CurrentValue<IGeographicalCountryLookup> countryLookup)
        {
            // Reads countryLookup.Value when each observation is processed, not the value that was
            // current when the subscription was made.
            return countryLookup.Value.LookupCountryCodeForIPAddress(otherObservationIPAddress);
        }

        void ICanHaveOtherDetectorObservations.SetOtherDetectorObservations(IObservable<ObservationAndObservationType> detectorObservations, CurrentValue<IGeographicalCountryLookup> countryLookup)
        {
            // CombineLatest holds back observations until a non-null lookup exists. Afterwards
            // each new source observation makes one meta observation; later lookup values are
            // read through countryLookup.Value and emit nothing themselves.
            detectorObservations.CombineLatest(countryLookup.Observable.Where(d => d != null).Take(1), Tuple.Create).Subscribe(t =>
            {
                var observationAndObservationType = t.Item1;
                // Only the source observation is taken from the tuple; its type string is passed
                // on so the meta observation can record it.
                MakeMetaObservation(observationAndObservationType.ObservationAndID, observationAndObservationType.ObservationType, countryLookup);
            });
        }

        /// <summary>
        /// A user-configured rule: Countries and InverseMatch together decide which country codes
        /// match, and every assignment to Countries rebuilds the structure that CheckCountry uses.
        /// </summary>
        public class CountryMetaDetectorRule : BaseRule
        {
            private string[] _countries;
            private SpeedyCountryLookup _speedyCountryLookup;

            public CountryMetaDetectorRule()
            {

            }

            [ExtraInfo("Only failure", "onlyFailure")]
            public bool? OnlyFailure { get; set; }

            [ExtraInfo("Inverse rule", "inverseMatch")]
            public bool? InverseMatch { get; set; }

            [ExtraInfo("Countries", "countries")]
            public string[] Countries
            {
                get { return _countries; }
                set
                {
                    // Drops null entries and any entry that is not exactly two characters long,
                    // then upper-cases the rest, so { "de", "FRA", null } becomes { "DE" }.
                    // Duplicates survive here but collapse in SpeedyCountryLookup's HashSet.
                    _countries = value == null ? null : value.Where(str => str != null && str.Length == 2).Select(str => str.ToUpperInvariant()).ToArray();
                    // Must come after the assignment above, because the lookup is built from
                    // _countries.
                    MakeSpeedyCountryLookup();
                }
            }

            private void MakeSpeedyCountryLookup()
            {
                if (_countries == null)
                {
                    _speedyCountryLookup = null;
                    return;

                }

                _speedyCountryLookup = new SpeedyCountryLookup(_countries);
            }

            internal bool CheckCountry(string countryCode)
            {
                var speedyCountryLookup = _speedyCountryLookup;
                // The missing-list check runs before InverseMatch is applied, so an inverse rule
                // without countries matches nothing.
                if (speedyCountryLookup == null)
                {
                    return false;
                }

                // These fixed values, and a null or empty code, are rejected before both the
                // lookup and the inversion, so they never match, not even under an inverse rule.
                if (countryCode == @"foobar")
                {
                    return false;
                }
                if (countryCode == @"::1")
                {
                    return false;
                }
                if (countryCode == @"127.0.0.1")
                {
                    return false;
                }

                if (string.IsNullOrEmpty(countryCode))
                {
                    return false;
                }

                // Membership result from SpeedyCountryLookup; its internal complement storage is
                // separate from InverseMatch.
                var checkCountryResult = speedyCountryLookup.CheckCountry(countryCode);
                // A null InverseMatch counts as false. Example: Countries { "US" } with
                // InverseMatch true matches "FR" but not "US".
                var isInverse = InverseMatch == true;
                if (!isInverse)
                {
                    return checkCountryResult;
                }

                else
                {
                    return !checkCountryResult;
                }
            }
        }

        /// <summary>
        /// Membership test over a country list that stores either the list itself or its complement
        /// against SharedCountryInfo.CountriesByCode, whichever is smaller; _inverse records which
        /// of the two is kept.
        /// </summary>
        internal class SpeedyCountryLookup
        {
            private static readonly StringComparer _countryCodeStringComparer = StringComparer.OrdinalIgnoreCase;
            private readonly HashSet<string> _countryLookup;
            private readonly bool _inverse;

            public SpeedyCountryLookup(IList<string> countryCodes)
            {
                // Duplicates collapse here, so the size comparison below counts distinct codes.
                var countryLookup = new HashSet<string>(countryCodes, _countryCodeStringComparer);
                var countriesByCode = SharedCountryInfo.CountriesByCode;

                // If there is some unknown country code, use the lookup with that unknown country,
                // as it doesn't make any difference in country resolution and it avoids adding all countries to the list.
                var unknownCountryCode = countryCodes.Any(c => !countriesByCode.ContainsKey(c));
                if (unknownCountryCode)
                {
                    _countryLookup = countryLookup;
                    _inverse = false;
                    return;
                }

                // Select the smallest amount of country codes for checking.
                var defaultHalfAmount = countriesByCode.Count / 2;
                // A count equal to half, and an empty list, fall through to direct storage; an
                // empty list therefore matches nothing.
                if (countryLookup.Count > defaultHalfAmount)
                {
                    var inverseCountryLookup = new HashSet<string>(countriesByCode.Keys, _countryCodeStringComparer);
                    foreach (var countryCode in countryLookup)
                    {
                        // Remove uses the case-insensitive comparer, so selected codes leave the
                        // complement whatever their case.
                        inverseCountryLookup.Remove(countryCode);
                    }

                    _countryLookup = inverseCountryLookup;
                    _inverse = true;
                    return;
                }

                // use the default when checking is faster with the default list
                _countryLookup = countryLookup;
                _inverse = false;
            }

            public bool CheckCountry(string countryCode)
            {
                var countryLookup = _countryLookup;
                if (countryLookup == null)
                {
                    return false;
                }

                // The same values are rejected as in CountryMetaDetectorRule.CheckCountry, and a
                // rejected code gives false even when _inverse is true.
                if (countryCode == @"foobar")
                {
                    return false;
                }
                if (countryCode == @"::1")
                {
                    return false;
                }
                if (countryCode == @"127.0.0.1")
                {
                    return false;
                }

                if (string.IsNullOrEmpty(countryCode))
                {
                    return false;
                }

                // When _inverse is set, the set holds the known codes that were not selected, so
                // absence means selected; for example, "FR" missing from the complement returns
                // true.
                if (!_inverse)
                {
                    return _countryLookup.Contains(countryCode);
                }
                else
                {
                    return !_countryLookup.Contains(countryCode);
                }
            }
        }
    }

    /// <summary>
    /// Discover rejects detectors whose observation type is not serializable, so this attribute is
    /// required.
    /// </summary>
    [Serializable]
    public class CountryMetaDetectorObservation : BaseObservation
    {
        public CountryMetaDetectorObservation()
        {
            
        }

        [ExtraInfo("Country code", "countryCode")]
        public string CountryCode         { get; set; }

        [ExtraInfo("realObservationType")]
        public string RealObservationType { get; set; }

        [ExtraInfo("realObservationID")]
        public long?  RealObservationID   { get; set; }
        
        public override string ToString()
        {
            var observationToString = string.Format("[{0}, {1}, {2}, {3}]", IPAddress, UTCTimestamp.ToString(@"yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK") + "Z", Success ? @"Success" : @"Failure", User);
            // The meta-specific values come first, followed by the base fields (IP address,
            // timestamp, status, user) in brackets.
            return string.Format("CountryCode={0}, RealObservationType={1}, RealObservationID={2}, PartialObservation={3}", CountryCode, RealObservationType, RealObservationID, observationToString);
        }
    }
}
