/// <summary>
/// Which permission wins when several apply.
/// </summary>
public enum PermissionLevel
{
    LeastPermission,
    MostPermission,
}
