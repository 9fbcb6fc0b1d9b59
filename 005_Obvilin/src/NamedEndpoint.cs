/// <summary>
/// An endpoint with a name and route options and no flags.
/// </summary>
internal sealed class NamedEndpoint : EndpointBase
{
    /// <summary>
    /// Always passes EndpointFlags.None, so a named endpoint can never carry flags.
    /// </summary>
    public NamedEndpoint(string name, RouteOptions options) : base(name, options, EndpointFlags.None)
    {
    }
}
