/*
 * Describes a ban on an IP range until a UTC end date, with the conditions that caused it and
 * flags for blacklist origin and reportability. InstructionsInRange cuts the whitelist out of a
 * requested range and builds one instance per remaining range, each remembering the range first
 * asked for. Identity rests on a fingerprint string built once in the constructor and shared by
 * Equals, GetHashCode and FingerprintComparer. ToRadarModel copies the state into an
 * RBanInstruction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obvilin.ClientCommon.Core;
using Obvilin.ProviderInterface;
using Obvilin.ClientCommon.WPF.RadarModels;

namespace Obvilin.ClientCommon.WPF
{
    [Serializable]
    public class BanInstruction : IHasRadarModel<RBanInstruction>
    {
        private readonly IIPRange _ipRange;
        /// <summary>
        /// The range as first requested; differs from _ipRange when InstructionsInRange cut
        /// whitelisted parts out of it, and equals it when the public constructor is used.
        /// </summary>
        private readonly IIPRange _originallyRequestedIPRange;
        private readonly bool _reportable;
        private readonly bool _fromBlacklist;
        private readonly DateTime _endDateUTC;
        private readonly BlockCondition[] _conditions;
        /// <summary>
        /// Range, end-date ticks and requested range joined with "|"; the conditions and both flags
        /// take no part in equality.
        /// </summary>
        private readonly string _fingerprint;
        private readonly string _firewallFingerprint;
        private readonly string _firewallMailFingerprint;
        
        /// <summary>
        /// Rejects a null range, requested range or conditions array; an empty conditions array is
        /// accepted.
        /// </summary>
        private BanInstruction(IIPRange ipRange, DateTime endDateUtc, IIPRange unscrubbedRange, bool reportable, bool fromBlacklist, BlockCondition[] conditions)
        {
            if (ipRange == null) throw new ArgumentNullException("ipRange");
            if (unscrubbedRange == null) throw new ArgumentNullException("unscrubbedRange");
            if (conditions == null) throw new ArgumentNullException("conditions");

            _ipRange = ipRange;
            _endDateUTC = endDateUtc;
            _originallyRequestedIPRange = unscrubbedRange;
            _reportable = reportable;
            _fromBlacklist = fromBlacklist;
            _conditions = conditions;
            // With a range that prints as R, end ticks T and the same requested range, the
            // fingerprint is "R|T|R"; the range parts depend on the range's ToString.
            _fingerprint = string.Join("|", _ipRange, _endDateUTC.Ticks, _originallyRequestedIPRange);
            // Both firewall fingerprints hold only the range text, so two bans of the same range
            // with different end dates share them.
            _firewallFingerprint = string.Join("|", _ipRange);
            _firewallMailFingerprint = string.Join("|", _ipRange);
        }
        /// <summary>
        /// Uses the range as its own requested range, so nothing marks it as cut by a whitelist.
        /// </summary>
        public BanInstruction(IIPRange ipRange, DateTime endDateUtc, bool reportable, bool fromBlacklist, BlockCondition[] conditions)
            : this(ipRange, endDateUtc, ipRange, reportable, fromBlacklist, conditions)
        {
            
        }

        public BlockCondition[] Conditions
        {
            get { return _conditions; }
        }

        public bool FromBlacklist {
            get { return _fromBlacklist; }
        }

        public IIPRange OriginallyRequestedIPRange
        {
            get { return _originallyRequestedIPRange; }
        }

        public string FirewallFingerprint
        {
            get { return _firewallFingerprint; }
        }

        public string FirewallMailFingerprint
        {
            get { return _firewallMailFingerprint; }
        }

        public string ShortDescription
        {
            get
            {
                // Blacklist bans show "via blacklist" in place of the end date; others show the
                // end date converted to local time in the general "G" format.
                return "Ban client with IP "
                    + IPRange
                    + (FromBlacklist ? " via blacklist" : " until " + EndDateUTC.ToLocalTime().ToString("G"));
            }
        }

        public DateTime EndDateUTC
        {
            get { return _endDateUTC; }
        }

        public IIPRange IPRange
        {
            get { return _ipRange; }
        }

        public bool Reportable
        {
            get { return _reportable; }
        }

        /// <summary>
        /// Compares fingerprints only; it is reached through Equals(object), which has already
        /// checked null and exact type.
        /// </summary>
        protected bool Equals(BanInstruction other)
        {
            return string.Equals(_fingerprint, other._fingerprint);
        }

        static readonly IEqualityComparer<BanInstruction> _fingerprintComparerInstance = new FingerprintEqualityComparer();

        public static IEqualityComparer<BanInstruction> FingerprintComparer
        {
            get { return _fingerprintComparerInstance; }
        }

        private sealed class FingerprintEqualityComparer : IEqualityComparer<BanInstruction>
        {
            public bool Equals(BanInstruction x, BanInstruction y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                // A subclass instance never equals a base instance even with the same fingerprint,
                // matching Equals(object).
                if (x.GetType() != y.GetType()) return false;

                return string.Equals(x._fingerprint, y._fingerprint);
            }

            public int GetHashCode(BanInstruction obj)
            {
                // Hashes the same fingerprint that Equals compares, so equal instances hash alike.
                return obj._fingerprint == null ? 0 : obj._fingerprint.GetHashCode();
            }
        }
        public RBanInstruction ToRadarModel()
        {
            // Each condition is converted by its own ToRadarModel; the other fields pass over
            // unchanged.
            return new RBanInstruction(_endDateUTC, _fromBlacklist, _ipRange, _originallyRequestedIPRange, _reportable, _conditions.Select(bc => bc.ToRadarModel()).ToArray());
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((BanInstruction) obj);
        }

        public override int GetHashCode()
        {
            return _fingerprint == null ? 0 : _fingerprint.GetHashCode();
        }

        public static BanInstruction[] InstructionsInRange(IIPRange ipRange, DateTime maxDate, bool reportable, bool fromBlacklist, IWhitelist whitelist, BlockCondition[] conditions)
        {
            // One instruction is built per range the whitelist returns, all sharing the end date,
            // flags and conditions array and recording ipRange as the requested range; an empty
            // result from the whitelist gives an empty array.
            IIPRange[] outsideRanges = whitelist.RangesRemovingWhitelistFromRange((IPRange)ipRange);

            return outsideRanges.Select(r => new BanInstruction(r, maxDate, ipRange, reportable, fromBlacklist, conditions)).ToArray();
        }
    }
}
