using System.Threading.Tasks;

internal interface ICommandGateway
{
    /// <summary>
    /// Every method returns a nullable tuple: null means no result was obtained, distinct from a
    /// result whose flags are false.
    /// </summary>
    Task<(bool, bool, bool)?> ExecuteUpdateCheck(RequestContext context, ChunkBundle request);

    Task<(bool, bool, bool)?> ExecuteLicenseStatusQuery(RequestContext context, LicenseStatusQuery request);

    Task<(bool, bool)?> ExecuteSmtpCheck(RequestContext context, ScopedRequest request);

    Task<(bool, ShapeTypeRef, bool)?> ExecuteShapeQuery(RequestContext context, ScanResult request);

    Task<(bool, ListMessage, bool)?> ExecuteOeQuery(RequestContext context, ItemSelection request);

    Task<(bool, bool, bool)?> ExecuteBnhQuery(RequestContext context, ShardEnvelope request);

    Task<(bool, bool, bool)?> ExecuteBhxQuery(RequestContext context, BhxQuery request);

    Task<(bool, bool, bool)?> ExecuteBhxStatus(RequestContext context, BhxQuery request);

    Task<(bool, bool)?> ExecuteLcQuery(RequestContext context, LcQuery request);

    Task<(bool, PagedResult2, bool)?> ExecuteCgvQuery(RequestContext context, CgvQuery request);

    Task<(bool, BatchResponse, bool)?> ExecuteUiQuery(RequestContext context, PayloadEnvelope request);

    /// <summary>
    /// Unlike the other queries, this one returns four values with the result object second.
    /// </summary>
    Task<(bool, MlRef, bool, bool)?> ExecuteKzQuery(RequestContext context, KzQuery request);

    Task<(bool, bool, bool)?> ExecuteAnaQuery(RequestContext context, SyncPayload request);

    Task<(bool, ResultPage, bool)?> ExecuteAawQuery(RequestContext context, PagedResult request);
}
