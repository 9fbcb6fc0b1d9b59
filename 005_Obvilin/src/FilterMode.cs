/// <summary>
/// How a composite condition combines its parts: all of them, any of them, or none of them.
/// </summary>
public enum FilterMode
{
    And,
    Or,
    Not,
    All = And,
    Any = Or,
    None = Not
}
