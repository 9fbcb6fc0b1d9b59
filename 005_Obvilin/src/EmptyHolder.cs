/// <summary>
///     An empty holder.
/// </summary>
internal sealed class EmptyHolder
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="EmptyHolder" /> class.
    /// </summary>
    public EmptyHolder()
    {
    }
}
