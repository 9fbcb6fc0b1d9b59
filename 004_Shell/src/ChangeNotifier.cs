using System;
using System.Collections.Immutable;
using System.Reactive;
using System.Reactive.Subjects;

/// <summary>
/// The rule tree editor's <see cref="IChangeNotifier"/>: a change checks the tree again and
/// requests a refresh of its notes; the notes' targets are kept for the editors that show them.
/// </summary>
public sealed class ChangeNotifier : IChangeNotifier
{
    private readonly Action requestRefresh;
    private readonly Action onTreeChanged;
    private readonly IObservable<Unit> changes;
    private readonly BehaviorSubject<ImmutableList<LicenseAssignment>> assignments = new(ImmutableList<LicenseAssignment>.Empty);

    public ChangeNotifier(Action requestRefresh, Action onTreeChanged, IObservable<Unit> changes)
    {
        this.requestRefresh = requestRefresh;
        this.onTreeChanged = onTreeChanged;
        this.changes = changes;
    }

    public void NotifyChanged()
    {
        onTreeChanged();
        requestRefresh();
    }

    public void NotifyLayoutChanged() => onTreeChanged();

    public void SetNoteTargets(ImmutableList<LicenseAssignment> targets) => assignments.OnNext(targets);

    public IObservable<ImmutableList<LicenseAssignment>> GetAssignments() => assignments;

    public IObservable<Unit> WhenLayoutChanged() => changes;
}
