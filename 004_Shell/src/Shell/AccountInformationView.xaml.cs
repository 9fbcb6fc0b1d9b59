using ReactiveUI;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using Obvilin.Console.Windows.Controls;
using static Obvilin.Console.Windows.Controls.ObvilinAccountAccountInformationViewModel;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Obvilin.RelayCommunicationCommon;

namespace Shell
{
    /// <summary>
    /// AccountInformationView.xaml の相互作用ロジック
    /// </summary>
    public sealed partial class AccountInformationView : AccountInformationControlBase, IValidatingView<ValidationField, ValidationError>
    {
        private bool isSyncing;

        public AccountInformationView()
        {
            InitializeComponent();
            Behaviors.Attach(RootGrid, null, false);
            
            this.WhenActivated(SetupBindings);
        }

        private async Task OKButton_ClickAsync()
        {
            using var tracking = Behaviors.TrackItem(StringTable.Lookup(-274425184), TrackingKind.Default, null);
            var result = await ViewModel.CurrentEditedObvilinAccount.RemoteUpdateAsync(ViewModel.AccountName, ViewModel.TieBreakerMode);
            if (result == true)
            {
                ViewModel.MarkAsInitialState();
            }
        }

        private void OnFocusChanged(RoutedEventArgs e)
        {
            ViewModel.CauseValidation();
        }

        private static ValidationStatus? ConvertState(bool isFocused, TextBox textBox, ValidationError? error)
        {
            if (error.HasValue)
            {
                (string, bool) status;
                if (error.Value == ValidationError.None)
                {
                    status = (StringTable.Lookup(-274404507), true);
                }
                else
                {
                    status = (StringTable.Lookup(-274358661) + error.Value.ToString(), false);
                }
                return (ValidationStatus)status;
            }
            return null;
        }

        private static IObservable<RoutedEventArgs> GetFocusChangeEvents(Control control)
        {
            return control.Events().GotFocus.Merge(control.Events().LostFocus);
        }

        private void UpdateRadioSelection(AuthenticationTicketPermissionTieBreakerMode x)
        {
            isSyncing = true;
            if (x == AuthenticationTicketPermissionTieBreakerMode.LeastPermission) LeastPermissionRadio.IsChecked = true;
            else if (x == AuthenticationTicketPermissionTieBreakerMode.MostPermission) MostPermissionRadio.IsChecked = true;
            isSyncing = false;
        }

        private void OnRadioChanged((bool?, bool?) x)
        {
            if (isSyncing) return;
            if (x.Item1 == true)
            {
                ViewModel.TieBreakerMode = AuthenticationTicketPermissionTieBreakerMode.LeastPermission;
            }
            else if (x.Item2 == true)
            {
                ViewModel.TieBreakerMode = AuthenticationTicketPermissionTieBreakerMode.MostPermission;
            }
        }
    }
}
