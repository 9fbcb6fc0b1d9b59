using System;

namespace Obvilin.RemoteStatus.Common.Communication
{
    /// <summary>
    /// Marks a type that travels over the relay; only its presence matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum, Inherited = false, AllowMultiple = false)]
    public sealed class RelayEnumAttribute : Attribute
    {
    }
}
