/// <summary>
/// A key that names a reported value together with how it is routed.
/// </summary>
internal abstract class EndpointBase : EntryKey
{
    private readonly RouteOptions options;
    private readonly EndpointFlags flags;

    protected EndpointBase(string name, RouteOptions options, EndpointFlags flags) : base(name)
    {
        this.options = options;
        this.flags = flags;
    }
}

internal enum RouteOptions
{
    None
}

internal enum EndpointFlags
{
    None
}
