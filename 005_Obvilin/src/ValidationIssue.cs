/// <summary>
/// One issue found when a batch of outgoing mail was validated; BatchException carries them.
/// </summary>
public sealed class ValidationIssue
{
}
