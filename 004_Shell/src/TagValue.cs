/// <summary>
/// The tag a <see cref="ParameterTagAttribute"/> gives a parameter.
/// </summary>
public enum TagValue
{
    None,
}
