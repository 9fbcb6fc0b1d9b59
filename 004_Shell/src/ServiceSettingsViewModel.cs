#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;
using Obvilin.BlipData.ObvilinService.Client;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// The service's blocking settings: the blocking provider it should use (from those it offers)
    /// and the shared block settings. Save hands them to the section's sender.
    /// </summary>
    public sealed class ServiceSettingsViewModel : ReactiveObject
    {
        /// <summary>
        /// A blocking provider the service offers, known by its identifier.
        /// </summary>
        public sealed class ProviderChoice
        {
            private readonly string identifier;

            public ProviderChoice(string identifier, string? note)
            {
                this.identifier = identifier;
                Note = note;
            }

            /// <summary>
            /// Shown after the name in parentheses; null shows the name alone.
            /// </summary>
            public string? Note { get; }

            public string GetName() => identifier;
        }

        /// <summary>
        /// What Save sends, under the names the section reads: the shared block switch
        /// (GetSharedBlockDuration), following the block's maximum duration
        /// (GetSharedBlockThreshold) and its minutes (GetSharedBlockScope), the local network ID
        /// (ShareBlocks), and the chosen blocking provider (GetProviderSettings).
        /// </summary>
        public sealed class SettingsToSave
        {
            private readonly bool sharedBlocksEnabled;
            private readonly bool followMaxDuration;
            private readonly int followMaxDurationMinutes;
            private readonly string providerSettings;

            public SettingsToSave(bool sharedBlocksEnabled, bool followMaxDuration, int followMaxDurationMinutes, string localNetworkID, string providerSettings)
            {
                this.sharedBlocksEnabled = sharedBlocksEnabled;
                this.followMaxDuration = followMaxDuration;
                this.followMaxDurationMinutes = followMaxDurationMinutes;
                ShareBlocks = localNetworkID;
                this.providerSettings = providerSettings;
            }

            public string ShareBlocks { get; }

            public bool GetSharedBlockDuration() => sharedBlocksEnabled;

            public bool GetSharedBlockThreshold() => followMaxDuration;

            public int GetSharedBlockScope() => followMaxDurationMinutes;

            public string GetProviderSettings() => providerSettings;
        }

        public ServiceSettingsViewModel(ICurrentValue<AvailableObvilinService> selection, Action<SettingsToSave> save, BadgeElement? badge)
        {
            var roots = selection.AsObservable()
                .Select(service => service?.DataModel.AsObservable() ?? Observable.Return<Root?>(null))
                .Switch()
                .Where(root => root != null)
                .Select(root => root!);

            roots.Select(root => root.Basic.Operations.AvailableBlockingProviders.ObservableCache.Connect().ToCollection())
                .Switch()
                .Select(providers => (IReadOnlyList<ProviderChoice>)providers.Select(p => new ProviderChoice(p.Identifier, null)).ToList())
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.Providers);

            roots.Select(root => root.Basic.Operations.ActiveBlockingProvider.AsObservable())
                .Switch()
                .Select(identifier => identifier == null ? null : new ProviderChoice(identifier, null))
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.ActiveProvider);

            // The provider the service is set to use selects the matching choice.
            roots.Select(root => root.Configuration.Settings.BlockingProvider.AsObservable())
                .Switch()
                .CombineLatest(this.WhenAnyValue(x => x.Providers), (identifier, providers) => providers?.FirstOrDefault(p => p.GetName() == identifier))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(provider => SelectedProvider = provider);

            selection.AsObservable()
                .Select(service => service?.IsReadOnly.AsObservable() ?? Observable.Return(true))
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .ToPropertyEx(this, x => x.IsReadOnly);

            SaveCommand = ReactiveCommand.Create(
                () => save(new SettingsToSave(SharedBlocksEnabled, FollowMaxDuration, FollowMaxDurationMinutes, LocalNetworkID ?? string.Empty, SelectedProvider!.GetName())),
                this.WhenAnyValue(x => x.IsReadOnly, x => x.SelectedProvider, (readOnly, provider) => !readOnly && provider != null));
        }

        [ObservableAsProperty]
        public IReadOnlyList<ProviderChoice>? Providers { get; }

        [ObservableAsProperty]
        public ProviderChoice? ActiveProvider { get; }

        [Reactive]
        public ProviderChoice? SelectedProvider { get; set; }

        [ObservableAsProperty]
        public bool IsReadOnly { get; }

        [Reactive]
        public bool SharedBlocksEnabled { get; set; }

        [Reactive]
        public bool FollowMaxDuration { get; set; }

        [Reactive]
        public int FollowMaxDurationMinutes { get; set; } = (int)CacheDurations.GetShortLifetime().TotalMinutes;

        [Reactive]
        public string? LocalNetworkID { get; set; }

        public ReactiveCommand<Unit, Unit> SaveCommand { get; }
    }
}
