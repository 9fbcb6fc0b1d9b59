using System.Collections.Generic;

/// <summary>
/// The bindables of one registry as a list of its own (DataExtensions.InlinedCast).
/// </summary>
public sealed class BindableList
{
    private readonly IReadOnlyList<IBindable> items;

    public BindableList(IReadOnlyList<IBindable> items)
    {
        this.items = items;
    }
}
