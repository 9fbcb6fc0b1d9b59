/// <summary>
/// String property definition; unlike the other definitions, the caller picks its GenericKind.
/// </summary>
public sealed class StringPropDefinition : CursorBase, IStringDefinition
{
  internal StringPropDefinition(string name, NamePair names, GenericKind kind) : base(name, names, ValueKind.String, kind)
  {
  }
}
