namespace Shell;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;
using Field = Obvilin.Console.Windows.Controls.ObvilinAccountUserEditViewModel.ValidationField;

public sealed partial class ObvilinAccountUserEditView
{
	/// <summary>
	/// Binds the form to the view model: the name and address boxes, the password boxes (the
	/// initial pair when adding, the change pair when editing), the administrator and two-factor
	/// boxes, each field's validation note, the presence editors and the permission explanation.
	/// </summary>
	private void OnActivated(CompositeDisposable disposables)
	{
		this.Bind(ViewModel, vm => vm.Name, v => v.UserNameTextBox.Text).DisposeWith(disposables);
		this.Bind(ViewModel, vm => vm.Email, v => v.DisplayNameTextBox.Text).DisposeWith(disposables);
		this.Bind(ViewModel, vm => vm.DoChangePassword, v => v.DisableAccountCheckBox.IsChecked).DisposeWith(disposables);
		this.Bind(ViewModel, vm => vm.IsSuperadmin, v => v.LockedCheckBox.IsChecked).DisposeWith(disposables);
		this.Bind(ViewModel, vm => vm.DisableTwoFactorAuth, v => v.ExpiredCheckBox.IsChecked).DisposeWith(disposables);
		// The user protected from demotion keeps the administrator box as it is.
		this.OneWayBind(ViewModel, vm => vm.IsProtectedFromDemotionDeletion, v => v.LockedCheckBox.IsEnabled, isProtected => !isProtected).DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.IsEnrolledInTwoFactor, v => v.ExpiredCheckBox.IsEnabled).DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.ModeIsAdd, v => v.PasswordInput.Visibility, ToVisibility).DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.ModeIsAdd, v => v.ConfirmPasswordInput.Visibility, ToVisibility).DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.ModeIsAdd, v => v.DisableAccountCheckBox.Visibility, isAdd => ToVisibility(!isAdd)).DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.DoChangePassword, v => v.PinInput.IsEnabled).DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.DoChangePassword, v => v.PinConfirmInput.IsEnabled).DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.ModeIsAdd, v => v.PinInput.Visibility, isAdd => ToVisibility(!isAdd)).DisposeWith(disposables);
		this.OneWayBind(ViewModel, vm => vm.ModeIsAdd, v => v.PinConfirmInput.Visibility, isAdd => ToVisibility(!isAdd)).DisposeWith(disposables);

		// A password box's text cannot be bound; each change is written to the view model.
		RoutedEventHandler onPasswords = (_, _) =>
		{
			ViewModel.InitialPassword = PasswordInput.Password;
			ViewModel.InitialPasswordConfirm = ConfirmPasswordInput.Password;
			ViewModel.ChangePassword = PinInput.Password;
			ViewModel.ChangePasswordConfirm = PinConfirmInput.Password;
		};
		foreach (var passwordBox in new[] { PasswordInput, ConfirmPasswordInput, PinInput, PinConfirmInput })
		{
			passwordBox.PasswordChanged += onPasswords;
			Disposable.Create(() => passwordBox.PasswordChanged -= onPasswords).DisposeWith(disposables);
		}

		// Leaving a field shows the notes of the fields filled so far.
		RoutedEventHandler onLostFocus = (_, e) => CauseValidation(e);
		foreach (var control in new Control[] { UserNameTextBox, DisplayNameTextBox, PasswordInput, ConfirmPasswordInput, PinInput, PinConfirmInput })
		{
			control.LostFocus += onLostFocus;
			Disposable.Create(() => control.LostFocus -= onLostFocus).DisposeWith(disposables);
		}

		var notes = new Dictionary<Field, ValidationContainer>
		{
			[Field.Name] = UserNameValidation,
			[Field.Email] = EmailValidation,
			[Field.InitialPassword] = PasswordValidation,
			[Field.InitialPasswordConfirm] = ConfirmPasswordValidation,
			[Field.ChangePassword] = PinValidation,
			[Field.ChangePasswordConfirm] = PinConfirmValidation,
		};
		this.WhenAnyValue(v => v.ViewModel.ValidationResults)
			.ObserveOnDispatcher()
			.Subscribe(report =>
			{
				foreach (var (field, note) in notes)
				{
					note.ValidationNoteInfo = report is not null && report.Errors.TryGetValue(field, out var error)
						? (ValidationStatus)(StringTable.Lookup(-274358661) + error.ToString(), false)
						: null;
				}
			})
			.DisposeWith(disposables);

		this.WhenAnyValue(v => v.ViewModel.InitialStateEqualityToken, v => v.ViewModel.CombinedCurrentEqualityToken, v => v.ViewModel.ValidationResults)
			.ObserveOnDispatcher()
			.Subscribe(ShowValidationState)
			.DisposeWith(disposables);

		this.WhenAnyValue(v => v.ViewModel)
			.ObserveOnDispatcher()
			.Subscribe(vm =>
			{
				RebuildPresenceEditors(vm);
				if (vm is not null)
				{
					ShowServiceNodes(vm.ServiceNodes.Items.Select(node => new ServiceNodeEntry(node)).ToList());
				}
			})
			.DisposeWith(disposables);

		// The explanation follows the chosen service and every change of the form.
		this.WhenAnyValue(v => v.PermissionComboBox.SelectedItem, v => v.ViewModel.CombinedCurrentEqualityToken)
			.ObserveOnDispatcher()
			.Subscribe(ShowSelectedServiceNode)
			.DisposeWith(disposables);
	}

	private static Visibility ToVisibility(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;
}
