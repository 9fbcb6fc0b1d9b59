/// <summary>
/// The level of a catalog section.
/// </summary>
public enum NodeKind
{
    Root,
    Branch,
    Leaf
}
