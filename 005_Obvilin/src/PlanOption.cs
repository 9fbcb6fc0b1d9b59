/// <summary>
/// Which period a report asked for on demand covers: the one running now or the last one ended.
/// </summary>
public enum PlanOption
{
    CurrentPeriod,
    PreviousPeriod
}
