/*
 * Represents a locator made of two Guids, a group id and a node id, as a record type built on
 * RecordBase. Equality, hashing and the text form each combine the base record's state with both
 * ids, so two locators match only when the base parts and both ids agree. CreateCopy duplicates an
 * instance through the protected copy constructor.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

[Kind((byte)1)]
[ByteData((byte)0)]
internal sealed class NodeLocator : RecordBase, IEquatable<NodeLocator> {
	private Guid groupId;
	private Guid nodeId;

	public NodeLocator(Guid groupId, Guid nodeId) {
		this.groupId = groupId;
		this.nodeId = nodeId;
	}

	/// <summary>
	/// Copies the base state and both ids; CreateCopy is its caller.
	/// </summary>
	protected NodeLocator(NodeLocator other)
		: base(other) {
		this.groupId = other.groupId;
		this.nodeId = other.nodeId;
	}

	[System.Runtime.CompilerServices.SpecialName]
	protected override Type GetEntityType() {
		return typeof(NodeLocator);
	}

	public Guid GetGroupId() {
		return groupId;
	}

	public void SetGroupId(Guid value) {
		groupId = value;
	}

	public Guid NodeID {
		get {
			return nodeId;
		}

		set {
			nodeId = value;
		}
	}

	public override string ToString() {
		StringBuilder builder = new StringBuilder(StringTable.Lookup(-274356890));
		builder.Append(StringTable.Lookup(-274346812));
		// AppendDetails here always returns true, so a space always comes before the closing
		// brace.
		if (AppendDetails(builder)) {
			builder.Append(' ');
		}

		builder.Append('}');
		return builder.ToString();
	}

	protected override bool AppendDetails(StringBuilder builder) {
		// The separator is added only when the base wrote details, which keeps a leading separator
		// out of the text.
		if (base.AppendDetails(builder)) {
			builder.Append(StringTable.Lookup(-274365808));
		}

		builder.Append(StringTable.Lookup(-274359281));
		builder.Append(GetGroupId().ToString());
		builder.Append(StringTable.Lookup(-274359206));
		builder.Append(NodeID.ToString());
		return true;
	}

	[Kind((byte)2)]
	public static bool operator !=(NodeLocator left, NodeLocator right) {
		return !(left == right);
	}

	[Kind((byte)2)]
	public static bool operator ==(NodeLocator left, NodeLocator right) {
		// A null left operand equals only a null right operand; otherwise the typed Equals
		// decides.
		return ReferenceEquals(left, right) || (!ReferenceEquals(left, null) && left.Equals(right));
	}

	public override int GetHashCode() {
		// The base hash is multiplied by a constant and then each id hash is added in turn, so
		// both ids and the base state all affect the result.
		return (((base.GetHashCode() * -1521134295) + EqualityComparer<Guid>.Default.GetHashCode(this.groupId)) * -1521134295) + EqualityComparer<Guid>.Default.GetHashCode(this.nodeId);
	}

	[Kind((byte)2)]

	public override bool Equals(object other) {
		return this.Equals(other as NodeLocator);
	}

	[Kind((byte)2)]
	public sealed override bool Equals(RecordBase other) {
		// Routing through the object overload casts with "as", so a RecordBase that is not a
		// NodeLocator reaches the typed Equals as null.
		return Equals((object)other);
	}

	[Kind((byte)2)]
	public bool Equals(NodeLocator other) {
		return ReferenceEquals(this, other) || (base.Equals(other) && EqualityComparer<Guid>.Default.Equals(this.groupId, other.groupId) && EqualityComparer<Guid>.Default.Equals(this.nodeId, other.nodeId));
	}

	public override NodeLocator CreateCopy() {
		return new NodeLocator(this);
	}

	/// <summary>
	/// Returns both ids in one call, read through the same accessors the other members use.
	/// </summary>
	public void GetIds(out Guid groupId, out Guid nodeId) {
		groupId = GetGroupId();
		nodeId = NodeID;
	}
}
