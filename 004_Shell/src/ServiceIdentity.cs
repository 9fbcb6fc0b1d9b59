using MessagePack;

/// <summary>
/// One service in a device list (<see cref="DeviceListResult"/>).
/// </summary>
[MessagePackObject(false)]
public sealed class ServiceIdentity
{
}
