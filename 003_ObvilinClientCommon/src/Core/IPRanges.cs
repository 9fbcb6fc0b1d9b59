using System.Net;

namespace Obvilin.ProviderInterface
{
    /// <summary>
    /// An IPv4 address range with first and last bounds, a CIDR-mask view, and operations to
    /// subtract an address or another range.
    /// </summary>
    public interface IIPRange
    {
        bool IsIPAddressInRange(IPAddress address);
        IPAddress FirstAddress { get; }
        IPAddress LastAddress { get; }
        /// <summary>
        /// Get the ranges that excludes the ip address.
        /// If the ip address equals one of the addresses in the range. the returning array will contain only out of range (not the input range object, but new range objects) elements
        /// If no addresses are equal, the returning array will contain the input range PLUS the new ranges - IN NO GUARANTEED ORDER
        /// </summary>
        IIPRange[] RangesWithoutIPAddress(IPAddress address);

        /// <summary>
        /// Returns an array of ranges that are no longer part of or overlapping the input range object
        /// Ranges that relate to the input range, but do not overlap the input range, will return unchanged
        /// Ranges that contain the input object as a subset will return the input object minus the input range object, in ascending order
        /// Ranges that represent an identicle range as the input range object, will return an empty array
        /// Ranges that do not overlap the input range will return unchanged
        /// Note, a return value of null represents 0.0.0.0 - 255.255.255.255
        /// </summary>
        /// <returns>an array of resulting ranges</returns>
        IIPRange[] RangesWithoutIPRange(IIPRange range);
        IPCIDRMask[] GetCIDRMasks();
        bool ContainsOverlap(IIPRange range);
    }

    /// <summary>
    /// Records which input form a range parse recognised: a single address, CIDR notation or an
    /// explicit range, or Failed when none matched.
    /// </summary>
    public enum IPRangeParseAttempt
    {
        Failed,
        IPAddress,
        IPAddressCIDR,
        IPAddressRange
    }

}
