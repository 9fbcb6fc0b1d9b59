/// <summary>
/// Which uses a <see cref="ClassificationAttribute"/> covers.
/// </summary>
public enum ClassificationLevel
{
    All,
}
