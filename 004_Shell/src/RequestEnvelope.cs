/// <summary>
/// Scope built from a file path and origin, with Context.Normal fixed for every instance.
/// </summary>
internal sealed class RequestEnvelope : global::ScopeBase
{
    public RequestEnvelope(string filePath, global::Origin origin) : base(filePath, origin, global::Context.Normal)
    {
    }
}
