using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

namespace Obvilin.Console.Windows.Controls
{
    public partial class LiveBlocksViewModel
    {
        private readonly ICurrentValue<ParsedTZInfo> _timeZoneInfo;

        /// <summary>
        /// The service's live blocks, followed while the view is active.
        /// </summary>
        public LiveBlocksViewModel(ICurrentValue<DependencyHub> observedItems, ICurrentValue<bool> isReadOnly, ICurrentValue<IServiceConfigurationConnection> endpoint, ICurrentValue<ParsedTZInfo> timeZoneInfo)
        {
            this.Activator = new ViewModelActivator();
            this.IsReadOnly = isReadOnly;
            this.Endpoint = endpoint;
            _timeZoneInfo = timeZoneInfo;
            this.WhenActivated(disposables => this.SetUpSubscriptions(disposables, observedItems));
        }

        /// <summary>
        /// A new hub (another service, or its data reloaded): the block list names, the detector
        /// models and the live blocks are taken from its root; the blocks again with each time zone.
        /// </summary>
        private void OnDependencyHub(
            DependencyHub hub,
            CompositeDisposable disposables,
            SerialDisposable forPendingBlockCount,
            SerialDisposable forLiveBlocks,
            Lifetime lifetime)
        {
            (Root root, ObservationRegistry registry, PeerFilterManager ipInfoContext, DetectorNameResolver resolver) = hub;
            this.IPInfoContext = ipInfoContext;
            this.DataInterpreterHelper = registry;
            this.BlocklistActionHandler = new BlocklistPanel(this.Endpoint, this.IsReadOnly, root.Status, root.Configuration.Settings);

            root.Configuration.Settings.Blocklists.ObservableCache
                .Connect()
                .ToCollection()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(this.ApplyBlocklists)
                .DisposeWith(disposables);

            root.Configuration.Settings.DetectorInfos.ObservableCache
                .Connect()
                .ToCollection()
                .Select(detectors => (detectors, detectors.Count))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(value => this.ApplyDetectorModels(value, resolver))
                .DisposeWith(disposables);

            ((IObservable<ParsedTZInfo>)_timeZoneInfo)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(rule => this.SubscribeContinuousBlocks(rule, root, registry, forLiveBlocks, disposables, lifetime))
                .DisposeWith(disposables);
        }
    }
}
