using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obvilin.Client.Core;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Xunit;
using Rule = Obvilin.ClientCommon.Core.CountryMetaDetectorBundle.CountryMetaDetectorRule;

namespace Obvilin.Client.Tests
{
    // The detection engine's rule-matching store (SQLite), built for a detector as the engine builds it.
    public class MatchingStoreTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "ms" + Guid.NewGuid().ToString("N"));
        private readonly DateTime _t0 = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        private readonly Guid _rule = Guid.NewGuid();

        private MatchingStore NewStore()
        {
            Directory.CreateDirectory(_dir);
            return new MatchingStore(DetectorInfoAdapter<Rule, CountryMetaDetectorObservation>.Get(new CountryMetaDetectorBundle()), _dir);
        }

        private MatchingStore.CachedRuleMatches Match(int minutes, int id)
        {
            return new MatchingStore.CachedRuleMatches(_t0.AddMinutes(minutes), id);
        }

        public void Dispose()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        [Fact]
        public void MatchesPerAddressTriggerABanThatExpires()
        {
            var store = NewStore();
            store.AddCachedRuleMatches("203.0.113.5", _rule, "h1", new[] { Match(2, 2), Match(0, 1) });
            store.AddCachedRuleMatches("198.51.100.9", _rule, "h1", new[] { Match(1, 3) });

            var all = store.GetCachedRuleMatchesMultiIPOrderedTimestampDescending(new[] { "203.0.113.5", "198.51.100.9" }, _rule, "h1", _t0.AddMinutes(-1), false);
            Assert.Equal(new[] { 2, 1 }, all["203.0.113.5"].Select(m => m.ObservationID));
            Assert.Equal(new[] { 3 }, all["198.51.100.9"].Select(m => m.ObservationID));
            Assert.Equal(new[] { 2 }, store.GetCachedRuleMatchesOrderedTimestampDescending("203.0.113.5", _rule, "h1", _t0.AddMinutes(1), false).Select(m => m.ObservationID));

            var info = new MatchingStore.ObservationInfoModel(new Dictionary<MatchingStore.ObservationInfoYearMonthModel, int[]> { { new MatchingStore.ObservationInfoYearMonthModel(2024, 5), new[] { 1, 2 } } });
            store.UpdateRuleTriggered(_rule, "h1", "203.0.113.5", _t0.AddMinutes(2), info, _t0.AddMinutes(30));
            var triggered = Assert.Single(store.GetAllRuleTriggered());
            Assert.Equal("203.0.113.5", triggered.IPAddress.ToString());
            Assert.Equal(_rule, triggered.RuleID);
            Assert.Equal(new[] { 1, 2 }, triggered.ObservationInfo.ObservationsGroupedByYearMonth.Single().Value);

            var tracker = store.MakeTriggeredRuleChangeTracker();
            store.RemoveExpiredRuleTriggered(_t0.AddMinutes(29), tracker);
            Assert.Single(store.GetAllRuleTriggered());
            Assert.False(tracker.HasChanges);
            store.RemoveExpiredRuleTriggered(_t0.AddMinutes(30), tracker);
            Assert.Empty(store.GetAllRuleTriggered());
            Assert.Equal(new[] { "203.0.113.5" }, tracker.ChangesForIPAddresses);
        }

        [Fact]
        public void SuccessHidesEarlierMatchesAndPardonClearsTheAddress()
        {
            var store = NewStore();
            store.AddCachedRuleMatches("203.0.113.5", _rule, "h1", new[] { Match(5, 3), Match(1, 1) });
            store.AddCachedSuccesses("203.0.113.5", new[] { new MatchingStore.CachedSuccess(_t0.AddMinutes(3), 2) });

            Assert.Equal(new[] { 3 }, store.GetCachedRuleMatchesOrderedTimestampDescending("203.0.113.5", _rule, "h1", _t0, true).Select(m => m.ObservationID));
            Assert.Equal(new[] { 3, 1 }, store.GetCachedRuleMatchesOrderedTimestampDescending("203.0.113.5", _rule, "h1", _t0, false).Select(m => m.ObservationID));

            store.UpdateRuleTriggered(_rule, "h1", "203.0.113.5", _t0.AddMinutes(5), new MatchingStore.ObservationInfoModel(new Dictionary<MatchingStore.ObservationInfoYearMonthModel, int[]>()), _t0.AddDays(1));
            var tracker = store.MakeTriggeredRuleChangeTracker();
            store.RemoveMatchesForIPAddresses(new[] { "203.0.113.5" }, tracker);
            Assert.Empty(store.GetAllRuleTriggered());
            Assert.Null(store.GetCachedRuleMatchesOrderedTimestampDescending("203.0.113.5", _rule, "h1", _t0, false));
            Assert.Contains("203.0.113.5", tracker.ChangesForIPAddresses);
        }

        [Fact]
        public void ChangedRuleDropsItsMatchesAndBans()
        {
            var store = NewStore();
            store.AddCachedRuleMatches("203.0.113.5", _rule, "h1", new[] { Match(1, 1) });
            store.UpdateRuleTriggered(_rule, "h1", "203.0.113.5", _t0.AddMinutes(1), new MatchingStore.ObservationInfoModel(new Dictionary<MatchingStore.ObservationInfoYearMonthModel, int[]>()), _t0.AddDays(1));

            store.InvalidateRuleIfMatchHashHasChanged(_rule, "h1");
            Assert.Single(store.GetAllRuleTriggered());
            store.InvalidateRuleIfMatchHashHasChanged(_rule, "h2");
            Assert.Empty(store.GetAllRuleTriggered());
            Assert.Null(store.GetCachedRuleMatchesOrderedTimestampDescending("203.0.113.5", _rule, "h1", _t0, false));
        }

        [Fact]
        public void MatchesOutOfOrderAreRefused()
        {
            var store = NewStore();
            Assert.Throws<ArgumentException>(() => store.AddCachedRuleMatches("203.0.113.5", _rule, "h1", new[] { Match(0, 1), Match(2, 2) }));
        }

        [Fact]
        public void ChangedRuleKeepsTheMatchesOfItsCurrentHash()
        {
            var store = NewStore();
            store.AddCachedRuleMatches("203.0.113.5", _rule, "h1", new[] { Match(1, 1) });
            store.AddCachedRuleMatches("198.51.100.9", _rule, "h2", new[] { Match(2, 2) });

            store.InvalidateRuleIfMatchHashHasChanged(_rule, "h2");

            Assert.Null(store.GetCachedRuleMatchesOrderedTimestampDescending("203.0.113.5", _rule, "h1", _t0, false));
            Assert.Equal(new[] { 2 }, store.GetCachedRuleMatchesOrderedTimestampDescending("198.51.100.9", _rule, "h2", _t0, false).Select(m => m.ObservationID));
        }

        [Fact]
        public void LatestSuccessOfABatchHidesEarlierMatches()
        {
            var store = NewStore();
            store.AddCachedSuccesses("203.0.113.5", new[] { new MatchingStore.CachedSuccess(_t0.AddMinutes(3), 1) });
            store.AddCachedRuleMatches("203.0.113.5", _rule, "h1", new[] { Match(10, 5), Match(7, 4) });
            store.AddCachedSuccesses("203.0.113.5", new[] { new MatchingStore.CachedSuccess(_t0.AddMinutes(8), 3), new MatchingStore.CachedSuccess(_t0.AddMinutes(6), 2) });

            Assert.Equal(new[] { 5 }, store.GetCachedRuleMatchesOrderedTimestampDescending("203.0.113.5", _rule, "h1", _t0, true).Select(m => m.ObservationID));
        }
    }
}
