public static class ServiceExtensions
{
    /// <summary>
    /// A PageKey is returned as LampStatus, so PageKey must convert to it.
    /// </summary>
    public static LampStatus CreateEndpoint(this LampState state, string name)
    {
        return new PageKey(state, name);
    }
}
