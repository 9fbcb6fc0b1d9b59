/*
 * Holds one Winlogon detector rule as a value that cannot be reassigned after construction. It
 * carries the trigger settings (count, period, block duration, priority), optional status and
 * sub-status codes, and optional filter sets of logon types, accounts and domains. The constructor
 * copies each filter sequence into its own set, so later changes to the caller's sequence do not
 * reach the model. A null filter stays null rather than becoming an empty set, so an absent list
 * stays distinct from an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obvilin.ClientCommon.WPF
{
    internal class WinlogonDetectorRuleModel
    {
        //-------------------------------------------------------------------------------------------------//

        private readonly string _name;
        private readonly bool _enabled;
        private readonly int _triggerCount;
        private readonly TimeSpan _period;
        private readonly TimeSpan _blockDuration;
        private readonly int _priority;
        private readonly Guid _id;
        private readonly int? _status;
        private readonly int? _subStatus;
        private readonly HashSet<int> _logonTypes;
        private readonly HashSet<string> _accounts;
        private readonly HashSet<string> _domains;

        //-------------------------------------------------------------------------------------------------//

        public WinlogonDetectorRuleModel(
            Guid winlogonRuleID,
            string name,
            bool enabled,
            int triggerCount,
            TimeSpan period,
            TimeSpan blockDuration,
            int priority,
            IEnumerable<int> logonTypes = null,
            IEnumerable<string> accounts = null,
            IEnumerable<string> domains = null,
            int? status = null,
            int? subStatus = null)
        {
            _id = winlogonRuleID;
            _name = name;
            _enabled = enabled;
            _triggerCount = triggerCount;
            _period = period;
            _blockDuration = blockDuration;
            _priority = priority;

            _status = status;
            _subStatus = subStatus;

            // The null check keeps "no list" distinct from an empty list. A non-null sequence is
            // copied, so duplicates collapse: [3, 10, 3] becomes {3, 10}.
            _logonTypes = logonTypes == null ? null : new HashSet<int>(logonTypes);
            // Accounts, and domains below, are lowercased with the invariant culture and then
            // trimmed before being stored. Entries that differ only in case or surrounding spaces
            // become one entry: " Admin" and "admin" are both stored as "admin".
            _accounts = accounts == null ? null : new HashSet<string>(accounts.Select(str => str.ToLowerInvariant().Trim()));
            _domains = domains == null ? null : new HashSet<string>(domains.Select(str => str.ToLowerInvariant().Trim()));
        }

        //-------------------------------------------------------------------------------------------------//
        public override string ToString()
        {
            // Gives a short summary in the form name, count/period, block duration, priority and
            // on/off. For example, a rule named R with 5 triggers in 10 minutes, a 1 hour block,
            // priority 2 and enabled prints "R, 5/00:10:00, lock 01:00:00, prior 2, on".
            return string.Format("{0}, {1}/{2}, lock {3}, prior {4}, {5}", _name, _triggerCount, _period, _blockDuration, _priority, _enabled ? "on" : "off");
        }

        //-------------------------------------------------------------------------------------------------//

        public int? Status { get { return _status; } }
        public string Name { get { return _name; } }
        public bool Enabled { get { return _enabled; } }
        public int? SubStatus { get { return _subStatus; } }
        public Guid ID { get { return _id; } }
        /// <summary>
        /// This getter, like Domains and LogonTypes, returns the internal set itself rather than a
        /// copy. A caller that adds to or removes from it changes this model, even though the field
        /// is readonly.
        /// </summary>
        public HashSet<string> Accounts { get { return _accounts; } }
        public TimeSpan BlockDuration { get { return _blockDuration; } }
        public HashSet<string> Domains { get { return _domains; } }
        public HashSet<int> LogonTypes { get { return _logonTypes; } }
        public TimeSpan Period { get { return _period; } }
        public int Priority { get { return _priority; } }
        public int TriggerCount { get { return _triggerCount; } }

        //-------------------------------------------------------------------------------------------------//
    }
}
