/// <summary>
/// An editor row of an account's presence in a group; its token stands for the row's state.
/// </summary>
public interface IPresenceEditorViewModel
{
    EqualityToken CurrentEqualityToken { get; }
}
