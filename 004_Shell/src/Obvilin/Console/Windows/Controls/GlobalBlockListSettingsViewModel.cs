using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using DynamicData;
using Obvilin.BlipData.ObvilinService.Client;
using Obvilin.BlipData.Common;
using Obvilin.Service.Shared;
using Obvilin.Console.Common.Connections;

namespace Obvilin.Console.Windows.Controls
{
    /// <summary>
    /// ViewModel for global block list settings component.
    /// </summary>
    public class GlobalBlockListSettingsViewModel : ReactiveObject, IActivatableViewModel
    {
        private SerialCurrentValue<int> _days = new SerialCurrentValue<int>(7, null);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="root">Common root object.</param>
        /// <param name="isReadOnly">Whether to make everything read-only</param>
        /// <param name="endpoint">Endpoint.</param>
        /// <param name="timeZoneInfo">Time zone being used.</param>
        /// <param name="helpers">The helpers object, which is shared among many view models to minimize GC pressure.</param>
        public GlobalBlockListSettingsViewModel(ICurrentValue<Root> root, ICurrentValue<bool> isReadOnly, ICurrentValue<IServiceConfigurationConnection> endpoint, ICurrentValue<ParsedTZInfo> timeZoneInfo, ICurrentValue<BindingSet> helpers)
        {
            this.Activator = new ViewModelActivator();

            this.Endpoint = endpoint;
            this.IsReadOnly = isReadOnly;

            this.WhenActivated
            (
                (disposables) =>
                {
                    SerialDisposable candidatesSlot = new SerialDisposable().DisposeWith(disposables);
                    ((IObservable<Root>)root).Subscribe(r =>
                    {
                        // Each new root value replaces the previous root's candidate subscription,
                        // and the latest one ends at deactivation.
                        // Null results from BlockListCandidate.Create are dropped, and DisposeMany
                        // disposes items as they leave the list.
                        candidatesSlot.Disposable = r.Status.GlobalBlockListInfo.GlobalBlockListCandidates.ObservableCache.Connect().Transform(a => BlockListCandidate.FromCandidate(a)).Filter(a => a != null).Bind(out var candidates).DisposeMany().ObserveOn(RxApp.MainThreadScheduler).Subscribe();
                        // Candidates is replaced on each root change, which raises a change
                        // notification so bound views pick up the new collection.
                        Candidates = candidates;
                        // Setting is re-run for every root value, so Days follows the latest
                        // configuration; ToDays supplies the fallback when no day count is
                        // configured.
                        _days.Succeed(r.Configuration.Settings.GlobalBlockListDays.ToCurrentValue<int>(ToDays, null));
                    }).DisposeWith(disposables);
                    ((IObservable<BindingSet>)helpers).AsObservable().Select(a => { a.Deconstruct(out var _, out var context); return context; }).ObserveOn(RxApp.MainThreadScheduler).ToPropertyEx(this, a => a.IPContext).DisposeWith(disposables);
                }
            );
        }

        /// <inheritdoc />
        public ViewModelActivator Activator { get; }

        [Reactive]
        public ReadOnlyObservableCollection<BlockListCandidate>? Candidates { get; set; }

        [ObservableAsProperty]
        public PeerFilterManager? IPContext { get; }

        public ICurrentValue<int> Days => _days.CurrentValue;

        public ICurrentValue<IServiceConfigurationConnection> Endpoint { get; }

        public ICurrentValue<bool> IsReadOnly { get; }

        private static int ToDays(long? value)
        {
            if (value.HasValue)
            {
                long days = value.GetValueOrDefault();
                // Bounds are strict, so int.MaxValue and int.MinValue themselves are rejected and
                // fall back to seven along with every larger magnitude; a value such as 3000000000
                // also yields seven instead of overflowing the cast.
                if (days < int.MaxValue && days > int.MinValue)
                {
                    return DaysConverter.GetDaysOrDefault((int?)(int)days);
                }
            }
            // A missing value or one outside the int range gives the default of seven days, the
            // same value the days subject starts with.
            return 7;
        }
    }
}
