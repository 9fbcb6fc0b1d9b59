/*
 * Formats SMTP detector conditions as "SMTP-Detector" with the rule name and info rows for the
 * known keys; other providers get null.
 */
using System;
using System.Collections.Generic;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    [ConditionFormatter]
    public static class SMTPDetectorConditionFormat
    {
        [ConditionFormatter]
        public static FormattedCondition GetFormattedBlockConditionForUI(RBlockCondition blockCondition)
        {
            if (blockCondition.ProviderName != "SMTPDetector")
            {
                return null;
            }

            List<KeyValuePair<string, string>> info = new List<KeyValuePair<string, string>>();

            // Adds a row only when the key exists in Info, turning each "<br>" in its value into a
            // line break.
            Action<string, string> add = delegate(string name, string infoKey)
            {
                string val;
                if (blockCondition.Info.TryGetValue(infoKey, out val))
                {
                    info.Add(new KeyValuePair<string, string>(name, val.Replace("<br>", Environment.NewLine)));
                }
            };

            // The rule row always comes first, followed by the optional rows in this fixed order.
            info.Add(new KeyValuePair<string, string>("Blocked by", blockCondition.RuleName));
            add("Helo host", "HeloHost");
            add("Mail server", "EventSource");
            add("Process ID", "ProcessID");
            add("Ban reason", "BanReason");

            return new FormattedCondition("SMTP-Detector", blockCondition.Observations, blockCondition.RuleName, info.ToArray());
        }
    }
}
