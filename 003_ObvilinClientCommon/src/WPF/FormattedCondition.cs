/*
 * Holds a read-only, serializable description of a triggered condition: a type label, the
 * observations involved, the triggering rule name and an ordered list of label/value pairs.
 * LockOutTimeIfPresent looks up one pair by its key and parses its value as a TimeSpan.
 * ToBriefStringForMailReport renders the pairs as indented text and re-indents multi-line values
 * through a helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    [Serializable]
    public class FormattedCondition
    {
        private readonly KeyValuePair<string, string>[] _orderedPairs;
        private readonly string _friendlyType;
        private readonly RObservation[] _observations;
        private readonly string _triggeringRuleName;
        public FormattedCondition(string friendlyType, RObservation[] observations, string triggeringRuleName, KeyValuePair<string, string>[] orderedPairs = null)
        {
            _friendlyType = friendlyType;
            _observations = observations;
            _triggeringRuleName = triggeringRuleName;
            // A null argument becomes an empty array, so the lookup and the report can enumerate
            // the pairs without null checks.
            _orderedPairs = orderedPairs ?? new KeyValuePair<string, string>[] { };
        }

        public string FriendlyType
        {
            get { return _friendlyType; }
        }

        public KeyValuePair<string, string>[] OrderedPairs
        {
            get { return _orderedPairs; }
        }

        public TimeSpan? LockOutTimeIfPresent
        {
            get
            {
                // A missing key makes FirstOrDefault return a default pair whose Value is null,
                // hence the check below; with duplicate keys only the first counts. For example,
                // "00:30:00" parses to thirty minutes, while unparseable text also yields null.
                var res = _orderedPairs.FirstOrDefault(kvp => kvp.Key == "Lockout Time").Value;
                if(res == null)
                {
                    return null;
                }
                TimeSpan resTimeSpan;
                if (TimeSpan.TryParse(res, out resTimeSpan))
                {
                    return resTimeSpan;
                }
                return null;
            }
        }

        public RObservation[] Observations
        {
            get { return _observations; }
        }

        public string TriggeringRuleName
        {
            get { return _triggeringRuleName; }
        }

        private static char[] _newlineChar = { '\n' };

        /// <summary>
        /// For example, "a\nb" with indent "\t" becomes "\n\ta\n\tb", so the value starts on its
        /// own line below its key. Values with no newline come back unchanged, and any '\r' before
        /// a '\n' stays at the end of its line.
        /// </summary>
        private static string NewlineAndIndentIfHasNewlineInIt(string value, string indent)
        {
            if (value.Contains("\n"))
            {
                var valueLines = value.Split(_newlineChar);
                return "\n" + String.Join("\n", valueLines.Select(s => indent + s));
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Each pair becomes a tab-indented "Key: value" line joined with Environment.NewLine,
        /// while lines inside a multi-line value are joined with "\n". Observations and the rule
        /// name are left out.
        /// </summary>
        public string ToBriefStringForMailReport()
        {
            var nl = Environment.NewLine;
            return "FormattedCondition: " + nl +
                   "FriendlyType: " + _friendlyType + nl +
                   String.Join(
                    nl,
                    _orderedPairs.Select(
                        kvp => "\t" + kvp.Key + ": " + NewlineAndIndentIfHasNewlineInIt(kvp.Value, "\t")
                    )
                ) + nl;
        }
    }
}
