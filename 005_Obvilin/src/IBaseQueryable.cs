/// <summary>
/// A value that can be read out by its key into a settings snapshot.
/// </summary>
public interface IBaseQueryable
{
    EntryKey GetKey();

    EntryKey GetId() => GetKey();
}
