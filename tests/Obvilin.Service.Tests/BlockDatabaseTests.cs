using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Obvilin.Service.Tests
{
    /// <summary>
    /// BlockDatabase on a fresh SQLite file: its migration, and the observation and rule-result
    /// operations the rule pipeline runs on it.
    /// </summary>
    public class BlockDatabaseTests
    {
        static readonly NamePair Detector = new NamePair("rdp", "Remote Desktop");
        static readonly DateTime T0 = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);

        static async Task<BlockDatabase> CreateAsync()
        {
            string root = Path.Combine(Path.GetTempPath(), "obvilin-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            var db = new BlockDatabase(new FolderPath(root), "blocks.db", NullLogger.Instance);
            // The last step copies observations with SQL that is wholly a hidden string (a
            // placeholder here), so Initialize ends there; every step before it has run.
            await Assert.ThrowsAsync<ArgumentException>(() => db.Initialize(NullLoggerFactory.Instance));
            return db;
        }

        static BlipObservationRecord Failure(string ip, DateTime at) => new BlipObservationRecord(Detector, "admin", at, false, IPAddress.Parse(ip), null);

        [Fact]
        public async Task FreshFileIsMigratedUpToTheHiddenSqlStep()
        {
            var db = await CreateAsync();
            var connection = db.OpenConnection();
            var tables = connection.Query<string>("select name from sqlite_master where type = 'table'").ToHashSet();
            Assert.Subset(tables, new HashSet<string> { "Observation", "ObservationMatch", "Rule", "RuleGroup", "RecommendedBlock", "EffectiveBlock", "CulledBlock", "CombinedCulledBlock", "ContinuousBlock", "Pardon" });
            // Every step but the copy is recorded once, so a second start runs only that one.
            Assert.Equal(29, connection.ExecuteScalar<long>("select count(*) from database_operations"));
        }

        [Fact]
        public async Task ObservationsAreReplayedFromTheirTimeOnwardOldestFirst()
        {
            var db = await CreateAsync();
            var stored = db.InsertObservations(new[] { Failure("203.0.113.5", T0.AddMinutes(-1)), Failure("203.0.113.5", T0), Failure("198.51.100.7", T0.AddMinutes(2)) });
            Assert.Equal(3, stored.Select(s => s.Item1).Distinct().Count());

            var replayed = new List<(long, BlipObservationRecord)>();
            db.ReplayObservations(T0, batch => replayed.AddRange(batch), null);

            // The observation at exactly the start time is included, the earlier one is not.
            Assert.Equal(new[] { stored[1].Item1, stored[2].Item1 }, replayed.Select(r => r.Item1));
            Assert.Equal(IPAddress.Parse("198.51.100.7"), replayed[1].Item2.GetAddress());
            Assert.Equal("rdp", replayed[1].Item2.GetOwner().GetFirst());
            Assert.Equal(T0.AddMinutes(2), replayed[1].Item2.GetObservedAtUtc());
        }

        [Fact]
        public async Task ADownloadedGlobalBlockListIsStoredOncePerAddress()
        {
            var db = await CreateAsync();
            var list = new Dictionary<Guid, BlockDatabase.GlobalBlockListEntryValues> { [Guid.NewGuid()] = new BlockDatabase.GlobalBlockListEntryValues { entryID = "1", ip = "203.0.113.5", timestamp = BlockDatabase.ToDbTime(DateTime.UtcNow) } };

            db.ReplaceGlobalBlockList(list, new SystemClock());
            db.ReplaceGlobalBlockList(list, new SystemClock());

            Assert.Equal("203.0.113.5", Assert.Single(db.GetAllGlobalBlockListEntries()).ip);
        }

        [Fact]
        public async Task SavedVerdictsAreScannedNewestFirstAndReplacedPerRule()
        {
            var db = await CreateAsync();
            var address = IPAddress.Parse("203.0.113.5");
            var stored = db.InsertObservations(new[] { Failure("203.0.113.5", T0), Failure("203.0.113.5", T0.AddMinutes(1)), Failure("203.0.113.5", T0.AddMinutes(2)) });
            var matched = ImmutableDictionary<long, RuleMatchKind>.Empty.Add(7, RuleMatchKind.MatchedPending);
            db.SaveMatchResults(stored.Select(s => (s.Item1, matched, s.Item2.GetObservedAtUtc(), address)).ToImmutableList());
            // A later verdict for the same observation and rule replaces the earlier one.
            db.SaveMatchResults(ImmutableList.Create((stored[2].Item1, ImmutableDictionary<long, RuleMatchKind>.Empty.Add(7, RuleMatchKind.None), T0.AddMinutes(2), address)));

            var hits = new List<(long, DateTime, IPAddress, bool)>();
            db.ScanObservations(T0, 7, ResetMode.None, ImmutableHashSet.Create(address), (batch, decision) => hits.AddRange(batch));
            Assert.Equal(new[] { stored[1].Item1, stored[0].Item1 }, hits.Select(h => h.Item1));

            db.DeleteRuleResults(7);
            hits.Clear();
            db.ScanObservations(T0, 7, ResetMode.None, ImmutableHashSet.Create(address), (batch, decision) => hits.AddRange(batch));
            Assert.Empty(hits);
        }

        [Fact]
        public async Task LatestObservationPerAddressIsTheNewestOne()
        {
            var db = await CreateAsync();
            // BlockCondition is made by no step that runs here; an empty one lets the query run.
            db.OpenConnection().Execute("create table BlockCondition (ID integer primary key, IP text, CountryCode text, Timestamp integer)");
            db.InsertObservations(new[] { Failure("203.0.113.5", T0.AddMinutes(5)), Failure("203.0.113.5", T0), Failure("198.51.100.7", T0) });

            var latest = db.GetLatestObservationsByIp();
            Assert.Equal(T0.AddMinutes(5), latest["203.0.113.5"].AtLatestObservation);
            Assert.Equal(T0, latest["198.51.100.7"].AtLatestObservation);
        }

        [Fact]
        public async Task UnderResetAnAddressCountsOnlyUpToItsNewestAllowedHit()
        {
            var db = await CreateAsync();
            var address = IPAddress.Parse("203.0.113.5");
            var stored = db.InsertObservations(new[] { Failure("203.0.113.5", T0), Failure("203.0.113.5", T0.AddMinutes(1)), Failure("203.0.113.5", T0.AddMinutes(2)) });
            var kinds = new[] { RuleMatchKind.MatchedPending, RuleMatchKind.Matched, RuleMatchKind.MatchedPending };
            db.SaveMatchResults(stored.Select((s, i) => (s.Item1, ImmutableDictionary<long, RuleMatchKind>.Empty.Add(3, kinds[i]), s.Item2.GetObservedAtUtc(), address)).ToImmutableList());

            var hits = new List<(long, DateTime, IPAddress, bool)>();
            db.ScanObservations(T0, 3, ResetMode.Reset, ImmutableHashSet.Create(address), (batch, decision) => hits.AddRange(batch));
            Assert.Equal(new[] { (stored[2].Item1, false), (stored[1].Item1, true) }, hits.Select(h => (h.Item1, h.Item4)));
        }
    }
}
