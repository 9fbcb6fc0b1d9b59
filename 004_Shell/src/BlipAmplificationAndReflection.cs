/// <summary>
/// Declares five small enums with no behaviour; two are byte-backed, and every member takes the
/// default zero-based value.
/// </summary>
public enum LicenseScope
{
    Full,
    LicenseContainer,
    UsersAndServices,
}

public enum HostKind : byte
{
    Service,
    Console,
}

public enum ParameterRequirement : byte
{
    Mandatory,
    OptionalAssumeIn,
    OptionalAssumeOut,
    Disabled,
}

public enum IconSize
{
    Small16,
    Medium32,
}

public enum BadgeStyle2
{
    ButtonSized,
    Badge,
}
