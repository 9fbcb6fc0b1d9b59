/*
 * Groups small internal contracts for formatting block conditions, supplying display text,
 * providing data sources, refreshing and identifying items, plus a generic rule matcher typed to
 * one observation class.
 */
using System;

using Obvilin.Client;
using Obvilin.ClientCommon.WPF;
using BlockCondition = Obvilin.Client.BlockCondition;

internal interface IConditionFormatter
{
	FormattedCondition FormatCondition(BlockCondition condition, bool compact);
}

internal interface IDisplayInfoProvider
{
	string GetDisplayName();
	string GetDescription();
}

internal interface IDataSourceProvider
{
	IIterator GetDataSource();
}

internal interface IRefreshable
{
	void Refresh();
}

internal interface IIdentifiedItem
{
	Guid GetId();
	string GetName();
}

public interface IRuleMatcher<T> : IRuleMatchingModel where T : class, IObservation
{
	bool Matches(T observation);
}
