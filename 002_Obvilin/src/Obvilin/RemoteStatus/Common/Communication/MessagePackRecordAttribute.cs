using System;

namespace Obvilin.RemoteStatus.Common.Communication
{
    /// <summary>
    /// Marks a relay type that is packed as a record of its numbered members; only its presence
    /// matters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class MessagePackRecordAttribute : Attribute
    {
    }
}
