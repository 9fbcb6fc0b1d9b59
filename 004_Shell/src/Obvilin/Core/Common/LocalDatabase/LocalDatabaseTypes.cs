/*
 * Shared vocabulary for local database queries: comparison operators including an IN clause, sort
 * direction, and small contracts for gathering disposables, measuring byte size and exposing a
 * numeric ID.
 */
using System;

namespace Obvilin.Core.Common.LocalDatabase;

public enum ConditionValueOperator
{
	Equals = 0,
	NotEquals = 1,
	LessThan = 2,
	LessThanOrEquals = 3,
	GreaterThan = 4,
	GreaterThanOrEquals = 5,
	InClause = 6,
}

public interface IDisposalAnchor
{
	void Add(IDisposable disposable);
}

internal interface IValuesType
{
	int MeasureBytes();
}

internal interface IValuesWithID
{
	long id { get; }
}

public enum SqliteOrderDirection
{
	Ascending = 0,
	Descending = 1,
}
