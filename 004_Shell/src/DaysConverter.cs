/// <summary>
/// Returns a day count from 0 through 30 unchanged; null or any other value gives 7.
/// </summary>
internal static class DaysConverter
{
    public static int GetDaysOrDefault(int? value)
    {
        if (value.HasValue)
        {
            int v = value.GetValueOrDefault();
            if (v >= 0 && v <= 30)
            {
                return v;
            }
        }
        return 7;
    }
}
