/*
 * Holds a URL-opening delegate that must be registered through SetWebHelpers before TryOpen
 * forwards calls to it.
 */
namespace Obvilin.ClientCommon.Core
{
    using System;

    internal static class WebCoreHelpers
    {
        private static Func<string, bool, bool> _openURLSilentlyFunc;        
        
        public static void SetWebHelpers(Func<string, bool, bool> o) 
        {
            _openURLSilentlyFunc = o;
        }

        /// <summary>
        /// Returns the delegate's own result; if no delegate has been set, invoking null throws
        /// NullReferenceException.
        /// </summary>
        public static bool TryOpen(string url, bool failSilently = false)
        {
            return _openURLSilentlyFunc(url, failSilently);
        }
    }
}
