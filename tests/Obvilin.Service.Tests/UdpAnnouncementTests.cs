using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;
using Sodium;
using Xunit;

namespace Obvilin.Service.Tests
{
    [Collection("Service start")]
    public class UdpAnnouncementTests
    {
        class NoLicenseGroups : IUdpAnnouncementReceiverLicenseGroupDelegate
        {
            public IReadOnlyList<Guid> ResolveLicenseGroupIDs(Tuple<byte, byte, byte, byte> partial) => Array.Empty<Guid>();
        }

        // An announcement as a service sends it: signed data, boxed with the key every node derives
        // from the nonce, prefixed with the magic bytes and the Murmur32 of the envelope.
        static byte[] Announcement(Guid nodeID, string machineName, bool corruptHash = false)
        {
            var signedData = new UdpAnnouncementSignedDataModel(nodeID, "thumb", 0, null, null, machineName, null, "4.0",
                ObvilinPlatformType.Linux, ObvilinPlatformArchitecture.X64, "6.1", "", 8777, null);
            var model = new UdpAnnouncementModel(MessagePackSerializer.Serialize(signedData), new byte[64]);
            var nonce = SodiumCore.GetRandomBytes(4);
            var keys = PublicKeyBox.GenerateSeededKeyPair(UdpAnnouncementBaseCrypto.GetPublicBoxSeed(null, nonce));
            var boxNonce = PublicKeyBox.GenerateNonce();
            var box = PublicKeyBox.CreateDetached(MessagePackSerializer.Serialize(model), boxNonce, keys.PrivateKey, keys.PublicKey);
            var envelope = MessagePackSerializer.Serialize(new UdpAnnouncementEncryptedEnvelopeModel(box.CipherText, box.Mac, boxNonce, nonce, nodeID, null));
            var hash = Murmur.MurmurHash.Create32(0, true).ComputeHash(envelope);
            if (corruptHash) hash[0] ^= 0xff;
            return UdpAnnouncementConstants.UdpAnnouncementMagicBytes.Concat(hash).Concat(envelope).ToArray();
        }

        [Fact]
        public async Task AnAnnouncementOnLoopbackBecomesAnAvailableService()
        {
            var receiver = new UdpAnnouncementReceiver(new NoLicenseGroups());
            var seen = receiver.EndpointsObservable.FirstAsync().Timeout(TimeSpan.FromSeconds(10)).ToTask();
            receiver.Start();
            var nodeID = Guid.NewGuid();
            using var sender = new UdpClient();

            await sender.SendAsync(Announcement(nodeID, "bad", corruptHash: true), new IPEndPoint(IPAddress.Loopback, UdpAnnouncementConstants.UdpLoopbackPort));
            var announcement = Announcement(nodeID, "host-7");
            await sender.SendAsync(announcement, new IPEndPoint(IPAddress.Loopback, UdpAnnouncementConstants.UdpLoopbackPort));
            var endpoint = await seen;

            var service = EndpointConnectionManager.Shared.GetConnection(endpoint, BlipObvilinNetworkEnvironment.Debug).AvailableObvilinService;
            Assert.True(endpoint.DiscoveredFromLoopback);
            Assert.Equal(nodeID, service.NodeID);
            Assert.Equal("host-7", service.DiscoveredEndpointMachineName);
        }
    }
}
