/// <summary>
/// Hands a panel descriptor the panel whose badges it keeps up to date.
/// </summary>
public sealed class BadgeRequest
{
    private readonly PanelBase panel;

    public BadgeRequest(PanelBase panel)
    {
        this.panel = panel;
    }

    public PanelBase GetPanel() => panel;
}
