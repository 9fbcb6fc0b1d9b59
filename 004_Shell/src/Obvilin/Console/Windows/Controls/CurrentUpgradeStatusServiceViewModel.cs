/*
 * Combines an upgrade's separately set status pieces (base status, download progress,
 * reconstructed status, failure code, failure reason and emergency phase) into one
 * ActualUpgradeStatusViewModel. It rebuilds that view model on the main thread whenever any piece
 * changes, choosing by a fixed priority. Once the chosen view model carries a final verdict, the
 * supplied tear-down action runs after a short delay. All subscriptions, including ones handed in
 * through DisposeWith, live in one composite disposable, and TearDown disposes it so rebuilding
 * stops.
 */
using Obvilin.Service.Shared;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obvilin.UpdateCommon;
using static Obvilin.UpdateCommon.UpdateSharedConstants;
using ReactiveUI;

namespace Obvilin.Console.Windows.Controls
{

    public class CurrentUpgradeStatusServiceViewModel : ReactiveUI.ReactiveObject, ICriteriaView
    {
        private ConnectionConfig _reconstructedUpgradeStatus;
        private string _updateStatusID;

        [ReactiveUI.Fody.Helpers.Reactive]
        internal UpdatePhase? EmergencyPhase { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        internal FailureCode? AttemptedUpgradeFailure { get; set; }

        [ReactiveUI.Fody.Helpers.Reactive]
        internal UpdateTargetStatus? UpgradeFailureReason { get; set; }

        private ReactiveUI.ObservableAsPropertyHelper<ActualUpgradeStatusViewModel?> _actualUpgradeStatusViewModel;
        [ReactiveUI.Fody.Helpers.Reactive] public Obvilin.Service.Shared.BlipUpgradeDownloadProgressResponseMessageFromService? MostRecentDownloadProgress { get; set; }

        private readonly System.Reactive.Disposables.CompositeDisposable _compositeDisposable;

        /// <summary>
        /// The tearDownAction runs at most once, two seconds after the first view model with a
        /// final verdict; TearDown itself never invokes it.
        /// </summary>
        public CurrentUpgradeStatusServiceViewModel(Action tearDownAction)
        {
            _tearDownAction = tearDownAction;

            _compositeDisposable = new System.Reactive.Disposables.CompositeDisposable();

            this.WhenAnyValue<CurrentUpgradeStatusServiceViewModel, ConnectionConfig, BlipUpgradeDownloadProgressResponseMessageFromService?, UpgradeBaseStatus?, FailureCode?, UpdateTargetStatus?, UpdatePhase?>(
                    x => x.ReconstructedUpgradeStatus,
                    x => x.MostRecentDownloadProgress,
                    x => x.BaseStatus,
                    x => x.AttemptedUpgradeFailure,
                    x => x.UpgradeFailureReason,
                    x => x.EmergencyPhase
                )
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(t =>
                {
                    var tuple =
                        t;
                    // Without a BaseStatus the selector falls through to null. Otherwise the
                    // priority is failure code, then failure reason, then emergency phase. For
                    // example, with BaseStatus, a failure code and download progress all set, the
                    // failure-code branch wins and the progress is ignored.
                    if (tuple is var (outer1, downloadp, innerr, sabotFailCode, updateFailReason, emergencyPhase) &&
                        innerr is not null)
                    {
                        if (sabotFailCode.HasValue)
                        {
                            return ReactToActualUpgradeStatusViewModel(new ActualUpgradeStatusViewModel(innerr, sabotFailCode,
                                null,
                                null));
                        }
                        else if (updateFailReason is not null)
                        {
                            return ReactToActualUpgradeStatusViewModel(new ActualUpgradeStatusViewModel(innerr, null, updateFailReason,
                                null));
                        }
                        else if (emergencyPhase is { } emergencyPart1)
                        {
                            return ReactToActualUpgradeStatusViewModel(new ActualUpgradeStatusViewModel(innerr, null, null, emergencyPart1));
                        }
                        else if (downloadp is null && outer1 is null)
                        {
                            return ReactToActualUpgradeStatusViewModel(new ActualUpgradeStatusViewModel(innerr, null, null,
                                null));
                        }

                        // When both a reconstructed status and download progress exist, the
                        // reconstructed status takes precedence.
                        if (outer1 is not null)
                        {
                            return ReactToActualUpgradeStatusViewModel(new(outer1, innerr));
                        }

                        if (downloadp is not null)
                        {
                            return ReactToActualUpgradeStatusViewModel(new(downloadp, innerr));
                        }
                    }

                    return null;
                })
                .ToProperty(this, x => x.ActualUpgradeStatusViewModel, out _actualUpgradeStatusViewModel)
                .DisposeWith(_compositeDisposable);
        }

        public ConnectionConfig ReconstructedUpgradeStatus
        {
            get => _reconstructedUpgradeStatus;
            set => this.RaiseAndSetIfChanged(ref _reconstructedUpgradeStatus, value);
        }

        public string? UpdateStatusID
        {
            get => _updateStatusID;
            set => this.RaiseAndSetIfChanged(ref _updateStatusID, value);
        }

        [ReactiveUI.Fody.Helpers.Reactive] public UpgradeBaseStatus? BaseStatus { get; set; }
        public ActualUpgradeStatusViewModel? ActualUpgradeStatusViewModel => _actualUpgradeStatusViewModel.Value;

        /// <summary>
        /// Relies on BaseStatus having been set; the null-forgiving operator only silences the
        /// compiler's nullability warning.
        /// </summary>
        public Guid UpgradeID => BaseStatus!.GetParentId();

        /// <summary>
        /// Adds the given disposable to this view model's composite, so TearDown disposes it
        /// together with the status subscription.
        /// </summary>
        public void DisposeWith(IDisposable disposable)
        {
            disposable.DisposeWith(this._compositeDisposable);
        }

        private Action _tearDownAction;

        /// <summary>
        /// Hands its argument straight back so it can sit inside the selector; the only side effect
        /// is scheduling the delayed tear-down when a verdict is present.
        /// </summary>
        private ActualUpgradeStatusViewModel ReactToActualUpgradeStatusViewModel(
            ActualUpgradeStatusViewModel actualUpgradeStatusViewModel)
        {
            if (actualUpgradeStatusViewModel.FinalVerdict is not null)
            {

                // Interlocked.Exchange swaps in a no-op and invokes the previous action. Even if
                // several verdict-bearing view models arrive, only one scheduled task gets the
                // real tear-down; the others call the empty action.
                Task.Run
                    (
                     async () =>
                     {
                         // give the GUI some amount of time to give attention to the report
                         await Task.Delay(TimeSpan.FromSeconds(2));
                         // then tear self down for convenience
                         Interlocked.Exchange(ref _tearDownAction, () => { })!();
                     }
                    );
            }

            return actualUpgradeStatusViewModel;
        }

        /// <summary>
        /// Disposes every collected subscription; afterwards, property changes no longer rebuild
        /// ActualUpgradeStatusViewModel.
        /// </summary>
        public void TearDown()
        {
            _compositeDisposable.Dispose();
        }
    }
}
