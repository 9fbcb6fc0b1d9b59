#nullable enable
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// An IP address as the lists and detail views show it.
    /// </summary>
    public sealed partial class IpAddressInfoView : ContentControl
    {
        public static readonly DependencyProperty IPAddressStringProperty =
            DependencyProperty.Register(nameof(IPAddressString), typeof(string), typeof(IpAddressInfoView),
                new PropertyMetadata(null, (d, e) => ((IpAddressInfoView)d).Content = e.NewValue));

        public string? IPAddressString
        {
            get => (string?)GetValue(IPAddressStringProperty);
            set => SetValue(IPAddressStringProperty, value);
        }
    }

    /// <summary>
    /// Country flags. No flag images ship with the part, so every flag is the blank placeholder.
    /// </summary>
    internal static class FlagImages
    {
        public static System.Windows.Media.ImageSource GetFlag(string countryCode, IconSize size) => LocationNode.PlaceholderFlag;
    }
}
