/// <summary>
/// How a condition compares its field with its value, numbered as the service reads it
/// (ConditionComponentFieldOperator); names of one comparison share its number. The members
/// above 10 name a kind of value whose comparison no caller shows.
/// </summary>
public enum CombineMode
{
    Equal = 0,
    Country = 9,
    Object = 0,
    NotApplicable = 15,
    GreaterThan = 5,
    GreaterThanOrEqual = 4,
    LessThan = 6,
    LessThanOrEqual = 7,
    In = 9,
    InSubnet = 8,
    AnyOf = 9,
    List = 9,
    Boolean = 0,
    Text = 0,
    DateTime = 0,
    IpAddress = 11,
    IpAddressOrRange = 8,
    UserName = 12,
    ComputerName = 14,
    DomainName = 13,
    Custom = 0,
}
