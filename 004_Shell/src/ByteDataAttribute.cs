using System;

/// <summary>
/// Tags a type or member with a byte value.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class ByteDataAttribute : Attribute
{
    public ByteDataAttribute(byte value)
    {
        Value = value;
    }

    public byte Value { get; }
}
