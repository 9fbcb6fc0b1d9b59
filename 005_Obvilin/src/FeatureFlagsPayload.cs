using MessagePack;

/// <summary>
///     A message carrying a single enabled flag.
/// </summary>
[MessagePackObject]
public sealed class FeatureFlagsPayload : MessageBase2
{
    /// <summary>
    /// Immutable; set only by the constructor.
    /// </summary>
    private readonly bool _isEnabled;

    /// <summary>
    ///     Initializes a new instance of the <see cref="FeatureFlagsPayload" /> class.
    /// </summary>
    /// <param name="isEnabled">A value indicating whether the flag is enabled.</param>
    public FeatureFlagsPayload(bool isEnabled)
    {
        _isEnabled = isEnabled;
    }

    /// <summary>
    ///     Gets a value indicating whether the flag is enabled.
    /// </summary>
    [Key(0)]
    public bool IsEnabled => _isEnabled;
}
