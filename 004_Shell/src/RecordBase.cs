using System;
using System.Collections.Generic;
using System.Text;
using MessagePack;

/// <summary>
/// Base of the record-like messages: equality by runtime type and members, a copy constructor,
/// and a ToString built from the members each type appends.
/// </summary>
[MessagePackObject(false)]
public abstract class RecordBase : IEquatable<RecordBase>
{
    protected RecordBase()
    {
    }

    protected RecordBase(RecordBase other)
    {
    }

    protected virtual Type GetEntityType()
    {
        return typeof(RecordBase);
    }

    protected virtual bool AppendDetails(StringBuilder builder)
    {
        return false;
    }

    public virtual bool Equals(RecordBase other)
    {
        return ReferenceEquals(this, other) || (other is not null && GetEntityType() == other.GetEntityType());
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as RecordBase);
    }

    public override int GetHashCode()
    {
        return EqualityComparer<Type>.Default.GetHashCode(GetEntityType());
    }

    public virtual RecordBase CreateCopy()
    {
        return (RecordBase)MemberwiseClone();
    }
}
