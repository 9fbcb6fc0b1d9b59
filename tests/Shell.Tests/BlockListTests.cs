using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Subjects;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Common;
using Obvilin.Console.Common.Connections;
using Obvilin.Console.Windows.Controls;
using Obvilin.Service.Shared;
using Xunit;

namespace Shell.Tests
{
    // The global block list's candidates as the settings view lists them.
    public class BlockListTests
    {
        static GlobalBlockListCandidate Candidate(string address, long? servers = 4, string? host = null, bool? enabled = null)
            => new GlobalBlockListCandidate(Guid.NewGuid(), address, 80, 3, servers, 7, host!, null!, new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc), enabled);

        [Fact]
        public void ACandidateBecomesARowOfItsAddress()
        {
            var row = BlockListCandidate.FromCandidate(Candidate("198.51.100.7", host: "bad.example", enabled: true))!;

            Assert.True(row.GetAddressRange().IsSingle());
            Assert.Equal(IPAddress.Parse("198.51.100.7"), row.GetAddressRange().StartAddress());
            Assert.Equal("198.51.100.7", row.IPAddress);
            Assert.Equal((80L, 3L, 4L, 7L, "bad.example"), (row.Score, row.NumberOfCustomers, row.NumberOfServers, row.NumberOfBlocks, row.DNSHostname));
            Assert.True(row.IsEnabled());
        }

        [Fact]
        public void MissingTextsAreEmptyAndAMissingFlagIsOff()
        {
            var row = BlockListCandidate.FromCandidate(Candidate("2001:db8::1"))!;

            Assert.Equal((string.Empty, string.Empty, false), (row.DNSHostname, row.CountryCode, row.IsEnabled()));
        }

        [Fact]
        public void ACandidateWithoutACountOrWithABadAddressIsNoRow()
        {
            Assert.Null(BlockListCandidate.FromCandidate(Candidate("198.51.100.7", servers: null)));
            Assert.Null(BlockListCandidate.FromCandidate(Candidate("not an address")));
        }

        [Fact]
        public void RowsSortByAddressFirst()
        {
            var low = BlockListCandidate.FromCandidate(Candidate("10.0.0.9", servers: 99))!;
            var high = BlockListCandidate.FromCandidate(Candidate("10.0.0.10", servers: 1))!;

            Assert.True(low < high);
            Assert.Equal(1, high.CompareTo((object?)null));
            Assert.Throws<ArgumentException>(() => low.CompareTo("10.0.0.9"));
        }

        static GlobalBlockListSettingsViewModel SettingsView(ICurrentValue<Root> root, ICurrentValue<BindingSet> helpers)
            => new GlobalBlockListSettingsViewModel(root, CurrentValue.Unchanging(false), CurrentValue.Unchanging<IServiceConfigurationConnection>(null!), CurrentValue.Unchanging<ParsedTZInfo>(null!), helpers);

        [Fact]
        public void RowsOfAnEarlierRootStopFollowingItsCandidates()
        {
            var first = new Root();
            var roots = new MutableCurrentValue<Root>(first);
            var view = SettingsView(roots, CurrentValue.Unchanging(new BindingSet(null!, null!)));
            using var active = view.Activator.Activate();
            var firstRows = view.Candidates!;

            roots.Update(new Root());
            var candidate = Candidate("198.51.100.7");
            first.Status.GlobalBlockListInfo.GlobalBlockListCandidates.AddOrReplace(new Dictionary<Guid, GlobalBlockListCandidate> { [candidate.EntryID] = candidate });

            Assert.Empty(firstRows);
        }

        [Fact]
        public void AnInactiveSettingsViewNoLongerFollowsTheHelpers()
        {
            var helpers = new MutableCurrentValue<BindingSet>(new BindingSet(null!, null!));
            var view = SettingsView(new MutableCurrentValue<Root>(new Root()), helpers);
            view.Activator.Activate().Dispose();
            int notices = 0;
            view.PropertyChanged += (_, e) => notices += e.PropertyName == nameof(view.IPContext) ? 1 : 0;

            helpers.Update(new BindingSet(null!, null!));

            Assert.Equal(0, notices);
        }

        [Fact]
        public void MergeMapLetsGoOfItsSourceWhenItsSubscriberLeaves()
        {
            var source = new Subject<int>();
            var inner = new Subject<string>();
            var seen = new List<string>();
            using (source.MergeMap(_ => inner).Subscribe(seen.Add))
            {
                source.OnNext(1);
                inner.OnNext("a");
            }

            Assert.Equal(new[] { "a" }, seen);
            Assert.False(source.HasObservers || inner.HasObservers);
        }
    }
}
