/*
 * Declares immutable MessagePack message types that keep their constructor arguments in readonly
 * fields behind integer-keyed properties. Alongside them are ordering extensions for IP addresses
 * built on one shared AddressComparer, an IPRange equality comparer that compares by text, and a
 * base class that registers each instance when it is constructed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MessagePack;
using Obvilin.Common;
using Obvilin.RelayCommunicationCommon;
using Obvilin.Service.Shared;

/// <summary>
/// MessagePackObject(false) makes the serializer use the integer Key values as array positions, so
/// renumbering or reusing a key changes the wire layout and breaks reading data written before.
/// </summary>
[MessagePackObject(false)]
public sealed class KeyMaterialPacket:RecordBase
{
	public KeyMaterialPacket(Guid id, byte[] payload)
	{
		this.id=id;
		this.payload=payload;
	}
	private readonly Guid id;
	private readonly byte[] payload;
	[MessagePack.Key(0)]public Guid Id=>this.id;
	[MessagePack.Key(1)]public byte[] Payload=>this.payload;
}
public static class IPAddressComparisonExtensions
{
	/// <summary>
	/// Each comparison reads only the sign of the shared comparer's result, so these helpers order
	/// addresses exactly as AddressComparer does.
	/// </summary>
	public static bool IsLessThan(this IPAddress multipleIP,IPAddress anotherIP)
	{
		return lexicographical.Compare(multipleIP, anotherIP)<0;
	}
	public static bool IsLessThanOrEqual(this IPAddress multipleIP,IPAddress anotherIP)
	{
		return lexicographical.Compare(multipleIP, anotherIP)<=0;
	}
	public static bool IsGreaterThan(this IPAddress multipleIP,IPAddress anotherIP)
	{
		// The arguments are swapped, so a negative Compare(another, this) means this address sorts
		// after the other: with a ordered before b, b.IsGreaterThan(a) calls Compare(a, b), which
		// is negative, and returns true.
		return lexicographical.Compare(anotherIP, multipleIP)<0;
	}
	public static bool IsGreaterThanOrEqual(this IPAddress multipleIP,IPAddress anotherIP)
	{
		return lexicographical.Compare(anotherIP, multipleIP)<=0;
	}
	private static readonly AddressComparer lexicographical=AddressComparer.GetInstance();
}
[MessagePackObject(false)]
public sealed class UserSessionInfo:MessageBase2
{
	public UserSessionInfo(AuthenticationTicket session, Guid userId, ProjectDefinition user)
	{
		this.session=session;
		this.userId=userId;
		this.user=user;
	}
	private readonly AuthenticationTicket session;
	private readonly Guid userId;
	private readonly ProjectDefinition user;
	[MessagePack.Key(0)]public AuthenticationTicket Session=>this.session;
	[MessagePack.Key(1)]public Guid UserId=>this.userId;
	[MessagePack.Key(2)]public ProjectDefinition User=>this.user;
}
[MessagePackObject(false)]
public sealed class LicenseGroupInfo:Listing
{
	public LicenseGroupInfo(string licenseKey, long expiryTicks, Guid ownerId, Guid? licenseGroupID)
	{
		this.licenseKey=licenseKey;
		this.expiryTicks=expiryTicks;
		this.ownerId=ownerId;
		this.licenseGroupID=licenseGroupID;
	}
	private readonly string licenseKey;
	private readonly long expiryTicks;
	private readonly Guid ownerId;
	private readonly Guid? licenseGroupID;
	[MessagePack.Key(0)]public string LicenseKey=>this.licenseKey;
	[MessagePack.Key(1)]public long ExpiryTicks=>this.expiryTicks;
	[MessagePack.Key(2)]public Guid OwnerId=>this.ownerId;
	[MessagePack.Key(3)]public Guid? LicenseGroupID=>this.licenseGroupID;
}
[MessagePackObject(false)]
public sealed class ToggleInfo:ServiceMessage
{
	public ToggleInfo(bool enabled)
	{
		this.enabled=enabled;
	}
	private readonly bool enabled;
	[MessagePack.Key(0)]public bool Enabled=>this.enabled;
}
public abstract class CommandHostBase:IBindable{protected CommandHostBase()
{
	// Registration runs in the base constructor, before any derived constructor body, so fields
	// set by a derived class are not yet assigned when this instance is registered.
	BindableTracker.Register(this
);
}

	public abstract IMetricKey Owner{get;}}
[MessagePackObject(false)]
public sealed class ItemListInfo:EnvelopeBase
{
	public ItemListInfo(IReadOnlyList<ItemListEntry> items)
	{
		this.items=items;
	}
	private readonly IReadOnlyList<ItemListEntry> items;
	[MessagePack.Key(0)]public IReadOnlyList<ItemListEntry> Items=>this.items;
}
public sealed class IPRangeEqualityComparer:IEqualityComparer<IPRange>{public IPRangeEqualityComparer(){}
	public static IPRangeEqualityComparer GetDefault()=>defaultInstance;
	/// <summary>
	/// Two nulls are equal and one null is unequal; otherwise ranges count as equal when their
	/// ToString texts match exactly.
	/// </summary>
	public bool Equals(IPRange? x, IPRange? y)
{
	if(x is null&&y is null)return true;
	if(x is null||y is null)return false;
	return x.ToString()==y.ToString();
}

	public int GetHashCode(IPRange obj)
{
	return obj.GetHashCode();
}

	/// <summary>
	/// GetDefault returns this one shared instance; the public constructor still allows separate
	/// ones.
	/// </summary>
	private static readonly IPRangeEqualityComparer defaultInstance=new();}
[MessagePackObject(false)]
public sealed class LabelPair
{
	public LabelPair(string? key, string? value)
	{
		this.key=key;
		this.value=value;
	}
	private readonly string? key;
	private readonly string? value;
	[MessagePack.Key(0)]public string? Key=>this.key;
	[MessagePack.Key(1)]public string? Value=>this.value;
}
