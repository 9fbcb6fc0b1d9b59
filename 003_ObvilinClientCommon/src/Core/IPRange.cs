/*
 * Models an inclusive span of IPv4 addresses and does set arithmetic on such spans. Text enters
 * through TryParse, which tries a dashed range, then a CIDR block, then a lone address, and hands
 * off to the constructor, FromCidrString or IPSingle. FromMask and FromCidr build spans from a
 * base address and a mask. Subtraction is done by RangesWithoutIPAddress and by
 * RangesWithoutIPRange, a sweep over the sorted edges of both spans; ContainsOverlap and the
 * multi-range subtraction helpers are built on it. The nested RangeToCidr splits a span back into
 * aligned CIDR blocks, and the extension class repeats a few operations for any IIPRange.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Obvilin.ProviderInterface
{
  /// <summary>
  /// Instances cannot change after construction: both bounds are set only in the constructor, which
  /// rejects null, non-IPv4 and reversed bounds, so every object has first address at or below last
  /// address.
  /// </summary>
  [Serializable]
  public class IPRange : IIPRange
  {
    /// <summary>
    /// Inclusive lower bound; _maxAddress is the inclusive upper bound, and the constructor keeps
    /// this one at or below it.
    /// </summary>
    private readonly IPAddress _minAddress;
    private readonly IPAddress _maxAddress;
    /// <summary>
    /// One shared comparer orders addresses, both for the constructor's bound check and for sorting
    /// edges in RangesWithoutIPRange.
    /// </summary>
    private static readonly IPAddressComparer cmp = IPAddressComparer.Instance;

    /// <summary>
    /// The declared order is the tie-break when edges share an address: a kept start sorts first,
    /// then a removed start, then a kept end, then a removed end.
    /// </summary>
    private enum EdgeInfo
    {
      KeepStart, RemoveStart, KeepEnd, RemoveEnd
    }

    public IPRange(IPAddress minAddress, IPAddress maxAddress)
    {
      if (minAddress == null)
      {
        throw new ArgumentNullException("minAddress");
      }
      if (maxAddress == null)
      {
        throw new ArgumentNullException("maxAddress");
      }
      if (minAddress.AddressFamily != AddressFamily.InterNetwork)
      {
        throw new ArgumentException(Const.InterNetworkExceptionString, "minAddress");
      }
      if (maxAddress.AddressFamily != AddressFamily.InterNetwork)
      {
        throw new ArgumentException(Const.InterNetworkExceptionString, "maxAddress");
      }
      if (cmp.Compare(minAddress, maxAddress) > 0) 
      {
        throw new ArgumentException("minAddress must be smaller or equal to maxAddress", "maxAddress");
      }
      this._minAddress = minAddress;
      this._maxAddress = maxAddress;
    }

    /// <summary>
    /// Matches "a.b.c.d-e.f.g.h" with no spaces. Octets above 255 still match here, so the
    /// address parse below must reject them.
    /// </summary>
    private static readonly Regex _ipRangeStringPattern = new Regex(@"^(?'ip1'(\d){1,3}\.(\d){1,3}\.(\d){1,3}\.(\d){1,3})-(?'ip2'(\d){1,3}\.(\d){1,3}\.(\d){1,3}\.(\d){1,3})$");
    public static IPRangeParseAttempt TryParse(string str, out IIPRange parsed)
    {
      parsed = null;
      if (string.IsNullOrWhiteSpace(str))
      {
        return IPRangeParseAttempt.Failed;
      }
      var match = _ipRangeStringPattern.Match(str);
      if (match.Success)
      {
        var ip1Str = match.Groups["ip1"].Value;
        var ip2Str = match.Groups["ip2"].Value;
        IPAddress ip1, ip2;
        if (!IPAddress.TryParse(ip1Str, out ip1) || !IPAddress.TryParse(ip2Str, out ip2))
        {
          return IPRangeParseAttempt.Failed;
        }
        // Reversed bounds count as a failed parse here, instead of letting the constructor throw.
        if (ip1.IsLargerThan(ip2))
        {
          return IPRangeParseAttempt.Failed;
        }
        parsed = new IPRange(ip1, ip2);
        return IPRangeParseAttempt.IPAddressRange;
      }
      var cidrMatch = _cidrStringPattern.Match(str);
      if (cidrMatch.Success)
      {
        // A prefix above 32 or an octet above 255 matches the pattern, so both are checked here.
        IPAddress cidrBase;
        byte cidrPrefix;
        if (!IPAddress.TryParse(cidrMatch.Groups["baseaddress"].Value, out cidrBase)
          || !byte.TryParse(cidrMatch.Groups["cidrmask"].Value, out cidrPrefix)
          || cidrPrefix > 32)
        {
          return IPRangeParseAttempt.Failed;
        }
        // The checks above have already proved the address and prefix valid, so this call, which
        // throws on bad input, succeeds.
        parsed = IPRange.FromCidrString(str);
        return IPRangeParseAttempt.IPAddressCIDR;
      }
      IPAddress ip3;
      if (IPAddress.TryParse(str, out ip3) && ip3.AddressFamily == AddressFamily.InterNetwork)
      {
        // IPAddress.TryParse also accepts shorter forms such as "10.1"; requiring four
        // dot-separated parts rejects them.
        if (str.Split('.').Length < 4)
        {
          parsed = null;
          return IPRangeParseAttempt.Failed;
        }
        parsed = new IPSingle(ip3);
        return IPRangeParseAttempt.IPAddress;
      }
      return IPRangeParseAttempt.Failed;
    }

    /// <summary>
    /// The cast works for every result because IPSingle derives from IPRange, and a null result
    /// stays null.
    /// </summary>
    public static IPRangeParseAttempt TryParse(string str, out IPRange parsed)
    {
      IIPRange range;
      var attempt = TryParse(str, out range);
      parsed = (IPRange)range;
      return attempt;
    }

    /// <summary>
    /// Null when the text is no address, CIDR block or range.
    /// </summary>
    public static IPRange TryParse(string str)
    {
      IPRange parsed;
      TryParse(str, out parsed);
      return parsed;
    }

    /// <summary>
    /// Joins the two addresses with a dash so the pair goes through the range branch of TryParse;
    /// the result is null if either part is not an IPv4 address or the first exceeds the second.
    /// </summary>
    public static IPRange TryParseRange(string firstAddress, string lastAddress)
    {
      return TryParse(firstAddress + "-" + lastAddress);
    }

    /// <summary>
    /// True for any one-address range, whether or not the object is an IPSingle.
    /// </summary>
    public bool CoversSingleAddress { get { return FirstAddress.Equals(LastAddress); } }

    /// <summary>
    /// The first and last address as numbers, for ordering and compact storage.
    /// </summary>
    public long CompareFirstAddress { get { return IPMath.ToUInt32(FirstAddress); } }

    public long CompareLastAddress { get { return IPMath.ToUInt32(LastAddress); } }

    /// <summary>
    /// What is left of this range after cutting out each of the given ranges.
    /// </summary>
    public IPRange[] RangesWithoutIPRanges(IEnumerable<IPRange> ranges)
    {
      // Starts from this range alone and applies each cut to every piece still left; ToArray makes
      // each step run at once, before the next cut.
      IEnumerable<IPRange> left = new[] { this };
      foreach (var range in ranges)
      {
        var cut = range;
        // The cast sends each piece through the interface, so an IPSingle piece uses its own
        // RangesWithoutIPRange rather than the IPRange one.
        left = left.SelectMany(r => ((IIPRange)r).RangesWithoutIPRange(cut).Cast<IPRange>()).ToArray();
      }
      return left.ToArray();
    }

    /// <summary>
    /// Netmask for each prefix length, indexed by the prefix: FromCidr reads entry n for /n, so the
    /// array must keep all 33 entries from /0 to /32.
    /// </summary>
    private static readonly IPAddress[] _cidrMasks =
    {
      IPAddress.Parse("0.0.0.0"),             // /0 = 00000000.00000000.00000000.00000000       0.0.0.0
      IPAddress.Parse("128.0.0.0"),           // /1 = 10000000.00000000.00000000.00000000     128.0.0.0
      IPAddress.Parse("192.0.0.0"),           // /2 = 11000000.00000000.00000000.00000000     192.0.0.0
      IPAddress.Parse("224.0.0.0"),           // /3 = 11100000.00000000.00000000.00000000     224.0.0.0
      IPAddress.Parse("240.0.0.0"),           // /4 = 11110000.00000000.00000000.00000000     240.0.0.0
      IPAddress.Parse("248.0.0.0"),           // /5 = 11111000.00000000.00000000.00000000     248.0.0.0
      IPAddress.Parse("252.0.0.0"),           // /6 = 11111100.00000000.00000000.00000000     252.0.0.0
      IPAddress.Parse("254.0.0.0"),           // /7 = 11111110.00000000.00000000.00000000     254.0.0.0
      IPAddress.Parse("255.0.0.0"),           // /8 = 11111111.00000000.00000000.00000000     255.0.0.0
      IPAddress.Parse("255.128.0.0"),         // /9 = 11111111.10000000.00000000.00000000     255.128.0.0
      IPAddress.Parse("255.192.0.0"),         //10 = 11111111.11000000.00000000.00000000     255.192.0.0
      IPAddress.Parse("255.224.0.0"),         //11 = 11111111.11100000.00000000.00000000     255.224.0.0
      IPAddress.Parse("255.240.0.0"),         //12 = 11111111.11110000.00000000.00000000     255.240.0.0
      IPAddress.Parse("255.248.0.0"),         //13 = 11111111.11111000.00000000.00000000     255.248.0.0
      IPAddress.Parse("255.252.0.0"),         //14 = 11111111.11111100.00000000.00000000     255.252.0.0
      IPAddress.Parse("255.254.0.0"),         //15 = 11111111.11111110.00000000.00000000     255.254.0.0
      IPAddress.Parse("255.255.0.0"),         //16 = 11111111.11111111.00000000.00000000     255.255.0.0
      IPAddress.Parse("255.255.128.0"),       //17 = 11111111.11111111.10000000.00000000     255.255.128.0
      IPAddress.Parse("255.255.192.0"),       //18 = 11111111.11111111.11000000.00000000     255.255.192.0
      IPAddress.Parse("255.255.224.0"),       //19 = 11111111.11111111.11100000.00000000     255.255.224.0
      IPAddress.Parse("255.255.240.0"),       //20 = 11111111.11111111.11110000.00000000     255.255.240.0
      IPAddress.Parse("255.255.248.0"),       //21 = 11111111.11111111.11111000.00000000     255.255.248.0
      IPAddress.Parse("255.255.252.0"),       //22 = 11111111.11111111.11111100.00000000     255.255.252.0
      IPAddress.Parse("255.255.254.0"),       //23 = 11111111.11111111.11111110.00000000     255.255.254.0
      IPAddress.Parse("255.255.255.0"),       //24 = 11111111.11111111.11111111.00000000     255.255.255.0
      IPAddress.Parse("255.255.255.128"),     //25 = 11111111.11111111.11111111.10000000     255.255.255.128
      IPAddress.Parse("255.255.255.192"),     //26 = 11111111.11111111.11111111.11000000     255.255.255.192
      IPAddress.Parse("255.255.255.224"),     //27 = 11111111.11111111.11111111.11100000     255.255.255.224
      IPAddress.Parse("255.255.255.240"),     //28 = 11111111.11111111.11111111.11110000     255.255.255.240
      IPAddress.Parse("255.255.255.248"),     //29 = 11111111.11111111.11111111.11111000     255.255.255.248
      IPAddress.Parse("255.255.255.252"),     //30 = 11111111.11111111.11111111.11111100     255.255.255.252
      IPAddress.Parse("255.255.255.254"),     //31 = 11111111.11111111.11111111.11111110     255.255.255.254
      IPAddress.Parse("255.255.255.255"),     //32 = 11111111.11111111.11111111.11111111     255.255.255.255
    };
    
    // See http://en.wikipedia.org/wiki/Slash_%28punctuation%29
    private static readonly Regex _cidrStringPattern = new Regex(@"^(?'baseaddress'(\d){1,3}\.(\d){1,3}\.(\d){1,3}\.(\d){1,3})/(?'cidrmask'\d{1,3})$");
    public static IPRange FromMask(IPAddress baseAddress, IPAddress maskAddress)
    {
      if (baseAddress == null)
      {
        throw new ArgumentNullException("baseAddress");
      }
      if (maskAddress == null)
      {
        throw new ArgumentNullException("maskAddress");
      }
      if (baseAddress.AddressFamily != AddressFamily.InterNetwork)
      {
        throw new ArgumentException(Const.InterNetworkExceptionString, "baseAddress");
      }
      if (maskAddress.AddressFamily != AddressFamily.InterNetwork)
      {
        throw new ArgumentException(Const.InterNetworkExceptionString, "maskAddress");
      }
      int i;
      var baseAddressBytes = baseAddress.GetAddressBytes();
      var maskAddressBytes = maskAddress.GetAddressBytes();
      var firstBytes = new byte[baseAddressBytes.Length];
      var lastBytes = new byte[baseAddressBytes.Length];
      for (i = 0; i < baseAddressBytes.Length; i++)
      {
        firstBytes[i] = (byte)(baseAddressBytes[i] & maskAddressBytes[i]);
        lastBytes[i] = (byte)(baseAddressBytes[i] | (~maskAddressBytes[i]));
      }
      var firstAddress = new IPAddress(firstBytes);
      var lastAddress = new IPAddress(lastBytes);
      return new IPRange(firstAddress, lastAddress);
    }

    public static IPRange FromCidr(IPAddress baseAddress, byte cidrByte)
    {
      if (baseAddress == null)
      {
        throw new ArgumentNullException("baseAddress");
      }
      if (baseAddress.AddressFamily != AddressFamily.InterNetwork)
      {
        throw new ArgumentException(Const.InterNetworkExceptionString, "baseAddress");
      }
      if (cidrByte > 32)
      {
        throw new ArgumentOutOfRangeException("cidrByte", cidrByte, "cidrByte must be between 0 and 32");
      }
      return FromMask(baseAddress, _cidrMasks[cidrByte]);
    }

    /// <summary>
    /// Unlike TryParse, this throws on bad text: the pattern rejects wrong shapes, IPAddress.Parse
    /// rejects octets above 255, byte.Parse rejects prefixes above 255 and FromCidr rejects 33 to
    /// 255.
    /// </summary>
    public static IPRange FromCidrString(string cidrString)
    {
      if (cidrString == null)
      {
        throw new ArgumentNullException("cidrString");
      }
      var match = _cidrStringPattern.Match(cidrString);
      if (!match.Success)
      {
        throw new ArgumentOutOfRangeException("cidrString", cidrString, "cidrString is invalid");
      }
      var baseAddress = IPAddress.Parse(match.Groups["baseaddress"].Value);
      var cidrByte = byte.Parse(match.Groups["cidrmask"].Value);
      return FromCidr(baseAddress, cidrByte);
    }

    /// <summary>
    /// Both bounds count as inside; a null address counts as outside, while a non-IPv4 address
    /// throws.
    /// </summary>
    public bool IsIPAddressInRange(IPAddress address)
    {
      if (address == null)
      {
        return false;
      }
      if (address.AddressFamily != AddressFamily.InterNetwork)
      {
        throw new ArgumentException(Const.InterNetworkExceptionString, "address");
      }
      if (address.Equals(_minAddress))
      {
        return true;
      }
      if (address.Equals(_maxAddress))
      {
        return true;
      }
      if (address.IsSmallerThan(_minAddress))
      {
        return false;
      }
      if (address.IsLargerThan(_maxAddress))
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Ordering is left to IPRangeComparer, which IPSingle uses as well.
    /// </summary>
    public int CompareTo(IIPRange other)
    {
      return IPRangeComparer.Instance.Compare(this, other);
    }

    /// <summary>
    /// A one-address range prints as the bare address, otherwise as "first-last"; TryParse accepts
    /// both forms again.
    /// </summary>
    public override string ToString()
    {
      if (this._minAddress.Equals(this._maxAddress))
      {
        return this._minAddress.ToString();
      }
      return this._minAddress + "-" + this._maxAddress;
    }

    /// <summary>
    /// Null or a non-range object makes this instance sort after it.
    /// </summary>
    public int CompareTo(object obj)
    {
      var asIPRange = obj as IIPRange;
      if (asIPRange == null)
      {
        return 1;
      }
      return CompareTo(asIPRange);
    }

    public IPAddress FirstAddress { get { return this._minAddress; } }

    public IPAddress LastAddress { get { return this._maxAddress; } }

    public IIPRange[] RangesWithoutIPAddress(IPAddress address)
    {
      if (address == null)
      {
        throw new ArgumentNullException("address");
      }
      if (address.AddressFamily != AddressFamily.InterNetwork)
      {
        throw new ArgumentException(Const.InterNetworkExceptionString, "address");
      }
      IPAddress minAddress, maxAddress;
      var isInRange = this.IsIPAddressInRange(address);
      if (!isInRange)
      {
        return new IIPRange[] { this };
      }
      if (address.Equals(this._minAddress))
      {
        minAddress = IPMath.NextIPAddress(this._minAddress);
        // When the range held only this address, or no next address is returned, nothing is left.
        if (minAddress == null || !this.IsIPAddressInRange(minAddress))
        {
          return new IIPRange[] { };
        }
        return new IIPRange[] { new IPRange(minAddress, this._maxAddress) };
      }
      if (address.Equals(this._maxAddress))
      {
        maxAddress = IPMath.PreviousIPAddress(this._maxAddress);
        if (maxAddress == null || !this.IsIPAddressInRange(maxAddress))
        {
          return new IIPRange[] { };
        }
        return new IIPRange[] { new IPRange(this._minAddress, maxAddress) };
      }
      return new IIPRange[] {
        new IPRange(this._minAddress, IPMath.PreviousIPAddress(address)),
        new IPRange(IPMath.NextIPAddress(address), this._maxAddress)
      };
    }
    
    public IIPRange[] RangesWithoutIPRange(IIPRange range)
    {
      if (range == null)
      {
        throw new ArgumentNullException("range");
      }
      var start1 = range.FirstAddress;
      var end1 = range.LastAddress;
      // A one-address cut is handed to RangesWithoutIPAddress instead of the sweep.
      if (start1.Equals(end1))
      {
        return RangesWithoutIPAddress(start1);
      }
      // The four edges start out unsorted; this first sort only feeds the grouping below, which
      // sorts again with the EdgeInfo tie-break.
      var boundaries = new[]
      {
        new {inc = EdgeInfo.KeepStart, a = this._minAddress},
        new {inc = EdgeInfo.KeepEnd, a = this._maxAddress},
        new {inc = EdgeInfo.RemoveStart,  a = start1},
        new {inc = EdgeInfo.RemoveEnd,  a = end1}
      }.OrderBy(x => x.a, cmp).ToArray();
      // Two starts or two ends that share an address cancel each other out, and only unique ones survive. With
      // equal starts, for example, neither start is seen, and the sweep begins at RemoveEnd.
      boundaries = boundaries
        .GroupBy(x => x.a.ToString() + (x.inc == EdgeInfo.KeepStart || x.inc == EdgeInfo.RemoveStart ? "s" : "e"))
        .Where(gr => gr.Count() == 1)
        .Select(gr => gr.First())
        .OrderBy(x => x.a, cmp).ThenBy(x => x.inc).ToArray();
      // start holds the first address of the piece being built and is null while no piece is open;
      // remove is true between the cut's start and its end.
      IPAddress start = null;
      var result = new List<IIPRange>();
      var remove = false;
      foreach (var boundary in boundaries)
      {
        switch (boundary.inc)
        {
          case EdgeInfo.KeepStart:
            if (!remove)
            {
              start = boundary.a;
            }
            break;
          case EdgeInfo.RemoveEnd:
            // If the cut reaches past the kept end, that end has already been passed, so the piece
            // opened here is never closed and is not returned.
            start = IPMath.NextIPAddress(boundary.a);
            remove = false;
            break;
          case EdgeInfo.RemoveStart:
            remove = true;
            if (start != null)
            {
              var a = IPMath.PreviousIPAddress(boundary.a);
              // A piece is added only if its last address is at or after its start.
              if (a.IsLargerThanOrEqualTo(start))
              {
                var range2 = new IPRange(start, a);
                result.Add(range2);
              }
              start = null;
            }
            break;
          case EdgeInfo.KeepEnd:
            // With no open piece, as when the cut covers the kept end, nothing is added.
            if (start != null)
            {
              var b = boundary.a;
              if (b.IsLargerThanOrEqualTo(start))
              {
                var range2 = new IPRange(start, b);
                result.Add(range2);
              }
              start = null;
            }
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
      return result.ToArray();
    }

    public IPCIDRMask[] GetCIDRMasks()
    {
      // The work is done by RangeToCidr.range2cidrlist on the two bounds.
      return RangeToCidr.range2cidrlist(_minAddress, _maxAddress).ToArray();
    }

    public bool ContainsOverlap(IIPRange range)
    {
      var arr = RangesWithoutIPRange(range);
      if (arr.Length > 1 || arr.Length == 0 || !arr[0].FirstAddress.Equals(FirstAddress) || !arr[0].LastAddress.Equals(LastAddress))
      {
        return true;
      }
      return false;
    }
    
    /// <summary>
    /// Turns an inclusive address span into a list of CIDR blocks that together cover exactly that
    /// span, working on addresses as 64-bit integers.
    /// </summary>
    internal static class RangeToCidr
    {
      // See also http://forum.dreamfabric.com/showthread.php?p=1035
      static UInt64[] CIDR2MASK = new UInt64[] { 
        0x00000000, 0x80000000, 0xC0000000,
        0xE0000000, 0xF0000000, 0xF8000000,
        0xFC000000, 0xFE000000, 0xFF000000,
        0xFF800000, 0xFFC00000, 0xFFE00000,
        0xFFF00000, 0xFFF80000, 0xFFFC0000,
        0xFFFE0000, 0xFFFF0000, 0xFFFF8000,
        0xFFFFC000, 0xFFFFE000, 0xFFFFF000,
        0xFFFFF800, 0xFFFFFC00, 0xFFFFFE00,
        0xFFFFFF00, 0xFFFFFF80, 0xFFFFFFC0,
        0xFFFFFFE0, 0xFFFFFFF0, 0xFFFFFFF8,
        0xFFFFFFFC, 0xFFFFFFFE, 0xFFFFFFFF };

      public static List<IPCIDRMask> range2cidrlist(IPAddress startIp, IPAddress endIp)
      {
        string ipStart = startIp.ToString();
        string ipEnd = endIp.ToString();
        Byte cidr;
        UInt64 start = ipToLong(ipStart);
        UInt64 end = ipToLong(ipEnd);
        List<IPCIDRMask> resulten = new List<IPCIDRMask>();

        while (end >= start)
        {
          Byte maxsize = 32;
          while (maxsize > 0)
          {
            UInt64 mask = CIDR2MASK[maxsize - 1];
            UInt64 maskedBase = start & mask;

            if (maskedBase != start)
            {
              break;
            }

            maxsize--;
          }

          // Prefix of the largest power-of-two block that fits in what is left: 256 addresses give
          // x = 8 and prefix 24.
          double x = Math.Log(end - start + 1) / Math.Log(2);
          cidr = (byte)(32 - Math.Floor(x));

          if (maxsize < cidr)
          {
            maxsize = cidr;
          }

          var blockStart = longToIP(start);
          resulten.Add(new IPCIDRMask(IPAddress.Parse(blockStart), maxsize));
          // Moves past the block just added, 2^(32 - prefix) addresses, so the loop ends once
          // start passes end.
          start += (UInt64)Math.Pow(2, (32 - maxsize));
        }
        return resulten;
      }

      private static UInt64 ipToLong(string strIP)
      {
        UInt64[] ip = new UInt64[4];
        string[] strIPParts;
        strIPParts = strIP.Split('.');
        for (int i = 0; i < 4; i++)
        {
          ip[i] = UInt64.Parse(strIPParts[i]);
        }

        return ((ip[0] << 24) + (ip[1] << 16) + (ip[2] << 8) + ip[3]);
      }

      /// <summary>
      /// Reverse of ipToLong, producing dotted text that IPAddress.Parse reads back.
      /// </summary>
      private static string longToIP(UInt64 longIP)
      {
        StringBuilder sb = new StringBuilder("");
        sb.Append(longIP >> 24);
        sb.Append(".");
        sb.Append((longIP & 0x00FFFFFF) >> 16);
        sb.Append(".");
        sb.Append((longIP & 0x0000FFFF) >> 8);
        sb.Append(".");
        sb.Append((longIP & 0x000000FF));

        return sb.ToString();
      }
    }
  }

  public static class IPRangeExtensions
  {
    /// <summary>
    /// Compares both bounds by value, so an IPSingle and a one-address IPRange over the same
    /// address are equal here.
    /// </summary>
    public static bool IsExactEqualRange(this IIPRange a, IIPRange b)
    {
      if (a == null)
      {
        throw new ArgumentNullException("a");
      }
      if (b == null)
      {
        throw new ArgumentNullException("b");
      }
      return a.FirstAddress.Equals(b.FirstAddress) && a.LastAddress.Equals(b.LastAddress);
    }
    
    public static bool CoversSingleAddress(this IIPRange range)
    {
      return range.FirstAddress.Equals(range.LastAddress);
    }

    /// <summary>
    /// Cut-by-cut subtraction like IPRange.RangesWithoutIPRanges, but for any IIPRange, with pieces
    /// kept as interface values; an empty cut array returns just thisRange.
    /// </summary>
    public static IIPRange[] RangesWithoutIPRanges(this IIPRange thisRange, IIPRange[] ranges)
    {
      var originallist = new List<IIPRange>();
      originallist.Add(thisRange);
      foreach (var range in ranges)
      {
        var newlist = new List<IIPRange>();
        foreach (var existing in originallist)
        {
          newlist.AddRange(existing.RangesWithoutIPRange(range));
        }
        originallist = newlist;
      }
      return originallist.ToArray();
    }
  }
}
