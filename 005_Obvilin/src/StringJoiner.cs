/// <summary>
/// Joins two or three values with one fixed separator, and string.Join turns the values that are
/// not strings into text.
/// </summary>
internal sealed class StringJoiner
{
    public static string Join(string first, object second) =>
        string.Join(StringTable.GetPropertyName(-1584589555),
            new object[] { first, second });

    public static string Join(string first, object second, object third) =>
        string.Join(StringTable.GetPropertyName(-1584589555),
            new object[] { first, second, third });
}
