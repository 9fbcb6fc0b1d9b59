using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obvilin.ProviderInterface;

namespace Obvilin.ClientCommon.Core
{
    /// <summary>
    /// A set of IPv4 addresses and ranges, kept as the ranges that were added (less what was
    /// removed). Ranges are asked through IIPRange, so an IPSingle answers with its own methods.
    /// </summary>
    public class IPBag : IReadOnlyIPBag
    {
        private readonly List<IPRange> _ranges = new List<IPRange>();

        public IPBag()
        {
        }

        public IPBag(IEnumerable<IPRange> ranges)
        {
            foreach (var range in ranges)
            {
                Add(range);
            }
        }

        public IPBag(IEnumerable<IPAddress> addresses)
        {
            foreach (var address in addresses)
            {
                Add(address);
            }
        }

        public void Add(IPRange range)
        {
            _ranges.Add(range);
        }

        public void Add(IPAddress address)
        {
            _ranges.Add(new IPSingle(address));
        }

        /// <summary>
        /// Cuts the range out of every range in the bag.
        /// </summary>
        public void RemoveOverlap(IPRange range)
        {
            var remaining = _ranges.SelectMany(r => ((IIPRange)r).RangesWithoutIPRange(range).Cast<IPRange>()).ToList();
            _ranges.Clear();
            _ranges.AddRange(remaining);
        }

        public bool IsEmpty
        {
            get { return _ranges.Count == 0; }
        }

        public bool Contains(IPAddress address)
        {
            return _ranges.Any(r => ((IIPRange)r).IsIPAddressInRange(address));
        }

        public bool ContainsExactDuplicateOfRange(IPRange range)
        {
            return _ranges.Any(r => r.FirstAddress.Equals(range.FirstAddress) && r.LastAddress.Equals(range.LastAddress));
        }

        public bool ContainsOverlap(IPRange range)
        {
            return _ranges.Any(r => ((IIPRange)r).ContainsOverlap(range));
        }

        public IPRange[] ToIPRanges()
        {
            return _ranges.ToArray();
        }
    }

    /// <summary>
    /// An IPv4 range as its first address and address count, both as numbers.
    /// </summary>
    public struct IPCompactRangeV4
    {
        private readonly uint _startAddress;
        private readonly uint _addressCount;

        private IPCompactRangeV4(uint startAddress, uint addressCount)
        {
            _startAddress = startAddress;
            _addressCount = addressCount;
        }

        /// <summary>
        /// The last address is included. The whole IPv4 space does not fit the count and gives 0.
        /// </summary>
        public static IPCompactRangeV4 FromStartAndEndAddresses(uint startAddress, uint endAddress)
        {
            return new IPCompactRangeV4(startAddress, endAddress - startAddress + 1);
        }

        public uint StartAddress
        {
            get { return _startAddress; }
        }

        public uint AddressCount
        {
            get { return _addressCount; }
        }
    }
}
