/// <summary>
/// The role a client holds toward the backend.
/// </summary>
public enum ClientRole
{
    Service
}
