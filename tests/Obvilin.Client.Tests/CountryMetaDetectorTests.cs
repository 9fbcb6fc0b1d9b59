using System.Collections.Generic;
using System.Net;
using System.Reactive.Subjects;
using System.Threading;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;
using Xunit;

namespace Obvilin.Client.Tests
{
    public class CountryMetaDetectorTests
    {
        private class Listener : IDetectorObservationListener<CountryMetaDetectorObservation>
        {
            public readonly List<CountryMetaDetectorObservation> Recorded = new List<CountryMetaDetectorObservation>();
            public void RecordObservation(CountryMetaDetectorObservation observation) { Recorded.Add(observation); }
            public CancellationToken CancellationToken { get { return CancellationToken.None; } }
        }

        private class Lookup : IGeographicalCountryLookup
        {
            public string LookupCountryCodeForIPAddress(IPAddress address) { return address.ToString().StartsWith("203.") ? "SE" : "US"; }
            public string ReadableDatabaseVersion { get { return "1"; } }
            public string ReadableDatabaseType { get { return "test"; } }
        }

        private class OtherObservation : BaseObservation { }

        [Fact]
        public void OtherDetectorsObservationBecomesCountryObservation()
        {
            var bundle = new CountryMetaDetectorBundle();
            var listener = new Listener();
            bundle.StartObserver(listener);
            var observations = new Subject<ObservationAndObservationType>();
            var lookup = new BehaviorSubject<IGeographicalCountryLookup>(null);
            ((ICanHaveOtherDetectorObservations)bundle).SetOtherDetectorObservations(observations, new CurrentValue<IGeographicalCountryLookup>(lookup));
            var other = new OtherObservation { IP = "203.0.113.5", User = "bob", Success = false };

            lookup.OnNext(new Lookup());
            observations.OnNext(new ObservationAndObservationType(new BaseObservationAndID(other, 42), "WinlogonObservation"));

            var recorded = Assert.Single(listener.Recorded);
            Assert.Equal("SE", recorded.CountryCode);
            Assert.Equal("203.0.113.5", recorded.IP);
            Assert.Equal(42, recorded.RealObservationID);
            Assert.Equal("WinlogonObservation", recorded.RealObservationType);
        }

        [Fact]
        public void NewLookupDoesNotRecordTheLastObservationAgain()
        {
            var bundle = new CountryMetaDetectorBundle();
            var listener = new Listener();
            bundle.StartObserver(listener);
            var observations = new Subject<ObservationAndObservationType>();
            var lookup = new BehaviorSubject<IGeographicalCountryLookup>(new Lookup());
            ((ICanHaveOtherDetectorObservations)bundle).SetOtherDetectorObservations(observations, new CurrentValue<IGeographicalCountryLookup>(lookup));
            observations.OnNext(new ObservationAndObservationType(new BaseObservationAndID(new OtherObservation { IP = "203.0.113.5", User = "bob" }, 42), "WinlogonObservation"));

            lookup.OnNext(new Lookup());

            Assert.Single(listener.Recorded);
        }

        [Fact]
        public void RuleMatchesListedCountriesOrTheOthersWhenInverse()
        {
            SharedCountryInfo.ForceInitialization();
            var bundle = new CountryMetaDetectorBundle();
            var rule = new CountryMetaDetectorBundle.CountryMetaDetectorRule { IsEnabled = true, Countries = new[] { "se", "Norway" } };
            var swedish = new CountryMetaDetectorObservation { CountryCode = "SE" };
            var american = new CountryMetaDetectorObservation { CountryCode = "US" };
            Assert.True(bundle.RuleMatchesObservation(rule, swedish));
            Assert.False(bundle.RuleMatchesObservation(rule, american));
            rule.InverseMatch = true;
            Assert.False(bundle.RuleMatchesObservation(rule, swedish));
            Assert.True(bundle.RuleMatchesObservation(rule, american));
            Assert.False(bundle.RuleMatchesObservation(rule, new CountryMetaDetectorObservation { CountryCode = null }));
        }

        [Fact]
        public void OnlyFailureRuleSkipsSuccessfulLogons()
        {
            SharedCountryInfo.ForceInitialization();
            var bundle = new CountryMetaDetectorBundle();
            var rule = new CountryMetaDetectorBundle.CountryMetaDetectorRule { IsEnabled = true, OnlyFailure = true, Countries = new[] { "SE" } };
            Assert.False(bundle.RuleMatchesObservation(rule, new CountryMetaDetectorObservation { CountryCode = "SE", Success = true }));
            Assert.True(bundle.RuleMatchesObservation(rule, new CountryMetaDetectorObservation { CountryCode = "SE", Success = false }));
        }
    }
}
