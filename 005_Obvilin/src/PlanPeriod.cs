/// <summary>
/// The length of a report period.
/// </summary>
public enum PlanPeriod
{
    Day,
    Week
}
