using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ReactiveUI;

namespace Shell
{
    /// <summary>
    /// Feedback to the address the view model holds: Send opens the mail program with the message.
    /// </summary>
    public sealed class FeedbackWindow : Window
    {
        public FeedbackWindow()
        {
            ViewModel = new FeedbackViewModel();
            DataContext = ViewModel;
            SizeToContent = SizeToContent.Height;
            Width = 420;
            var message = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 160, Margin = new Thickness(8) };
            message.SetBinding(TextBox.TextProperty, new Binding(nameof(FeedbackViewModel.Message)) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var address = new TextBlock { Margin = new Thickness(8) };
            address.SetBinding(TextBlock.TextProperty, new Binding(nameof(FeedbackViewModel.Email)));
            var send = new Button { Content = "Send", Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Right };
            send.Click += (_, _) =>
            {
                ExternalLauncher.TryOpenUrl("mailto:" + ViewModel.Email + "?body=" + Uri.EscapeDataString(ViewModel.Message ?? string.Empty), true);
                Close();
            };
            Content = new StackPanel { Children = { address, message, send } };
        }

        public FeedbackViewModel ViewModel { get; }
    }

    public sealed class FeedbackViewModel : ReactiveObject
    {
        private string? email;
        private string? message;

        public string? Email
        {
            get => email;
            set => this.RaiseAndSetIfChanged(ref email, value);
        }

        public string? Message
        {
            get => message;
            set => this.RaiseAndSetIfChanged(ref message, value);
        }
    }
}
