using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// A signal that refers to a node and its parent.
/// </summary>
internal sealed class NodeReference2 : Signal, IEquatable<NodeReference2>
{
    /// <summary>
    /// Both ids take part in Equals and GetHashCode, and both can be changed after construction
    /// through SetParentId and NodeID. Changing either one while the instance is a key in a
    /// dictionary or set leaves it filed under its old hash.
    /// </summary>
    private Guid parentId;
    private Guid nodeID;


    /// <summary>
    /// Gets or sets the node ID.
    /// </summary>
    public Guid NodeID { get { return nodeID; } set { nodeID = value; } }


    /// <summary>
    /// Gets a new instance of this class.
    /// </summary>
    /// <param name="parentId">A GUID that refers to the parent.</param>
    /// <param name="nodeID">A GUID that refers to the node to which this signal refers.</param>
    public NodeReference2(Guid parentId, Guid nodeID)
    {
        this.parentId = parentId;
        this.nodeID = nodeID;
    }



    /// <summary>
    /// Initializes this instance based on another instance.
    /// </summary>
    /// <param name="other">The signal to initialize from.</param>
    protected NodeReference2(NodeReference2 other) : base(other)
    {
        // base(other) copies the base state first. Both ids are Guid values, so the copy shares
        // nothing with the source through these fields.
        this.parentId = other.parentId;
        this.nodeID = other.nodeID;
    }


    /// <summary>
    /// Gets the <see cref="Type"/> of this signal, i.e., <see cref="NodeReference2"/>.
    /// </summary>
    /// <returns>The type of this signal.</returns>
    protected override Type GetRuntimeType()
    {
        return typeof(NodeReference2);
    }


    /// <summary>
    /// Gets the parent ID of this instance.
    /// </summary>
    /// <returns>The parent ID.</returns>
    public Guid GetParentId()
    {
        return parentId;
    }


    /// <summary>
    /// Sets the parent ID of this instance to the specified value.
    /// </summary>
    /// <param name="parentId">The parent ID to set.</param>
    public void SetParentId(Guid parentId)
    {
        this.parentId = parentId;
    }



    /// <summary>
    /// Returns a string that represents this instance.
    /// </summary>
    /// <returns>A representation of this instance as a string.</returns>
    public override string ToString()
    {
        StringBuilder result = new StringBuilder(StringTable.Lookup(-274356905));
        result.Append(StringTable.Lookup(-274346812));

        // AppendFields here always returns true, so a space is always written before the closing
        // brace.
        if (AppendFields(result))
            result.Append(' ');

        result.Append('}');
        return result.ToString();
    }

    /// <summary>
    /// Adds details about the members of this instance to the specified string builder.
    /// </summary>
    /// <param name="stringBuilder">The <see cref="StringBuilder"/> that this instance should print its details to.</param>
    /// <returns>True if details have been appended to the specified string builder.</returns>
    protected override bool AppendFields(StringBuilder stringBuilder)
    {
        // Append details about members of base classes
        if (base.AppendFields(stringBuilder))
                stringBuilder.Append(StringTable.Lookup(-274365808));


        // Append details about members of this class
        stringBuilder.Append(StringTable.Lookup(-274359281));
        stringBuilder.Append(GetParentId().ToString());

        stringBuilder.Append(StringTable.Lookup(-274359206));
        stringBuilder.Append(NodeID.ToString());

        // Returning true tells ToString that text was written, so ToString adds its space before
        // the brace.
        return true;
    }


    /// <summary>
    /// Determines whether two specified instances of <see cref="NodeReference2"/> are not considered equal.
    /// </summary>
    /// <param name="left">The first instance of <see cref="NodeReference2"/> to compare.</param>
    /// <param name="right">The second instance of <see cref="NodeReference2"/> to compare.</param>
    /// <returns>True if the specified instances are not considered equal, otherwise false.</returns>
    public static bool operator !=(NodeReference2 left, NodeReference2 right)
    {
        // Defined through == so that the two operators can never disagree.
        return (left == right) == false;
    }



