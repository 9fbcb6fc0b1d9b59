/// <summary>
/// The three byte arrays a constructible message is built from.
/// </summary>
internal sealed class ConstructorArgs
{
    private readonly byte[] first;
    private readonly byte[] second;
    private readonly byte[] third;

    public ConstructorArgs(byte[] first, byte[] second, byte[] third)
    {
        this.first = first;
        this.second = second;
        this.third = third;
    }

    public byte[] GetFirst() => first;

    public byte[] GetSecond() => second;

    public byte[] GetThird() => third;
}
