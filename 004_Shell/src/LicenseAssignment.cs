using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

/// <summary>
/// Pairs a label with the set of rule ids it covers.
/// </summary>
public sealed class LicenseAssignment
{
    private readonly string header;
    private readonly ImmutableHashSet<Guid> ruleIDs;

    public LicenseAssignment(ImmutableHashSet<Guid> ruleIDs, string header)
    {
        this.ruleIDs = ruleIDs;
        this.header = header;
    }

    public LicenseAssignment(IReadOnlyList<IFilterNodeModel> rules, string header)
    {
        // Duplicate ids from the rule list collapse into a single set entry.
        this.ruleIDs = rules.Select(item => item.GetId()).ToImmutableHashSet();
        this.header = header;
    }

    public string GetLabel()
    {
        return this.header;
    }

    public ImmutableHashSet<Guid> GetNodeIds()
    {
        return this.ruleIDs;
    }
}
