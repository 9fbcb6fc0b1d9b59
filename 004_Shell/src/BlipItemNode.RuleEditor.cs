public sealed partial class BlipItemNode
{
    private readonly SyncRule rule;

    public BlipItemNode(SyncRule rule)
    {
        this.rule = rule;
    }

    /// <summary>
    /// The rule the entry shows.
    /// </summary>
    public SyncRule Rule => rule;
}
