/// <summary>
/// How a condition compares its field with its value.
/// </summary>
public enum CombineMode
{
    Equal,
    Country,
    Object,
}
