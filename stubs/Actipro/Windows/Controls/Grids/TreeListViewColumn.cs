// Stand-in for Actipro's TreeListViewColumn (not the maker's code), written from the callers in this repo.
// One column of a TreeListView. The view shows each visible column through a WPF GridViewColumn.
using System.Windows;
using System.Windows.Data;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class TreeListViewColumn : DependencyObject
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(object), typeof(TreeListViewColumn), new PropertyMetadata(null, OnColumnChanged));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(TreeListViewColumn), new PropertyMetadata(null, OnColumnChanged));

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
            nameof(Width), typeof(GridLength), typeof(TreeListViewColumn), new PropertyMetadata(GridLength.Auto, OnColumnChanged));

        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(
            nameof(CellTemplate), typeof(DataTemplate), typeof(TreeListViewColumn), new PropertyMetadata(null, OnColumnChanged));

        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register(
            nameof(IsVisible), typeof(bool), typeof(TreeListViewColumn), new PropertyMetadata(true, OnIsVisibleChanged));

        internal TreeListView? Owner { get; set; }

        /// <summary>Shown in the column header; when null the header shows <see cref="Title"/>.</summary>
        public object? Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        /// <summary>The column's name in the column chooser menu.</summary>
        public string? Title
        {
            get => (string?)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        /// <summary>Pixels, Auto (fit the content) or star (a share of the width left by the other columns).</summary>
        public GridLength Width
        {
            get => (GridLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public DataTemplate? CellTemplate
        {
            get => (DataTemplate?)GetValue(CellTemplateProperty);
            set => SetValue(CellTemplateProperty, value);
        }

        /// <summary>Used for the cell text when there is no <see cref="CellTemplate"/>.</summary>
        public BindingBase? DisplayMemberBinding { get; set; }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        /// <summary>Whether the column chooser menu lists this column; null means yes.</summary>
        public bool? CanToggleVisibility { get; set; }

        /// <summary>The width the column has on screen; NaN while it is hidden or not laid out.</summary>
        public double ActualWidth => Owner?.GetActualWidth(this) ?? double.NaN;

        /// <summary>Free data for the application.</summary>
        public object? Tag { get; set; }

        private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (TreeListViewColumn)d;
            column.Owner?.OnColumnChanged(column);
        }

        private static void OnIsVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (TreeListViewColumn)d;
            column.Owner?.OnColumnIsVisibleChanged(column);
        }
    }
}
