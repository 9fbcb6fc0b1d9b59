using System;
using Obvilin.BlipData.Common;

public sealed class IpListView
{
	private readonly IIPList ipList;
	private readonly DetectorNameResolver spanLocalization;

	public IpListView(
		IIPList ipList,
		DetectorNameResolver spanLocalization)
	{
		this.ipList = ipList;
		this.spanLocalization = spanLocalization;
	}

	/// <summary>
	/// The ID of the IP list.
	/// </summary>
	public Guid GetId()
	{
		return ipList.ID;
	}

	/// <summary>
	/// What kind of IP list it is.
	/// </summary>
	public IPListType GetListType()
	{
		return ipList.Type;
	}

	/// <summary>
	/// The name of the IP list, possibly localized.
	/// </summary>
	public string GetDisplayName()
	{
		// Only managed lists are localized; a null Managed flag counts as unmanaged.
		if (ipList.Managed is true)
		{
			// When no localized text is found, the raw name below is returned.
			if (spanLocalization.GetValue(StringTable.Lookup(-274380560), ipList.Name) is { } localized)
			{
				return localized;
			}
		}

		return ipList.Name;
	}
}
