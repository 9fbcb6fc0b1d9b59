using System;

/// <summary>
/// Tags a type or member with a kind number.
/// </summary>
[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
public sealed class KindAttribute : Attribute
{
    public KindAttribute(byte kind)
    {
        Kind = kind;
    }

    public byte Kind { get; }
}
