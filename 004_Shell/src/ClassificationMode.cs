/// <summary>
/// Which targets a <see cref="ClassificationAttribute"/> covers.
/// </summary>
public enum ClassificationMode
{
    Default,
    WithMembers,
}
