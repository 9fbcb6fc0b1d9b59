using System.Collections.Generic;
using MessagePack;

/// <summary>
/// The list of strings a condition tests, such as country codes (a case of UnionBase).
/// </summary>
[MessagePackObject]
public sealed class CountryCodeList : UnionBase
{
    public CountryCodeList(IReadOnlyList<string> value)
    {
        Value = value;
    }

    [Key(0)]
    public IReadOnlyList<string> Value { get; }
}
