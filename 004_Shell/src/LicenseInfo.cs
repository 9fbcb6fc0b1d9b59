/*
 * Holds a product GUID and a license-group GUID as a mutable value with equality, hashing,
 * copying, text formatting and deconstruction. Equality and the hash code both use the runtime
 * type plus the two GUIDs, so equal instances hash alike; ToString gets its field text from
 * AppendMembers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

public sealed class LicenseInfo : IEquatable<LicenseInfo>
{
    private Guid productId;
    private Guid licenseGroupId;

    public LicenseInfo(Guid productId, Guid licenseGroupId)
    {
        this.productId = productId;
        this.licenseGroupId = licenseGroupId;
    }

    /// <summary>
    /// Used by Clone; both fields are Guid values, so later setter calls on the original do not
    /// change the clone.
    /// </summary>
    protected LicenseInfo(LicenseInfo original)
    {
        productId = original.productId;
        licenseGroupId = original.licenseGroupId;
    }

    protected Type GetRuntimeType()
    {
        return typeof(LicenseInfo);
    }

    public Guid GetProductId()
    {
        return productId;
    }

    public void SetProductId(Guid value)
    {
        productId = value;
    }

    public Guid LicenseGroupID
    {
        get { return licenseGroupId; }
        set { licenseGroupId = value; }
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder(StringTable.Lookup(-274360444));
        builder.Append(StringTable.Lookup(-274346812));
        // AppendMembers always returns true, so a space is always written before the closing
        // brace.
        if (AppendMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');
        return builder.ToString();
    }

    protected bool AppendMembers(StringBuilder builder)
    {
        // Throws an InsufficientExecutionStackException instead of overflowing the stack if
        // formatting nests too deeply.
        RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append(StringTable.Lookup(-274359281));
        builder.Append(GetProductId().ToString());
        builder.Append(StringTable.Lookup(-274359236));
        builder.Append(LicenseGroupID.ToString());
        return true;
    }

    public static bool operator !=(LicenseInfo left, LicenseInfo right)
    {
        return !(left == right);
    }

    public static bool operator ==(LicenseInfo left, LicenseInfo right)
    {
        // The reference check makes two nulls equal; a null left with a non-null right gives false
        // without calling Equals.
        return (object)left == (object)right || (object)left != null && left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Multiplies the running hash by a fixed constant before adding each next part, so
        // swapping the two GUIDs changes the result.
        return (EqualityComparer<Type>.Default.GetHashCode(GetRuntimeType()) * -1521134295
            + EqualityComparer<Guid>.Default.GetHashCode(productId)) * -1521134295
            + EqualityComparer<Guid>.Default.GetHashCode(licenseGroupId);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as LicenseInfo);
    }

    public bool Equals(LicenseInfo other)
    {
        // A null other gives false; a matching runtime type is required before the GUIDs are
        // compared.
        return (object)this == (object)other
            || (object)other != null
            && GetRuntimeType() == other.GetRuntimeType()
            && EqualityComparer<Guid>.Default.Equals(productId, other.productId)
            && EqualityComparer<Guid>.Default.Equals(licenseGroupId, other.licenseGroupId);
    }

    public LicenseInfo Clone()
    {
        return new LicenseInfo(this);
    }

    public void Deconstruct(out Guid productId, out Guid licenseGroupId)
    {
        productId = GetProductId();
        licenseGroupId = LicenseGroupID;
    }
}
