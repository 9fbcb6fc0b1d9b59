/*
 * Presents the tags for the account editor and exposes commands to add, rename and delete them.
 * Incoming tagged entities are projected into TagViewModel instances keyed by Guid and cached for
 * binding. Each command delegates to a callback supplied by the constructor's caller and holds a
 * NetworkTracking item while it awaits that callback. The constructor does not set
 * NetworkTracking, so it must be assigned before any command runs.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Threading.Tasks;
using System.Reactive;
using DynamicData;
using System.Reactive.Linq;
using System;

namespace Obvilin.Console.Windows.Controls;

public class ObvilinAccountTagsViewModel : ReactiveObject, IActivatableViewModel
{
    internal EditedAccount? CurrentEditedObvilinAccount { get; }
    internal IObservableCache<ServiceNode, Guid>? ServiceNodes { get; }

    public ViewModelActivator Activator { get; }

    [Reactive]
    public IObservableCache<TagViewModel, Guid> TagViewModels { get; set; }

    public ReactiveCommand<string, Unit> AddTagCommand { get; }

    public Shell.NetworkTrackingView NetworkTracking { get; set; }

    /// <summary>
    /// The results these callbacks return are awaited but not inspected by the commands.
    /// </summary>
    readonly Func<string, Task<Guid?>> _tagAdder;
    readonly Func<Guid, string, Task<bool?>> _tagRenamer;
    readonly Func<Guid, Task<bool?>> _tagRemover;

    [Reactive]
    public TagViewModel? SelectedTagViewModel { get; set; }
    public ReactiveCommand<Guid, Unit> RemoveTagCommand { get; set; }
    public ReactiveCommand<(string newName, Guid id), Unit> RenameTagCommand { get; set; }

    internal ObvilinAccountTagsViewModel(
        IObservableCache<ITaggedEntity, Guid> tagViewModels,
        EditedAccount? currentEditedObvilinAccount,
        IObservableCache<ServiceNode, Guid>? serviceNodes,
        Func<string, Task<Guid?>> tagAdder,
        Func<Guid, string, Task<bool?>> tagRenamer,
        Func<Guid, Task<bool?>> tagRemover)
    {
        CurrentEditedObvilinAccount = currentEditedObvilinAccount;
        ServiceNodes = serviceNodes;
        _tagAdder = tagAdder;
        _tagRenamer = tagRenamer;
        _tagRemover = tagRemover;

        Activator = new();

        // Each added or updated entity becomes a fresh TagViewModel. ObserveOnDispatcher delivers
        // cache changes on the UI thread.
        TagViewModels = tagViewModels
            .Connect()
            .Transform(t => new TagViewModel(t.GetKey(), t.TagName, t.GetRelatedKeys()))
            .ObserveOnDispatcher()
            .AsObservableCache();
        
        AddTagCommand = ReactiveCommand.CreateFromTask<string>(
            async name =>
            {
                // Disposal ends the tracking item when the await completes or throws.
                using var _ = NetworkTracking.TrackItem("Creating tag...");
                await _tagAdder(name);
            });

        // The command's tuple is (newName, id), while the renamer callback takes id first.
        RenameTagCommand = ReactiveCommand.CreateFromTask<(string newName, Guid id)>(async p =>
        {
            (string newName, Guid id) = p;
            using var _ = NetworkTracking.TrackItem("Renaming tag...");
            await _tagRenamer(id, newName);
        });

        RemoveTagCommand = ReactiveCommand.CreateFromTask<Guid>(async id =>
        {
            using var _ = NetworkTracking.TrackItem("Deleting tag...");
            await _tagRemover(id);
        });
    }
}
