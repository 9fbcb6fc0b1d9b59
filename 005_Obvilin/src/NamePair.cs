/*
 * Read-only pair of strings set at construction: GetFirst returns the first constructor argument
 * and GetSecond returns the second.
 */
#nullable enable

public sealed class NamePair
{
    private readonly string first;

    private readonly string second;

    public NamePair(string activityToken, string syncToken)
    {
        first = activityToken;
        second = syncToken;
    }

    public string GetFirst()
    {
        return first;
    }

    public string GetSecond()
    {
        return second;
    }
}
