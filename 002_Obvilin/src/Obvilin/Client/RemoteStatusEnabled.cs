/*
 * Holds the remote-status flag from the latest SettingsLive passed to Update; it reads false until
 * then.
 */
using Obvilin.Client.Core;

namespace Obvilin.Client
{
    internal static class RemoteStatusEnabled
    {
        static bool _isEnabled = false;

        public static void Update(SettingsLive settingsLive)
        {
            _isEnabled = settingsLive.RemoteStatusEnabled;
        }

        public static bool IsEnabled => _isEnabled;
    }
}
