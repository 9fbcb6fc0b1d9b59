using System;

/// <summary>
/// A value together with the UTC time it was published.
/// </summary>
public sealed class ValueSample<T>
{
    private readonly T value;
    private readonly DateTime timestamp;

    public ValueSample(T value, DateTime timestamp)
    {
        this.value = value;
        this.timestamp = timestamp;
    }

    public T Value() => value;

    public DateTime Timestamp() => timestamp;
}
