namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// A data grid column that shows an address or range as an IP link.
    /// </summary>
    public class DataGridIPLinkColumn : DataGridColumn
    {
        public IIPLinkHandler IPLinkHandler { get; set; }

        /// <summary>
        /// Picks the address or range text (or IPRange) of a row.
        /// </summary>
        public Func<object, object> FieldSelector { get; set; }

        /// <summary>
        /// The range of an IPRange or of a text that parses as one; null otherwise.
        /// </summary>
        public static IPRange ExtractRange(object value)
        {
            var range = value as IPRange;
            if (range != null)
                return range;
            var text = value as string;
            return text == null ? null : IPRange.TryParse(text);
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            return new IPLinkControl
            {
                IPLinkHandler = IPLinkHandler,
                IPRangeCoerceFromObject = FieldSelector == null ? dataItem : FieldSelector(dataItem)
            };
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }

    public static class ManualModeStyles
    {
        /// <summary>
        /// Drawn as both background and text, it hides what it covers.
        /// </summary>
        public static readonly Brush MaskBrush = Brushes.DarkGray;
    }

    /// <summary>
    /// The popup an IP link opens: the handler's information rows and commands for the range.
    /// </summary>
    public class IPInfo : UserControl
    {
        /// <summary>
        /// close is called after a command ran.
        /// </summary>
        public void LoadForIPRange(IPRange range, IIPLinkHandler handler, Action close)
        {
            var panel = new StackPanel { Margin = new Thickness(6) };
            panel.Children.Add(new TextBlock { Text = range == null ? String.Empty : range.ToString(), FontWeight = FontWeights.Bold });
            var rows = handler == null || range == null ? new IPLinkInfoRow[0] : handler.InfoRowsForIPRange(range, new IPLinkContext());
            foreach (var row in rows)
            {
                var command = row as IPLinkInfoRowCommand;
                if (command != null)
                {
                    var button = new Button { Content = command.Text, IsEnabled = !command.Disabled, Margin = new Thickness(0, 2, 0, 0) };
                    button.Click += (sender, e) => { command.Execute(); close(); };
                    panel.Children.Add(button);
                    continue;
                }
                if (row is IPLinkInfoRowSeparator)
                {
                    panel.Children.Add(new Separator());
                    continue;
                }
                var text = new TextBlock { Text = row.Text };
                var asyncRow = row as IPLinkInfoRowAsyncInfo;
                if (asyncRow != null)
                    asyncRow.When(resolved => text.Dispatcher.BeginInvoke(new Action(() => text.Text = resolved)));
                panel.Children.Add(text);
            }
            Content = new Border { Child = panel, Background = SystemColors.ControlBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) };
        }
    }
}
