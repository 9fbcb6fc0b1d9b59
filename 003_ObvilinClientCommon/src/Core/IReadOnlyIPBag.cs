namespace Obvilin.ClientCommon.Core
{
	using System.Net;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// <para>Represents a read-only IPBag instance. Customized to enable only <see cref="IPAddress"/> or <see cref="IPRange"/> function calls.</para>
    /// </summary>
    public interface IReadOnlyIPBag
	{
		/// <summary>
		/// True when the bag holds no address or range.
		/// </summary>
		bool IsEmpty { get; }
		
        bool Contains(IPAddress address);

		/// <summary>
		/// Matches only the same range, while ContainsOverlap matches any shared address.
		/// </summary>
		bool ContainsExactDuplicateOfRange(IPRange range);

		bool ContainsOverlap(IPRange range);

        IPRange[] ToIPRanges();
	}

}
