using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MessagePack;
using Obvilin.Backend.Client;
using Obvilin.RelayNode.NodeClientCommon;
using Obvilin.RelayNodeCommon;
using Obvilin.Service.Shared;
using Xunit;

namespace Obvilin.Service.Tests
{
    public class BlipFramerTests
    {
        // Frames a message the way the service sends it: gzip, then cut into masked frames.
        static byte[][] Frames(BlipMessageFromService message, int count, Guid id)
        {
            var packed = new MemoryStream();
            using (var gzip = new GZipStream(packed, CompressionMode.Compress, true))
                gzip.Write(MessagePackSerializer.Serialize(message));
            var bytes = packed.ToArray();
            int size = (bytes.Length + count - 1) / count;
            return Enumerable.Range(0, count).Select(i =>
            {
                var mask = ((byte)(i + 1), (byte)0x5a, (byte)0xa5, (byte)0x33);
                var part = bytes.Skip(i * size).Take(size).ToArray();
                var masked = part.Select((b, j) => (byte)(b ^ new[] { mask.Item1, mask.Item2, mask.Item3, mask.Item4 }[j % 4])).ToArray();
                return MessagePackSerializer.Serialize(new BlipMessageFrame(id, 0, i, masked, count == 1 ? 0 : count, mask));
            }).ToArray();
        }

        [Fact]
        public void FramesArrivingOutOfOrderGiveTheMessageOnceAllAreIn()
        {
            var framer = new BlipFramer(_ => { });
            var frames = Frames(new BlipUpgradeFailureResponseMessageFromService("4.2", "E17", Guid.NewGuid()), 3, Guid.NewGuid());

            Assert.Null(framer.Read(frames[2]));
            Assert.Null(framer.Read(frames[0]));
            var message = Assert.IsType<BlipUpgradeFailureResponseMessageFromService>(framer.Read(frames[1]));
            Assert.Equal("E17", message.FailureCode);
        }

        [Fact]
        public void AnUnframedMessageIsUnmaskedAndReadAtOnce()
        {
            var frame = Frames(new BlipForwardedLog(BlipLogLevel.Warning, DateTime.UtcNow, "disk full", "disk"), 1, Guid.NewGuid())[0];

            var message = Assert.IsType<BlipForwardedLog>(new BlipFramer(_ => { }).Read(frame));
            Assert.Equal("disk full", message.LogMessage);
        }

        [Fact]
        public void AFrameWithAnotherFrameCountForTheSameMessageIsRefused()
        {
            var framer = new BlipFramer(_ => { });
            var id = Guid.NewGuid();
            var message = new BlipUpgradeFailureResponseMessageFromService("4.2", "E17", null);
            framer.Read(Frames(message, 3, id)[0]);

            Assert.Throws<InvalidDataException>(() => framer.Read(Frames(message, 2, id)[1]));
        }

        [Fact]
        public void MessagesToTheServiceKeepTheirUnionTag()
        {
            BlipMessageToService sent = new BlipUpdateSharedBlockSettingsMessageToService(true, false, 30, "lan-1");

            var bytes = MessagePackSerializer.Serialize(sent);
            var read = Assert.IsType<BlipUpdateSharedBlockSettingsMessageToService>(MessagePackSerializer.Deserialize<BlipMessageToService>(bytes));

            Assert.StartsWith("[52,", MessagePackSerializer.ConvertToJson(bytes));
            Assert.Equal("lan-1", read.LocalNetworkID);
        }

        [Fact]
        public void ARuleConditionTreeTravelsInsideASetRuleMessage()
        {
            var condition = new ProofChain(CombineKind.And, new ConditionComponentMsgPack[]
            {
                new EmptyCondition("rdp"),
                new ServiceConfigRecord(null, "IPAddress", default, new RuleValue("10.0.0.0/8"), ConditionComponentFieldOperatorFlags.Invert, null),
            });
            BlipMessageToService sent = new BlipSetRuleMessageToService(Guid.NewGuid(), "r", true, 5, 3, 60, condition, 0, Guid.NewGuid(), 1, true);

            var read = (BlipSetRuleMessageToService)MessagePackSerializer.Deserialize<BlipMessageToService>(MessagePackSerializer.Serialize(sent));

            var chain = Assert.IsType<ProofChain>(read.ConditionComponent);
            var field = Assert.IsType<ServiceConfigRecord>(chain.Items[1]);
            Assert.Equal("10.0.0.0/8", Assert.IsType<RuleValue>(field.Schedule).Value);
            Assert.True(read.PreventShare);
        }

        [Fact]
        public async Task TunnelMessagesOfOneTypeReachSubscribersInOrder()
        {
            var splitter = new TunnelSubDispatcherSplitter<object>();
            splitter.Handle<string>(async (m, control) => m as string);
            var received = new System.Collections.Generic.List<string>();
            splitter.GetObservable<string>().Subscribe(m => { if (m == "first") Thread.Sleep(200); received.Add(m); });

            await splitter.Dispatch("first", new TunnelPumpMessageControl());
            await splitter.Dispatch("second", new TunnelPumpMessageControl());

            Assert.Equal(new[] { "first", "second" }, received);
        }

        [Fact]
        public async Task ATunnelKeepsPumpingAfterItsHandlerThrows()
        {
            var outer = typeof(OngoingRelayTunnel<INodeIdentity<INodeIdentityCertificates>, INodeIdentityCertificates>);
            var type = outer.GetNestedType("RelayTunnelDispatcher", BindingFlags.NonPublic).MakeGenericType(outer.GetGenericArguments());
            var dispatcher = (ITunnelDispatcher)Activator.CreateInstance(type, new TunnelParticipantInfo(Guid.NewGuid(), Guid.NewGuid(), default, default, 1), Guid.NewGuid(),
                (Func<byte[], Task<RelayNodeDiffieHellmanEncryptedDataTunnelMessage>>)(_ => Task.FromResult<RelayNodeDiffieHellmanEncryptedDataTunnelMessage>(null)),
                (Func<RelayNodeTunnelMessageMessageToRelay, Task>)(_ => Task.CompletedTask), CancellationToken.None);
            var handled = new TaskCompletionSource<byte>();
            dispatcher.PumpMessages((data, control) => data.Span[0] == 1 ? throw new InvalidDataException() : Task.FromResult(handled.TrySetResult(data.Span[0])));

            type.GetMethod("ReceiveDecryptedData").Invoke(dispatcher, new object[] { new byte[] { 1 } });
            type.GetMethod("ReceiveDecryptedData").Invoke(dispatcher, new object[] { new byte[] { 2 } });

            Assert.Same(handled.Task, await Task.WhenAny(handled.Task, Task.Delay(5000)));
        }
    }
}
