/// <summary>
/// What a session descriptor stands for.
/// </summary>
public enum DescriptorKind
{
    Service,
    Tag,
    LicenseGroup
}
