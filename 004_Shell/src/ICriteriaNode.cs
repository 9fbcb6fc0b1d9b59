using System.Collections.Immutable;

/// <summary>
/// An editor of one part of a rule's condition: it gives the condition it currently holds (or
/// none) with the notes that keep it from being valid, and the editor that describes it.
/// </summary>
public interface ICriteriaNode
{
    (Message?, ImmutableList<ValidationMessage>) GetSnapshot();

    EditorMetadata? GetProvider();
}
