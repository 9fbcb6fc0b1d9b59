// Stand-in for Actipro's ShadowChrome (not the maker's code), written from the callers in this repo.
// A Decorator that draws a drop shadow under its child with a DropShadowEffect.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace ActiproSoftware.Windows.Controls.Primitives
{
    public class ShadowChrome : Decorator
    {
        public static readonly DependencyProperty DirectionProperty = DependencyProperty.Register(
            nameof(Direction), typeof(double), typeof(ShadowChrome), new PropertyMetadata(315.0, OnShadowChanged));

        public static readonly DependencyProperty ElevationProperty = DependencyProperty.Register(
            nameof(Elevation), typeof(double), typeof(ShadowChrome), new PropertyMetadata(2.0, OnShadowChanged));

        public static readonly DependencyProperty IsShadowEnabledProperty = DependencyProperty.Register(
            nameof(IsShadowEnabled), typeof(bool), typeof(ShadowChrome), new PropertyMetadata(true, OnShadowChanged));

        public static readonly DependencyProperty ShadowOpacityProperty = DependencyProperty.Register(
            nameof(ShadowOpacity), typeof(double), typeof(ShadowChrome), new PropertyMetadata(0.5, OnShadowChanged));

        public ShadowChrome()
        {
            UpdateShadow();
        }

        /// <summary>Angle of the shadow in degrees (270 = below).</summary>
        public double Direction
        {
            get => (double)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        /// <summary>How far the child seems raised; sets the shadow's depth and blur.</summary>
        public double Elevation
        {
            get => (double)GetValue(ElevationProperty);
            set => SetValue(ElevationProperty, value);
        }

        public bool IsShadowEnabled
        {
            get => (bool)GetValue(IsShadowEnabledProperty);
            set => SetValue(IsShadowEnabledProperty, value);
        }

        public double ShadowOpacity
        {
            get => (double)GetValue(ShadowOpacityProperty);
            set => SetValue(ShadowOpacityProperty, value);
        }

        private static void OnShadowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ShadowChrome)d).UpdateShadow();
        }

        private void UpdateShadow()
        {
            Effect = IsShadowEnabled && Elevation > 0
                ? new DropShadowEffect
                {
                    Color = Colors.Black,
                    Direction = Direction,
                    ShadowDepth = Elevation,
                    BlurRadius = Elevation * 2,
                    Opacity = ShadowOpacity,
                }
                : null;
        }
    }
}
