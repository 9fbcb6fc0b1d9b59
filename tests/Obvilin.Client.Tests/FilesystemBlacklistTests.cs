using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Threading;
using Obvilin.ClientCommon;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF;
using Xunit;

namespace Obvilin.Client.Tests
{
    // A blacklist provider joined to its detector as ObvilinEngine joins them: entries files become bans.
    public class FilesystemBlacklistTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fsbl" + Guid.NewGuid().ToString("N"));
        private readonly Subject<bool> _enabled = new Subject<bool>();
        private readonly Environment _environment = new Environment();
        private readonly BlacklistDetector _detector;

        // The engine's environment as the blacklist detector uses it: only change notices are counted.
        private class Environment : IDetectorEngineEnvironment
        {
            public int Changes;
            public void FireBlacklistDetectorChange() { Interlocked.Increment(ref Changes); }
            public CancellationToken CancellationToken { get { return CancellationToken.None; } }
            public void Log(string x) { }
            public void LogException(Exception ex, string extra) { }
            public void RecordPhase(string phase, string notes) { }
            public void RecordBlock(BanInstruction banInstruction) { }
            public void RecordDetectorObservation(IDetectorObservation observation) { }
            public void RecordReactorBlocksAtLaunch(Tuple<BanInstruction, DateTime>[] banInstructions) { }
            public void RecordBlockRemoval(BanInstruction removedInstruction) { }
            public void RecordPardon(BanPardon pardon) { }
            public Tuple<Guid, IDetectorRule>[] AllEnabledRulesInPriorityOrder { get { throw new NotSupportedException(); } }
            public DateTime GetPardonResetDateTimeUTCForIPAddress(IPAddress address) { throw new NotSupportedException(); }
            public void ArchiveObservations(IDetectorObservation[] observations, Action<IReadOnlyDictionary<IDetectorObservation, int>> idListener) { throw new NotSupportedException(); }
            public IDetectorObservation[] GetSpecificObservations(Core.MatchingStore.ObservationInfoYearMonthModel yearMonthModel, int[] observationIDs) { throw new NotSupportedException(); }
            public IEnumerable<Core.ObservationStore.IDetectorObservationAndID> EnumerateExistingObservationsOrderedLateToEarly() { throw new NotSupportedException(); }
        }

        public FilesystemBlacklistTests()
        {
            Directory.CreateDirectory(_dir);
            var info = new BlacklistProviderInfoModel { IdentifierName = "Files", FriendlyName = "Files" };
            _detector = new BlacklistDetector(new FilesystemBlacklistBlockProvider(info, _dir, true, _enabled), _environment);
            _detector.Start();
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        // Written under another name first and renamed in, so the watcher sees a whole file.
        private void Drop(string name, params string[] lines)
        {
            var temp = Path.Combine(_dir, name + ".tmp");
            File.WriteAllLines(temp, lines);
            File.Move(temp, Path.Combine(_dir, name));
        }

        private BanInstruction[] WaitForBans(Func<BanInstruction[], bool> done)
        {
            for (int i = 0; i < 100 && !done(_detector.GetInstructions()); i++)
                Thread.Sleep(100);
            return _detector.GetInstructions();
        }

        [Fact]
        public void NewestEntriesFileBecomesPermanentBans()
        {
            Drop("5.entries", "203.0.113.7   scanner", "198.51.100.20", "2001:db8::1 not IPv4", "not an address");

            var bans = WaitForBans(b => b.Length > 0);
            Assert.Equal(new[] { "198.51.100.20", "203.0.113.7" }, bans.Select(b => b.IPRange.ToString()).OrderBy(s => s));
            Assert.All(bans, b => Assert.True(b.IsFromBlacklist() && !b.IsReportable() && b.GetEndDateUTC() == BlacklistConstants.BlacklistDistantDate));
            var scanner = bans.Single(b => b.IPRange.ToString() == "203.0.113.7").GetConditions().Single();
            Assert.Equal("Files", scanner.ProviderName);
            Assert.Equal("scanner", scanner.GetInfo()["Description"]);
            Assert.Equal(1, _environment.Changes);
        }

        [Fact]
        public void OlderFileIsIgnoredAndDisablingLiftsTheBans()
        {
            Drop("7.entries", "203.0.113.7");
            WaitForBans(b => b.Length == 1);
            Drop("3.entries", "198.51.100.20");
            Drop("8.entries", "203.0.113.7");
            Thread.Sleep(1500);
            Assert.Equal(new[] { "203.0.113.7" }, _detector.GetInstructions().Select(b => b.IPRange.ToString()));
            Assert.Equal(1, _environment.Changes);

            _enabled.OnNext(false);
            Assert.Empty(_detector.GetInstructions());
            Assert.Equal(2, _environment.Changes);
        }
    }
}
