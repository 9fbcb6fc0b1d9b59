namespace Obvilin.Service.Shared.BlipData
{
    /// <summary>
    ///     Internally sets a dispatcher to be used by BlipClientKeyedCollection, or none to run actions directly
    /// </summary>
    internal class BlipClientDispatcher
    {
        /// <summary>
        /// Static, so a single dispatcher is shared by every collection in the process.
        /// </summary>
        private static Action<Action>? _dispatcher;

        public static Action<Action>? Dispatcher => _dispatcher;

        /// <summary>
        /// Only collections created after this call pick up the new value, because each one copies
        /// it in its constructor.
        /// </summary>
        public static void SetDispatcher(Action<Action>? dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public BlipClientDispatcher()
        {
        }
    }
}
