/*
 * Builds, once on first use, a fixed set of internal and reserved IP ranges and exposes them as
 * range arrays, IPBag lookups and IPv4 compact ranges. Each getter and IsInternalOrReserved calls
 * EnsureInitialized first, so whichever member is touched first triggers the build. All views are
 * derived from the same two parsed range lists. The combined views list internal ranges first,
 * then reserved ones, each in the order of their source strings.
 */
namespace Obvilin.ClientCommon.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using Obvilin.ProviderInterface;

    internal static class SpecialIPAddresses
    {
        /// <summary>
        /// Parsed forms of the internal and reserved range strings; these two arrays are the source
        /// every other field is built from.
        /// </summary>
        private static IPRange[] _internalIPAddressesRanges = null;
        private static IPRange[] _reservedIPAddressesRanges = null;
        private static IPRange[] _internalOrReservedIPAddressesRanges = null;

        private static IPBag _internalOrReservedIPAddressesBag = null;

        /// <summary>
        /// IPv4 compact forms of the ranges; each entry sits at the same index as its range in the
        /// matching IPRange array.
        /// </summary>
        private static IList<IPCompactRangeV4> _internalOrReservedCompactRangeV4s = null;
        private static IList<IPCompactRangeV4> _internalCompactRangeV4s = null;
        private static IList<IPCompactRangeV4> _reservedCompactRangeV4s = null;

        private static IPBag _internalIPBag = null;
        private static IPBag _reservedIPBag = null;

        internal static IPRange[] InternalOrReservedIPAddressesRanges
        {
            get
            {
                EnsureInitialized();
                return _internalOrReservedIPAddressesRanges;
            }
        }

        internal static IPBag InternalOrReservedIPAddressesBag
        {
            get
            {
                EnsureInitialized();
                return _internalOrReservedIPAddressesBag;
            }
        }

        /// <summary>
        /// Used by Select so each range string maps to one array element, in order, holding
        /// whatever IPRange.TryParse leaves in its out parameter.
        /// </summary>
        private static Func<string, IPRange> _parseRange = s =>
        {
            IPRange ipRange;
            IPRange.TryParse(s, out ipRange);
            return ipRange;
        };
        internal static IList<IPCompactRangeV4> InternalOrReservedIPCompactRanges
        {
            get
            {
                EnsureInitialized();
                return _internalOrReservedCompactRangeV4s;
            }
        }
        internal static IList<IPCompactRangeV4> InternalIPCompactRanges
        {
            get
            {
                EnsureInitialized();
                return _internalCompactRangeV4s;
            }
        }
        internal static IList<IPCompactRangeV4> ReservedIPCompactRanges
        {
            get
            {
                EnsureInitialized();
                return _reservedCompactRangeV4s;
            }
        }

        internal static IPBag InternalIPBag
        {
            get
            {
                EnsureInitialized();
                return _internalIPBag;
            }
        }

        internal static IPBag ReservedIPBag
        {
            get
            {
                EnsureInitialized();
                return _reservedIPBag;
            }
        }

        /// <summary>
        /// Checks the address against the combined bag, so it counts if it falls in any internal or
        /// reserved range.
        /// </summary>
        internal static bool IsInternalOrReserved(IPAddress address)
        {
            EnsureInitialized();

            return _internalOrReservedIPAddressesBag.Contains(address);
        }

        /// <summary>
        /// The combined ranges field acts as the "already built" flag, so it must stay the one
        /// assigned after every field it gates on. Nothing here locks, so two threads can both
        /// run the build.
        /// </summary>
        private static void EnsureInitialized()
        {
            if (_internalOrReservedIPAddressesRanges != null) return;

            _internalIPAddressesRanges = new string[]
            {
                bs.ow(-1381093915),
                bs.ow(-1381093899),
                bs.ow(-1381093948),
                bs.ow(-1381093928),
                bs.ow(-1381094098),
                bs.ow(-1381094143),
                bs.ow(-1381094123),
                bs.ow(-1381094038),
                bs.ow(-1381094017),
                bs.ow(-1381094062),
                bs.ow(-1381093722),
                bs.ow(-1381093704),
                bs.ow(-1381093741)
            }.Select(_parseRange).ToArray();

            _reservedIPAddressesRanges = new string[]
            {
                bs.ow(-1381093654),
                bs.ow(-1381093635),
                bs.ow(-1381093677)
            }.Select(_parseRange).ToArray();

            _internalIPBag = new IPBag(_internalIPAddressesRanges);
            _reservedIPBag = new IPBag(_reservedIPAddressesRanges);

            // Held in a local rather than assigned to the gating field, so that field stays null
            // until the bags and compact lists below are built.
            IPRange[] internalOrReservedRanges = _internalIPAddressesRanges.Concat(_reservedIPAddressesRanges).ToArray();

            // Turns each range into a compact IPv4 range from its first and last comparison values
            // cast to uint.
            _internalCompactRangeV4s =  _internalIPAddressesRanges.Select(r => IPCompactRangeV4.FromStartAndEndAddresses((uint) r.CompareFirstAddress, (uint) r.CompareLastAddress)).ToArray();
            _reservedCompactRangeV4s =  _reservedIPAddressesRanges.Select(r => IPCompactRangeV4.FromStartAndEndAddresses((uint) r.CompareFirstAddress, (uint) r.CompareLastAddress)).ToArray();
            // Internal entries come first, then reserved, matching the order of
            // internalOrReservedRanges.
            _internalOrReservedCompactRangeV4s = _internalCompactRangeV4s.Concat(_reservedCompactRangeV4s).ToArray();

            _internalOrReservedIPAddressesBag = new IPBag(internalOrReservedRanges);
            // Volatile.Write keeps every earlier store in this method from being reordered after
            // this one, which is what makes the gating field the last one set.
            System.Threading.Volatile.Write(ref _internalOrReservedIPAddressesRanges, internalOrReservedRanges);
        }

    }
}
