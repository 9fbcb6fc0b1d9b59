/*
 * A MessagePack message carrying one page of results: four typed lists, a total count and a flag
 * for further pages, under keys 0 to 5.
 */
using System.Collections.Generic;
using MessagePack;

[MessagePackObject]
public sealed class ResultPage : MessageBase2
{
	public ResultPage(
		IReadOnlyList<AccountChangeEvent> firstItems,
		IReadOnlyList<TimestampedId> secondItems,
		IReadOnlyList<ScheduledJob> thirdItems,
		IReadOnlyList<ShadowIpRecord> fourthItems,
		long totalCount,
		bool hasMore)
	{
		this.FirstItems = firstItems;
		this.SecondItems = secondItems;
		this.ThirdItems = thirdItems;
		this.FourthItems = fourthItems;
		this.TotalCount = totalCount;
		this.HasMore = hasMore;
	}

	[Key(0)]
	public IReadOnlyList<AccountChangeEvent> FirstItems { get; }

	[Key(1)]
	public IReadOnlyList<TimestampedId> SecondItems { get; }

	[Key(2)]
	public IReadOnlyList<ScheduledJob> ThirdItems { get; }

	[Key(3)]
	public IReadOnlyList<ShadowIpRecord> FourthItems { get; }

	/// <summary>
	/// TotalCount and HasMore are stored as given; nothing here checks them against the list sizes.
	/// </summary>
	[Key(4)]
	public long TotalCount { get; }

	[Key(5)]
	public bool HasMore { get; }
}
