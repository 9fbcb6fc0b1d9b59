using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obvilin.Client.Core;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Xunit;
using Adapter = Obvilin.ClientCommon.DetectorInfoAdapter<Obvilin.ClientCommon.Core.CountryMetaDetectorBundle.CountryMetaDetectorRule, Obvilin.ClientCommon.Core.CountryMetaDetectorObservation>;

namespace Obvilin.Client.Tests
{
    public class ObservationArchiveTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "obs" + Guid.NewGuid().ToString("N"));
        private readonly Adapter _adapter = Adapter.Get(new CountryMetaDetectorBundle());

        public void Dispose()
        {
            if (Directory.Exists(_folder)) Directory.Delete(_folder, true);
        }

        private ObservationStore Store()
        {
            return new ObservationStore(_adapter.DetectorType, _adapter.ObservationType, _adapter.ObservationFields, _folder);
        }

        private IDetectorObservation Observation(DateTime utc, string country)
        {
            return _adapter.ToIDetectorObservation(new CountryMetaDetectorObservation
            {
                IP = "203.0.113.5", User = "bob", Success = false, UTCTimestamp = utc,
                CountryCode = country, RealObservationType = "WinlogonObservation", RealObservationID = 42
            });
        }

        [Fact]
        public void ObservationIsArchivedAndReadBackByMonthAndID()
        {
            var time = new DateTime(2024, 3, 1, 10, 0, 0, DateTimeKind.Utc);
            IReadOnlyDictionary<IDetectorObservation, int> ids = null;
            Store().InsertObservation(new[] { Observation(time, "SE") }, d => ids = d);

            var stored = Store().GetSpecificObservations(2024, 3, ids.Values.ToArray()).Single();
            var back = (CountryMetaDetectorObservation)_adapter.ReadBackObservation(stored);
            Assert.Equal("SE", back.CountryCode);
            Assert.Equal(42, back.RealObservationID);
            Assert.Equal("203.0.113.5", back.IP);
            Assert.Equal("bob", back.User);
            Assert.Equal(time, back.UTCTimestamp);
            Assert.Empty(Store().GetSpecificObservations(2024, 4, ids.Values.ToArray()));
        }

        [Fact]
        public void RangeIsReadLateToEarlyAcrossMonthsAndLeavesOutTimesOutside()
        {
            var store = Store();
            store.InsertObservation(new[]
            {
                Observation(new DateTime(2024, 2, 28, 23, 0, 0, DateTimeKind.Utc), "FEB"),
                Observation(new DateTime(2024, 3, 20, 0, 0, 0, DateTimeKind.Utc), "MAR20"),
                Observation(new DateTime(2024, 4, 2, 0, 0, 0, DateTimeKind.Utc), "APR"),
                Observation(new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc), "MAR1"),
            });

            var countries = store.QueryStreamObservationsOrderedLateToEarly(new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2024, 4, 1, 0, 0, 0, DateTimeKind.Utc))
                .Select(o => ((CountryMetaDetectorObservation)_adapter.ReadBackObservation(o.Observation)).CountryCode);
            Assert.Equal(new[] { "MAR20", "MAR1" }, countries);
        }

        [Fact]
        public void RuleStoredAsItsCriteriaXmlReadsBackAndStillMatches()
        {
            SharedCountryInfo.ForceInitialization();
            var bundle = new CountryMetaDetectorBundle();
            var rule = new CountryMetaDetectorBundle.CountryMetaDetectorRule { Name = "r", IsEnabled = true, Countries = new[] { "SE" }, OnlyFailure = true };
            var xml = _adapter.ToIDetectorRule(rule).Criteria.ToXElement("Criteria").ToString();

            var stored = new DetectorRule("r", 1, true, TimeSpan.FromHours(1), 1, TimeSpan.FromHours(1), _adapter.ObservationType, _adapter.RuleCriteriaFields);
            stored.Criteria.PopulateFromXElement("Criteria", xml);
            var back = (CountryMetaDetectorBundle.CountryMetaDetectorRule)_adapter.ReadBackRule(stored);

            Assert.Equal(new[] { "SE" }, back.Countries);
            Assert.True(back.OnlyFailure);
            Assert.True(bundle.RuleMatchesObservation(back, new CountryMetaDetectorObservation { CountryCode = "SE", Success = false }));
        }
    }
}
