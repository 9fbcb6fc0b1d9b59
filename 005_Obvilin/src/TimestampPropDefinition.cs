/// <summary>
/// Timestamp property definition, passing ValueKind.TimestampUTC and GenericKind.Generic to
/// CursorBase.
/// </summary>
public sealed class TimestampPropDefinition : CursorBase, ITimestampDefinition
{
  internal TimestampPropDefinition(string name, NamePair names) : base(name, names, ValueKind.TimestampUTC, GenericKind.Generic)
  {
  }
}
