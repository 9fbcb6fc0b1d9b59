using Obvilin.Service.Shared;
/// <summary>
/// A condition with no test of its own; it carries only a name, which may be empty.
/// </summary>
[MessagePack.MessagePackObjectAttribute(false)]
public sealed class EmptyCondition : ConditionComponentMsgPack
{
    public EmptyCondition(string name)
    {
        Name = name;
    }

    [MessagePack.KeyAttribute(0)]
    public string Name { get; }
}
