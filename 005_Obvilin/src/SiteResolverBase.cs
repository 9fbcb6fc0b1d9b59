/// <summary>
/// Resolves the detectors (sites) that observations and rules name; handed to the database and
/// the rule pipeline along with the consistency policy.
/// </summary>
internal interface SiteResolverBase
{
}

/// <summary>
/// How records and rule references are brought to one canonical form before they are compared.
/// </summary>
internal interface ConsistencyPolicy
{
}
