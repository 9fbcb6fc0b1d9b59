#nullable enable
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Shell
{
    public sealed partial class AdvancedWindowProgressCircle
    {
        /// <summary>
        /// The colours at a value: the filled part and the matching text take the gradient's colour at
        /// that offset, drawn on the green circle background. Cached per gradient brush and value.
        /// </summary>
        private static ProgressCircleDataForLinearGradientTemplate ComputeData(double value)
        {
            if (!dataCache.TryGetValue(GradientBrush, out var byValue))
            {
                byValue = new Dictionary<double, ProgressCircleDataForLinearGradientTemplate>();
                dataCache[GradientBrush] = byValue;
            }
            if (!byValue.TryGetValue(value, out var data))
            {
                var colorBrush = new SolidColorBrush(GetColorAt(GradientBrush, value));
                colorBrush.Freeze();
                data = new ProgressCircleDataForLinearGradientTemplate(brushToFillCircleBackground, colorBrush, colorBrush);
                byValue[value] = data;
            }
            return data;
        }

        /// <summary>
        /// The gradient's colour at an offset, interpolated between the two stops around it.
        /// </summary>
        private static Color GetColorAt(LinearGradientBrush brush, double offset)
        {
            var stops = brush.GradientStops.OrderBy(stop => stop.Offset).ToList();
            var below = stops.LastOrDefault(stop => stop.Offset <= offset) ?? stops[0];
            var above = stops.FirstOrDefault(stop => stop.Offset >= offset) ?? stops[stops.Count - 1];
            if (above.Offset <= below.Offset)
            {
                return below.Color;
            }
            var t = (float)((offset - below.Offset) / (above.Offset - below.Offset));
            return Color.Multiply(below.Color, 1 - t) + Color.Multiply(above.Color, t);
        }
    }
}
