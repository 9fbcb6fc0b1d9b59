using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Extensions.Logging.Abstractions;
using ReactiveUI;
using Obvilin.Backend.Client;
using Obvilin.Console.Common;
using Obvilin.Console.Windows.Windows;

namespace Shell
{
    /// <summary>
    /// After a sign-up: the code the directory mailed confirms the new account's e-mail (the
    /// directory's account service, as the sign-up itself); then the user goes on to the sign-in.
    /// </summary>
    public sealed class RegistrationConfirmationWindow : ReactiveWindow<AccountEmailValidateViewModel>
    {
        public RegistrationConfirmationWindow()
        {
            ViewModel = new AccountEmailValidateViewModel();
            DataContext = ViewModel;
            SizeToContent = SizeToContent.WidthAndHeight;
            var email = new TextBox { Margin = new Thickness(8), MinWidth = 260 };
            email.SetBinding(TextBox.TextProperty, new Binding(nameof(AccountEmailValidateViewModel.Email)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var code = new TextBox { Margin = new Thickness(8), MinWidth = 260 };
            code.SetBinding(TextBox.TextProperty, new Binding(nameof(AccountEmailValidateViewModel.AccountValidationCode)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var confirm = new Button { Content = "Confirm", Margin = new Thickness(8) };
            var changePassword = new Button { Content = "Change password", Margin = new Thickness(8), IsEnabled = false };
            var signIn = new Button { Content = "Continue", Margin = new Thickness(8), IsEnabled = false };

            ViewModel.ActivateInteraction.RegisterHandler(async context =>
            {
                var directory = App.Current().GetPlatform().DirectoryServer;
                var reply = await new ObvilinRealAccountService(new JsonHttpTransport(), new StringPair(directory, directory), NullLogger.Instance)
                    .ValidateAccountEmail(new DirectoryAccountValidateEmailRequestModel(context.Input.Email!, context.Input.AccountValidationCode!));
                // No reply (the directory refused or did not answer) is no outcome.
                context.SetOutput(reply?.Outcome);
            });

            // The two choices open only once the directory confirmed the code.
            confirm.Click += async (_, _) =>
            {
                ViewModel.CauseValidation();
                if (ViewModel.ActivateCommand != null && await ViewModel.ActivateCommand.Execute(null) == true)
                {
                    changePassword.IsEnabled = signIn.IsEnabled = true;
                }
            };
            changePassword.Click += (_, _) => ViewModel.WhenDoneAction?.Invoke(CompletionResult.ChangePassword);
            signIn.Click += (_, _) => ViewModel.WhenDoneAction?.Invoke(CompletionResult.ContinueKeyholderSetup);
            Content = new StackPanel { Children = { email, code, confirm, new StackPanel { Orientation = Orientation.Horizontal, Children = { changePassword, signIn } } } };
        }
    }
}
