using System;

/// <summary>
/// Inherited is false, so derived types do not pick up the label.
/// </summary>
[AttributeUsage(AttributeTargets.All, Inherited = false)]
[Classification(ClassificationMode.WithMembers)]
public sealed class LabelAttribute2 : Attribute
{
    /// <summary>
    /// Description stays null with this constructor.
    /// </summary>
    public LabelAttribute2()
    {
    }

    public LabelAttribute2([NameRule] string description)
        => Description = description;

    [Targetable]
    public string? Description { get; }
}
