/*
 * MessagePack message carrying two read-only lists: license group records under key 0 and account
 * records under key 1, kept as passed to the constructor.
 */
using System.Collections.Generic;

using MessagePack;

/// <summary>
/// Integer keys, not property names, identify the fields.
/// </summary>
[MessagePackObject(false)]
public sealed class ItemsMessage : MessageBase2
{
	private readonly IReadOnlyList<LicenseGroupRecord> primaryItems;
	private readonly IReadOnlyList<AccountRecord> secondaryItems;

	public ItemsMessage(
		IReadOnlyList<LicenseGroupRecord> primaryItems,
		IReadOnlyList<AccountRecord> secondaryItems)
	{
		this.primaryItems = primaryItems;
		this.secondaryItems = secondaryItems;
	}

	[Key(0)]
	public IReadOnlyList<LicenseGroupRecord> PrimaryItems
	{
		get => primaryItems;
	}

	[Key(1)]
	public IReadOnlyList<AccountRecord> SecondaryItems
	{
		get => secondaryItems;
	}
}
