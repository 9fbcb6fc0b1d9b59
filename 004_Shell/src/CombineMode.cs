/// <summary>
/// How a condition compares its field with its value, or the kind of value it tests.
/// </summary>
public enum CombineMode
{
    Equal,
    Country,
    Object,
    NotApplicable,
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
