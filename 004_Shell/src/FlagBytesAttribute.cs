using System;

/// <summary>
/// Tags a type with a flag value.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class FlagBytesAttribute : Attribute
{
    public FlagBytesAttribute(byte value)
    {
        Value = value;
    }

    public byte Value { get; }
}
