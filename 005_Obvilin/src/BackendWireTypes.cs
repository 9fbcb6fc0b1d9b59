using MessagePack;

// Requests, replies and records of the backend's command gateway (ICommandGateway) and its
// sync payloads. The sources use them only as types (nothing reads a member), so each is here with
// no members.

[MessagePackObject]
public sealed class Envelope<T>
{
}

[MessagePackObject]
public sealed class LicenseStatusQuery
{
}

[MessagePackObject]
public sealed class ShapeTypeRef
{
}

[MessagePackObject]
public sealed class ScanResult
{
}

[MessagePackObject]
public sealed class ItemSelection
{
}

[MessagePackObject]
public sealed class BhxQuery
{
}

[MessagePackObject]
public sealed class LcQuery
{
}

[MessagePackObject]
public sealed class PagedResult2
{
}

[MessagePackObject]
public sealed class CgvQuery
{
}

[MessagePackObject]
public sealed class BatchResponse
{
}

[MessagePackObject]
public sealed class PayloadEnvelope
{
}

[MessagePackObject]
public sealed class KzQuery
{
}

[MessagePackObject]
public sealed class PagedResult
{
}

[MessagePackObject]
public sealed class RecordEnvelope
{
}

[MessagePackObject]
public sealed class ShardEntry
{
}

[MessagePackObject]
public sealed class RequestHeader
{
}

[MessagePackObject]
public sealed class ErrorInfo
{
}

[MessagePackObject]
public sealed class MetadataItem
{
}

[MessagePackObject]
public sealed class StatusInfo
{
}

[MessagePackObject]
public sealed class AccountChangeEvent
{
}

[MessagePackObject]
public sealed class ScheduledJob
{
}

[MessagePackObject]
public sealed class ShadowIpRecord
{
}

[MessagePackObject]
public sealed class SyncItem
{
}
