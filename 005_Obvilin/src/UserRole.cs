/// <summary>
/// The rights a console user holds on this service.
/// </summary>
public enum UserRole
{
    None,
    ReadOnly,
    Admin,
    Superuser
}
