/// <summary>
/// Whether an observation matched a rule.
/// </summary>
public enum RuleMatchKind
{
    None,
    Matched,
    MatchedPending
}
