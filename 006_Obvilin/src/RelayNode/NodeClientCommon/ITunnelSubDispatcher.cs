/*
 * Splits one tunnel dispatcher into two typed channels that share its connection. SubDispatch
 * gives a splitter one type-test handler for each derived type. It wraps each resulting observable
 * in a sub-dispatcher and returns all three in a bundle. Outgoing messages are serialized as the
 * base type and passed straight to the base dispatcher. Incoming bytes are read only after
 * StartPumpingMessage is called; they are then deserialized as the base type and routed by the
 * splitter to the observable of the first matching type.
 */
using MessagePack;
using Obvilin.Service.Shared;
using Obvilin.RelayNodeCommon;
using System;
using System.Buffers;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Reactive.Linq;

namespace Obvilin.RelayNode.NodeClientCommon
{
    public static class SubDispatcherExtensions
    {
        /// <summary>
        /// Creates two sub-dispatchers which can be used to send and receive messages per message type.
        /// </summary>
        /// <typeparam name="TDataBase">The common base type of all messages that wish to be sent and received via these two sub-dispatchers.</typeparam>
        /// <typeparam name="TDataDerivedA">The derived type 1.</typeparam>
        /// <typeparam name="TDataDerivedB">The derived type 2.</typeparam>
        /// <param name="dispatcher">The base dispatcher.</param>
        /// <returns>Two sub-dispatchers.</returns>
        public static TunnelSubDispatcherBundle<TDataBase, TDataDerivedA, TDataDerivedB> SubDispatch<TDataBase, TDataDerivedA, TDataDerivedB>(this ITunnelDispatcher dispatcher)
            where TDataBase : class
            where TDataDerivedA : class, TDataBase
            where TDataDerivedB : class, TDataBase
        {
            // Handlers are tried in registration order, so a message that is an instance of both
            // derived types (when one derives from the other) reaches only sub-dispatcher A.
            var splitter = new TunnelSubDispatcherSplitter<TDataBase>();

            splitter.Handle<TDataDerivedA>(
                async (TDataBase bas, TunnelPumpMessageControl control) =>
                {
                    if (bas is TDataDerivedA bit)
                        return bit;
                    // Returning null makes the splitter treat the message as unhandled and try the
                    // next handler, so a message of neither type is dropped.
                    return null;
                });
            splitter.Handle<TDataDerivedB>(
                async (TDataBase bas, TunnelPumpMessageControl control) =>
                {
                    if (bas is TDataDerivedB bit)
                        return bit;
                    return null;
                });

            // GetObservable must come after Handle for the same type, or it throws.
            var sd1 = new TunnelSubDispatcher<TDataBase, TDataDerivedA>(dispatcher, splitter.GetObservable<TDataDerivedA>());
            var sd2 = new TunnelSubDispatcher<TDataBase, TDataDerivedB>(dispatcher, splitter.GetObservable<TDataDerivedB>());

            return new TunnelSubDispatcherBundle<TDataBase, TDataDerivedA, TDataDerivedB>(dispatcher, splitter, sd1, sd2);
        }
    }

    public class TunnelSubDispatcherBundle<TDataBase, TDataDerivedA, TDataDerivedB>
        where TDataBase : class
        where TDataDerivedA : class, TDataBase
        where TDataDerivedB : class, TDataBase
    {
        private readonly ITunnelDispatcher _baseDispatcher;
        private readonly TunnelSubDispatcherSplitter<TDataBase> _splitter;

        /// <summary>
        /// Lets a caller write var (bundle, a, b) = dispatcher.SubDispatch&lt;...&gt;() and keep
        /// the bundle for starting the pump.
        /// </summary>
        public void Deconstruct(out TunnelSubDispatcherBundle<TDataBase, TDataDerivedA, TDataDerivedB> self, out TunnelSubDispatcher<TDataBase, TDataDerivedA> a, out TunnelSubDispatcher<TDataBase, TDataDerivedB> b)
        {
            self = this;
            a = SubDispatcherA;
            b = SubDispatcherB;
        }

        public TunnelSubDispatcher<TDataBase, TDataDerivedA> SubDispatcherA { get; }
        public TunnelSubDispatcher<TDataBase, TDataDerivedB> SubDispatcherB { get; }

        public TunnelSubDispatcherBundle(ITunnelDispatcher baseDispatcher, TunnelSubDispatcherSplitter<TDataBase> splitter, TunnelSubDispatcher<TDataBase, TDataDerivedA> subDispatcherA, TunnelSubDispatcher<TDataBase, TDataDerivedB> subDispatcherB)
        {
            _baseDispatcher = baseDispatcher;
            _splitter = splitter;
            SubDispatcherA = subDispatcherA;
            SubDispatcherB = subDispatcherB;
        }

        /// <summary>
        /// Starts dispatching incoming messages; no messages will be handled before this method is called.
        /// </summary>
        public void StartPumpingMessage()
        {
            // The control object is passed through to the handlers unchanged, and the handlers
            // that SubDispatch registers ignore it.
            _baseDispatcher.PumpMessages(async (mem, control) =>
            {
                var ba = MessagePackSerializer.Deserialize<TDataBase>(mem);
                await _splitter.Dispatch(ba, control);
            });
        }
    }

    public class TunnelSubDispatcher<TDataBase, TDataDerived>
        where TDataBase : class
        where TDataDerived : TDataBase
    {
        private readonly ITunnelDispatcher _baseDispatcher;

        public TunnelSubDispatcher(ITunnelDispatcher baseDispatcher, IObservable<TDataDerived> incomingMessages)
        {
            _baseDispatcher = baseDispatcher;
            this.IncomingMessages = incomingMessages;
        }

        /// <summary>
        /// Queues a message to be sent as soon as possible.
        /// </summary>
        public async Task EnqueueMessage(TDataDerived data)
        {
            // Serializing as the base type rather than the derived type matches the
            // Deserialize<TDataBase> call in StartPumpingMessage on the receiving side.
            var mem = MessagePackSerializer.Serialize<TDataBase>(data);
            await _baseDispatcher.EnqueueMessage(mem);
        }

        public IObservable<TDataDerived> IncomingMessages { get; }

        /// <summary>
        /// These three members forward to the shared base dispatcher, so both sub-dispatchers of a
        /// bundle report the same state, peer and tunnel ID.
        /// </summary>
        public ICurrentValue<TunnelDispatcherState> CurrentState => _baseDispatcher.CurrentState;
        public TunnelParticipantInfo OtherTunnelParticipantInfo => _baseDispatcher.OtherTunnelParticipantInfo;
        public Guid TunnelID => _baseDispatcher.TunnelID;
    }
}
