/*
 * Represents an inclusive range of one IP family between a minimum and a maximum address, which
 * may be equal. The constructor enforces matching families and min ≤ max, and every query compares
 * against those two endpoints through the address comparison helpers. SplitAt and Exclude carve
 * addresses out of the span and return the remaining pieces. Exclude reduces a one-address removal
 * to SplitAt and otherwise sweeps over the four sorted endpoints. Equality, ordering and CIDR
 * conversion are handed to shared helpers, and the text form is cached for ToString and
 * GetHashCode.
 */
namespace Obvilin.Common
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Net;
  using System.Numerics;
  using System.Runtime.CompilerServices;
  using JetBrains.Annotations;

  /// <summary>
  /// An <see cref="IPRange"/> spanning a range of IP numbers (and/or as little as one number).
  /// </summary>
  [Serializable]
  [SuppressMessage("ReSharper", "InconsistentNaming")]
  public sealed class IPSpan : IPRange
  {
    /// <summary>
    /// Orders addresses by value; it validates endpoint order and sorts Exclude's boundaries.
    /// </summary>
    private static readonly AddressComparer ByValueComparer = AddressComparer.Sorted();
    private readonly IPAddress _minAddress;
    private readonly IPAddress _maxAddress;

    /// <summary>
    /// Holds a lazily-calculated <see cref="string"/> value. Should be accessed via the <see cref="ToString"/> method.
    /// </summary>
    [CanBeNull]
    private volatile string _knownString;

    /// <summary>
    /// Instantiates an <see cref="IPSpan"/> from a minimum and maximum address.
    /// </summary>
    public IPSpan([JetBrains.Annotations.NotNull] IPAddress a, [JetBrains.Annotations.NotNull] IPAddress b)
    {
      if (a == null) { throw new ArgumentNullException(nameof(a)); }
      if (b == null) { throw new ArgumentNullException(nameof(b)); }
      if (a.AddressFamily != b.AddressFamily) { throw new ArgumentException("IP address families do not match."); }
      if (ByValueComparer.Compare(a, b) > 0) { throw new ArgumentException("The minimum address of the range may not be greater than the maximum address.", "a"); }
      _minAddress = a;
      _maxAddress = b;
    }

    /// <inheritdoc />
    public override bool Equals(IPRange a)
    {
      return RangeEquality.GetInstance().Equals(this, a);
    }

    /// <summary>
    /// Determines whether the specified <see cref="object"/> is equal to this <see cref="IPSpan"/>.
    /// <para/>Always returns <c>false</c> if <paramref name="a"/> is not an <see cref="IPRange"/>.
    /// </summary>
    public override bool Equals([CanBeNull, NoEnumeration] object a)
    {
      if (a == null) { return false; }
      if (ReferenceEquals(this, a)) { return true; }
      if (!(a is IPRange)) { return false; }
      return Equals((IPRange) a);
    }

    /// <inheritdoc />
    public override int GetHashCode() => ToString().GetHashCode();

    /// <inheritdoc />
    public override bool ContainsAddress(IPAddress a)
    {
      // Null is not contained, and a non-IP family throws. An address of the other IP family is
      // simply outside. Endpoints match by equality first, and anything else is inside only if it
      // is neither below the minimum nor above the maximum.
      if (a == null) { return false; }
      if (a.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork && a.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) { throw new ArgumentException("Not a valid IP address.", nameof(a)); }
      if (a.AddressFamily != StartAddress().AddressFamily) { return false; }
      if (a.Equals(_minAddress)) { return true; }
      if (a.Equals(_maxAddress)) { return true; }
      if (AddressComparison.LessThan(a, _minAddress)) { return false; }
      if (AddressComparison.GreaterThan(a, _maxAddress)) { return false; }
      return true;
    }

    /// <inheritdoc />
    public override int CompareTo(IPRange a)
    {
      return IpRangeComparer.GetInstance().Compare(this, a);
    }

    /// <inheritdoc />
    public override string ToString()
    {
      // Built once and cached. A one-address span prints as that address alone, and any other span
      // as min and max joined by an en dash. Concurrent first calls may each build an equal
      // string.
      if (_knownString == null)
      {
        if (_minAddress.Equals(_maxAddress))
        {
          _knownString = IpAddressConverter.FormatAddress(_minAddress);
        }
        else
        {
          _knownString = IpAddressConverter.FormatAddress(_minAddress) + '–' + IpAddressConverter.FormatAddress(_maxAddress);
        }
      }
      return _knownString;
    }

    /// <inheritdoc />
    public override int CompareTo([CanBeNull] object a)
    {
      var ipRangeB = a as IPRange;
      if (ipRangeB == null) { return 1; }
      return CompareTo(ipRangeB);
    }

    /// <inheritdoc />
    public override IPAddress StartAddress() => _minAddress;

    /// <inheritdoc />
    public override IPAddress EndAddress() => _maxAddress;

    /// <inheritdoc />
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal override IReadOnlyList<IPRange> GetRanges()
    {
      return new SingleSpanList(this);
    }

    /// <inheritdoc />
    public override IReadOnlyList<IPRange> SplitAt(IPAddress a)
    {
      if (a == null) { throw new ArgumentNullException(nameof(a)); }
      if (a.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork && a.AddressFamily != System.Net.Sockets.AddressFamily.InterNetworkV6) { throw new ArgumentException("Not a valid IP address.", nameof(a)); }
      // An address outside the span leaves it whole.
      if (!ContainsAddress(a)) { return GetRanges(); }
      if (a.Equals(_minAddress)) // increment range minimum
      {
        var newMin = IPAddressExtensions.Next(_minAddress);
        if (newMin == null) { return Array.Empty<IPRange>(); }
        if (!ContainsAddress(newMin)) { return Array.Empty<IPRange>(); }
        if (newMin.Equals(_maxAddress)) { return new IPRange[] { new IPSingle(newMin) }; }
        return new RangeList<IPRange>(new IPSpan(newMin, _maxAddress));
      }
      // Mirrors the minimum case, moving the end down by one.
      if (a.Equals(_maxAddress)) // decrement range maximum
      {
        var newMax = IPAddressExtensions.Previous(_maxAddress);
        if (newMax == null) { return Array.Empty<IPRange>(); }
        if (!ContainsAddress(newMax)) { return Array.Empty<IPRange>(); }
        if (newMax.Equals(_minAddress)) { return new IPRange[] { new IPSingle(newMax) }; }
        return new RangeList<IPRange>(new IPSpan(_minAddress, newMax));
      }
      // "carve" range into two
      var addressBelowCarvedNumber = IPAddressExtensions.Previous(a);
      var addressAboveCarvedNumber = IPAddressExtensions.Next(a);
      IPRange firstRange;
      if (!_minAddress.Equals(addressBelowCarvedNumber))
      {
        firstRange = new IPSpan(_minAddress, addressBelowCarvedNumber);
      }
      else
      {
        firstRange = new IPSingle(addressBelowCarvedNumber);
      }
      IPRange secondRange;
      if (!_maxAddress.Equals(addressAboveCarvedNumber))
      {
        secondRange = new IPSpan(addressAboveCarvedNumber, _maxAddress);
      }
      else
      {
        secondRange = new IPSingle(addressAboveCarvedNumber);
      }
      return new RangeList<IPRange>(firstRange, secondRange);
    }

    /// <inheritdoc />
    public override IReadOnlyList<IPRange> Exclude(IPRange a)
    {
      if (a == null) { throw new ArgumentNullException(nameof(a)); }

      var minAddressToRemove = a.StartAddress();
      var maxAddressToRemove = a.EndAddress();

      // Does not cause an intersection.
      if (AddressComparison.LessThan(_maxAddress, minAddressToRemove)) { return GetRanges(); }
      // Together with the check above, a removed range wholly below or wholly above this span
      // leaves the span unchanged.
      if (AddressComparison.GreaterThan(_minAddress, maxAddressToRemove)) { return GetRanges(); }

      // Range to remove is a single address.
      if (minAddressToRemove.Equals(maxAddressToRemove))
      {
        // A one-address removal is the same as splitting at that address.
        return SplitAt(minAddressToRemove);
      }

      // The remaining case sweeps the four endpoints in address order while tracking whether the
      // sweep is inside the removed range.
      var boundaries = new (BoundaryType BoundaryType, IPAddress Address)[]
      {
        (BoundaryType.ThisMin, _minAddress),
        (BoundaryType.ThisMax, _maxAddress),
        (BoundaryType.ToRemoveMin, minAddressToRemove),
        (BoundaryType.ToRemoveMax, maxAddressToRemove),
      };

      Array.Sort(boundaries, comparison: (x, y) => ByValueComparer.Compare(x.Address, y.Address));

      var sortedAndSharedBoundaries = boundaries
        .GroupBy(x => x.Address, comparer: AddressComparer.Sorted())
        .SelectMany(g => g.Count() == 1 ? g : g.Where(x => x.BoundaryType == BoundaryType.ToRemoveMin || x.BoundaryType == BoundaryType.ToRemoveMax))
        .OrderBy(
          x => x.Address,
          ByValueComparer
        )
        .ToArray();

      // Start of the piece being built; null means no piece is open.
      IPAddress firstNewRangeMinAddress = null;
      var buildingResults = new List<IPRange>();
      var insideRangeToRemove = false;
      foreach (var bound in sortedAndSharedBoundaries)
      {
        switch (bound.BoundaryType)
        {
          // Min of the original range.
          case BoundaryType.ThisMin:
          {
            // This span's minimum opens a piece only when the removed range does not already cover
            // it.
            if (!insideRangeToRemove) { firstNewRangeMinAddress = bound.Address; }
            break;
          }

          // Max "to remove" touched.
          case BoundaryType.ToRemoveMax:
          {
            // Past the removed range, a new piece may start at the next address. If Next yields
            // null, no trailing piece is built.
            firstNewRangeMinAddress = IPAddressExtensions.Next(bound.Address);
            insideRangeToRemove = false;
            break;
          }

          // Min "to remove" touched.
          case BoundaryType.ToRemoveMin:
          {
            insideRangeToRemove = true;
            if (firstNewRangeMinAddress != null)
            {
              var firstNewRangeMaxAddress = IPAddressExtensions.Previous(bound.Address);
              // The order check skips an empty piece. A one-address remainder comes out as an
              // IPSpan with equal endpoints.
              if (AddressComparison.LessOrEqualTo(firstNewRangeMinAddress, firstNewRangeMaxAddress))
              {
                var firstNewRange = new IPSpan(firstNewRangeMinAddress, firstNewRangeMaxAddress);
                buildingResults.Add(firstNewRange);
              }
              firstNewRangeMinAddress = null; // avoids creating a range later (when meeting max)
            }
            break;
          }

          // Max touched.
          case BoundaryType.ThisMax:
          {
            if (firstNewRangeMinAddress != null)
            {
              var secondNewRangeMaxAddress = bound.Address;
              if (AddressComparison.LessOrEqualTo(firstNewRangeMinAddress, secondNewRangeMaxAddress))
              {
                var secondNewRange = new IPSpan(firstNewRangeMinAddress, secondNewRangeMaxAddress);
                buildingResults.Add(secondNewRange);
              }
              firstNewRangeMinAddress = null;
            }
            break;
          }

          // Not reached by any of the four defined boundary types.
          default:
            throw new ArgumentOutOfRangeException();
        }
      }

      return buildingResults;
    }

    /// <summary>
    /// Marks which endpoint a boundary came from. Sorting uses only the address, not these values.
    /// </summary>
    private enum BoundaryType
    {
      ThisMin,
      ToRemoveMin,
      ThisMax,
      ToRemoveMax,
    }

    /// <inheritdoc />
    public override IReadOnlyList<CidrBlock> ToCidrBlocks()
    {
      return IPRange.CidrSplitter.SplitRange(_minAddress, _maxAddress);
    }

    /// <inheritdoc />
    public override bool ContainsRange(IPRange a)
    {
      // Containment is inclusive at both ends, so a span contains itself.
      if (AddressComparison.LessOrEqualTo(StartAddress(), a.StartAddress()) && AddressComparison.GreaterOrEqualTo(EndAddress(), a.EndAddress())) { return true; } // Includes equality
      return false;
    }

    /// <inheritdoc />
    public override BigInteger FirstValue() => _minAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? IPAddressExtensions.AddressToBigInteger(_minAddress) : IPAddressExtensions.ToUInt32Value(_minAddress);

    /// <inheritdoc />
    public override BigInteger LastValue() => _maxAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? IPAddressExtensions.AddressToBigInteger(_maxAddress) : IPAddressExtensions.ToUInt32Value(_maxAddress);

    /// <inheritdoc />
    public override BigInteger AddressCount() => LastValue() - FirstValue() + 1;

    /// <inheritdoc />
    public override bool HasAddress(IPAddress a)
    {
      // Same test as ContainsAddress, without its null and family checks.
      if (a.Equals(_minAddress) || a.Equals(_maxAddress)) { return true; }
      if (AddressComparison.LessThan(a, _minAddress)) { return false; }
      if (AddressComparison.GreaterThan(a, _maxAddress)) { return false; }
      return true;
    }

    /// <inheritdoc />
    public override bool Overlaps(IPRange a)
    {
      var otherMin = a.StartAddress();
      var otherMax = a.EndAddress();
      if (AddressComparison.LessThan(_maxAddress, otherMin)) { return false; }
      if (AddressComparison.GreaterThan(_minAddress, otherMax)) { return false; }
      return true;
    }

    /// <summary>
    /// One-item view like IPSingle's: Count is 1, enumeration yields the span once, and only index
    /// 0 is valid.
    /// </summary>
    private struct SingleSpanList : IReadOnlyList<IPRange>
    {
      private readonly IPSpan _ipSpan;

      public SingleSpanList(IPSpan a)
      {
        _ipSpan = a;
      }

      public IEnumerator<IPRange> GetEnumerator()
      {
        yield return _ipSpan;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        yield return _ipSpan;
      }

      public int Count => 1;

      public IPRange this[int a]
      {
        get
        {
          if (a != 0) { throw new ArgumentOutOfRangeException(nameof(a)); }
          return _ipSpan;
        }
      }
    }
  }
}
