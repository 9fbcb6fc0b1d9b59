/*
 * Immutable MessagePack record for a service configuration: an optional display name, the service
 * URL, a combine mode, a schedule union, operator-flag policy and an optional metadata message, at
 * keys 0 to 5 in constructor order.
 */
using Obvilin.Service.Shared;
#nullable enable
[MessagePack.MessagePackObjectAttribute(false)]
public sealed class ServiceConfigRecord : ConditionComponentMsgPack
{
    // Fields
    private readonly string? m_displayName;

    private readonly string m_serviceUrl;

    private readonly CombineMode m_settings;

    private readonly UnionBase m_schedule;

    private readonly ConditionComponentFieldOperatorFlags m_policy;

    /// <summary>
    /// May be null, in which case MessagePack writes nil at key 5.
    /// </summary>
    private readonly MessageBase? m_metadata;

    // Constructors
    public ServiceConfigRecord(string? displayName, string serviceUrl, CombineMode settings, UnionBase schedule, ConditionComponentFieldOperatorFlags policy, MessageBase? metadata)
    {
        m_displayName = displayName;
        m_serviceUrl = serviceUrl;
        m_settings = settings;
        m_schedule = schedule;
        m_policy = policy;
        m_metadata = metadata;
    }

    /// <summary>
    /// Key numbers set each value's array position on the wire; changing them breaks reading of
    /// data already serialized.
    /// </summary>
    [MessagePack.KeyAttribute(0)]
    public string? DisplayName => m_displayName;

    [MessagePack.KeyAttribute(1)]
    public string ServiceUrl => m_serviceUrl;

    [MessagePack.KeyAttribute(2)]
    public CombineMode Settings => m_settings;

    [MessagePack.KeyAttribute(3)]
    public UnionBase Schedule => m_schedule;

    [MessagePack.KeyAttribute(4)]
    public ConditionComponentFieldOperatorFlags Policy => m_policy;

    [MessagePack.KeyAttribute(5)]
    public MessageBase? Metadata => m_metadata;
}
