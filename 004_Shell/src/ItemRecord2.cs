/*
 * Holds an owner, a name, a Guid and an UpdateTargetStatus as mutable fields and gives them value
 * semantics. Equals, ==, GetHashCode and Deconstruct all work over these same four fields.
 * ToString prints them through AppendFields, and Clone copies them through the protected copy
 * constructor.
 */
using Obvilin.Console.Common.Connections;
public sealed class ItemRecord2 : System.IEquatable<ItemRecord2>
{
	private AvailableObvilinService owner;
	private string name;
	private System.Guid id;
	private UpdateTargetStatus kind;

	public ItemRecord2(AvailableObvilinService owner, string name, System.Guid id, UpdateTargetStatus kind)
	{
		this.owner = owner;
		this.name = name;
		this.id = id;
		this.kind = kind;
	}

	/// <summary>
	/// Copies field by field, so a clone shares the same owner object instead of getting its own
	/// copy.
	/// </summary>
	protected ItemRecord2(ItemRecord2 original)
	{
		owner = original.owner;
		name = original.name;
		id = original.id;
		kind = original.kind;
	}

	/// <summary>
	/// The class is sealed and this method is non-virtual, so two instances always match on it,
	/// though Equals still checks it.
	/// </summary>
	protected System.Type EqualityContract() => typeof(ItemRecord2);

	public AvailableObvilinService GetOwner() => owner;

	public void SetOwner(AvailableObvilinService available)
	{
		owner = available;
	}

	public string GetName() => name;

	public void SetName(string available)
	{
		name = available;
	}
	/// <summary>
	/// ID
	/// </summary>
	public System.Guid GetId() => id;

	/// <summary>
	/// ID
	/// </summary>
	public void SetId(System.Guid available)
	{
		id = available;
	}

	public UpdateTargetStatus GetKind() => kind;

	public void SetKind(UpdateTargetStatus available)
	{
		kind = available;
	}

	public override string ToString()
	{
		// The opening text comes from StringTable lookups, and AppendFields uses further lookups
		// for the text before each field.
		System.Text.StringBuilder builder = new(StringTable.Lookup(-274408467));
		builder.Append(StringTable.Lookup(-274346812));
		// AppendFields always returns true, so a space always comes before the closing brace.
		if (AppendFields(builder))
		{
			builder.Append(' ');
		}

		builder.Append('}');
		return builder.ToString();
	}

	protected bool AppendFields(System.Text.StringBuilder builder)
	{
		// Throws if the stack runs low, because appending owner calls that object's own ToString,
		// which may nest further.
		System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
		builder.Append(StringTable.Lookup(-274408948));
		builder.Append((object)GetOwner());
		builder.Append(StringTable.Lookup(-274408878));
		builder.Append((object)GetName());
		builder.Append(StringTable.Lookup(-274374638));
		builder.Append(GetId().ToString());
		builder.Append(StringTable.Lookup(-274408891));
		builder.Append(GetKind().ToString());
		return true;
	}

	public static bool operator !=(ItemRecord2 left, ItemRecord2 right) => !(left == right);

	public static bool operator ==(ItemRecord2 left, ItemRecord2 right)
	{
		// Two nulls compare equal, and a null left side with a non-null right side gives false
		// without calling Equals.
		return ReferenceEquals(left, right) || left is not null && left.Equals(right);
	}

	public override int GetHashCode()
	{
		// Multiplies the running total by a fixed factor and adds each field's hash in turn. Any
		// setter call changes the result, so an instance held as a key in a hash-based collection
		// must not be changed.
		return (((System.Collections.Generic.EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract()) * -1521134295 + System.Collections.Generic.EqualityComparer<AvailableObvilinService>.Default.GetHashCode(owner)) * -1521134295 + System.Collections.Generic.EqualityComparer<string>.Default.GetHashCode(name)) * -1521134295 + System.Collections.Generic.EqualityComparer<System.Guid>.Default.GetHashCode(id)) * -1521134295 + System.Collections.Generic.EqualityComparer<UpdateTargetStatus>.Default.GetHashCode(kind);
	}

	/// <summary>
	/// Any object that is not an ItemRecord2 becomes null here and so compares unequal.
	/// </summary>
	public override bool Equals(object other) => Equals(other as ItemRecord2);

	public bool Equals(ItemRecord2 other)
	{
		// Owners are compared with their own type's default equality, so two different owner
		// objects match only if that type's Equals says so.
		return ReferenceEquals(this, other) || other is not null && EqualityContract() == other.EqualityContract() && System.Collections.Generic.EqualityComparer<AvailableObvilinService>.Default.Equals(owner, other.owner) && System.Collections.Generic.EqualityComparer<string>.Default.Equals(name, other.name) && System.Collections.Generic.EqualityComparer<System.Guid>.Default.Equals(id, other.id) && System.Collections.Generic.EqualityComparer<UpdateTargetStatus>.Default.Equals(kind, other.kind);
	}

	public ItemRecord2 Clone() => new(this);

	/// <summary>
	/// Reads each field through its getter and returns them in constructor order.
	/// </summary>
	public void Deconstruct(out AvailableObvilinService ownerValue, out string nameValue, out System.Guid idValue, out UpdateTargetStatus kindValue)
	{
		ownerValue = GetOwner();
		nameValue = GetName();
		idValue = GetId();
		kindValue = GetKind();
	}
}
