/// <summary>
/// Pairs an authentication-ticket user permission value with a display label. Both are fixed at
/// construction, are not checked, and are read through Value and Label.
/// </summary>
internal sealed class PermissionOption
{
    private readonly Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission value;
    private readonly string label;

    public PermissionOption(Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission value, string label)
    {
        this.value = value;
        this.label = label;
    }

    public Obvilin.RelayCommunicationCommon.AuthenticationTicketUserPermission Value => value;

    public string Label => label;
}
