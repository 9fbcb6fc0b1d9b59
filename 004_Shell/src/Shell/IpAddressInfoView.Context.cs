#nullable enable
using System.Windows;
using System.Windows.Controls;
using Obvilin.BlipData.Common;

namespace Shell
{
    public sealed partial class IpAddressInfoView
    {
        public static readonly DependencyProperty IPInfoContextProperty =
            DependencyProperty.Register(nameof(IPInfoContext), typeof(PeerFilterManager), typeof(IpAddressInfoView), new PropertyMetadata(null));

        /// <summary>
        /// The service's lists and blocks the address is looked up in.
        /// </summary>
        public PeerFilterManager? IPInfoContext
        {
            get => (PeerFilterManager?)GetValue(IPInfoContextProperty);
            set => SetValue(IPInfoContextProperty, value);
        }

        public static readonly DependencyProperty IPInfoPointInTimeProperty =
            DependencyProperty.Register(nameof(IPInfoPointInTime), typeof(LatestIPObservation), typeof(IpAddressInfoView), new PropertyMetadata(null));

        /// <summary>
        /// The address's latest observation, when the caller has one.
        /// </summary>
        public LatestIPObservation? IPInfoPointInTime
        {
            get => (LatestIPObservation?)GetValue(IPInfoPointInTimeProperty);
            set => SetValue(IPInfoPointInTimeProperty, value);
        }
    }
}
