/// <summary>
/// Adds nothing to MessageHandler; it exists only as a concrete handler type.
/// </summary>
internal sealed class EmptyHandler : MessageHandler
{
}
