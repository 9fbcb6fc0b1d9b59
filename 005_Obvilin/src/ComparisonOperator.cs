/// <summary>
/// How a rule condition compares an observation field with its value (numbered as
/// ConditionComponentFieldOperator, the number a condition carries).
/// </summary>
public enum ComparisonOperator
{
    Equals,
    StringStartsWith,
    StringContains,
    StringEndsWith,
    GreaterThanOrEquals,
    GreaterThan,
    LessThan,
    LessThanOrEquals,
    StringIPAddressContainedRange,
    MultiIsOneOf
}
