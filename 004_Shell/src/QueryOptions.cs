/*
 * Byte flags for query modifiers: Invert is shared, while bits 2, 4 and 8 are reused with a
 * different meaning for each value type.
 */
using System;

[Flags]
public enum QueryOptions : byte
{
    None = 0,
    Invert = 1,
    TypeSpecific1 = 2,
    TypeSpecific2 = 4,
    TypeSpecific3 = 8,
    /// <summary>
    /// These aliases share values, for example StringCaseInsensitive, DateTimeTimeOnly and
    /// LongWeekdayQuery all equal TypeSpecific1, so ToString may show any of the names.
    /// </summary>
    StringCaseInsensitive = 2,
    StringTrimWhitespace = 4,
    DateTimeTimeOnly = 2,
    DateTimeDateOnly = 4,
    DateTimeSecondPrecision = 8,
    LongWeekdayQuery = 2,
    LongMonthQuery = 4,
}
