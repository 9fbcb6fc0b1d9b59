using System;
using System.Net;

/// <summary>
/// Pairs a creation tick count with a CIDR block; not serialized, only held in memory.
/// </summary>
internal sealed class AddressRecord
{
    private readonly long _createdTicks;
    private readonly CidrBlock _address;

    public AddressRecord(long createdTicks, CidrBlock address)
    {
        _createdTicks = createdTicks;
        _address = address;
    }

    /// <summary>
    /// A single address is stored as a block via CidrBlock.FromAddress so both constructors keep
    /// one representation.
    /// </summary>
    public AddressRecord(long createdTicks, IPAddress address)
        : this(createdTicks, CidrBlock.FromAddress(address))
    {
    }

    /// <summary>
    /// Labels and values are joined with no separator between them.
    /// </summary>
    public override string ToString()
    {
        return String.Format("[{0}{1} {2}{3}]", "SessionId", GetCreatedTicks(), "Client", GetAddress());
    }

    /// <summary>
    /// The address with the last digits of its creation ticks, for short lists in the log.
    /// </summary>
    public string ToAbbreviatedString(int digits)
    {
        long modulus = (long)Math.Pow(10, digits);
        return GetAddress() + "#" + (GetCreatedTicks() % modulus).ToString("D" + digits);
    }

    public long GetCreatedTicks()
    {
        return _createdTicks;
    }

    public CidrBlock GetAddress()
    {
        return _address;
    }
}
