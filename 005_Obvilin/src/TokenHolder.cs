/*
 * MessagePack union case that carries a single string under key 0.
 */
using MessagePack;

[MessagePackObject]
public sealed class TokenHolder : UnionBase
{
    [Key(0)]
    public string Value { get => value; }

    private readonly string value;

    public TokenHolder(string value) => this.value = value;
}
