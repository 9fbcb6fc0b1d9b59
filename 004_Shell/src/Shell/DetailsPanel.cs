using System;
using System.Windows;
using System.Windows.Controls;

namespace Shell
{
    /// <summary>
    /// Details of one node, named by its ID.
    /// </summary>
    public sealed class DetailsPanel : ContentControl
    {
        public static readonly DependencyProperty NodeIDProperty = DependencyProperty.Register(
            nameof(NodeID), typeof(Guid?), typeof(DetailsPanel), new PropertyMetadata(null, (d, e) => ((DetailsPanel)d).Content = e.NewValue?.ToString()));

        public Guid? NodeID
        {
            get => (Guid?)GetValue(NodeIDProperty);
            set => SetValue(NodeIDProperty, value);
        }
    }
}
