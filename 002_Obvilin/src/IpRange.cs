using System.Runtime.CompilerServices;
using System.ServiceModel;
using System;

/// <summary>
/// Public IPRange container.
/// </summary>
public  sealed class IpRange : System.IEquatable<IpRange> {
	
	private readonly string FirstAddressField;
	
	private readonly string LastAddressField;
	
	public IpRange(Obvilin.ProviderInterface.IPRange range) :
			this(range.FirstAddress.ToString(), range.LastAddress.ToString()) {
	}
	
	/// <summary>
	/// Null arguments throw ArgumentNullException. Strings that do not parse throw
	/// ArgumentException. The first address is not checked to come before the last.
	/// </summary>
	public IpRange(string firstAddress, string lastAddress)
	{
		if(firstAddress == null) throw new ArgumentNullException(StringResolver.GetString(2036256079));
		if(lastAddress == null) throw new ArgumentNullException(StringResolver.GetString(2036256080));
		if(!ValidateAddress(firstAddress)) throw new ArgumentException(StringResolver.GetString(2036256101), StringResolver.GetString(2036256112));
		if (!ValidateAddress(lastAddress)) throw new ArgumentException(StringResolver.GetString(2036256101), StringResolver.GetString(2036256133));

		FirstAddressField = firstAddress;
		LastAddressField  = lastAddress;
	}
	
	public static bool operator==(IpRange left, IpRange right) {
		return Equals(left, right);
	}
	
	public static bool operator!=(IpRange left, IpRange right) { 
		return !Equals(left, right);
	}

	/// <summary>
	/// Compares the stored text exactly and ordinally. Two spellings of the same address that
	/// differ as strings make the ranges unequal.
	/// </summary>
	public bool Equals(IpRange obj)
	{
		if(ReferenceEquals(null, obj)) return false;
		return string.Equals(FirstAddressField, obj.FirstAddressField) && string.Equals(LastAddressField, obj.LastAddressField);
	}
	
	public override bool Equals(object obj) {
		if(ReferenceEquals(null, obj)) return false;
		if(ReferenceEquals(this, obj)) return true;
		if(obj.GetType() != this.GetType())
		{
			return false;
		}
		return Equals((IpRange) obj);
	}
	
	/// <summary>
	/// Uses the same fields as Equals, so equal ranges give equal hashes. Multiplying by 397 keeps
	/// a swapped first and last address from hashing alike.
	/// </summary>
	public override int GetHashCode() 
	{
		unchecked
		{
			return ((FirstAddressField != null ? FirstAddressField.GetHashCode() : 0) * 397) ^ (LastAddressField != null ? LastAddressField.GetHashCode() : 0);
		}
	}

	private bool ValidateAddress(string address)
	{
		return Obvilin.ClientCommon.Core.IPInterning.TryParse(address) != null;
	}

	/// <summary>
	/// Gets the first address in the IP range.
	/// </summary>
	public string GetStart() => FirstAddressField;

	/// <summary>
	/// Gets the last address in the IP range.
	/// Will be the same as <see cref="GetStart"/> if the range only contains one address.
	/// </summary>
	public string GetEnd() => LastAddressField;

	/// <summary>
	/// Returns a human-readable representation of the range. If <see cref="GetStart"/> and <see cref="GetEnd"/> are the same, only that address is shown.
	/// Otherwise, both addresses are shown.
	/// </summary>
	public override string ToString() => GetStart() == GetEnd() ? GetStart() : string.Format(StringResolver.GetString(2036256142), GetStart(), GetEnd());
}
