/// <summary>
/// How far the node has been set up.
/// </summary>
public enum ConfigurationState
{
    Unconfigured,
    HasNodeIdentity,
    HasAccount
}
