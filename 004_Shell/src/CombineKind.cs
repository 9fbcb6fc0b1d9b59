/// <summary>
/// How the conditions of a group combine.
/// </summary>
public enum CombineKind
{
    And,
    Or,
    Any,
}
