using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obvilin.BackendTypes;
using Obvilin.Common;
using Obvilin.Common.BackendTypes;

namespace Obvilin.Client.Wpf
{
    /// <summary>
    /// An e-mail address field with one action button, the shape of the registration windows below.
    /// </summary>
    internal abstract class EmailAddressWindow : Window
    {
        protected readonly TextBox EmailBox = new TextBox { Margin = new Thickness(8), MinWidth = 260 };
        protected readonly Button ActionButton = new Button { Margin = new Thickness(8), IsDefault = true };
        protected Universe Universe;

        protected EmailAddressWindow(string title, string action)
        {
            Title = title;
            ActionButton.Content = action;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var panel = new StackPanel();
            panel.Children.Add(EmailBox);
            panel.Children.Add(ActionButton);
            Content = panel;
            ActionButton.Click += (s, e) => Submit(EmailBox.Text.Trim());
            this.SetObvilinIcon();
        }

        public void SetUniverse(Universe universe)
        {
            Universe = universe;
        }

        protected abstract void Submit(string email);

        /// <summary>
        /// Runs the backend request off the UI thread and hands its result (or error) back on it.
        /// </summary>
        protected void Request<T>(Func<string, Task<T>> request, Action<T> onResult)
        {
            ActionButton.IsEnabled = false;
            request(Universe.ServerCommunication.ServerEndpoint).ContinueWith(t => Dispatcher.BeginInvoke((Action)delegate
            {
                ActionButton.IsEnabled = true;
                if (t.IsFaulted)
                    MessageBox.Show(this, t.Exception.GetBaseException().Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    onResult(t.Result);
            }));
        }
    }

    /// <summary>
    /// Creates an account for an e-mail address; the backend mails the licence key there.
    /// </summary>
    internal class regRegisterNewAccountWPF : EmailAddressWindow
    {
        private readonly List<Action<string>> _whenRegistered = new List<Action<string>>();

        public regRegisterNewAccountWPF() : base("Create account", "Create account")
        {
        }

        public void WhenRegisteredWithEmailAddress(Action<string> registered)
        {
            _whenRegistered.Add(registered);
        }

        protected override void Submit(string email)
        {
            Request(server => Requests.Account.CreateAccount_v1Async(server, new AccountCreateAccountJson_v1 { Email = email }), result =>
            {
                if (result.Status != AccountCreationStatus_v1.Success)
                {
                    MessageBox.Show(this, result.Status.ToString(), Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                new Core.Settings(Universe.RepositoryFactory).HasRegistered = true;
                _whenRegistered.ForEach(a => a(email));
                Close();
            });
        }
    }

    /// <summary>
    /// Asks the backend to mail the licence number of an existing account again; a delivery problem it already
    /// knows of comes back as a report, otherwise the address is watched for one.
    /// </summary>
    internal class regExistingAccountWPF : EmailAddressWindow
    {
        private Action<EmailDeliveryProblemsReport_v1> _whenReport = r => { };
        private Action<string> _whenNoReportEmail = e => { };

        public regExistingAccountWPF() : base("Existing account", "Send licence key")
        {
        }

        public void WhenReport(Action<EmailDeliveryProblemsReport_v1> report)
        {
            _whenReport = report;
        }

        public void WhenNoReportEmail(Action<string> noReportEmail)
        {
            _whenNoReportEmail = noReportEmail;
        }

        protected override void Submit(string email)
        {
            Request(server => Requests.Account.RecoverLicenseNumber_v1Async(server, new AccountRecoverLicenseNumberJson_v1 { Email = email }), result =>
            {
                if (result.DeliveryProblemReport != null)
                    _whenReport(result.DeliveryProblemReport);
                else
                    _whenNoReportEmail(email);
                Close();
            });
        }
    }

    /// <summary>
    /// Warns that this machine has registered before; Continue runs ContinueAction after closing.
    /// </summary>
    internal class regVerifyDuplicateRegistration : Window
    {
        public Action ContinueAction { get; set; }

        public regVerifyDuplicateRegistration()
        {
            Title = "Register again?";
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var continueButton = new Button { Content = "Continue", Margin = new Thickness(8) };
            var cancelButton = new Button { Content = "Cancel", Margin = new Thickness(8), IsCancel = true };
            continueButton.Click += (s, e) => { Close(); if (ContinueAction != null) ContinueAction(); };
            cancelButton.Click += (s, e) => Close();
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(continueButton);
            buttons.Children.Add(cancelButton);
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "An account was registered from this computer before.", Margin = new Thickness(8) });
            panel.Children.Add(buttons);
            Content = panel;
            this.SetObvilinIcon();
        }
    }
}
