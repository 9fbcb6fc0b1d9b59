// Stand-in for MsgPack.Cli (not served on NuGet): the attributes the project puts on its message types.
// Written from the project's callers; the wire work is handed on to the MessagePack package.
using System;

namespace MsgPack.Serialization
{
    public enum NilImplication
    {
        MemberDefault,
        Null,
        Prohibit,
    }

    public enum EnumSerializationMethod
    {
        ByName,
        ByUnderlyingValue,
    }

    /// <summary>Marks a member that is written at position Id of the object's array.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MessagePackMemberAttribute : Attribute
    {
        public MessagePackMemberAttribute(int id)
        {
            Id = id;
        }

        public int Id { get; }
        public string Name { get; set; }
        public NilImplication NilImplication { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class MessagePackIgnoreAttribute : Attribute
    {
    }

    /// <summary>Names a concrete type that a member of an abstract or base type may hold, with its type code.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class MessagePackKnownTypeAttribute : Attribute
    {
        public MessagePackKnownTypeAttribute(string typeCode, Type bindingType)
        {
            TypeCode = typeCode;
            BindingType = bindingType;
        }

        public string TypeCode { get; }
        public Type BindingType { get; }
    }

    [AttributeUsage(AttributeTargets.Enum)]
    public sealed class MessagePackEnumAttribute : Attribute
    {
        public EnumSerializationMethod SerializationMethod { get; set; }
    }
}
