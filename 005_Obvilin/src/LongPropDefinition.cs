/// <summary>
/// Long property definition, passing ValueKind.Long and GenericKind.Generic to CursorBase.
/// </summary>
public sealed class LongPropDefinition : CursorBase, ILongDefinition
{
  internal LongPropDefinition(string name, NamePair names) : base(name, names, ValueKind.Long, GenericKind.Generic)
  {
  }
}
