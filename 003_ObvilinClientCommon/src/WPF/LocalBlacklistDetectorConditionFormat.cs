/*
 * Formats conditions from the local blacklist provider, using the non-blank "Info1" value as both
 * the description and the only info row. GetDescription returns that same value on its own, and
 * both methods return null for other providers.
 */
using System.Collections.Generic;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    [ConditionFormatter]
    public static class LocalBlacklistDetectorConditionFormat
    {
        [ConditionFormatter]
        public static FormattedCondition GetFormattedBlockConditionForUI(RBlockCondition blockCondition)
        {
            if (blockCondition.ProviderName != "DebugLocalBlacklistDetector")
            {
                return null;
            }

            List<KeyValuePair<string, string>> info = new List<KeyValuePair<string, string>>();
            string descr = null;

            // A missing Info, missing key or blank value leaves the description null and the info
            // list empty.
            if (blockCondition.Info != null && blockCondition.Info.ContainsKey("Info1"))
            {
                string value = blockCondition.Info["Info1"];

                if (!string.IsNullOrWhiteSpace(value))
                {
                    info.Add(new KeyValuePair<string, string>("Info1", value));
                    descr = value;
                }
            }

            return new FormattedCondition("Local blacklist", blockCondition.Observations, descr, info.ToArray());
        }

        /// <summary>
        /// Not part of the formatter chain since it returns a string; gives null for a missing or
        /// blank "Info1".
        /// </summary>
        public static string GetDescription(RBlockCondition blockCondition)
        {
            if (blockCondition.ProviderName != "DebugLocalBlacklistDetector")
            {
                return null;
            }

            if (blockCondition.Info != null && blockCondition.Info.ContainsKey("Info1"))
            {
                string descr = blockCondition.Info["Info1"];
                if (string.IsNullOrWhiteSpace(descr))
                {
                    return null;
                }

                return descr;
            }

            return null;
        }
    }
}
