using System;
using System.Collections.Immutable;
using System.Reactive;

/// <summary>
/// Handed to the editors of a rule's condition tree: they report each change through it, and read
/// from it the conditions the tree's notes point at and when the tree's layout changed.
/// </summary>
public interface IChangeNotifier
{
    void NotifyChanged();

    /// <summary>
    /// The rows of a group were laid out anew: the groups place their drop zones again.
    /// </summary>
    void NotifyLayoutChanged();

    IObservable<ImmutableList<LicenseAssignment>> GetAssignments();

    IObservable<Unit> WhenLayoutChanged();
}
