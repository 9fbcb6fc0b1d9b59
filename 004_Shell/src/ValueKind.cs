/// <summary>
/// The comparison or value type of a criteria value.
/// </summary>
public enum ValueKind
{
    NotApplicable,
    Equal,
    GreaterThan,
    GreaterThanOrEqual,
    LessThan,
    LessThanOrEqual,
    In,
    InSubnet,
    AnyOf,
    List,
    Boolean,
    Text,
    DateTime,
    IpAddress,
    IpAddressOrRange,
    UserName,
    ComputerName,
    DomainName,
    Custom,
}
