/// <summary>
/// The editor control that stands for one part of a rule's condition.
/// </summary>
public interface EditorMetadata
{
}
