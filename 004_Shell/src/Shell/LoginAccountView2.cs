using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using ReactiveUI;
using Obvilin.Console.Windows.Controls;

namespace Shell
{
	public sealed partial class LoginAccountView2
	{
		/// <summary>
		/// Binds the form to its view model while the view is active: the fields, what is shown,
		/// the fields' validation notes, and the sign-in button (which validates, then signs in
		/// when nothing failed).
		/// </summary>
		private void setup(CompositeDisposable disposables)
		{
			this.Bind(this.ViewModel, vm => vm.Email, v => v.emailBox.Text).DisposeWith(disposables);
			this.Bind(this.ViewModel, vm => vm.TwoFactorAuth, v => v.twoFactorCodeBox.Text).DisposeWith(disposables);
			this.Bind(this.ViewModel, vm => vm.LoginAlternative, v => v.alternativeLoginComboBox.SelectedValue).DisposeWith(disposables);
			this.OneWayBind(this.ViewModel, vm => vm.AvailableLoginAlternatives, v => v.alternativeLoginComboBox.ItemsSource).DisposeWith(disposables);
			this.OneWayBind(this.ViewModel, vm => vm.LoginVerification, v => v.statusLabel.Content, ToLoginVerificationText).DisposeWith(disposables);
			this.OneWayBind(this.ViewModel, vm => vm.LoginVerification, v => v.statusLabel.Visibility, ToLoginVerificationVisibility).DisposeWith(disposables);
			this.OneWayBind(this.ViewModel, vm => vm.EmailAddressIsVisible, v => v.emailValidator.Visibility, ToAlternativeVisibility).DisposeWith(disposables);
			this.OneWayBind(this.ViewModel, vm => vm.LoginAlternativeIsVisible, v => v.discriminatorValidator.Visibility, ToDiscriminatorVisibility).DisposeWith(disposables);
			this.OneWayBind(this.ViewModel, vm => vm.RequiresTwoFactorAuth, v => v.passwordValidator.Visibility, ToTwoFactorVisibility).DisposeWith(disposables);

			RoutedEventHandler passwordChanged = (_, _) => this.ViewModel!.Password = this.passwordBox.Password;
			this.passwordBox.PasswordChanged += passwordChanged;
			Disposable.Create(() => this.passwordBox.PasswordChanged -= passwordChanged).DisposeWith(disposables);

			this.WhenAnyValue(v => v.ViewModel!.FusedEmailDiscriminator).Subscribe(fused => hideTotpIfChanged(fused!)).DisposeWith(disposables);
			this.WhenAnyValue(v => v.ViewModel!.Email).Subscribe(email => hideDiscriminatorIfChanged(email!)).DisposeWith(disposables);

			this.WhenAnyValue(v => v.ViewModel!.ValidationResults).Subscribe(report =>
			{
				LoginAccountViewModel.ValidationFailure? FailureOf(LoginAccountViewModel.LoginRequest field)
					=> report != null && report.Errors.TryGetValue(field, out var failure) ? failure : null;
				this.emailValidator.ValidationNoteInfo = ValidateEmail(true, this.emailBox, FailureOf(LoginAccountViewModel.LoginRequest.Email));
				this.passwordBoxValidator.ValidationNoteInfo = ValidatePassword(true, this.passwordBox, FailureOf(LoginAccountViewModel.LoginRequest.Password));
				this.discriminatorValidator.ValidationNoteInfo = ValidateAlternative(true, this.alternativeLoginComboBox, FailureOf(LoginAccountViewModel.LoginRequest.LoginAlternative));
				this.passwordValidator.ValidationNoteInfo = ValidateTwoFactor(true, this.twoFactorCodeBox, FailureOf(LoginAccountViewModel.LoginRequest.TwoFactorAuth));
			}).DisposeWith(disposables);

			RoutedEventHandler signIn = (_, e) =>
			{
				onLoginClick(e);
				if (this.ViewModel!.ValidationResults is { } report && report.Errors.Count == 0)
				{
					this.doLogin.Execute().Subscribe();
				}
			};
			this.signInButton.Click += signIn;
			Disposable.Create(() => this.signInButton.Click -= signIn).DisposeWith(disposables);
		}

		/// <summary>
		/// Clears what was typed for the last sign-in: the password and the two-factor code.
		/// </summary>
		public void ResetForm()
		{
			this.passwordBox.Clear();
			this.ViewModel!.Password = null;
			this.ViewModel.TwoFactorAuth = null;
		}
	}
}
