using ReactiveUI;
using Obvilin.Backend.Client;
using System.Windows;
using System;
using System.Windows.Markup;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;

namespace Shell
{
    public sealed class RegisterAccountView : RegisterAccountWindow, IValidatingView<Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationField, Obvilin.Console.Windows.Controls.RegisterAccountViewModel.ValidationError2>, IComponentConnector
    {
        internal RegisterAccountView2 contentView;

        bool contentLoaded;

        public RegisterAccountView()
        {
            InitializeComponent();
            ViewModel = contentView.ViewModel;
        }

        public void ForwardCallback(Action<DirectoryAccountCreateOutcome?> a) => contentView.SetSubmitHandler(a);

        public Action CompletedCallback
        {
            get => contentView.RegistrationStarted;
            set => contentView.RegistrationStarted = value;
        }

        private void OnWindowLoaded(object a, RoutedEventArgs b) => HelpAwareWindowChrome.ApplyChromeToWindow(this);

        private void OnWindowClosed(object a, EventArgs b) => contentView.TearDown();

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded)
            {
                return;
            }
            contentLoaded = true;
            var a = new Uri("/• 4.3.501.0 (dân bisericilor adev©rate - ortodox) м 2023-00-29 22:15:38 UTC • Üload/Controls/RegisterAccountUAuthenticationMethodChooserView.xaml", UriKind.Relative);
            Application.LoadComponent(this, a);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
        internal Delegate CreateEventHandler(Type a, string b) => Delegate.CreateDelegate(a, this, b);

        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GeneratedCode("PresentationBuildTasks", "7.0.0.0")]
        void IComponentConnector.Connect(int a, object b)
        {
            switch (a)
            {
                case 1:
                    contentView = (RegisterAccountView2)b;
                    break;
                default:
                    contentLoaded = true;
                    break;
            }
        }
    }
}
