/// <summary>
/// How the conditions of a group combine. The service reads the value as its FilterMode (All = 0,
/// Any = 1, None = 2); the editor builds Or groups from its "all" kind (AllAndCommand), And groups
/// from its "any" kind (AllGroup) and Any groups from its "none" kind (AnyGroup), and a rule's
/// root is the default (Or), as the service's own rules are All groups.
/// </summary>
public enum CombineKind
{
    Or,
    And,
    Any,
}
