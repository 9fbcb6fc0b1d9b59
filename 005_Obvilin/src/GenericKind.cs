/// <summary>
/// The kind of a property definition.
/// </summary>
public enum GenericKind
{
    Generic
}
