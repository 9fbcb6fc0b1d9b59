#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DynamicData;
using ReactiveUI;
using Obvilin.BlipData.Common;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Common;
using Obvilin.Console.Common.Connections;
using Obvilin.Service.Shared;
using Obvilin.Service.Shared.BlipData;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// The IP list editor (IpListEditorPanel): the service's lists of one type and the entries of
    /// the selected list. Each change goes out through the callbacks the panel sets, which send the
    /// service's IP list messages; the lists shown follow the service's settings.
    /// </summary>
    public sealed class IPListEditorViewModel : ReactiveObject
    {
        private readonly IPListType _ListType;
        private IReadOnlyList<ListRow> _Lists = Array.Empty<ListRow>();
        private IReadOnlyList<EntryRow> _AllEntries = Array.Empty<EntryRow>();
        private IReadOnlyList<EntryRow> _Entries = Array.Empty<EntryRow>();
        private ListRow? _SelectedList;
        private ImmutableHashSet<Guid> _SelectedEntries = ImmutableHashSet<Guid>.Empty;
        private string _NewRange = string.Empty;
        private string _NewComment = string.Empty;
        private string _NewCountryCode = string.Empty;

        public IPListEditorViewModel(ICurrentValue<Root> clientRoot, ICurrentValue<AvailableObvilinService> selection, IPListType listType, BadgeElement? badge)
        {
            _ListType = listType;
            clientRoot.AsObservable().Where(root => root != null)
                .Select(root => _Rows(root.Configuration.Settings))
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(rows => _Apply(rows.Lists, rows.Entries));
            // Nothing is changed while the service is read-only.
            IObservable<bool> writable = selection.AsObservable().Select(service => service.IsReadOnly.AsObservable()).Switch().Select(readOnly => !readOnly);
            IObservable<bool> hasList = this.WhenAnyValue(x => x.SelectedList).CombineLatest(writable, (list, canWrite) => canWrite && list != null && !list.Managed);
            IObservable<bool> hasEntries = this.WhenAnyValue(x => x.SelectedList, x => x.SelectedEntries, (list, entries) => list != null && !list.Managed && entries.Count > 0).CombineLatest(writable, (can, canWrite) => can && canWrite);
            AddListCommand = ReactiveCommand.CreateFromTask(() => CreateList?.Invoke(_Lists.Select(list => list.Name).ToArray()) ?? Task.CompletedTask, writable);
            RenameListCommand = ReactiveCommand.CreateFromTask(() => ListRenamer?.Invoke(SelectedList!.Id, SelectedList.Name, _Lists.Where(list => list.Id != SelectedList.Id).Select(list => list.Name).ToArray()) ?? Task.CompletedTask, hasList);
            RemoveListCommand = ReactiveCommand.CreateFromTask(() => ListRemover?.Invoke(SelectedList!.Id, SelectedList.Name, SelectedList.EntryCount) ?? Task.CompletedTask, hasList);
            // Only a managed list (one the service gets from its managing source) is opted in or out.
            OptCommand = ReactiveCommand.CreateFromTask<OptSetting>(opt => ListOpter?.Invoke(SelectedList!.Id, opt) ?? Task.CompletedTask, this.WhenAnyValue(x => x.SelectedList).CombineLatest(writable, (list, canWrite) => canWrite && list != null && list.Managed));
            AddRangeCommand = ReactiveCommand.Create(_AddRange, this.WhenAnyValue(x => x.SelectedList, x => x.NewRange, (list, text) => list != null && !list.Managed && IPRange.ParseOrNull(text.Trim()) != null).CombineLatest(writable, (can, canWrite) => can && canWrite));
            RemoveRangesCommand = ReactiveCommand.Create(() => RemoveRanges?.Invoke((SelectedList!.Id, SelectedEntries)), hasEntries);
            EditRangesCommand = ReactiveCommand.Create(() => RenameRanges?.Invoke((SelectedList!.Id, SelectedEntries, _Entries.Where(entry => SelectedEntries.Contains(entry.Id)).Select(entry => entry.Description).Distinct().ToArray())), hasEntries);
        }

        public Action<(Guid ListId, Guid EntryId, IPRange Range, string Comment, string? CountryCode)>? CreateRange { get; set; }

        public Action<(Guid ListId, ImmutableHashSet<Guid> EntryIds)>? RemoveRanges { get; set; }

        public Action<(Guid ListId, ImmutableHashSet<Guid> EntryIds, IReadOnlyList<string> NewText)>? RenameRanges { get; set; }

        /// <summary>
        /// Asks for a new list's name; gets the names of the lists already there.
        /// </summary>
        public Func<string[], Task>? CreateList { get; set; }

        public Func<Guid, string, string[], Task>? ListRenamer { get; set; }

        public Func<Guid, string, int, Task>? ListRemover { get; set; }

        public Func<Guid, OptSetting, Task>? ListOpter { get; set; }

        public bool IsGeoIPOverride => _ListType == IPListType.GeoIPOverrideList;

        public IReadOnlyList<ListRow> Lists
        {
            get => _Lists;
            private set => this.RaiseAndSetIfChanged(ref _Lists, value);
        }

        public IReadOnlyList<EntryRow> Entries
        {
            get => _Entries;
            private set => this.RaiseAndSetIfChanged(ref _Entries, value);
        }

        public ListRow? SelectedList
        {
            get => _SelectedList;
            set
            {
                this.RaiseAndSetIfChanged(ref _SelectedList, value);
                Entries = _EntriesOf(value);
                SelectedEntries = ImmutableHashSet<Guid>.Empty;
            }
        }

        public ImmutableHashSet<Guid> SelectedEntries
        {
            get => _SelectedEntries;
            set => this.RaiseAndSetIfChanged(ref _SelectedEntries, value);
        }

        public string NewRange
        {
            get => _NewRange;
            set => this.RaiseAndSetIfChanged(ref _NewRange, value);
        }

        public string NewComment
        {
            get => _NewComment;
            set => this.RaiseAndSetIfChanged(ref _NewComment, value);
        }

        public string NewCountryCode
        {
            get => _NewCountryCode;
            set => this.RaiseAndSetIfChanged(ref _NewCountryCode, value);
        }

        public ReactiveCommand<Unit, Unit> AddListCommand { get; }

        public ReactiveCommand<Unit, Unit> RenameListCommand { get; }

        public ReactiveCommand<Unit, Unit> RemoveListCommand { get; }

        public ReactiveCommand<OptSetting, Unit> OptCommand { get; }

        public ReactiveCommand<Unit, Unit> AddRangeCommand { get; }

        public ReactiveCommand<Unit, Unit> RemoveRangesCommand { get; }

        public ReactiveCommand<Unit, Unit> EditRangesCommand { get; }

        /// <summary>
        /// Every new entry gets a fresh ID; the boxes are cleared once it is handed on.
        /// </summary>
        private void _AddRange()
        {
            CreateRange?.Invoke((SelectedList!.Id, Guid.NewGuid(), IPRange.ParseOrNull(NewRange.Trim())!, NewComment, IsGeoIPOverride ? NewCountryCode : null));
            NewRange = string.Empty;
            NewComment = string.Empty;
        }

        /// <summary>
        /// Keeps the selected list (by ID) across updates; a removed list is unselected.
        /// </summary>
        private void _Apply(IReadOnlyCollection<ListRow> lists, IReadOnlyCollection<EntryRow> entries)
        {
            _AllEntries = entries.ToArray();
            Lists = lists.Select(list => list with { EntryCount = _AllEntries.Count(entry => entry.ListId == list.Id) })
                .OrderBy(list => list.Name, StringComparer.CurrentCultureIgnoreCase).ToArray();
            Guid? selected = SelectedList?.Id;
            SelectedList = Lists.FirstOrDefault(list => list.Id == selected);
        }

        private IReadOnlyList<EntryRow> _EntriesOf(ListRow? list) =>
            list == null ? Array.Empty<EntryRow>() : _AllEntries.Where(entry => entry.ListId == list.Id).ToArray();

        private IObservable<(IReadOnlyCollection<ListRow> Lists, IReadOnlyCollection<EntryRow> Entries)> _Rows(SettingsConfigurationRoot settings)
        {
            return _ListType switch
            {
                IPListType.Blocklist => _Rows(settings.Blocklists, list => new ListRow(list.ID, list.Name, list.Managed.GetValueOrDefault(), 0),
                    settings.BlocklistEntries, entry => new EntryRow(entry.ID, entry.ListID, entry.IP, entry.Description, null)),
                IPListType.GeoIPOverrideList => _Rows(settings.GeoIPOverrideLists, list => new ListRow(list.ID, list.Name, list.Managed.GetValueOrDefault(), 0),
                    settings.GeoIPOverrideListEntries, entry => new EntryRow(entry.ID, entry.ListID, entry.IP, entry.Description, entry.CountryCode)),
                _ => _Rows(settings.Safelists, list => new ListRow(list.ID, list.Name, list.Managed.GetValueOrDefault(), 0),
                    settings.SafelistEntries, entry => new EntryRow(entry.ID, entry.ListID, entry.IP, entry.Description, null)),
            };
        }

        private static IObservable<(IReadOnlyCollection<ListRow> Lists, IReadOnlyCollection<EntryRow> Entries)> _Rows<TList, TEntry>(BlipClientKeyedCollection<TList, Guid> lists, Func<TList, ListRow> toList, BlipClientKeyedCollection<TEntry, Guid> entries, Func<TEntry, EntryRow> toEntry)
            where TList : IBlipDataKeyShape<TList, Guid>
            where TEntry : IBlipDataKeyShape<TEntry, Guid>
        {
            return lists.ObservableCache.Connect(null, false).Transform(toList).ToCollection()
                .CombineLatest(entries.ObservableCache.Connect(null, false).Transform(toEntry).ToCollection(), (a, b) => (a, b));
        }

        public sealed record ListRow(Guid Id, string Name, bool Managed, int EntryCount);

        public sealed record EntryRow(Guid Id, Guid? ListId, string IP, string Description, string? CountryCode);
    }
}
