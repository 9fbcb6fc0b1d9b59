using System;

/// <summary>
/// The level a type is reported at.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class LevelAttribute : Attribute
{
    public LevelAttribute(int level)
    {
        Level = level;
    }

    public int Level { get; }
}

/// <summary>
/// A tag byte kept with a type or field.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
public sealed class ByteTagAttribute : Attribute
{
    public ByteTagAttribute(byte tag)
    {
        Tag = tag;
    }

    public byte Tag { get; }
}
