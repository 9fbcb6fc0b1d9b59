using Obvilin.Backend.Client;

/// <summary>
/// Wraps two strings as URLCombiner values, built once in the constructor.
/// </summary>
internal sealed class StringPair : IObvilinNetworkEnvironment
{
    private readonly URLCombiner first;
    private readonly URLCombiner second;
    public StringPair(string first, string second)
    {
        this.first = new URLCombiner(first);
        this.second = new URLCombiner(second);
    }

    public URLCombiner First() => first;
    public URLCombiner Second() => second;

    URLCombiner IObvilinNetworkEnvironment.DirectoryServer => First();
}
