/*
 * Holds one process-wide action runner that BlipClientKeyedCollection instances capture when
 * constructed; null means mutations run inline.
 */
using System;

namespace Obvilin.Service.Shared.BlipData
{
    internal class BlipClientDispatcher
    {
        private static Action<Action> _dispatcher;

        public static Action<Action> Dispatcher => _dispatcher;

        public static void SetDispatcher(Action<Action> dispatcher)
        {
            _dispatcher = dispatcher;
        }
    }
}
