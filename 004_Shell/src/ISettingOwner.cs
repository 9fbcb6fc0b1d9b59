/// <summary>
/// The model a setting belongs to.
/// </summary>
public interface ISettingOwner
{
}
