using System.Globalization;
using System.Windows.Media;

namespace Shell
{
    public static class ColorConversion
    {
        public static class HexColor
        {
            /// <summary>
            /// Six hex digits (RRGGBB), with or without a leading '#'; anything else, null
            /// included, gives transparent.
            /// </summary>
            public static Color ParseColor(string? text)
            {
                var digits = text?.TrimStart('#');
                if (digits is { Length: 6 } && int.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var rgb))
                {
                    return Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
                }

                return Colors.Transparent;
            }
        }
    }
}
