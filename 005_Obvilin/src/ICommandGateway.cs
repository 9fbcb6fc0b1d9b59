/*
 * Declares one asynchronous backend call per query type, each taking a URLCombiner context and a
 * typed request. Every call returns a nullable tuple of two to four elements whose first element
 * is a bool. Callers must handle null apart from the tuple contents.
 */
using System.Threading.Tasks;
using Obvilin.Backend.Client;

internal interface ICommandGateway
{
    Task<(bool, bool, bool)?> ExecuteUpdateCheck(URLCombiner context, ChunkBundle request);

    Task<(bool, bool, bool)?> ExecuteLicenseStatusQuery(URLCombiner context, LicenseStatusQuery request);

    Task<(bool, bool)?> ExecuteSmtpCheck(URLCombiner context, ScopedRequest request);

    Task<(bool, ShapeTypeRef, bool)?> ExecuteShapeQuery(URLCombiner context, ScanResult request);

    Task<(bool, ListMessage, bool)?> ExecuteOeQuery(URLCombiner context, ItemSelection request);

    Task<(bool, bool, bool)?> ExecuteBnhQuery(URLCombiner context, ShardEnvelope request);

    /// <summary>
    /// ExecuteBhxQuery and ExecuteBhxStatus take the same BhxQuery request type and return the same
    /// tuple shape.
    /// </summary>
    Task<(bool, bool, bool)?> ExecuteBhxQuery(URLCombiner context, BhxQuery request);

    Task<(bool, bool, bool)?> ExecuteBhxStatus(URLCombiner context, BhxQuery request);

    Task<(bool, bool)?> ExecuteLcQuery(URLCombiner context, LcQuery request);

    Task<(bool, PagedResult2, bool)?> ExecuteCgvQuery(URLCombiner context, CgvQuery request);

    Task<(bool, BatchResponse, bool)?> ExecuteUiQuery(URLCombiner context, PayloadEnvelope request);

    Task<(bool, SnapshotBundle, bool, bool)?> ExecuteKzQuery(URLCombiner context, KzQuery request);

    Task<(bool, bool, bool)?> ExecuteAnaQuery(URLCombiner context, SyncPayload request);

    Task<(bool, ResultPage, bool)?> ExecuteAawQuery(URLCombiner context, PagedResult request);
}
