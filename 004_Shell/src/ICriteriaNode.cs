using System.Collections.Immutable;
using Obvilin.Service.Shared;

/// <summary>
/// An editor of one part of a rule's condition: it gives the condition it currently holds (or
/// none) with the notes that keep it from being valid, and the editor that describes it.
/// </summary>
public interface ICriteriaNode
{
    (ConditionComponentMsgPack?, ImmutableList<ValidationMessage>) GetSnapshot();

    EditorMetadata? GetProvider();
}
