/// <summary>
/// Accepts day counts from 0 through 30; null or any other value becomes 7.
/// </summary>
internal static class ValueClamp
{
    public static int NormalizeDays(int? days)
    {
        if (days.HasValue && days >= 0 && days <= 30)
            return days.Value;
        return 7;
    }
}
