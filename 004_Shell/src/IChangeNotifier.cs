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

    IObservable<ImmutableList<LicenseAssignment>> GetAssignments();

    IObservable<Unit> WhenLayoutChanged();
}
