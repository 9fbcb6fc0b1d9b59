/*
 * Converts Winlogon rules between three forms. The first is the generic IRuleModel, whose extra
 * settings are strings in an ExtraInformation dictionary. The second is WinlogonDetectorRuleModel.
 * The third is the IDetectorRule kept by the rule repository. GetConcreteRule(IRuleModel) copies
 * the common fields and parses the five extra settings; GetRuleSetting reverses this by writing
 * the same five keys back as strings. The Tuple overload of GetConcreteRule and GetDetectorRule
 * instead go through the Winlogon detector's adapter to reach the detector's own rule type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.Client;
using Obvilin.ClientCommon.Core;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    internal class WinlogonRuleConverter : RuleConverter<WinlogonDetectorRuleModel>
    {
        //---------------------------------------------------------------------------------------------------------//

        public override WinlogonDetectorRuleModel GetConcreteRule(IRuleModel ruleModel)
        {
            // The extra settings are parsed first, so their results can be passed with the common
            // fields to the model constructor.
            ExtraInfo extraInfo = ReadFromExtraInformation(ruleModel);

            var winlogonRuleModel = new WinlogonDetectorRuleModel(
                                                ruleModel.RuleID,
                                                ruleModel.Name,
                                                ruleModel.Enabled,
                                                ruleModel.TriggerCount,
                                                ruleModel.Period,
                                                ruleModel.BlockDuration,
                                                ruleModel.Priority,
                                                extraInfo.LogonTypes,
                                                extraInfo.Accounts,
                                                extraInfo.Domains,
                                                extraInfo.Status,
                                                extraInfo.SubStatus);

            return winlogonRuleModel;
        }

        //---------------------------------------------------------------------------------------------------------//

        private ExtraInfo ReadFromExtraInformation(IRuleModel ruleModel)
        {
            var extraInfo = ruleModel.ExtraInformation;
            // Only a null string leaves accounts null. Any non-null string, even an empty one,
            // goes to SequenceFromString, and the model then builds a set from whatever that
            // returns.
            string accountsInfo = extraInfo.GetOrDefault(AccountsKey);
            IEnumerable<string> accounts = null;
            if (accountsInfo != null)
            {
                accounts = SequenceFromString(accountsInfo);
            }


            string domainsInfo = extraInfo.GetOrDefault(DomainsKey);
            IEnumerable<string> domains = null;
            if (domainsInfo != null)
            {
                domains = SequenceFromString(domainsInfo);
            }
            string logonTypesInfo = extraInfo.GetOrDefault(LogonTypesKey);
            IEnumerable<int> logonTypes = null;
            if (logonTypesInfo != null)
            {
                // Each piece is parsed with int.TryParse and returned as a (success, value) pair,
                // leaving TSequenceFromString to decide what a failed piece does. For example, "7"
                // gives (true, 7) and "abc" gives (false, 0).
                logonTypes = TSequenceFromString<int>(logonTypesInfo, str =>
                {
                    int value;
                    bool succeed = int.TryParse(str, out value);
                    return Tuple.Create(succeed, value);
                });
            }

            string statusInfo = extraInfo.GetOrDefault(StatusKey);
            int? status = null;
            int statusValue;
            // int.TryParse returns false for null or non-numeric text without throwing, so a
            // missing or malformed status leaves null. For example, "12" gives 12, while "x" or a
            // missing value gives null.
            if (int.TryParse(statusInfo, out statusValue))
            {
                status = statusValue;
            }

            // Parsed the same way as the status: anything that does not parse as an int leaves the
            // sub-status null.
            string subStatusInfo = extraInfo.GetOrDefault(SubStatusKey);
            int? subStatus = null;
            int subStatusValue;
            if (int.TryParse(subStatusInfo, out subStatusValue))
            {
                subStatus = subStatusValue;
            }

            return new ExtraInfo(accounts, domains, logonTypes, status, subStatus);
        }

        public override IRuleModel GetRuleSetting(WinlogonDetectorRuleModel concreteRuleMatching)
        {
            // The arguments follow RRuleModel's constructor order, which differs from the model's:
            // ID comes after priority, and block duration comes before period.
            RRuleModel rule = new RRuleModel(DetectorType,
                                             concreteRuleMatching.Enabled,
                                             concreteRuleMatching.Priority,
                                             concreteRuleMatching.ID,
                                             concreteRuleMatching.Name,
                                             concreteRuleMatching.BlockDuration,
                                             concreteRuleMatching.Period,
                                             concreteRuleMatching.TriggerCount,
                                             MakeExtraInformationFrom(concreteRuleMatching));

            return rule;
        }

        private Dictionary<string, string> MakeExtraInformationFrom(WinlogonDetectorRuleModel concreteRuleMatching)
        {
            // All five keys are always written. An unset status or sub-status is written as a null
            // value, which the read path turns back into null because int.TryParse fails on null.
            var con = new Dictionary<string, string>()
            {
                {AccountsKey, SequenceToString(concreteRuleMatching.Accounts)},
                {DomainsKey, SequenceToString(concreteRuleMatching.Domains)},
                {LogonTypesKey, TSequenceToString(concreteRuleMatching.LogonTypes)},
                {StatusKey, concreteRuleMatching.Status.HasValue ? concreteRuleMatching.Status.Value.ToString() : null},
                {SubStatusKey, concreteRuleMatching.SubStatus.HasValue ? concreteRuleMatching.SubStatus.Value.ToString() : null},
            };
            return con;
        }

        /// <summary>
        /// A rule as the rule repository stores it (the Winlogon detector's criteria), with its ID.
        /// </summary>
        public WinlogonDetectorRuleModel GetConcreteRule(Tuple<Guid, IDetectorRule> storedRule)
        {
            // The cast throws InvalidCastException if the adapter returns any other rule type.
            var rule = (WinlogonDetectorBundle.WinlogonDetectorRule)WinlogonAdapter.ReadBackRule(storedRule.Item2);
            // OccurrencesCount maps to the trigger count, TriggerWindow to the period and
            // LockoutDuration to the block duration. Logon types are converted to int, and the
            // model constructor lowercases and trims the accounts and domains.
            return new WinlogonDetectorRuleModel(storedRule.Item1, rule.Name, rule.IsEnabled, rule.OccurrencesCount, rule.TriggerWindow, rule.LockoutDuration, rule.Priority,
                rule.LogonTypes == null ? null : rule.LogonTypes.Select(t => (int)t), rule.Accounts, rule.Domains, (int?)rule.Status, (int?)rule.SubStatus);
        }

        /// <summary>
        /// Inverse of GetConcreteRule(Tuple): the rule as the rule repository stores it.
        /// </summary>
        public IDetectorRule GetDetectorRule(WinlogonDetectorRuleModel concreteRuleMatching)
        {
            // This reverses the Tuple overload of GetConcreteRule. Logon types are widened to
            // long, and the sets become arrays in whatever order the HashSet enumerates them.
            // Accounts and domains go out in their lowercased, trimmed form, and null filters stay
            // null.
            return WinlogonAdapter.ToIDetectorRule(new WinlogonDetectorBundle.WinlogonDetectorRule
            {
                Name = concreteRuleMatching.Name,
                IsEnabled = concreteRuleMatching.Enabled,
                OccurrencesCount = concreteRuleMatching.TriggerCount,
                TriggerWindow = concreteRuleMatching.Period,
                LockoutDuration = concreteRuleMatching.BlockDuration,
                Priority = concreteRuleMatching.Priority,
                LogonTypes = concreteRuleMatching.LogonTypes == null ? null : concreteRuleMatching.LogonTypes.Select(t => (long)t).ToArray(),
                Accounts = concreteRuleMatching.Accounts == null ? null : concreteRuleMatching.Accounts.ToArray(),
                Domains = concreteRuleMatching.Domains == null ? null : concreteRuleMatching.Domains.ToArray(),
                Status = concreteRuleMatching.Status,
                SubStatus = concreteRuleMatching.SubStatus
            });
        }

        /// <summary>
        /// The adapter is looked up by detector name on every access rather than being cached.
        /// </summary>
        private static IDetectorInfoAdapterGeneric WinlogonAdapter
        {
            get { return AllKnownDetectors.GetDetectorByName(DetectorTypes.WinlogonDetector).Adapter; }
        }

        //---------------------------------------------------------------------------------------------------------//

        public override string DetectorType { get { return "Winlogon"; } }

        //---------------------------------------------------------------------------------------------------------//

        private const string AccountsKey = "Accounts";
        /// <summary>
        /// These keys, together with AccountsKey, name the ExtraInformation entries on both the
        /// read and write paths. If one is renamed, entries stored under the old name are no longer
        /// found and come back null.
        /// </summary>
        private const string DomainsKey = "Domains";
        private const string LogonTypesKey = "LogonTypes";
        private const string StatusKey = "Status";
        private const string SubStatusKey = "SubStatus";

        /// <summary>
        /// Carries the parsed extra settings from ReadFromExtraInformation to the model
        /// constructor. It stores the sequences as given, without copying them; the model builds
        /// its own sets from them.
        /// </summary>
        public class ExtraInfo
        {
            private readonly IEnumerable<string> _accounts;
            private readonly IEnumerable<string> _domains;
            private readonly IEnumerable<int> _logonTypes;
            private readonly int? _status;
            private readonly int? _subStatus;

            public ExtraInfo(IEnumerable<string> accounts, IEnumerable<string> domains, IEnumerable<int> logonTypes, int? status, int? subStatus)
            {
                _accounts = accounts;
                _domains = domains;
                _logonTypes = logonTypes;
                _status = status;
                _subStatus = subStatus;
            }

            public IEnumerable<string> Accounts { get { return _accounts; } }

            public IEnumerable<string> Domains { get { return _domains; } }

            public IEnumerable<int> LogonTypes { get { return _logonTypes; } }

            public int? Status { get { return _status; } }

            public int? SubStatus { get { return _subStatus; } }
        }
    }
}
