/// <summary>
/// Boolean property definition, passing ValueKind.Boolean and GenericKind.Generic to CursorBase.
/// </summary>
public sealed class BoolPropDefinition : CursorBase, IBoolDefinition
{
  internal BoolPropDefinition(string name, NamePair names) : base(name, names, ValueKind.Boolean, GenericKind.Generic)
  {
  }
}
