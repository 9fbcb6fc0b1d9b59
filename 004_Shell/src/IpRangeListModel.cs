/*
 * Wraps a fixed list of IP block entries in a sortable, column-keyed view. The constructor copies
 * the entries into an observable collection and registers one sort key per column. It then builds
 * a sorted collection that starts sorted by IP range, ascending. GetCache and GetItems expose the
 * sorted view, and GetSourceRanges returns the input list unchanged.
 */
#nullable enable
using DynamicData;
using DynamicData.Binding;
using Obvilin.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public sealed class IpRangeListModel
{
	public IpRangeListModel(IReadOnlyList<IpBlockStatus> entries)
	{
		m_items = entries;
		// The observable collection is filled once from entries, so items added to the list later
		// do not reach the sorted view.
		var unsorted = new ReadOnlyObservableCollection<IpBlockStatus>(
			new ObservableCollection<IpBlockStatus>(entries));
		var builder = new ColumnBuilder<IpBlockStatus, RangeColumn>(RangeColumn.IpRange, SortDirection.Ascending);
		builder
			.AddColumn<IPRange>(RangeColumn.IpRange, e => e.IPRange)
			.AddColumn<string>(RangeColumn.TriggeredStatus, e => e.TriggeredAsStatus?.GetSortText())
			.AddColumn<string>(RangeColumn.Expires, e => e.Expires.GetSortText())
			.AddColumn<string>(RangeColumn.EndedStatus, e => e.EndedAsStatus.Text is string sm
				? StringTable.Lookup(-274391586) + sm
				: StringTable.Lookup(-274386792) + e.EndedAsStatus.GetSortText())
			.AddColumn<string>(RangeColumn.Country, e => e.CountryCode)
			.AddColumn<string>(RangeColumn.SortedRule, e => e.SortedFromRule)
			.AddColumn<string>(RangeColumn.Blocklist, e => e.FromBlocklist)
			.AddColumn(RangeColumn.SharedBlocklist, e => e.OriginIsSharedBlocklist, false)
			.AddColumn(RangeColumn.SharedBlock, e => e.OriginIsSharedBlock, false)
			.AddColumn(RangeColumn.GlobalBlocklist, e => e.OriginIsGlobalBlocklist, false);
		m_sorted = builder.Build(
			unsorted,
			(Func<IObservable<IChangeSet<IpBlockStatus>>, IObservable<IChangeSet<IpBlockStatus>>>?)null);
	}

	public SortedCollection<IpBlockStatus, RangeColumn> GetCache() =>
		m_sorted;

	public ReadOnlyObservableCollection<IpBlockStatus> GetItems() =>
		GetCache().GetCollection();

	public IReadOnlyList<IpBlockStatus> GetSourceRanges() =>
		m_items;

	private IReadOnlyList<IpBlockStatus> m_items;
	private readonly SortedCollection<IpBlockStatus, RangeColumn> m_sorted;
}
