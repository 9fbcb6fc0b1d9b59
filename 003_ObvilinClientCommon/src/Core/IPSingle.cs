/*
 * Represents one IPv4 address as a range whose two bounds are that address. Because the class
 * lists IIPRange again, calls made through the interface reach the members declared here, which
 * work on the single stored address, while calls through an IPRange reference reach the base
 * members, which are not virtual. Subtraction either keeps the whole object or returns nothing,
 * and its CIDR form is one /32 block.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Obvilin.ProviderInterface
{
  [Serializable]
  public class IPSingle : IPRange, IIPRange
  {
    /// <summary>
    /// The same address that the base constructor received for both bounds.
    /// </summary>
    private readonly IPAddress _address;

    public IPSingle(IPAddress address) : base(address, address)
    {
      if (address == null)
      {
        throw new ArgumentNullException("address");
      }
      if (address.AddressFamily != AddressFamily.InterNetwork)
      {
        throw new ArgumentException(Const.InterNetworkExceptionString, "address");
      }
      _address = address;
    }

    public int CompareTo(IIPRange other)
    {
      return IPRangeComparer.Instance.Compare(this, other);
    }
    
    public override string ToString()
    {
      return _address.ToString();
    }
    
    public int CompareTo(object obj)
    {
      var asIPRange = obj as IIPRange;
      if (asIPRange == null)
      {
        return 1;
      }
      return CompareTo(asIPRange);
    }
    
    /// <summary>
    /// True only for this exact address.
    /// </summary>
    public bool IsIPAddressInRange(IPAddress address)
    {
      return address.Equals(_address);
    }

    public IPAddress FirstAddress { get { return _address; } }

    public IPAddress LastAddress { get { return _address; } }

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
      if (address.Equals(_address))
      {
        return new IIPRange[] { };
      }
      return new IIPRange[] { this };
    }

    /// <summary>
    /// Nothing is left when the cut contains the address; otherwise the same object is returned.
    /// </summary>
    public IIPRange[] RangesWithoutIPRange(IIPRange range)
    {
      if (range == null)
      {
        throw new ArgumentNullException("range");
      }
      if (range.IsIPAddressInRange(_address))
      {
        return new IIPRange[] { };
      }
      return new IIPRange[] { this };
    }

    public IPCIDRMask[] GetCIDRMasks()
    {
      return new[] { new IPCIDRMask(_address, 32) };
    }

    /// <summary>
    /// Overlap means the other range contains this address.
    /// </summary>
    public bool ContainsOverlap(IIPRange range)
    {
      return range.IsIPAddressInRange(_address);
    }
  }
}
