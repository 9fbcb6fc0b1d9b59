/// <summary>
/// How a rule condition compares an observation field with its value.
/// </summary>
public enum ComparisonOperator
{
    Equals,
    GreaterThan,
    GreaterThanOrEquals,
    LessThan,
    LessThanOrEquals,
    StringContains,
    StringStartsWith,
    StringEndsWith,
    StringIPAddressContainedRange,
    MultiIsOneOf
}
