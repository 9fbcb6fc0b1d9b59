using MessagePack;
using System;
using System.Collections.Generic;

/// <summary>
/// Key order from 0 to 5 is the serialized layout, so a new field needs a new key and must not
/// reuse an existing one.
/// </summary>
[MessagePackObject]
public sealed class SessionRecord2
{
	[Key(0)]
	public string Label { get; }
	[Key(1)]
	public string Owner { get; }
	[Key(2)]
	public DateTime StartedAt { get; }
	[Key(3)]
	public DateTime EndedAt { get; }
	[Key(4)]
	public string Category { get; }
	[Key(5)]
	public string Note { get; }

	public SessionRecord2(
		string label, string owner,
		DateTime startedAt, DateTime endedAt,
		string category, string note)
	{
		Label = label;
		Owner = owner;
		StartedAt = startedAt;
		EndedAt = endedAt;
		Category = category;
		Note = note;
	}
}

public static class ModeNames
{
	/// <summary>
	/// The lookup goes both ways by linear scan. If a name or mode appears twice, the first entry
	/// wins.
	/// </summary>
	private static (string name, ModeKind mode)[] names = new (string, ModeKind)[]
	{
		(StringTable.GetPropertyName(-1584608754), ModeKind.StandardClient),
		(StringTable.GetPropertyName(-1584608766), ModeKind.RestClient),
		(StringTable.GetPropertyName(-1584607764), ModeKind.Service),
	};

	/// <summary>
	/// An unknown name returns null instead of throwing.
	/// </summary>
	public static ModeKind? ParseMode(string value)
	{
		foreach (var (name, mode) in names)
		{
			if (name == value)
				return mode;
		}
		return null;
	}

	/// <summary>
	/// A mode that is not in the table returns null.
	/// </summary>
	public static string FormatMode(ModeKind mode)
	{
		foreach (var (name, entry) in names)
		{
			if (entry == mode)
				return name;
		}
		return null;
	}
}

[MessagePackObject]
public sealed class GroupInfo
{
	[Key(0)]
	public Guid Id { get; }
	[Key(1)]
	public string Name { get; }
	/// <summary>
	/// The lists are stored by reference, and the constructor does not check that MemberIds and
	/// Members line up.
	/// </summary>
	[Key(2)]
	public IReadOnlyList<Guid> MemberIds { get; }
	[Key(3)]
	public IReadOnlyList<SessionToken> Members { get; }

	public GroupInfo(Guid id, string name, IReadOnlyList<Guid> memberIds, IReadOnlyList<SessionToken> members)
	{
		Id = id;
		Name = name;
		MemberIds = memberIds;
		Members = members;
	}
}
