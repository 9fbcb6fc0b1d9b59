using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using Shell;
using static Obvilin.Console.Windows.Controls.ObvilinAccountAccountInformationViewModel;

namespace Shell
{
    public sealed partial class AccountInformationView
    {
        /// <summary>
        /// Binds the name box and the tie-breaker choice, shows the name's validation in the status
        /// label, and saves through the button while there are valid changes.
        /// </summary>
        private void SetupBindings(CompositeDisposable disposables)
        {
            this.Bind(ViewModel, vm => vm.AccountName, v => v.AccountNameBox.Text).DisposeWith(disposables);
            this.WhenAnyValue(v => v.ViewModel.TieBreakerMode).Subscribe(UpdateRadioSelection).DisposeWith(disposables);
            this.WhenAnyValue(v => v.LeastPermissionRadio.IsChecked, v => v.MostPermissionRadio.IsChecked).Subscribe(OnRadioChanged).DisposeWith(disposables);
            GetFocusChangeEvents(AccountNameBox).Subscribe(OnFocusChanged).DisposeWith(disposables);

            this.BindValidation(
                    v => v.ViewModel.ValidationResults,
                    new Dictionary<Control, ValidationNoteControl>(),
                    new Dictionary<Control, ValidationField> { [AccountNameBox] = ValidationField.AccountName },
                    new Control[] { AccountNameBox },
                    disposables)
                .BindFieldControl(AccountNameBox, ValidationField.AccountName, (normalize, box, error) => StatusLabel.Content = ConvertState(normalize, box, error)?.Text);

            ValidateButton.Command = ReactiveCommand.CreateFromTask(
                OKButton_ClickAsync,
                this.WhenAnyValue(v => v.ViewModel.HasUnsavedChangesFromInitialState, v => v.ViewModel.ValidationResults,
                    (changed, report) => changed && report != null && report.InvalidFields.IsEmpty));
        }
    }
}
