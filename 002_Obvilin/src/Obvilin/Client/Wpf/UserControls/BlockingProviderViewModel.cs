/*
 * Holds a blocking provider's friendly name and provider name as two plain settable properties.
 */
using System.Windows;

namespace Obvilin.Client.Wpf.UserControls
{
    public class BlockingProviderViewModel
    {
        public BlockingProviderViewModel()
        {
        }

        public string FriendlyName { get; set; }
        public string ProviderName { get; set; }
    }
}
