/*
 * Holds one process-wide Action<Action> that client keyed collections capture when they are
 * constructed and then use to run their edits.
 */
using System;


namespace Obvilin.Service.Shared.BlipData
{
    internal class BlipClientDispatcher
    {
        static Action<Action> _dispatcher;

        public static Action<Action> Dispatcher => _dispatcher;

        public static void SetDispatcher( Action<Action> dispatcher )
        {
            _dispatcher = dispatcher;
        }
    }
}
