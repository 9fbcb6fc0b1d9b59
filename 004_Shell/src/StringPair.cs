/// <summary>
/// Wraps two strings as ServiceUrl values, built once in the constructor.
/// </summary>
internal sealed class StringPair : ClientOptions
{
    private readonly ServiceUrl first;
    private readonly ServiceUrl second;
    public StringPair(string first, string second)
    {
        this.first = new ServiceUrl(first);
        this.second = new ServiceUrl(second);
    }

    public ServiceUrl First() => first;
    public ServiceUrl Second() => second;
}
