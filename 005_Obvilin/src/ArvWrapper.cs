/// <summary>
/// Holds one SessionHolder unchanged; GetWrapped returns the same reference passed in.
/// </summary>
internal sealed class ArvWrapper
{
    private readonly SessionHolder wrapped;

    public ArvWrapper(SessionHolder key)
    {
        wrapped = key;
    }

    public SessionHolder GetWrapped() => wrapped;
}
