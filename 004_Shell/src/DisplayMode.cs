/// <summary>
/// How a node's nickname is shown next to its name.
/// </summary>
public enum DisplayMode
{
    NicknameInsteadOf,
    NicknamePrefixed,
    NicknameSuffixed,
    NeverNickname,
}
