using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Shell
{
    /// <summary>
    /// The overlay of a rule editor's top group during a drag: a marker for each drop zone the
    /// groups laid out, the one under the pointer highlighted. Dropping there records the zone on
    /// the drag (DragDropService) with the effect the zone allows: a copy while Ctrl is held, else a
    /// move where allowed.
    /// </summary>
    public sealed class DropIndicatorControl : UserControl
    {
        private readonly Canvas canvas = new Canvas();
        private IReadOnlyList<DropTargetInfo> targets = Array.Empty<DropTargetInfo>();
        private readonly Dictionary<DropTargetInfo, Rectangle> markers = new Dictionary<DropTargetInfo, Rectangle>();

        public DropIndicatorControl()
        {
            this.Content = this.canvas;
            this.Background = Brushes.Transparent;
            this.AllowDrop = true;
            this.DragOver += this.OnDragOver;
            this.DragLeave += (sender, e) => this.Highlight(null);
            this.Drop += this.OnDrop;
            this.SizeChanged += (sender, e) => this.Draw();
        }

        /// <summary>
        /// Null clears the markers.
        /// </summary>
        public void SetTargets(IReadOnlyList<DropTargetInfo> value)
        {
            this.targets = value ?? (IReadOnlyList<DropTargetInfo>)Array.Empty<DropTargetInfo>();
            this.Draw();
        }

        private void Draw()
        {
            this.canvas.Children.Clear();
            this.markers.Clear();
            foreach (var target in this.targets)
            {
                var x = target.GetLeft();
                var marker = new Rectangle
                {
                    Width = Math.Max(0d, this.ActualWidth - target.GetRight() - x),
                    Height = target.GetHeight() > 0d ? target.GetHeight() : 2d,
                    Fill = Brushes.SteelBlue,
                    Opacity = target.GetHeight() > 0d ? 0.1 : 0.4,
                };
                Canvas.SetLeft(marker, x);
                Canvas.SetTop(marker, target.GetHeight() > 0d ? target.GetTop() : target.GetTop() - 1d);
                this.canvas.Children.Add(marker);
                this.markers[target] = marker;
            }
        }

        /// <summary>
        /// The zone under the pointer: the dragged row's own zone when the pointer is on it, else the
        /// nearest marker across whose width the pointer lies.
        /// </summary>
        private DropTargetInfo FindTarget(Point point)
        {
            return this.targets
                .Where(t => point.X >= t.GetLeft() && point.X <= this.ActualWidth - t.GetRight())
                .OrderBy(t => t.GetHeight() > 0d && point.Y >= t.GetTop() && point.Y <= t.GetTop() + t.GetHeight() ? 0d : Math.Abs(point.Y - t.GetTop()))
                .ThenByDescending(t => t.GetDepth())
                .FirstOrDefault();
        }

        private static DragDropEffects GetEffect(DropTargetInfo target, DragEventArgs e)
        {
            if (target == null)
                return DragDropEffects.None;
            var copy = (e.KeyStates & DragDropKeyStates.ControlKey) != 0;
            if (copy ? target.CanCopy() : target.CanMove())
                return copy ? DragDropEffects.Copy : DragDropEffects.Move;
            return target.CanCopy() ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void Highlight(DropTargetInfo target)
        {
            foreach (var pair in this.markers)
                pair.Value.Fill = ReferenceEquals(pair.Key, target) ? Brushes.OrangeRed : Brushes.SteelBlue;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            var target = DragDataSerializer.Read(e.Data) != null ? this.FindTarget(e.GetPosition(this)) : null;
            e.Effects = GetEffect(target, e);
            this.Highlight(e.Effects == DragDropEffects.None ? null : target);
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            var payload = DragDataSerializer.Read(e.Data);
            var target = this.FindTarget(e.GetPosition(this));
            e.Effects = GetEffect(target, e);
            if (payload != null && e.Effects != DragDropEffects.None)
                DragDropService.Find(payload.DragId)?.SetTarget(target);
            this.Highlight(null);
            e.Handled = true;
        }
    }
}
