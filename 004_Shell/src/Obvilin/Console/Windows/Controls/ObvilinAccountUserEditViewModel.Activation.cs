using ReactiveUI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Obvilin.Console.Windows.Controls
{
    public partial class ObvilinAccountUserEditViewModel
    {
        public enum ValidationField
        {
            Name,
            Email,
            InitialPassword,
            InitialPasswordConfirm,
            ChangePassword,
            ChangePasswordConfirm
        }

        private sealed partial class CommandContext
        {
            /// <summary>
            /// Wires the model for one activation: validation from the inputs, a token per editor
            /// list and one for the whole form, and the three commands. Revert and save are offered
            /// while the form differs from its initial state (save also in add mode), save only
            /// while no field has an error.
            /// </summary>
            internal void OnActivated(CompositeDisposable disposables)
            {
                var vm = viewModel;
                var presenceSources = new PresenceSourceContext { disposables = disposables };

                vm.validationResults = vm.WhenAnyValue(
                        x => x.Name, x => x.Email, x => x.InitialPassword, x => x.InitialPasswordConfirm,
                        x => x.DoChangePassword, x => x.ChangePassword, x => x.ChangePasswordConfirm,
                        x => x.CausedValidationCounter, x => x.IsSuperadmin, x => x.DisableTwoFactorAuth,
                        (name, email, initialPassword, initialPasswordConfirm, doChangePassword, changePassword, changePasswordConfirm, counter, isSuperadmin, disableTwoFactorAuth)
                            => BuildValidationResults(vm.ModeIsAdd, name, email, initialPassword, initialPasswordConfirm, doChangePassword, changePassword, changePasswordConfirm, counter, isSuperadmin, disableTwoFactorAuth))
                    .ToProperty(vm, x => x.ValidationResults)
                    .DisposeWith(disposables);

                vm.licenseGroupPresenceEditorViewModelsEqualityToken = vm.WhenAnyValue(x => x.LicenseGroupPresenceEditorViewModels)
                    .Select(editors => editors is null ? Observable.Return<EqualityToken?>(null) : presenceSources.WatchLicenseGroupTokens(editors).Select(t => (EqualityToken?)t))
                    .Switch()
                    .ToProperty(vm, x => x.LicenseGroupPresenceEditorViewModelsEqualityToken)
                    .DisposeWith(disposables);
                vm.tagPresenceEditorViewModelsEqualityToken = vm.WhenAnyValue(x => x.TagPresenceEditorViewModels)
                    .Select(editors => editors is null ? Observable.Return<EqualityToken?>(null) : presenceSources.WatchTagTokens(editors).Select(t => (EqualityToken?)t))
                    .Switch()
                    .ToProperty(vm, x => x.TagPresenceEditorViewModelsEqualityToken)
                    .DisposeWith(disposables);
                vm.servicePresenceEditorViewModelsEqualityToken = vm.WhenAnyValue(x => x.ServicePresenceEditorViewModels)
                    .Select(editors => editors is null ? Observable.Return<EqualityToken?>(null) : presenceSources.WatchServiceTokens(editors).Select(t => (EqualityToken?)t))
                    .Switch()
                    .ToProperty(vm, x => x.ServicePresenceEditorViewModelsEqualityToken)
                    .DisposeWith(disposables);

                // A missing part counts as the empty token, so the form has a token from the start.
                vm.combinedCurrentEqualityToken = vm.WhenAnyValue(
                        x => x.ValidationResults, x => x.LicenseGroupPresenceEditorViewModelsEqualityToken,
                        x => x.TagPresenceEditorViewModelsEqualityToken, x => x.ServicePresenceEditorViewModelsEqualityToken,
                        (report, groups, tags, services) => (EqualityToken?)EqualityTokenHelpers.CombineTokens((
                            report?.statusMirror ?? EqualityToken.Of(0), groups ?? EqualityToken.Of(0), tags ?? EqualityToken.Of(0), services ?? EqualityToken.Of(0))))
                    .ToProperty(vm, x => x.CombinedCurrentEqualityToken)
                    .DisposeWith(disposables);

                IObservable<bool> hasChanges = vm.WhenAnyValue(x => x.InitialStateEqualityToken, x => x.CombinedCurrentEqualityToken, EqualityTokenHelpers.AreTokensDifferent);
                IObservable<bool> isValid = vm.WhenAnyValue(x => x.ValidationResults)
                    .Select(report => report is not null && report.Errors.Count == 0);

                vm.DiscardAddCommand = ReactiveCommand.Create(InvokeDiscard);
                vm.RevertChangesCommand = ReactiveCommand.Create(InvokeRevert, hasChanges);
                vm.SaveChangesCommand = ReactiveCommand.CreateFromTask(SaveAsync,
                    hasChanges.Select(changed => changed || vm.ModeIsAdd).CombineLatest(isValid, EqualityTokenHelpers.And));
            }
        }
    }

    /// <summary>
    /// Helpers over lists of presence editors.
    /// </summary>
    internal static class ItemHelpers
    {
        /// <summary>
        /// The token of the whole list, again whenever one editor's token changes; the latest
        /// token is kept for later subscribers until the disposables end.
        /// </summary>
        internal static IObservable<EqualityToken> ObserveEqualityToken<T>(IReadOnlyList<T> editors, CompositeDisposable disposables)
            where T : class, IPresenceEditorViewModel, INotifyPropertyChanged
        {
            IObservable<EqualityToken> tokens = editors.Count == 0
                ? Observable.Return(EqualityToken.Of(Enumerable.Empty<EqualityToken>()))
                : editors.Select(editor => editor.WhenAnyValue(x => x.CurrentEqualityToken))
                    .CombineLatest()
                    .Select(list => EqualityToken.Of(list.AsEnumerable()));
            var replayed = tokens.Replay(1);
            replayed.Connect().DisposeWith(disposables);
            return replayed;
        }
    }
}
