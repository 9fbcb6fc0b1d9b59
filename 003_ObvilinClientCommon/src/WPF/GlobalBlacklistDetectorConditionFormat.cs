/*
 * Formats conditions from the global blacklist provider as "Blacklist" with their observations, no
 * rule and an empty info list; other providers get null so the chain moves on.
 */
using System.Collections.Generic;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    [ConditionFormatter]
    public static class GlobalBlacklistDetectorConditionFormat
    {
        [ConditionFormatter]
        public static FormattedCondition GetFormattedBlockConditionForUI(RBlockCondition blockCondition)
        {
            if (blockCondition.ProviderName != "GlobalBlacklistDetector")
            {
                return null;
            }

            KeyValuePair<string, string>[] info =
            {
            };

            return new FormattedCondition("Blacklist", blockCondition.Observations, null, info);
        }
    }
}
