using System;

/// <summary>
/// The filter tree node of an <see cref="EmptyCondition"/>.
/// </summary>
public sealed class ClearCommand : IFilterNodeModel
{
    private readonly EmptyCondition condition;

    public ClearCommand(EmptyCondition condition, Guid id) : base(id)
    {
        this.condition = condition;
    }

    public EmptyCondition GetCondition() => condition;

    public override string ToString() => condition.Name;
}
