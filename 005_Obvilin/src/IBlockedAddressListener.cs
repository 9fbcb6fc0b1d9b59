/*
 * Receives whole replacement lists of blocked addresses, optionally with a separate list of long
 * time values.
 */
using System.Collections.Generic;

internal interface IBlockedAddressListener
{
    void ReplaceBlockedRules(IReadOnlyList<AddressRecord> addresses);

    void ReplaceBlockedRulesWithTimes(IReadOnlyList<AddressRecord> addresses, IReadOnlyList<long> times);
}
