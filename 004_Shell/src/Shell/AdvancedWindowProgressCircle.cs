#nullable enable
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Shell
{
    /// <summary>
    /// Represents a clock-like circle progress indicator that changes its color and filling as it is updated.
    /// </summary>
    public sealed partial class AdvancedWindowProgressCircle : FrameworkElement
    {
        /// <summary>
        /// Default size of this control.
        /// </summary>
        private static readonly Size DEFAULT_SIZE = new Size(12, 12);

        /// <summary>
        /// Registers the <see cref="CrossedOut" /> property.
        /// </summary>
        public static readonly DependencyProperty CrossedOutProperty = DependencyProperty.Register(StringTable.Lookup(-274410399), typeof(bool), typeof(AdvancedWindowProgressCircle), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Registers the <see cref="Value" /> property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(StringTable.Lookup(-274348573), typeof(double), typeof(AdvancedWindowProgressCircle), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, ValueProperty_PropertyChanged, ValueProperty_CoerceValue));

        /// <summary>
        /// The gradient from which the colors of the progress circle are taken.
        /// </summary>
        private static readonly LinearGradientBrush gradientBrush = CreateGradientBrush();

        /// <summary>
        /// Registers the <see cref="RecommendedMatchingTextBrush" /> property.
        /// </summary>
        public static readonly DependencyProperty RecommendedMatchingTextBrushProperty = DependencyProperty.Register(StringTable.Lookup(-274410352), typeof(Brush), typeof(AdvancedWindowProgressCircle), new PropertyMetadata(null));

        /// <summary>
        /// Dictionary of <see cref="ProgressCircleDataForLinearGradientTemplate" /> objects per gradient brush and value.
        /// </summary>
        private static readonly Dictionary<LinearGradientBrush, Dictionary<double, ProgressCircleDataForLinearGradientTemplate>> dataCache = new Dictionary<LinearGradientBrush, Dictionary<double, ProgressCircleDataForLinearGradientTemplate>>();

        /// <summary>
        /// This is the green color brush for the circle background.
        /// </summary>
        private static readonly SolidColorBrush brushToFillCircleBackground = CreateBackgroundBrush();

        /// <summary>
        /// The point specifying the center of the circle background.
        /// </summary>
        private static Point pointToBeCenterOfCircleBackground = new Point(6, 6);

        /// <summary>
        /// The radius of the circle background.
        /// </summary>
        private static double radiusOfCircleBackground = 5;

        /// <summary>
        /// This is the pen that draws the symbol of "no" when <see cref="CrossedOut" /> is true.
        /// </summary>
        private static readonly Pen penToDrawNo = (Pen)new Pen((SolidColorBrush)new SolidColorBrush(Color.FromRgb(205, 4, 4)).GetAsFrozen(), 1).GetAsFrozen();

        /// <summary>
        /// Represents the current progress indication circle data of this <see cref="AdvancedWindowProgressCircle" />.
        /// </summary>
        private ProgressCircleDataForLinearGradientTemplate? currentData;

        /// <summary>
        /// A geometry object representing the filled part of the progress circle.
        /// </summary>
        private Geometry? _geometryForRadialGradient;

        /// <summary>
        /// Measures this <see cref="AdvancedWindowProgressCircle" />.
        /// </summary>
        /// <param name="constraint">Available size.</param>
        /// <returns>Desired size.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // Always reports 12x12 and ignores the constraint. The drawing coordinates below
            // (centre 6,6, radius 5, cross from 1 to 11) assume this size.
            return DEFAULT_SIZE;
        }

        /// <summary>
        /// Determines whether this <see cref="AdvancedWindowProgressCircle" /> should appear crossed out.
        /// </summary>
        /// <value><c>true</c> if appear crossed out; otherwise, <c>false</c>.</value>
        public bool CrossedOut
        {
            get
            {
                return (bool)GetValue(CrossedOutProperty);
            }
            set
            {
                SetValue(CrossedOutProperty, value);
            }
        }

        /// <summary>
        /// Coerces the value of <see cref="ValueProperty" />.
        /// </summary>
        /// <param name="d">The dependency object owner of the dependency property.</param>
        /// <param name="value">The boxed value to coerce.</param>
        /// <returns>The coerced value.</returns>
        private static object ValueProperty_CoerceValue(DependencyObject d, object? value)
        {
            // Clamps to [0, 0.999], not 1. At exactly 1 the end angle is -270, which is the same
            // point as the start at 90. An arc whose ends coincide draws nothing, so a full value
            // would show an empty pie. At 0.999 the end angle is 90 - 359.64 = -269.64, which
            // still leaves a visible sliver. Negative input becomes 0.
            return Math.Max(Math.Min((double)value!, 0.999), 0);
        }

        /// <summary>
        /// Called when the value of the dependency property changes.
        /// </summary>
        /// <param name="d">The dependency object whose value changed.</param>
        /// <param name="e">Event args.</param>
        private static void ValueProperty_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdvancedWindowProgressCircle? me = d as AdvancedWindowProgressCircle;
            // The callback is static and shared, so it only acts when the owner really is this
            // control.
            if (me is object)
            {
                me.UpdateData();
            }
        }

        /// <summary>
        /// Recompute the data of the progress indication.
        /// </summary>
        private void UpdateData()
        {
            double currentValue = Value;
            currentData = ComputeData(currentValue);
            // The text brush is refreshed on every value change so that bound text follows the
            // gauge colour. The null-forgiving operator relies on ComputeData always returning an
            // instance.
            RecommendedMatchingTextBrush = currentData!.TextBrush;
            // The geometry is rebuilt per value rather than cached, because it depends
            // continuously on the value.
            _geometryForRadialGradient = ComputeGeometry(currentValue);
        }

        /// <summary>
        /// Compute data to draw the progress circle filling.
        /// </summary>
        /// <returns>Returns the computed geometry.</returns>
        private Geometry? ComputeGeometry(double value)
        {
            // Parameters of the pie chart:
            double strokeOffsetX = 0;
            double offsetX = 1;
            double offsetY = 1;
            Size size = new Size(10, 10);

            // End of parameters

            // Adjusted angles in degrees:
            double startAngle = 90;
            // Angles run counter-clockwise from 3 o'clock, and 90 is 12 o'clock. Subtracting
            // value*360 moves the end clockwise. For example, 0.25 gives an end angle of 0, which
            // is 3 o'clock.
            double endAngle = 90 - value * 360;

            // When the extra offset of the stroke is subtracted to both the width
            // and the height of the circle, the resulting circle is perfectly centered on
            // the surface of the component.

            double width = Math.Max(0, size.Width - strokeOffsetX);
            double height = Math.Max(0, size.Height - strokeOffsetX);

            // With a 10x10 size the radius is 5. At 90 degrees this gives x offset 0 and y offset
            // 5, so the figure starts at (5, 0), the top centre.
            double startOffsetX = width / 2 * Math.Cos(startAngle * Math.PI / 180); // x offset of the start arc.
            double startOffsetY = height / 2 * Math.Sin(startAngle * Math.PI / 180); // y offset of the start arc.

            // Example for 0.25: end offset (5, 0) gives the point (10, 5). The y value is
            // subtracted below because screen y grows downward while the sine grows upward.
            double endOffsetX = width / 2 * Math.Cos(endAngle * Math.PI / 180); // x offset of the end arc.
            double endOffsetY = height / 2 * Math.Sin(endAngle * Math.PI / 180); // y offset of the end arc.

            var result = new StreamGeometry();
            using (StreamGeometryContext context = result.Open())
            {
                // Draw a filled pie chart with an arc and two lines
                context.BeginFigure(new Point(size.Width / 2 + startOffsetX, size.Height / 2 - startOffsetY), isFilled: true, isClosed: true);
                // The large-arc flag is needed once the sweep passes 180 degrees, that is for
                // values above 0.5. Without it WPF would pick the short arc and the pie would jump
                // back to less than half.
                context.ArcTo(new Point(size.Width / 2 + endOffsetX, size.Height / 2 - endOffsetY), new Size(width / 2, height / 2), 0, startAngle - endAngle > 180, SweepDirection.Clockwise, true, false);
                // A line back to the centre closes the wedge. isClosed adds the last edge from the
                // centre to the start point.
                context.LineTo(new Point(size.Width / 2, size.Height / 2), isStroked: true, isSmoothJoin: false);
            }

            // Transform the pie chart
            result.Transform = new TranslateTransform(offsetX, offsetY);

            return result;
        }

        /// <summary>
        /// Gets or sets the value of this <see cref="AdvancedWindowProgressCircle" /> (between 0 and 1). This is a dependency property.
        /// </summary>
        /// <value>Value.</value>
        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Creates a <see cref="LinearGradientBrush" /> used by drawing code.
        /// </summary>
        private static LinearGradientBrush CreateGradientBrush()
        {
            // Offsets run from 0 (red) through 0.35 (orange) to 0.5 and above (green). Above 0.5
            // the colour stays green.
            var result = new LinearGradientBrush(new GradientStopCollection()
            {
                new GradientStop(Color.FromRgb(39, 126, 39), 1.0),
                new GradientStop(Color.FromRgb(39, 126, 39), 0.5),
                new GradientStop(Color.FromRgb(190, 86, 11), 0.35),
                new GradientStop(Color.FromRgb(205, 4, 4), 0.0)
            });
            // The brush is frozen because it is a static shared by every instance. Frozen
            // freezables are read-only and can be used from any thread.
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Gets the <see cref="LinearGradientBrush" /> from which the colors of the circle are computed.
        /// </summary>
        /// <value>The gradient brush.</value>
        private static LinearGradientBrush GradientBrush => gradientBrush;

        /// <summary>
        /// Gets or sets the text foreground color.
        /// </summary>
        /// <value>The text foreground color.</value>
        public Brush RecommendedMatchingTextBrush
        {
            get
            {
                return (Brush)GetValue(RecommendedMatchingTextBrushProperty);
            }
            set
            {
                SetValue(RecommendedMatchingTextBrushProperty, value);
            }
        }

        /// <summary>
        /// Creates a <see cref="SolidColorBrush" /> used by drawing code.
        /// </summary>
        private static SolidColorBrush CreateBackgroundBrush()
        {
            // Also frozen because it is a shared static that is never modified.
            SolidColorBrush result = new SolidColorBrush(Color.FromArgb(0xff, 0x34, 0xaa, 0x34));
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Adds to the storyboard an animation that brings the value gradually back from 1 to 0.
        /// </summary>
        public void AddResetAnimation(TimeSpan duration, Storyboard storyboard, IEasingFunction? easingFunction)
        {
            // The animation starts at 1, but coercion turns that into 0.999, so the pie starts
            // nearly full rather than empty.
            DoubleAnimation da = new DoubleAnimation(1, 0, duration) { EasingFunction = easingFunction };
            Storyboard.SetTarget(da, this);
            // The path is resolved by the CLR property name, so it relies on the property name
            // matching the name registered for ValueProperty.
            Storyboard.SetTargetProperty(da, new PropertyPath(nameof(Value)));
            storyboard.Children.Add(da);
        }

        /// <summary>
        /// Called to re-draw the chart.
        /// </summary>
        /// <param name="dc">Drawing context.</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            // The data of the progress circle in use.
            var dataRef = currentData;

            // The change callback runs only when Value changes. A control that keeps the default 0
            // would reach its first render with no data, so the data is computed here lazily.
            if (dataRef == null)
            {
                UpdateData();
                dataRef = currentData;
            }

            // Fill the background of the progress circle.
            var backgroundBrush = dataRef!.BackgroundBrush;
            // A null background brush means only the wedge is drawn, with no circle behind it.
            if (backgroundBrush != null)
            {
                dc.DrawEllipse(backgroundBrush, null, pointToBeCenterOfCircleBackground, radiusOfCircleBackground, radiusOfCircleBackground);
            }

            // Draw the progress indication itself.
            Brush taintBrush = dataRef.FilledAreaBrush;
            // The wedge is drawn after the background so it paints on top of it. No pen is used,
            // so edges are not outlined.
            dc.DrawGeometry(taintBrush, null, _geometryForRadialGradient);

            // If the circle appears crossed out, draw two diagonal lines to form a "no" symbol.
            var crossedOutRef = CrossedOut;
            Pen noPen = penToDrawNo;
            if (crossedOutRef)
            {
                // The two diagonals span corner to corner inset by 1 within the 12x12 box. They
                // are drawn last so the cross lies over the pie.
                dc.DrawLine(noPen, new Point(1, 11), new Point(11, 1));
                dc.DrawLine(noPen, new Point(11, 11), new Point(1, 1));
            }
        }

        /// <summary>
        /// Represents color data of a progress circle indication.
        /// For example, if the progress circle has a foreground of a linear gradient
        /// eg. red => orange => green, this stores the colors that are supposed to be displayed
        /// at a given value.
        /// </summary>
        private sealed class ProgressCircleDataForLinearGradientTemplate : IEquatable<ProgressCircleDataForLinearGradientTemplate>
        {
            /// <summary>
            /// The brush drawn behind the progress indicator.
            /// </summary>
            private Brush backgroundBrush;

            /// <summary>
            /// The brush of the filled part of the progress indicator.
            /// </summary>
            private Brush filledAreaBrush;

            /// <summary>
            /// The brush used by the text matching the progress indicator.
            /// </summary>
            private SolidColorBrush textBrush;

            /// <summary>
            /// Initializes a new instance of the <see cref="ProgressCircleDataForLinearGradientTemplate" /> class.
            /// </summary>
            public ProgressCircleDataForLinearGradientTemplate(Brush backgroundBrush, Brush filledAreaBrush, SolidColorBrush textBrush)
            {
                this.backgroundBrush = backgroundBrush;
                this.filledAreaBrush = filledAreaBrush;
                this.textBrush = textBrush;
            }

            /// <summary>
            /// Copy constructor.
            /// </summary>
            protected ProgressCircleDataForLinearGradientTemplate(ProgressCircleDataForLinearGradientTemplate original)
            {
                this.backgroundBrush = original.backgroundBrush;
                this.filledAreaBrush = original.filledAreaBrush;
                this.textBrush = original.textBrush;
            }

            /// <summary>
            /// Returns the type used when comparing instances.
            /// </summary>
            protected Type EqualityContract()
            {
                return typeof(ProgressCircleDataForLinearGradientTemplate);
            }

            /// <summary>
            /// Gets or sets the brush drawn behind the progress indicator.
            /// </summary>
            public Brush BackgroundBrush
            {
                get
                {
                    return backgroundBrush;
                }
                set
                {
                    backgroundBrush = value;
                }
            }

            /// <summary>
            /// Gets or sets the brush of the filled part of the progress indicator.
            /// </summary>
            public Brush FilledAreaBrush
            {
                get
                {
                    return filledAreaBrush;
                }
                set
                {
                    filledAreaBrush = value;
                }
            }

            /// <summary>
            /// Gets or sets the brush used by the text matching the progress indicator.
            /// </summary>
            public SolidColorBrush TextBrush
            {
                get
                {
                    return textBrush;
                }
                set
                {
                    textBrush = value;
                }
            }

            public override string ToString()
            {
                var sb = new System.Text.StringBuilder(StringTable.Lookup(-274410483));
                sb.Append(StringTable.Lookup(-274346812));
                // PrintMembers always returns true here, so a space always precedes the closing
                // brace.
                if (PrintMembers(sb))
                    sb.Append(' ');
                sb.Append('}');
                return sb.ToString();
            }

            /// <summary>
            /// Appends the members of this instance to the given builder.
            /// </summary>
            protected bool PrintMembers(System.Text.StringBuilder sb)
            {
                // Throws InsufficientExecutionStackException instead of overflowing the stack if
                // formatting recurses too deeply.
                System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
                sb.Append(StringTable.Lookup(-274410458));
                sb.Append((object?)BackgroundBrush);
                sb.Append(StringTable.Lookup(-274410405));
                sb.Append((object?)FilledAreaBrush);
                sb.Append(StringTable.Lookup(-274410418));
                sb.Append((object?)TextBrush);
                return true;
            }

            /// <summary>
            /// Determines whether <paramref name="value" /> is equal to this instance.
            /// </summary>
            /// <param name="value">boxing object for rhs</param>
            public override bool Equals(object? value)
            {
                return Equals(value as ProgressCircleDataForLinearGradientTemplate);
            }

            /// <summary>
            /// Determines whether <paramref name="original" /> is equal to this instance.
            /// </summary>
            /// <param name="original">object for rhs</param>
            public bool Equals(ProgressCircleDataForLinearGradientTemplate? original)
            {
                // Two instances are equal only if their exact type and all three brushes match
                // under the default comparers. For brushes this means the same instances unless
                // Equals is overridden.
                return ReferenceEquals(this, original)
                    || ((original is object)
                    && EqualityContract() == original.EqualityContract()
                    && EqualityComparer<Brush>.Default.Equals(this.backgroundBrush, original.backgroundBrush)
                    && EqualityComparer<Brush>.Default.Equals(this.filledAreaBrush, original.filledAreaBrush)
                    && EqualityComparer<SolidColorBrush>.Default.Equals(this.textBrush, original.textBrush));
            }

            public override int GetHashCode()
            {
                int q = EqualityComparer<Type>.Default.GetHashCode(EqualityContract());
                // Multiply-and-add hash combining. In the default unchecked context, overflow
                // wraps around instead of throwing. The hash uses the same fields as Equals, so
                // equal instances hash alike.
                q = q * -1521134295 + EqualityComparer<Brush>.Default.GetHashCode(this.backgroundBrush);
                q = q * -1521134295 + EqualityComparer<Brush>.Default.GetHashCode(this.filledAreaBrush);
                q = q * -1521134295 + EqualityComparer<SolidColorBrush>.Default.GetHashCode(this.textBrush);
                return q;
            }

            public static bool operator ==(ProgressCircleDataForLinearGradientTemplate? left, ProgressCircleDataForLinearGradientTemplate? right)
            {
                return object.Equals(left, right);
            }

            public static bool operator !=(ProgressCircleDataForLinearGradientTemplate? left, ProgressCircleDataForLinearGradientTemplate? right)
            {
                return !(left == right);
            }

            public ProgressCircleDataForLinearGradientTemplate Clone()
            {
                // A shallow copy: the clone shares the brush instances with the original.
                return new ProgressCircleDataForLinearGradientTemplate(this);
            }

            public void Deconstruct(out Brush backgroundBrush, out Brush filledAreaBrush, out SolidColorBrush textBrush)
            {
                backgroundBrush = this.BackgroundBrush;
                filledAreaBrush = this.FilledAreaBrush;
                textBrush = this.TextBrush;
            }
        }
    }
}
