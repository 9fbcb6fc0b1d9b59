namespace Obvilin.ClientCommon.WPF
{
    using System.Linq;
    using Obvilin.ClientCommon.WPF.RadarModels;

    internal static class ConditionFormattingKnowingDetectors
    {
        /// <summary>
        /// The detectors' own formatting of the condition; when no formatter knows its provider,
        /// the provider name, rule name and observations as they are. Detailed information adds
        /// the condition's info pairs to the latter.
        /// </summary>
        public static FormattedCondition BestEffortFormatCondition(RBlockCondition blockCondition, bool provideDetailedInformation)
        {
            return ConditionFormatting.FormatCondition(blockCondition)
                ?? new FormattedCondition(blockCondition.ProviderName, blockCondition.Observations, blockCondition.RuleName,
                    provideDetailedInformation && blockCondition.Info != null ? blockCondition.Info.ToArray() : null);
        }
    }

    /// <summary>
    /// A country's flag and name.
    /// </summary>
    public class CountryNameFlag : System.Windows.Controls.UserControl
    {
        private string _countryCode;

        /// <summary>
        /// Shown instead when there is no country code.
        /// </summary>
        public string PlaceholderText { get; set; }

        public string CountryCode
        {
            get { return _countryCode; }
            set
            {
                _countryCode = value;
                if (string.IsNullOrEmpty(value) && PlaceholderText != null)
                {
                    Content = new System.Windows.Controls.TextBlock { Text = PlaceholderText };
                    return;
                }
                var nameAndFlag = StatusGridControl.GetCountryNameAndFlag(value);
                var panel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                panel.Children.Add(new System.Windows.Controls.Image { Source = nameAndFlag.Item2, Width = 16, Height = 11, Margin = new System.Windows.Thickness(0, 0, 4, 0) });
                panel.Children.Add(new System.Windows.Controls.TextBlock { Text = nameAndFlag.Item1 });
                Content = panel;
            }
        }
    }
}
