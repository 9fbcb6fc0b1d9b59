#nullable enable
using Obvilin.Service.Shared;

internal sealed partial class Pipeline
{
    private readonly MutableCurrentValue<string?> openedGroup = new MutableCurrentValue<string?>(null);

    /// <summary>
    /// The panel group last asked to be shown (a panel's "show group" command), for the node
    /// document that shows the groups.
    /// </summary>
    public ICurrentValue<string?> OpenedGroup => openedGroup.CurrentValue;

    public void Open(string? groupName) => openedGroup.Update(groupName);
}
