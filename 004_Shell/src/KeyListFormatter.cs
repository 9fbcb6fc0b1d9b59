/*
 * Returns a bracketed dump of the conditions built from data when name matches one table key;
 * otherwise it returns null.
 */
using System.Collections.Generic;
using Obvilin.Core.Common;

internal static class KeyListFormatter
{
    public static string? FormatKeyList(string name, byte[]? data)
    {
        if (name == StringTable.Lookup(-274347025) && data != null)
        {
            IReadOnlyList<SourceInfo> sources = ConditionFactory.CreateConditions(data);

            // A null or empty condition list also yields null, never an empty bracket.
            if (sources != null && sources.Count > 0)
            {
                return StringTable.Lookup(-274402332) + sources.DumpObjectToString() + "]";
            }
        }

        return null;
    }
}
