/*
 * Formats Windows logon detector conditions under the title "Windows logon failure" with the rule
 * name and rows for the keys present in Info; other providers get null.
 */
using System;
using System.Collections.Generic;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    [ConditionFormatter]
    public static class WinlogonDetectorConditionFormat
    {
        [ConditionFormatter]
        public static FormattedCondition GetFormattedBlockConditionForUI(RBlockCondition blockCondition)
        {
            if (blockCondition.ProviderName != "WinlogonDetector")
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

            // The rule row is always present; the optional rows follow in this fixed order, each
            // skipped when its key is absent.
            info.Add(new KeyValuePair<string, string>("Blocked by", blockCondition.RuleName));
            add("Helo host", "HeloHost");
            add("Mail server", "EventSource");
            add("Process ID", "ProcessID");
            add("Ban reason", "BanReason");

            return new FormattedCondition("Windows logon failure", blockCondition.Observations, blockCondition.RuleName, info.ToArray());
        }
    }
}
