/*
 * Draws a one-day time axis for the day in TargetDate, meant to sit over a list box. On each
 * render it converts the day's start to UTC and maps times linearly across the control width. From
 * that width it subtracts a one-pixel border on each side and, when the list box's vertical scroll
 * bar is showing, the system scroll bar width. It draws labelled dashed lines for six hours,
 * fainter labelled lines for four more, and faint unlabelled lines for the rest. When TargetDate
 * is today, it also shades the part of the day still to come and marks the current time. Rendering
 * reads the ScrollViewer inside ListBoxWithScroller, so that list box must be assigned before the
 * control renders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Obvilin.Client.Wpf.UserControls
{
    /// <summary>
    /// Interaktionslogik für ucBlockHistoryAxis.xaml
    /// </summary>
    public partial class ucBlockHistoryAxis : UserControl
    {
        /// <summary>
        /// AffectsRender makes WPF re-run OnRender whenever the value changes, even when it is set
        /// without the property wrapper.
        /// </summary>
        public static readonly System.Windows.DependencyProperty TargetDateProperty = System.Windows.DependencyProperty.Register("TargetDate", typeof(DateTime), typeof(ucBlockHistoryAxis), new FrameworkPropertyMetadata(default(DateTime), FrameworkPropertyMetadataOptions.AffectsRender));

        private ListBox _listBoxWithScroller;

        public ucBlockHistoryAxis()
        {
            this.InitializeComponent();
        }

        public ListBox ListBoxWithScroller
        {
            get
            {
                return this._listBoxWithScroller;
            }

            set
            {
                this._listBoxWithScroller = value;
            }
        }

        public System.DateTime TargetDate
        {
            get
            {
                return (DateTime)this.GetValue(ucBlockHistoryAxis.TargetDateProperty);
            }

            set
            {
                this.SetValue(ucBlockHistoryAxis.TargetDateProperty, (object)value);
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Searches depth first: it descends into each child before moving to that child's next
        /// sibling, and returns the first match or null.
        /// </summary>
        public static TChildItem FindVisualChild<TChildItem>(System.Windows.DependencyObject obj) where TChildItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                System.Windows.DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is TChildItem) return (TChildItem)child;
                TChildItem childOfChild = FindVisualChild<TChildItem>(child);
                if (childOfChild != null) return childOfChild;
            }
            return null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // DateTime equality later compares ticks only, so a local midnight here becomes that
            // midnight expressed in UTC.
            DateTime begin = this.TargetDate.ToUniversalTime();
            DateTime end = begin.AddDays(1d);

            int margin = 20;
            Thickness borderThickness = new Thickness(1d);

            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(this.ListBoxWithScroller);
            Visibility v = scrollViewer.ComputedVerticalScrollBarVisibility;
            double totalWidth =
                this.ActualWidth -
                (
                    borderThickness.Left +
                    borderThickness.Right +
                    (v == Visibility.Visible ? SystemParameters.VerticalScrollBarWidth : 0d)
                );

            // Nothing is drawn when less than one pixel of width remains.
            if (totalWidth >= 1d)
            {
                double totalHeight = this.ActualHeight;

                Func<DateTime, Single> resolveXcoord = (DateTime date) =>
                {
                    // Example: hour 6 gives percent 0.25; with totalWidth 400 the result is 1 +
                    // 100 + 0.5 = 101.5, which centres the one-pixel line on a pixel.
                    double percent = (double)(date - begin).Ticks / (double)(end - begin).Ticks;
                    return (Single)(borderThickness.Left + Math.Round(percent * totalWidth) + 0.5);
                };

                Func<System.Windows.Media.Color, byte, SolidColorBrush> transparentBrush = (System.Windows.Media.Color c, byte a) => { var brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)a, c.R, c.G, c.B)); brush.Freeze(); return brush; };

                // Hours still unlabelled; whatever remains after the labelled passes gets the
                // faint unlabelled line.
                var hoursNotYetDone = new HashSet<int>(Enumerable.Range(1, 24));

                // Alpha halves per group: 120 for 6/12/18, then 60 for 3/9/15/21, leaving 30 for
                // the remaining lines.
                var hoursToDrawPerAlphaValue = new[] { new[] { 6, 12, 18 }, new[] { 3, 9, 15, 21 } };
                byte alpha = 120;
                var dashStyle = new DashStyle(new double[] { 1, 2 }, 0);

                // Labelled lines run from 14 down to totalHeight minus 14, which keeps the label
                // row at y = 2 clear.
                int y = margin - 6;

                foreach (var hours in hoursToDrawPerAlphaValue)
                {
                    var pen = new System.Windows.Media.Pen(transparentBrush(System.Windows.Media.Colors.DimGray, (byte)alpha), 1);
                    pen.DashStyle = dashStyle;
                    pen.DashCap = PenLineCap.Flat;
                    foreach (var hour in hours)
                    {
                        var x = resolveXcoord(begin.AddHours((double)hour));
                        drawingContext.DrawLine(pen, new System.Windows.Point((double)x, (double)y), new System.Windows.Point((double)x, totalHeight - y));
                        hoursNotYetDone.Remove(hour);
                        var text = new FormattedText(hour.ToString().PadLeft(2, '0'), CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Tahoma"), 11, pen.Brush);
                        // The text's geometry bounds are used to centre the label horizontally on
                        // the line.
                        var textBounds = text.BuildGeometry(new System.Windows.Point(0, 0)).Bounds;
                        drawingContext.DrawText(text, new System.Windows.Point(x - textBounds.Width / 2, 2d));
                    }
                    alpha = (byte)(alpha / 2);
                }

                var pen2 = new System.Windows.Media.Pen(transparentBrush(System.Windows.Media.Colors.DimGray, (byte)alpha), 1) { DashStyle = dashStyle, DashCap = PenLineCap.Flat };
                // This covers the 17 remaining hours, including 24, which lands on the right edge;
                // these lines span the full height.
                foreach (var hour in hoursNotYetDone)
                {
                    var x = resolveXcoord(begin.AddHours((double)hour));
                    drawingContext.DrawLine(pen2, new System.Windows.Point((double)x, (double)0), new System.Windows.Point((double)x, totalHeight));
                }

                // Only a TargetDate holding exactly today's local midnight matches.
                if (System.DateTime.Today == this.TargetDate) // DateTime.Today uses the local time zone
                {
                    var nowX = resolveXcoord(DateTime.UtcNow);

                    // The translucent white rectangle runs from now to the right edge, below the
                    // label row: its top is 21.5 and its height is totalHeight minus 22. Its width
                    // is clamped at zero once now lies past the width.
                    var gray = new Rect(nowX, 0.5 + margin + borderThickness.Top, Math.Max(0d, totalWidth - nowX), totalHeight - (1d + borderThickness.Bottom + margin));
                    drawingContext.DrawRectangle(new SolidColorBrush(System.Windows.Media.Color.FromArgb((byte)145, (byte)255, (byte)255, (byte)255)), null, gray);

                    byte a = 190;
                    var color = System.Windows.Media.Color.FromArgb((byte)a, (byte)65, (byte)101, (byte)173);

                    // Four one-pixel lines step left from now with alpha 190, 85, 38 and 17; the
                    // brush takes alpha from a, not from the colour.
                    for (int i = 0; i < 4; i++)
                    {
                        System.Windows.Media.Pen pen = new System.Windows.Media.Pen(transparentBrush(color, a), 1);
                        drawingContext.DrawLine(pen, new System.Windows.Point(nowX - i, 0), new System.Windows.Point(nowX - i, totalHeight));
                        a = (byte)(a * 0.45);
                    }
                }
            }
        }
    }
}
