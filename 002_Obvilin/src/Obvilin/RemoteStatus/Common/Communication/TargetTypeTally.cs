using MsgPack.Serialization;

namespace Obvilin.RemoteStatus.Common.Communication
{
    /// <summary>
    /// How many connected nodes of one target type the relay counts.
    /// </summary>
    public class TargetTypeTally
    {
        [MessagePackMember(0)]
        public string TargetType { get; set; }

        [MessagePackMember(1)]
        public int Count { get; set; }
    }
}
