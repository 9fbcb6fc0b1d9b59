/*
 * Attribute that stores a scope and an access level, can be placed on any target and is not
 * inherited. Constructors that leave out either value use Scope.All and AccessLevel2.Read, and the
 * two getters return the stored values.
 */
using System;

[AttributeUsage(AttributeTargets.All, Inherited = false)]
public sealed class AccessFlagsAttribute : Attribute
{
    private readonly Scope scope;
    private readonly AccessLevel2 accessLevel;

    public AccessFlagsAttribute()
        : this(Scope.All, AccessLevel2.Read)
    {
    }

    public AccessFlagsAttribute(Scope scope)
        : this(scope, AccessLevel2.Read)
    {
    }

    public AccessFlagsAttribute(AccessLevel2 accessLevel)
        : this(Scope.All, accessLevel)
    {
    }

    public AccessFlagsAttribute(Scope scope, AccessLevel2 accessLevel)
    {
        this.scope = scope;
        this.accessLevel = accessLevel;
    }

    public Scope GetScope() => this.scope;

    public AccessLevel2 GetAccessLevel() => this.accessLevel;
}
