/// <summary>
/// Whether an <see cref="Maybe{T}"/> holds a value, was looked up and not found (Absent), or holds
/// nothing yet (Empty).
/// </summary>
internal enum MaybeStatus
{
    Empty,
    Absent,
    Present,
}

internal sealed class Maybe<T>
{
    private readonly MaybeStatus status;
    private readonly T value;

    private Maybe(MaybeStatus status, T value)
    {
        this.status = status;
        this.value = value;
    }

    internal static Maybe<T> Empty() => new(MaybeStatus.Empty, default!);

    internal static Maybe<T> Absent() => new(MaybeStatus.Absent, default!);

    internal static Maybe<T> Of(T value) => new(MaybeStatus.Present, value);

    internal MaybeStatus GetStatus() => status;

    internal T GetValue() => value;
}
