using MessagePack;

// Element types of messages the console declares but no code of the part reads: each is declared
// nowhere else, and no caller uses a member, so they carry none.

[MessagePackObject]
public sealed class BlockEntry
{
}

[MessagePackObject]
public sealed class ConfigInfo
{
}

[MessagePackObject]
public sealed class ItemInfo
{
}

[MessagePackObject]
public sealed class ValueRecord
{
}

[MessagePackObject]
public sealed class License
{
}

[MessagePackObject]
public sealed class BlipExternalization
{
}

public sealed class Item2
{
}

public enum PermissionKind
{
}

public enum StatusMode
{
}

/// <summary>
/// Which blocks an account's nodes share: none, across the account, or within each licence group.
/// </summary>
public enum BucketScope
{
    Disabled,
    PerAccount,
    PerLicenseGroup,
}
