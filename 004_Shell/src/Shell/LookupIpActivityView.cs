using System.Windows.Controls;
using Obvilin.Console.Windows;

namespace Shell
{
    /// <summary>
    /// The IP activity lookup view: a box holding the address to look up. A copied address
    /// (CopyIpAddressMessage, handed on by LookupIpActivityItem) is shown in it.
    /// </summary>
    public sealed class LookupIpActivityView : IPActivityViewBase
    {
        private readonly TextBox _Address = new TextBox();

        public LookupIpActivityView()
        {
            Content = _Address;
        }

        internal void ShowCopyIpAddress(CopyIpAddressMessage message)
        {
            _Address.Text = message.IPAddress.ToString();
        }
    }
}
