using System;
using MessagePack;

[MessagePackObject]
public sealed class DeviceRecord : EnvelopeBase {
    private readonly Guid deviceId;

    public DeviceRecord(Guid deviceId, string name, string model, string firmware, byte[] payload) {
        this.deviceId = deviceId;
        Name = name;
        Model = model;
        Firmware = firmware;
        Payload = payload;
    }

    /// <summary>
    /// The integer keys set the serialized field order, so they must not change or be reused.
    /// </summary>
    [Key(0)]
    public Guid DeviceId {
        get {
            return deviceId;
        }
    }

    [Key(1)]
    public string Name { get; set; }

    [Key(2)]
    public string Model { get; set; }

    [Key(3)]
    public string Firmware { get; set; }

    /// <summary>
    /// The array is stored by reference, and callers share it.
    /// </summary>
    [Key(4)]
    public byte[] Payload { get; set; }
}
