/// <summary>
/// Holds a value read from a response.
/// </summary>
internal sealed class ValueBox<T>
{
    public ValueBox(T value)
    {
        Value = value;
    }

    public T Value { get; }
}
