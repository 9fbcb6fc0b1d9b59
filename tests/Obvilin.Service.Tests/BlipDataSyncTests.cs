using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;
using Xunit;
using Client = Obvilin.BlipData.ObvilinService.Client;
using Hoster = Obvilin.BlipData.ObvilinService.Hoster;

namespace Obvilin.Service.Tests
{
    public class BlipDataSyncTests
    {
        static T OverTheWire<T>(BlipMessageFromService message) where T : BlipMessageFromService
            => (T)MessagePackSerializer.Deserialize<BlipMessageFromService>(MessagePackSerializer.Serialize(message));

        [Fact]
        public void AClientMirrorsTheHostsSnapshotAndThenItsIncrements()
        {
            var hostRoot = new Hoster.Root();
            hostRoot.Basic.Environment.OSPlatform.Update("Linux");
            var host = new BlipDataHost(hostRoot, VocabularyCalculator.CalculateVocabulary(hostRoot));
            var clientRoot = new Client.Root();
            var client = new BlipDataClient(clientRoot, VocabularyCalculator.CalculateVocabulary(clientRoot));
            var connection = Guid.NewGuid();

            client.Process(OverTheWire<BlipUpdateDataSnapshotMessageFromService>(new BlipUpdateDataSnapshotMessageFromService(host.GetSnapshotFromDispatcher().Full, connection)).SnapshotMessage, connection);
            Assert.Equal("Linux", clientRoot.Basic.Environment.OSPlatform.Value);

            var relayID = Guid.NewGuid();
            hostRoot.Basic.Environment.OSPlatform.Update("Windows");
            hostRoot.Status.RelayLink.RelayConnectedServers.AddOrSetItems(new Dictionary<Guid, RelayConnectedServer>
            {
                [relayID] = new RelayConnectedServer(relayID, "relay-1", DateTime.UtcNow, new RelayRTTInfo(12, DateTime.UtcNow)),
            });
            client.ProcessIncremental(OverTheWire<BlipUpdateDataIncrementalMessageFromService>(new BlipUpdateDataIncrementalMessageFromService(host.GenerateSnapshotChange().Full, connection)).IncrementalUpdateMessage, connection);

            Assert.Equal("Windows", clientRoot.Basic.Environment.OSPlatform.Value);
            Assert.Equal("relay-1", clientRoot.Status.RelayLink.RelayConnectedServers.ObservableCache.Lookup(relayID).Value.Hostname);
        }

        [Fact]
        public void AHostReportsAChangeOnce()
        {
            var hostRoot = new Hoster.Root();
            var host = new BlipDataHost(hostRoot, VocabularyCalculator.CalculateVocabulary(hostRoot));

            hostRoot.Basic.Environment.TZID.Update("Europe/Oslo");

            Assert.Single(host.GenerateSnapshotChange().Full.Changes);
            Assert.Empty(host.GenerateSnapshotChange().Full.Changes);
        }

        [Fact]
        public void ASerialValueStopsFollowingItsSourceWhenItsLifetimeEnds()
        {
            var source = new MutableCurrentValue<string>("Linux");
            var selections = 0;
            var lifetime = new Lifetime();
            source.ToSerialCurrentValue(s => { selections++; return CurrentValue.Unchanging(s); }, lifetime);

            lifetime.Dispose();
            var before = selections;
            source.Update("Windows");

            Assert.Equal(before, selections);
        }

        [Fact]
        public void ABoundValueStopsFollowingItsSourceWhenItsScopeEnds()
        {
            var source = new ObservableValue<int>(1, null);
            var selected = new[] { new ObservableValue<string>("zero", null), new ObservableValue<string>("one", null), new ObservableValue<string>("two", null) };
            var scope = new LifetimeScope();
            var bound = source.Bind(i => selected[i], scope);

            scope.Dispose();
            source.Update(2);

            Assert.Equal("one", bound.Value());
        }
    }
}
