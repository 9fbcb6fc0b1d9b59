/// <summary>
/// Whether an <see cref="Option{T}"/> holds a value, was looked up and not found (Absent), or holds
/// nothing yet (Empty).
/// </summary>
internal enum OptionStatus
{
    Empty,
    Absent,
    Present,
}

internal sealed class Option<T>
{
    private readonly OptionStatus status;
    private readonly T value;

    private Option(OptionStatus status, T value)
    {
        this.status = status;
        this.value = value;
    }

    internal static Option<T> Empty() => new(OptionStatus.Empty, default!);

    internal static Option<T> Absent() => new(OptionStatus.Absent, default!);

    internal static Option<T> Of(T value) => new(OptionStatus.Present, value);

    internal OptionStatus GetStatus() => status;

    internal T GetValue() => value;
}
