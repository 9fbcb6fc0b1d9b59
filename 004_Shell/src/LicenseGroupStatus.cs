/// <summary>
/// What a licence group is: not a licence group, a group of its own, a container of licences, or
/// one of the kinds of full group.
/// </summary>
public enum LicenseGroupStatus
{
    None,
    ThisItself,
    Container,
    Full,
    UsersAndServices,
    LicenseContainer,
}
