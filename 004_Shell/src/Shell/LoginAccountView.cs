/*
 * Hosts a sign-in panel in a window and forwards the close action, login service, result handler
 * and form reset to that panel, closing itself once sign-in finishes.
 */
using Obvilin.Console.Windows.Controls;
using System;
using System.Windows;

namespace Shell
{
	public sealed partial class LoginAccountView : LoginAccountWindowBase, IValidatingView<LoginAccountViewModel.LoginRequest, LoginAccountViewModel.ValidationFailure>
	{
		public LoginAccountView()
		{
			this.InitializeComponent();
			base.ViewModel = this.accountPanel.ViewModel;
			// When the panel reports that sign-in has finished, the window closes.
			this.accountPanel.SignInFinished = new Action(this.CloseWindow);
		}

		private void OnClosed(object sender, EventArgs e)
		{
			// Lets the panel release its resources when the window closes.
			this.accountPanel.TearDown();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			HelpAwareWindowChrome.ApplyChromeToWindow(this);
		}

		public Action GetCloseAction()
		{
			// Returns the panel's success callback, the same one SetCloseAction replaces.
			return this.accountPanel.SignInSucceeded;
		}

		internal void SetCloseAction(Action action)
		{
			this.accountPanel.SignInSucceeded = action;
		}

		internal void SetCommandMap(Obvilin.Backend.Client.IObvilinDirectoryService<NodeIdentity, CertificateKeyProvider> commandMap)
		{
			this.accountPanel.SetLoginService(commandMap);
		}

		public void SetResultHandler(Action<Obvilin.Backend.Client.DirectoryAccountLoginOutcome?> handler)
		{
			this.accountPanel.SetResultCallback(handler);
		}

		public void ResetForm()
		{
			this.accountPanel.ResetForm();
		}

		private void CloseWindow()
		{
			base.Close();
		}
	}
}
