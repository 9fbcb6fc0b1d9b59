/*
 * Holds small serialization types: a string wrapper with type code 3, a MessagePack envelope
 * carrying a header, encrypted bytes and a signature, and a relay range made of one IPv4 address.
 * The relay range's IPRange view is derived from that address and cached.
 */
using System;
using System.Net;
using MsgPack.Serialization;
using Newtonsoft.Json;
using Obvilin.ClientCommon;
using Obvilin.ProviderInterface;
using Obvilin.RemoteStatus.Common;
using Obvilin.RemoteStatus.Common.Communication;

internal sealed class StringValue : WrapperBase
{
	private string _value;

	public StringValue() : base(3)
	{
	}

	public string GetString()
	{
		return _value;
	}

	public void SetValue(string a)
	{
		_value = a;
	}

	public override object GetValue()
	{
		return GetString();
	}

	public override void SetValue(object o)
	{
		SetValue((string)o);
	}

	public override WrapperBase CombineWith(WrapperBase a)
	{
		// The value type is copied before the switch, so it changes even when an unsupported code
		// then throws.
		SetValueType(a.GetValueType());

		switch (a.GetTypeCode())
		{
			// Code 3 is read from another StringValue, code 14 through StringCell.GetText, and any
			// other code throws ArgumentOutOfRangeException.
			case 3:
				SetValue(((StringValue)a).GetString());
				break;
			case 14:
				SetValue((string)((StringCell)a).GetText());
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		return this;
	}

	public override WrapperBase CreateCopy()
	{
		// The copy carries the same string and value type but is a separate wrapper, so later
		// changes to one do not affect the other.
		var ret = new StringValue();
		ret.SetValue(_value);
		ret.SetValueType(GetValueType());
		return ret;
	}
}

/// <summary>
/// inner message format for encrypted message body.
/// </summary>
public sealed class SignedEnvelope
{
	/// <summary>
	/// The MessagePack keys fix the field order 0, 1, 2, so changing them changes the wire format.
	/// </summary>
	[MessagePackMember(0)]
	public RelayedMessageWrapperHeader Header { get; set; }

	[MessagePackMember(1)]
	public byte[] EncryptedData { get; set; }

	[MessagePackMember(2)]
	public byte[] Signature { get; set; }
}

/// <summary>
/// relay IP range consisting of a single address.
/// </summary>
public sealed class SingleAddressRelayRange : RemoteStatusRelayIPRange
{
	[MessagePackIgnore]
	[JsonIgnore]
	private IPRange _ipRange;

	/// <summary>
	/// Only this field is serialized; the IPRange view is rebuilt from it after deserialization.
	/// </summary>
	private RemoteStatusRelayIPv4Address _singleAddress;

	[MessagePackMember(0)]
	public RemoteStatusRelayIPv4Address SingleAddress
	{
		get { return _singleAddress; }
		set { _singleAddress = value; }
	}

	[JsonIgnore]
	[MessagePackIgnore]
	public override IPRange IPRange
	{
		get
		{
			if (SingleAddress == null)
			{
				return null;
			}
			// The range is built from SingleAddress on first read and reused afterward.
			if (_ipRange == null)
			{
				_ipRange = new IPSingle(SingleAddress.IPAddress);
			}
			return _ipRange;
		}
		set
		{
			if (value == null)
			{
				SingleAddress = null;
				_ipRange = null;
			}
			else
			{
				// Only FirstAddress is copied into SingleAddress, so a wider range is reduced to
				// its first address when serialized, while the range object itself is cached as
				// given.
				_ipRange = value;
				var s = new RemoteStatusRelayIPv4Address();
				s.IPAddress = _ipRange.FirstAddress;
				SingleAddress = s;
			}
		}
	}
}
