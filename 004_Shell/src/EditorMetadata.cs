/// <summary>
/// The editor control that stands for one part of a rule's condition: the list of its validation
/// messages (the first-commit <see cref="IListProvider"/>, which the row showing the editor binds).
/// </summary>
public interface EditorMetadata : IListProvider
{
}
