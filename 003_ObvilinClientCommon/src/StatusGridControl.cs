namespace Obvilin.ClientCommon
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Obvilin.ClientCommon.Core;
    using Obvilin.ClientCommon.WPF;
    using Obvilin.ClientCommon.WPF.RadarModels;

    /// <summary>
    /// The status grid of live rules: how its rows format conditions, show countries and which
    /// kinds of rows it shows.
    /// </summary>
    public class StatusGridControl : UserControl
    {
        public delegate FormattedCondition RBlockConditionFormatter(RBlockCondition blockCondition);

        /// <summary>
        /// Which rows the grid shows besides detector blocks.
        /// </summary>
        public class ViewOptions
        {
            public bool ShowLocalBlacklist { get; set; }
            public bool ShowGlobalBlacklist { get; set; }
            public bool ShowCountryRuleBlocks { get; set; }
        }

        /// <summary>
        /// The country's name and its flag image (/Images/Flags/&lt;code&gt;.png of the
        /// application, as the other row images are).
        /// </summary>
        public static Tuple<string, ImageSource> GetCountryNameAndFlag(string countryCode)
        {
            var name = SharedCountryInfo.GetCountryNameOrFallbackString(countryCode);
            ImageSource flag = new BitmapImage(new Uri("/Images/Flags/" + countryCode + ".png", UriKind.Relative));
            return Tuple.Create(name, flag);
        }
    }
}
