using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Expands a filter tree into its alternatives: the lists of conditions of which one must hold as a
/// whole for the tree to match. The group kinds are read as the service reads the stored headers:
/// AllGroup (CombineKind.And) needs all its children, AllAndCommand (CombineKind.Or) any one of
/// them, and AnyGroup (CombineKind.Any, the service's Not) none of them, so its conditions are no
/// part of any alternative.
/// </summary>
public static class RuleNodeFactory
{
    /// <summary>
    /// For example All(a, Or(b, c)) gives [a, b] and [a, c]; an empty Or group gives no
    /// alternative, an empty All group one empty alternative.
    /// </summary>
    public static IReadOnlyList<IReadOnlyList<IFilterNodeModel>> ExpandClauses(IFilterNodeModel node)
    {
        switch (node)
        {
            case AllAndCommand any:
                return any.GetChildItems().SelectMany(ExpandClauses).ToArray();
            case AllGroup all:
                IReadOnlyList<IReadOnlyList<IFilterNodeModel>> clauses = new[] { new IFilterNodeModel[0] };
                foreach (var child in all.GetChildItems())
                {
                    var childClauses = ExpandClauses(child);
                    clauses = clauses.SelectMany(left => childClauses.Select(right => (IReadOnlyList<IFilterNodeModel>)left.Concat(right).ToArray())).ToArray();
                }

                return clauses;
            case AnyGroup:
                return new[] { new IFilterNodeModel[0] };
            default:
                return new[] { new[] { node } };
        }
    }
}
