/// <summary>
/// The access an account user has: RACCESS_GRANTED marks a super administrator.
/// </summary>
public enum ProjectOptions
{
    None = 0,
    RACCESS_GRANTED = 1,
}
