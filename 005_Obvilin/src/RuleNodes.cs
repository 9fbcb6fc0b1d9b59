using MessagePack;
using System.Collections.Generic;

/// <summary>
/// The stored form of one condition: which field it reads (a built-in kind, or a path resolved
/// through the detectors), how it compares, the value it compares with, its options and an
/// optional time context.
/// </summary>
[MessagePackObject]
public sealed class AcceptedResult : UnionBase
{
    public AcceptedResult(string kind, string path, ComparisonOperator @operator, UnionBase2 value, FilterFlags flags, MessageUnion2 @case)
    {
        Kind = kind;
        Path = path;
        Operator = @operator;
        Value = value;
        Flags = flags;
        Case = @case;
    }

    [Key(0)]
    public string Kind { get; }

    [Key(1)]
    public string Path { get; }

    [Key(2)]
    public ComparisonOperator Operator { get; }

    [Key(3)]
    public UnionBase2 Value { get; }

    [Key(4)]
    public FilterFlags Flags { get; }

    [Key(5)]
    public MessageUnion2 Case { get; }
}

/// <summary>
/// The stored form of a composite condition.
/// </summary>
[MessagePackObject]
public sealed class ListNode : UnionBase
{
    public ListNode(FilterMode mode, IReadOnlyList<UnionBase> children)
    {
        Mode = mode;
        Children = children;
    }

    [Key(0)]
    public FilterMode Mode { get; }

    [Key(1)]
    public IReadOnlyList<UnionBase> Children { get; }
}

/// <summary>
/// A text value to compare with.
/// </summary>
[MessagePackObject]
public sealed class CaseOneType : UnionBase2
{
    public CaseOneType(string content)
    {
        Content = content;
    }

    [Key(0)]
    public string Content { get; }
}

/// <summary>
/// A UTC time to compare with.
/// </summary>
[MessagePackObject]
public sealed class CaseTwoType : UnionBase2
{
    public CaseTwoType(System.DateTime timestamp)
    {
        Timestamp = timestamp;
    }

    [Key(0)]
    public System.DateTime Timestamp { get; }
}

/// <summary>
/// A set of texts, one of which must match.
/// </summary>
[MessagePackObject]
public sealed class CaseFourType : UnionBase2
{
    public CaseFourType(IReadOnlyList<string> values)
    {
        Values = values;
    }

    [Key(0)]
    public IReadOnlyList<string> Values { get; }
}

/// <summary>
/// A set of numbers, one of which must match.
/// </summary>
[MessagePackObject]
public sealed class CaseFiveType : UnionBase2
{
    public CaseFiveType(IReadOnlyList<long> values)
    {
        Values = values;
    }

    [Key(0)]
    public IReadOnlyList<long> Values { get; }
}

/// <summary>
/// The time context of a condition, named by its tag.
/// </summary>
[MessagePackObject]
public sealed class MessageCase : MessageUnion2
{
    public MessageCase(string tag)
    {
        Tag = tag;
    }

    [Key(0)]
    public string Tag { get; }
}
