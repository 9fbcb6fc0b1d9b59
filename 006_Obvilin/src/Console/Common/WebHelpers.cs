/*
 * Opens a URL with the operating system's default handler by starting a shell-executed process
 * with the "open" verb, and returns whether the process start succeeded.
 */
using System;
using System.Diagnostics;

namespace Obvilin.Console.Common
{
    public static class WebHelpers
    {
        private static Action<string> _recoveryAction;

        public static void RegisterNonSilentRecovery(Action<string> recoveryAction)
        {
            _recoveryAction = recoveryAction;
        }

        public static bool TryOpen(string url, bool silently = false)
        {
            bool innerReturnValue = false;
            try
            {
                var psi = new ProcessStartInfo(url)
                { UseShellExecute = true, Verb = "open" };
                Process.Start(psi);
                innerReturnValue = true;
            }
            catch
            {
                // Any failure is caught and reported as false; unless silently is set, the URL is
                // also passed to the action registered through RegisterNonSilentRecovery.
                if (!silently) { _recoveryAction(url); }
            }

            return innerReturnValue;
        }
    }
}
