/*
 * Holds a mutable record of seven values (a title, two Guids, a category, a description, a
 * creation time and notes) and gives it value equality over all of them. The public constructor
 * sets every field, getter/setter pairs and the NodeID property read and replace them, and Clone
 * copies them through a private copy constructor. Equals, the == and != operators and GetHashCode
 * all work on the same seven fields plus the entity type, so two distinct instances with matching
 * values count as equal. ToString builds its text from pieces fetched from StringTable, and
 * Deconstruct returns the fields in constructor order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

public sealed class UpgradeBaseStatus : IEquatable<UpgradeBaseStatus>
{
    /// <summary>
    /// Every field has a setter, so the hash code changes when any value is set; an instance held
    /// as a dictionary key or set member must not be changed while stored.
    /// </summary>
    private string title;
    private Guid nodeId;
    private Guid parentId;
    private string category;
    private string description;
    private DateTime createdAt;
    private string notes;

    /// <summary>
    /// Arguments are stored as given, with no null checks; null strings still work in Equals and
    /// GetHashCode because EqualityComparer handles null.
    /// </summary>
    public UpgradeBaseStatus(string title, Guid nodeId, Guid parentId, string category, string description, DateTime createdAt, string notes)
    {
        this.title = title;
        this.nodeId = nodeId;
        this.parentId = parentId;
        this.category = category;
        this.description = description;
        this.createdAt = createdAt;
        this.notes = notes;
    }

    /// <summary>
    /// Only Clone calls this; each field is assigned from the original, so later setter calls on
    /// the copy leave the original unchanged.
    /// </summary>
    private UpgradeBaseStatus(UpgradeBaseStatus original)
    {
        title = original.title;
        nodeId = original.nodeId;
        parentId = original.parentId;
        category = original.category;
        description = original.description;
        createdAt = original.createdAt;
        notes = original.notes;
    }

    /// <summary>
    /// The class is sealed, so this always returns the same type, and the type test in Equals
    /// always passes for a non-null argument.
    /// </summary>
    private Type GetEntityType()
    {
        return typeof(UpgradeBaseStatus);
    }

    public string GetTitle()
    {
        return title;
    }

    public void SetTitle(string value)
    {
        title = value;
    }

    public Guid NodeID
    {
        get { return nodeId; }
        set { nodeId = value; }
    }

    public Guid GetParentId()
    {
        return parentId;
    }

    public void SetParentId(Guid value)
    {
        parentId = value;
    }

    public string GetCategory()
    {
        return category;
    }

    public void SetCategory(string value)
    {
        category = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }

    public DateTime GetCreatedAt()
    {
        return createdAt;
    }

    public void SetCreatedAt(DateTime value)
    {
        createdAt = value;
    }

    public string GetNotes()
    {
        return notes;
    }

    public void SetNotes(string value)
    {
        notes = value;
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder(StringTable.Lookup(-274388183));
        builder.Append(StringTable.Lookup(-274346812));
        // AppendFields always returns true, so a space always comes before the closing brace.
        if (AppendFields(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    private bool AppendFields(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when the stack is nearly exhausted, instead
        // of letting it overflow.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.Lookup(-274381557));
        // The cast selects Append(object), which appends nothing for a null title.
        builder.Append((object)GetTitle());
        builder.Append(StringTable.Lookup(-274359206));
        builder.Append(NodeID.ToString());
        builder.Append(StringTable.Lookup(-274374638));
        builder.Append(GetParentId().ToString());
        builder.Append(StringTable.Lookup(-274388150));
        builder.Append((object)GetCategory());
        builder.Append(StringTable.Lookup(-274388125));
        builder.Append((object)GetDescription());
        builder.Append(StringTable.Lookup(-274374152));
        // DateTime.ToString follows the current culture, so this text can differ between machines.
        builder.Append(GetCreatedAt().ToString());
        builder.Append(StringTable.Lookup(-274388074));
        builder.Append((object)GetNotes());
        return true;
    }

    public static bool operator !=(UpgradeBaseStatus left, UpgradeBaseStatus right)
    {
        return !(left == right);
    }

    public static bool operator ==(UpgradeBaseStatus left, UpgradeBaseStatus right)
    {
        // Two nulls are equal through ReferenceEquals; a null left with a non-null right is
        // unequal; otherwise Equals handles a null right.
        return ReferenceEquals(left, right) || (left is not null && left.Equals(right));
    }

    public override int GetHashCode()
    {
        // Each step multiplies the running hash by -1521134295 and adds the next field's hash, so
        // field order matters: swapping the category and description values usually gives a
        // different hash.
        return ((((((EqualityComparer<Type>.Default.GetHashCode(GetEntityType()) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(title)) * -1521134295
            + EqualityComparer<Guid>.Default.GetHashCode(nodeId)) * -1521134295
            + EqualityComparer<Guid>.Default.GetHashCode(parentId)) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(category)) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(description)) * -1521134295
            + EqualityComparer<DateTime>.Default.GetHashCode(createdAt)) * -1521134295
            + EqualityComparer<string>.Default.GetHashCode(notes);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as UpgradeBaseStatus);
    }

    public bool Equals(UpgradeBaseStatus other)
    {
        // The checks short-circuit left to right, so the first field that differs ends the
        // comparison.
        return ReferenceEquals(this, other)
            || (other is not null
                && GetEntityType() == other.GetEntityType()
                && EqualityComparer<string>.Default.Equals(title, other.title)
                && EqualityComparer<Guid>.Default.Equals(nodeId, other.nodeId)
                && EqualityComparer<Guid>.Default.Equals(parentId, other.parentId)
                && EqualityComparer<string>.Default.Equals(category, other.category)
                && EqualityComparer<string>.Default.Equals(description, other.description)
                && EqualityComparer<DateTime>.Default.Equals(createdAt, other.createdAt)
                && EqualityComparer<string>.Default.Equals(notes, other.notes));
    }

    public UpgradeBaseStatus Clone()
    {
        return new UpgradeBaseStatus(this);
    }

    public void Deconstruct(out string title, out Guid nodeId, out Guid parentId, out string category, out string description, out DateTime createdAt, out string notes)
    {
        // Lets callers write var (title, id, parent, category, description, created, notes) =
        // status.
        title = GetTitle();
        nodeId = NodeID;
        parentId = GetParentId();
        category = GetCategory();
        description = GetDescription();
        createdAt = GetCreatedAt();
        notes = GetNotes();
    }
}
