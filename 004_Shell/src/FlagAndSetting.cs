/// <summary>
/// A flag together with a configuration
/// </summary>
[MessagePack.MessagePackObject(false)]
public sealed class FlagAndSetting : MessageBase2
{
    private readonly bool isActive;
    private readonly ConfigInfo config;
    public FlagAndSetting(bool isActive, ConfigInfo config)
    {
        this.isActive = isActive;
        this.config = config;
    }
    /// <summary>
    /// Integer keys 0 and 1 fix each value's position in the serialized array, so changing them
    /// breaks data written with the old keys.
    /// </summary>
    [MessagePack.Key(0)]
    public bool IsActive { get => this.isActive; }
    [MessagePack.Key(1)]
    public ConfigInfo Config { get => this.config; }
}
