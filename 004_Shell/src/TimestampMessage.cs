using System;
using MessagePack;

[MessagePackObject]
public sealed class TimestampMessage : UnionBase {
    private readonly DateTime value;

    public TimestampMessage(DateTime value) {
        this.value = value;
    }

    /// <summary>
    /// Key 0 is the serialized field position and must stay stable for compatibility.
    /// </summary>
    [Key(0)]
    public DateTime Value {
        get {
            return value;
        }
    }
}
