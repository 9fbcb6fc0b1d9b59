/// <summary>
/// Extends IBaseQueryable with an observable boolean account state.
/// </summary>
public interface IAccountStateProvider : IBaseQueryable
{
    StateObservable<bool> GetAccountState();
}
