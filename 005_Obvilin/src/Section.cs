using System;

/// <summary>
/// A node of the catalog tree: either subsections or, for a leaf, entries.
/// </summary>
public sealed class Section
{
    private readonly string name;
    private readonly NodeKind kind;
    private readonly Section[] subtypes;
    private readonly NameVariants[] collection;

    public Section(string name, NodeKind kind, Section[] subtypes)
    {
        this.name = name;
        this.kind = kind;
        this.subtypes = subtypes;
        collection = Array.Empty<NameVariants>();
    }

    public Section(string name, NodeKind kind, NameVariants[] collection)
    {
        this.name = name;
        this.kind = kind;
        subtypes = Array.Empty<Section>();
        this.collection = collection;
    }

    public Section[] Subtypes() => subtypes;

    public NameVariants[] Collection() => collection;
}
