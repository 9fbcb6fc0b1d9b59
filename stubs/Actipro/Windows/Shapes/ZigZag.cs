// Stand-in for Actipro's ZigZag shape (not the maker's code), written from the callers in this repo.
// Fills its whole area except for a row of triangular teeth cut out of the bottom edge.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ActiproSoftware.Windows.Shapes
{
    public class ZigZag : Shape
    {
        private const double ToothHeight = 4;

        protected override Geometry DefiningGeometry => CreateGeometry(RenderSize);

        protected override Size MeasureOverride(Size constraint) => new Size(0, 0);

        protected override Size ArrangeOverride(Size finalSize) => finalSize;

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = Stroke != null && StrokeThickness > 0 ? new Pen(Stroke, StrokeThickness) : null;
            drawingContext.DrawGeometry(Fill, pen, CreateGeometry(RenderSize));
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }

        private static Geometry CreateGeometry(Size size)
        {
            double width = size.Width, height = size.Height;
            if (width <= 0 || height <= 0)
                return Geometry.Empty;

            double tooth = Math.Min(ToothHeight, height);
            double toothWidth = tooth * 2;
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(new Point(0, 0), true, true);
                context.LineTo(new Point(width, 0), false, false);
                context.LineTo(new Point(width, height - tooth), false, false);
                // Teeth from right to left along the bottom edge.
                for (double x = width; x > 0; x -= toothWidth)
                {
                    context.LineTo(new Point(Math.Max(0, x - toothWidth / 2), height), false, false);
                    context.LineTo(new Point(Math.Max(0, x - toothWidth), height - tooth), false, false);
                }
                context.LineTo(new Point(0, height - tooth), false, false);
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
