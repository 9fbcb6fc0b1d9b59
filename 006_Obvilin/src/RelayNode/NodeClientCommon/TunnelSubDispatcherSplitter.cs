/*
 * Routes each message of a base type to the first registered handler that accepts it, and
 * republishes accepted messages on a per-type observable. Handle must be called for a type before
 * GetObservable asks for it.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace Obvilin.RelayNode.NodeClientCommon
{
    /// <summary>
    /// Hands incoming messages over to the handlers registered here.
    /// </summary>
    public class TunnelSubDispatcherSplitter<TDataBase> where TDataBase : class
    {
        private readonly List<(Func<TDataBase, TunnelPumpMessageControl, Task<bool>> Handler, object Observable, Type DerivedType)> _messageSplitterHandlers = new List<(Func<TDataBase, TunnelPumpMessageControl, Task<bool>>, object, Type)>();

        public void Handle<TDerived>(Func<TDataBase, TunnelPumpMessageControl, Task<TDerived>> action) where TDerived : class, TDataBase
        {
            // Replays messages from the last two minutes to new subscribers. One that subscribes
            // 90 seconds after a message arrived still receives it, but one that subscribes after
            // three minutes does not.
            var subject = new ReplaySubject<TDerived>(TimeSpan.FromMinutes(2));

            _messageSplitterHandlers.Add((
                Handler: async (b, control) =>
                {
                    var z = await action(b, control);
                    // A non-null result from the action counts as accepted; null passes the
                    // message on to later handlers.
                    if (z != null)
                    {
                        // OnNext runs before the pump reads the next message, so subscribers get
                        // the tunnel's messages one at a time and in order.
                        subject.OnNext(z);
                        return true;
                    }
                    return false;
                },
                Observable: subject,
                DerivedType: typeof(TDerived)
                ));
        }

        public IObservable<TDerived> GetObservable<TDerived>() where TDerived : class, TDataBase
        {
            // If a type was registered more than once, the observable from its first registration
            // is returned.
            foreach(var (_, observable, type) in _messageSplitterHandlers)
            {
                if (type == typeof(TDerived))
                    return (IObservable<TDerived>)observable;
            }
            throw new ArgumentException("No handler has been registered for " + typeof(TDerived));
        }


        public async Task Dispatch(TDataBase b, TunnelPumpMessageControl control)
        {
            // A message that no handler accepts is silently discarded.
            foreach (var (handler, _, _) in _messageSplitterHandlers)
            {
                if (await handler(b, control))
                    return;
            }
        }
    }
}
