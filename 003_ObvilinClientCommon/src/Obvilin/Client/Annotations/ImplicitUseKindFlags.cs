using System;

namespace Obvilin.Client.Annotations
{
    /// <summary>
    /// This enumeration is used to specify the kind of references to an entity to disable warnings for.
    /// </summary>
    /// <remarks>This enumeration is a bitmask. The following enumeration values can be combined together with the C# Bitwise-or operator (|):
    /// <list type="bullet">
    ///   <item type="string">ImplicitUseKindFlags.Access</item>
    ///   <item type="string">ImplicitUseKindFlags.Assign</item>
    ///   <item type="string">ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature</item>
    ///   <item type="string">ImplicitUseKindFlags.InstantiatedNoFixedConstructorSignature</item>
    /// </list>
    /// </remarks>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>Default flag. Combines Access, Assign and InstantiatedWithFixedConstructorSignature.</summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Indicates implicit accessing (execution, invocation) of an entity.</summary>
        /// <example>
        /// If a get accessor of a property is marked with this kind, no "Property is never used" warning is issued if there are only sets of the property.
        /// </example>
        Access = 1,
        /// <summary>Indicates implicit assignment or initialization of an entity.</summary>
        /// <example>
        /// If a field is marked with this kind, no "Field is never assigned" and no "Field is never used" warning is issued if there are usages, but no sets of a field.
        /// </example>
        Assign = 2,
        /// <summary>Indicates implicit instantiation of an entity with fixed constructor signature (i.e. dependency injection).</summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of an entity without fixed constructor signature (i.e. methods and properties with variable number of arguments).</summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    /// <summary>
    /// This enumeration is used to specify what is exactly marked with the "UseNatureApplied" attribute.
    /// </summary>
    /// <remarks>This enumeration is a bitmask. The following enumeration values can be combined together with the C# Bitwise-or operator (|):
    /// <list type="bullet">
    ///   <item type="string">ImplicitUseTargetFlags.Members</item>
    /// </list>
    /// </remarks>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>Default flag. Identical to ImplicitUseTargetFlags.Itself.</summary>
        Default = Itself,
        /// <summary>Indicates that this type and all its subtypes should be considered in used.</summary>
        Itself = 1,
        /// <summary>Indicates that all (at compile time) accessible members of this type and its subtypes should be considered in used.</summary>
        /// <example>
        /// ImplicitUseTargetFlags.Members includes methods, constructors, properties, events, fields, enum items, but not nested types.
        /// </example>
        Members = 2,
        /// <summary>Indicates that type itself and all its members should be marked in use.</summary>
        WithMembers = Itself | Members
    }
}