    /// <summary>
    /// Determines whether two specified instances of <see cref="NodeReference2"/> are considered equal.
    /// </summary>
    /// <param name="left">The first instance of <see cref="NodeReference2"/> to compare.</param>
    /// <param name="right">The second instance of <see cref="NodeReference2"/> to compare.</param>
    /// <returns>True if the specified instances are considered equal, otherwise false.</returns>
    public static bool operator ==(NodeReference2 left, NodeReference2 right)
    {
        // ReferenceEquals and `is null` do not call this operator, whereas `left == null` would
        // recurse into it. Two nulls return true at this first check.
        if (object.ReferenceEquals(left, right)) return true;
        if ((left is null) || (right is null)) return false;

        return left.Equals(right);
    }


    /// <summary>
    /// Gets the hash code of this instance.
    /// </summary>
    /// <returns>The hash code of this instance.</returns>
    public override int GetHashCode()
    {
        int hash;

        unchecked
        {
            // The hash starts from the base hash because Equals also requires base.Equals. Any
            // field added to Equals must be mixed in here as well, always in the same order.
            hash = base.GetHashCode();

            hash = hash * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(this.parentId);

            // Example, with a base hash of 0 and Guid hashes of 5 and then 7: 5 * -1521134295 + 7
            // wraps to 984263124. With the ids swapped the result is -2058005468, so order
            // matters.
            hash = hash * -1521134295 + EqualityComparer<Guid>.Default.GetHashCode(this.nodeID);
        }

        return hash;
    }



    /// <summary>
    /// Determines whether this <see cref="NodeReference2"/> instance and a specified object, which must also be a <see cref="NodeReference2"/> object, have the same value.
    /// </summary>
    /// <param name="other">The <see cref="Object"/> to compare with this instance.</param>
    /// <returns>True if the specified <see cref="Object"/> is the same type and value as this instance; otherwise false.</returns>
    public override bool Equals(object other)
    {
        // `as` yields null for anything that is not a NodeReference2, and the typed overload turns
        // that null into false.
        return Equals(other as NodeReference2);
    }



    /// <summary>
    /// Determines whether this <see cref="NodeReference2"/> instance and a specified <see cref="Signal"/> object have the same value.
    /// </summary>
    /// <param name="other">The <see cref="Signal"/> to compare with this instance.</param>
    /// <returns>True if the specified <see cref="Signal"/> is the same type and value as this instance; otherwise false.</returns>
    public sealed override bool Equals(Signal other)
    {
        // Comparisons made through a Signal reference go to the typed overload, so both paths
        // apply the same rule.
        return Equals(other as NodeReference2);
    }

    /// <summary>
    /// Determines whether this <see cref="NodeReference2"/> instance and a specified <see cref="NodeReference2"/> object have the same value.
    /// </summary>
    /// <param name="other">The <see cref="NodeReference2"/> to compare with this instance.</param>
    /// <returns>True if the specified <see cref="NodeReference2"/> is the same type and value as this instance; otherwise false.</returns>
    public bool Equals(NodeReference2 other)
    {
        if (object.ReferenceEquals(this, other)) return true;
        if (other is null) return false;

        // The cast picks the base Signal overload. A base call is non-virtual, so it does not come
        // back to the sealed override above.
        return base.Equals((Signal)other) &&
            EqualityComparer<Guid>.Default.Equals(this.parentId, other.parentId) &&
            EqualityComparer<Guid>.Default.Equals(this.nodeID, other.nodeID);
    }



    /// <summary>
    /// Creates a copy of this instance.
    /// </summary>
    /// <returns>A <see cref="NodeReference2"/> that is a copy of this instance.</returns>
    public override NodeReference2 CreateCopy()
    {
        return new NodeReference2(this);
    }



    /// <summary>
    /// Deconstructs this instance into its component values.
    /// </summary>
    /// <param name="parentId">Outputs the parent ID of this instance.</param>
    /// <param name="nodeID">Outputs the node ID of this instance.</param>
    public void GetIds(out Guid parentId, out Guid nodeID)
    {
        // The method is not named Deconstruct, so tuple deconstruction syntax does not bind to it
        // and it must be called directly.
        parentId = this.GetParentId();
        nodeID = this.NodeID;
    }
}
