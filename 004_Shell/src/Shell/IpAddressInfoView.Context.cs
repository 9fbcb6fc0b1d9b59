#nullable enable
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Obvilin.BlipData.Common;
using Obvilin.Common;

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

        /// <summary>
        /// A click on the address opens, under it, what the service knows of the address (its
        /// block, lists and observations, IpRangeInfoView) when the view has a context.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            var range = IPAddressString is string text ? IPRange.ParseOrNull(text) : null;
            if (IPInfoContext is null || range is null)
            {
                return;
            }
            var popup = new Popup
            {
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                AllowsTransparency = true,
                StaysOpen = false
            };
            var view = new IpRangeInfoView();
            view.Configure(IPInfoContext, IPInfoPointInTime!, range, new WeakReference<Popup>(popup), string.Empty);
            popup.Child = view;
            popup.IsOpen = true;
            e.Handled = true;
        }
    }
}
