using System;
using MessagePack;

/// <summary>
/// Four-field record serialized by key index; reordering or renumbering keys breaks compatibility
/// with data already written.
/// </summary>
[MessagePackObject(false)]
public sealed class AccountRecord
{
    private readonly Guid id;
    private readonly string name;
    private readonly string label;
    private readonly string category;

    /// <summary>
    /// Values are stored as given; null strings are not rejected here.
    /// </summary>
    public AccountRecord(Guid a, string b, string c, string e)
    {
        id = a;
        name = b;
        label = c;
        category = e;
    }

    [Key(0)]
    public Guid Id
    {
        get
        {
            return id;
        }
    }

    [Key(1)]
    public string Name
    {
        get
        {
            return name;
        }
    }

    [Key(2)]
    public string Label
    {
        get
        {
            return label;
        }
    }

    [Key(3)]
    public string Category
    {
        get
        {
            return category;
        }
    }
}
