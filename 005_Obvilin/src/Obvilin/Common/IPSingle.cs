/*
 * Represents a range that holds exactly one IPv4 or IPv6 address and answers each IPRange query by
 * comparing against that stored address. Equality and ordering are handed to the shared
 * RangeEquality and IpRangeComparer instances. The text form is built once on demand and also
 * drives the hash code. Split and exclude return either an empty list, when the address is
 * removed, or a one-item list wrapping this same instance.
 */
namespace Obvilin.Common
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Net;
  using System.Numerics;
  using System.Runtime.CompilerServices;
  using JetBrains.Annotations;

  /// <summary>
  /// An IP range that consists of a single IP number.
  /// </summary>
  [Serializable]
  public sealed class IPSingle : IPRange
  {
    /// <summary>
    /// Holds the IP address.
    /// </summary>
    private readonly IPAddress _address;

    /// <summary>
    /// Holds a lazily-calculated <see cref="string"/> value. Should be accessed via the <see cref="ToString"/> method.
    /// </summary>
    [CanBeNull]
    private volatile string _knownString;

    /// <summary>
    /// Instantiates an <see cref="IPSingle"/> with the specified address.
    /// </summary>
    public IPSingle([JetBrains.Annotations.NotNull] IPAddress a)
    {
      // Null is rejected first with its own exception, and then the address is checked as IPv4 or
      // IPv6. The two-way IPv6-or-else branches below assume this check has passed.
      if (a == null) { throw new ArgumentNullException(nameof(a)); }
      IPAddressValidation.EnsureIpv4OrIpv6(a, nameof(a));
      _address = a;
    }

    /// <inheritdoc />
    public override bool Equals(IPRange a)
    {
      // Equality uses the shared RangeEquality instance, which IPSpan also calls, so both range
      // types follow one rule.
      return RangeEquality.GetInstance().Equals(this, a);
    }

    /// <summary>
    /// Determines whether the specified <see cref="object"/> is equal to this <see cref="IPSingle"/>.
    /// <para/>Always returns <c>false</c> if <paramref name="a"/> is not an <see cref="IPRange"/>.
    /// </summary>
    public override bool Equals([CanBeNull, NoEnumeration] object a)
    {
      // Null and non-range objects are unequal and the same reference is equal. Any other range
      // falls through to the typed overload.
      if (a == null) { return false; }
      if (ReferenceEquals(this, a)) { return true; }
      if (!(a is IPRange)) { return false; }
      return Equals((IPRange) a);
    }

    /// <inheritdoc />
    public override int GetHashCode() => ToString().GetHashCode();

    /// <inheritdoc />
    public override bool HasAddress(IPAddress a)
    {
      return _address.Equals(a);
    }

    /// <inheritdoc />
    public override bool ContainsRange(IPRange a)
    {
      return AddressComparison.LessOrEqualTo(_address, a.StartAddress()) && AddressComparison.GreaterOrEqualTo(_address, a.EndAddress());
    }

    /// <inheritdoc />
    public override BigInteger FirstValue() => _address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? IPAddressExtensions.AddressToBigInteger(_address) : IPAddressExtensions.ToUInt32Value(_address);

    /// <inheritdoc />
    public override BigInteger LastValue() => _address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? IPAddressExtensions.AddressToBigInteger(_address) : IPAddressExtensions.ToUInt32Value(_address);
    /// <inheritdoc />
    public override BigInteger AddressCount() => BigInteger.One;

    /// <inheritdoc />
    public override int CompareTo(IPRange a)
    {
      return IpRangeComparer.GetInstance().Compare(this, a);
    }

    /// <inheritdoc />
    public override string ToString()
    {
      // The formatted text is built on first use and cached. Racing threads may each format and
      // store an equal string, and the volatile field makes the stored reference visible to other
      // threads.
      if (_knownString == null) { _knownString = IpAddressConverter.FormatAddress(_address); }
      return _knownString;
    }

    /// <inheritdoc />
    public override int CompareTo([CanBeNull] object a)
    {
      var ipRangeB = a as IPRange;
      // A null or non-range argument gets 1, so this range sorts after it.
      if (ipRangeB == null) { return 1; }
      return CompareTo(ipRangeB);
    }

    /// <inheritdoc />
    public override bool ContainsAddress(IPAddress a)
    {
      return a.Equals(_address);
    }

    /// <inheritdoc />
    public override IPAddress StartAddress() => _address;

    /// <inheritdoc />
    public override IPAddress EndAddress() => _address;

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override IReadOnlyList<IPRange> GetRanges()
    {
      // Returns a one-item struct list rather than an array; as the interface type, it is boxed.
      return new SingleItemList(this);
    }

    /// <inheritdoc />
    public override IReadOnlyList<IPRange> SplitAt(IPAddress a)
    {
      if (a == null) { throw new ArgumentNullException(nameof(a)); }
      if (a.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork && a.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) { throw new ArgumentException("Not a valid IP address.", nameof(a)); }
      // Splitting at this range's own address removes its only address and leaves nothing. Any
      // other valid address leaves the range whole.
      if (a.Equals(_address)) { return Array.Empty<IPRange>(); }
      return GetRanges();
    }

    /// <inheritdoc />
    public override IReadOnlyList<IPRange> Exclude(IPRange a)
    {
      if (a == null) { throw new ArgumentNullException(nameof(a)); }
      // The result depends only on whether the other range covers this address: if it does,
      // nothing remains, and otherwise this range comes back unchanged.
      if (a.ContainsAddress(_address)) { return Array.Empty<IPRange>(); }
      return GetRanges();
    }

    /// <inheritdoc />
    public override IReadOnlyList<CidrBlock> ToCidrBlocks()
    {
      // A single address maps to one block of full prefix length: 128 bits for IPv6 and 32
      // otherwise.
      if (_address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
      {
        return new[] { new CidrBlock(_address, 128) };
      }
      return new[] { new CidrBlock(_address, 32) };
    }

    /// <inheritdoc />
    public override bool Overlaps(IPRange a)
    {
      return a.ContainsAddress(_address);
    }

    /// <summary>
    /// Fixed one-item view: Count is 1, enumeration yields the wrapped range once, and only index 0
    /// is valid.
    /// </summary>
    private struct SingleItemList : IReadOnlyList<IPRange>
    {
      private readonly IPSingle _ipSingle;

      public SingleItemList(IPSingle a)
      {
        _ipSingle = a;
      }

      public IEnumerator<IPRange> GetEnumerator()
      {
        yield return _ipSingle;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        yield return _ipSingle;
      }

      public int Count => 1;

      public IPRange this[int a]
      {
        get
        {
          if (a != 0) { throw new ArgumentOutOfRangeException(nameof(a)); }
          return _ipSingle;
        }
      }
    }
  }
}
