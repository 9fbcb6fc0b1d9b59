/// <summary>
/// One catalog entry: the name it is looked up by, the text it resolves to, then any other names.
/// </summary>
public sealed class NameVariants
{
    private readonly string[] names;

    public NameVariants(params string[] names)
    {
        this.names = names;
    }

    public string GetFirst() => names[0];

    public string GetSecond() => names[1];
}
