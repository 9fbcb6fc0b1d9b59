using System;
using System.Windows;
using System.Windows.Controls;

namespace Obvilin.ClientCommon.WPF
{
    /// <summary>
    /// Shows a link and offers to open it or copy it; each button runs its action with the link and closes the window.
    /// </summary>
    internal class OpenOrCopyURLWindow : Window
    {
        private readonly TextBox _url = new TextBox { IsReadOnly = true, Margin = new Thickness(8) };
        private Action<object> _open;
        private Action<object> _copy;

        public OpenOrCopyURLWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var open = new Button { Content = "Open", Margin = new Thickness(8), IsDefault = true };
            var copy = new Button { Content = "Copy", Margin = new Thickness(8) };
            open.Click += (s, e) => { _open(_url.Text); Close(); };
            copy.Click += (s, e) => { _copy(_url.Text); Close(); };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(open);
            buttons.Children.Add(copy);
            var panel = new StackPanel();
            panel.Children.Add(_url);
            panel.Children.Add(buttons);
            Content = panel;
        }

        public void SetParameters(string url, Action<object> open, Action<object> copy)
        {
            Title = url;
            _url.Text = url;
            _open = open;
            _copy = copy;
        }
    }
}
