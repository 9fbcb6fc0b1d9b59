namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Obvilin.ProviderInterface;

    /// <summary>
    /// A data grid column that shows an address or range as an IP link; its ElementStyle styles
    /// the link's text.
    /// </summary>
    public class DataGridIPLinkColumn : DataGridBoundColumn
    {
        public IIPLinkHandler IPLinkHandler { get; set; }

        public bool HighlightBans { get; set; }

        public bool BackgroundDoesNotNeedHighlightedTextColor { get; set; }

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
            var control = new IPLinkControl
            {
                IPLinkHandler = IPLinkHandler,
                HighlightBans = HighlightBans,
                BackgroundDoesNotNeedHighlightedTextColor = BackgroundDoesNotNeedHighlightedTextColor,
                IPRangeCoerceFromObject = FieldSelector == null ? dataItem : FieldSelector(dataItem)
            };
            if (ElementStyle != null)
                control.TextBlockStyle = ElementStyle;
            return control;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            return GenerateElement(cell, dataItem);
        }
    }

    /// <summary>
    /// A data grid column that shows a country's flag and name; the customizer sets up each cell's
    /// control before its country is set.
    /// </summary>
    public class DataGridCountryNameFlagColumn : DataGridBoundColumn
    {
        private readonly Action<CountryNameFlag, string> _customizer;

        public DataGridCountryNameFlagColumn(Action<CountryNameFlag, string> customizer)
        {
            _customizer = customizer;
        }

        /// <summary>
        /// Picks the country code of a row (a row's cell value, as text).
        /// </summary>
        public Func<object, object> FieldSelector { get; set; }

        /// <summary>
        /// Keeps the cell's text in the normal text colour when its row is selected.
        /// </summary>
        public bool BackgroundDoesNotNeedHighlightedTextColor { get; set; }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var countryCode = (FieldSelector == null ? dataItem : FieldSelector(dataItem)) as string;
            var control = new CountryNameFlag();
            if (BackgroundDoesNotNeedHighlightedTextColor)
                control.Foreground = SystemColors.ControlTextBrush;
            if (_customizer != null)
                _customizer(control, countryCode);
            control.CountryCode = countryCode;
            return control;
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
