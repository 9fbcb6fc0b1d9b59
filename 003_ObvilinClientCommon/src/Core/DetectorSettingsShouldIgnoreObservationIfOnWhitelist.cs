/*
 * Decides whether an observation is ignored because its IP address is whitelisted. Both the
 * enabled flag and the whitelist are read from their CurrentValue on every call, so a change
 * applies to the next observation without rebuilding this object.
 */
using System.Net;
using System.Reactive.Linq;
using Obvilin.ProviderInterface;
using Obvilin.ClientCommon.WPF;

namespace Obvilin.ClientCommon.Core
{
    class DetectorSettingsShouldIgnoreObservationIfOnWhitelist : IDetectorSettingsShouldIgnoreObservation
    {
        private readonly CurrentValue<bool> _enabledValue;
        private readonly CurrentValue<IWhitelist> _currentWhitelistValue;

        public DetectorSettingsShouldIgnoreObservationIfOnWhitelist(CurrentValue<bool> enabledValue, CurrentValue<IWhitelist> currentWhitelistValue)
        {
            _enabledValue = enabledValue;
            _currentWhitelistValue = currentWhitelistValue;
        }

        public bool ShouldIgnoreObservation(BaseObservation obs)
        {
            if (!_enabledValue.Value)
            {
                return false;
            }

            // Only a Whitelisted verdict ignores the observation; any other verdict returns false.
            var currentWhitelist = _currentWhitelistValue.Value;
            if (currentWhitelist.CheckIPAddress(obs.IPAddress) == WhitelistVerdict.Whitelisted)
            {
                return true;
            }

            return false;
        }
    }
}
