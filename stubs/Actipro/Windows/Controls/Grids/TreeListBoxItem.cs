// Stand-in for Actipro's TreeListBoxItem (not the maker's code), written from the callers in this repo.
// The container of one visible tree row. Its row template shows an expander, indented by depth, before
// the item's content; the tree control keeps the row state below up to date.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ActiproSoftware.Windows.Controls.Grids
{
    public class TreeListBoxItem : ListBoxItem
    {
        internal static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded", typeof(bool), typeof(TreeListBoxItem), new PropertyMetadata(false));

        internal static readonly DependencyProperty ExpanderVisibilityProperty = DependencyProperty.Register(
            "ExpanderVisibility", typeof(Visibility), typeof(TreeListBoxItem), new PropertyMetadata(Visibility.Hidden));

        internal static readonly DependencyProperty IndentProperty = DependencyProperty.Register(
            "Indent", typeof(Thickness), typeof(TreeListBoxItem), new PropertyMetadata(default(Thickness)));

        internal static readonly DependencyProperty ExpanderWidthProperty = DependencyProperty.Register(
            "ExpanderWidth", typeof(double), typeof(TreeListBoxItem), new PropertyMetadata(16.0));

        /// <summary>Marks the expander toggle inside row templates.</summary>
        private static readonly object ExpanderMarker = new object();

        private static Style? expanderStyle;

        internal TreeListBox? Owner => ItemsControl.ItemsControlFromItemContainer(this) as TreeListBox;

        internal void ApplyRow(bool canHaveChildren, bool isExpanded, int depth, double indentIncrement, double topLevelIndent)
        {
            SetValue(IsExpandedProperty, canHaveChildren && isExpanded);
            SetValue(ExpanderVisibilityProperty, canHaveChildren ? Visibility.Visible : Visibility.Hidden);
            SetValue(IndentProperty, new Thickness(System.Math.Max(0, depth) * indentIncrement, 0, 0, 0));
            SetValue(ExpanderWidthProperty, System.Math.Max(0, topLevelIndent));
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (e.Handled || IsInsideExpander(e.OriginalSource as DependencyObject))
                return;
            var owner = Owner;
            var item = owner?.ItemContainerGenerator.ItemFromContainer(this);
            if (owner != null && item != null && item != DependencyProperty.UnsetValue)
                owner.ExecuteDefaultAction(item);
        }

        /// <summary>A factory for the expander toggle, bound to the row state of the enclosing TreeListBoxItem.</summary>
        internal static FrameworkElementFactory CreateExpanderFactory()
        {
            var expander = new FrameworkElementFactory(typeof(ToggleButton));
            expander.SetValue(FrameworkElement.StyleProperty, expanderStyle ??= CreateExpanderStyle());
            expander.SetValue(FrameworkElement.TagProperty, ExpanderMarker);
            expander.SetValue(DockPanel.DockProperty, Dock.Left);
            expander.SetBinding(ToggleButton.IsCheckedProperty, RowBinding(IsExpandedProperty, BindingMode.OneWay));
            expander.SetBinding(VisibilityProperty, RowBinding(ExpanderVisibilityProperty, BindingMode.OneWay));
            expander.SetBinding(MarginProperty, RowBinding(IndentProperty, BindingMode.OneWay));
            expander.SetBinding(WidthProperty, RowBinding(ExpanderWidthProperty, BindingMode.OneWay));
            expander.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnExpanderClick));
            return expander;
        }

        private static Binding RowBinding(DependencyProperty property, BindingMode mode) => new Binding
        {
            Path = new PropertyPath(property),
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(TreeListBoxItem), 1),
            Mode = mode,
        };

        private static void OnExpanderClick(object sender, RoutedEventArgs e)
        {
            if (sender is not ToggleButton toggle)
                return;
            e.Handled = true;
            DependencyObject? current = toggle;
            while (current != null && current is not TreeListBoxItem)
                current = VisualTreeHelper.GetParent(current);
            if (current is TreeListBoxItem container && container.Owner is TreeListBox owner)
            {
                var item = owner.ItemContainerGenerator.ItemFromContainer(container);
                if (item != null && item != DependencyProperty.UnsetValue)
                    owner.SetItemExpanded(item, toggle.IsChecked == true);
            }
        }

        private bool IsInsideExpander(DependencyObject? element)
        {
            while (element != null && element != this)
            {
                if (element is ToggleButton toggle && ReferenceEquals(toggle.Tag, ExpanderMarker))
                    return true;
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return false;
        }

        private static Style CreateExpanderStyle()
        {
            var glyph = new FrameworkElementFactory(typeof(TextBlock), "Glyph");
            glyph.SetValue(TextBlock.TextProperty, "\u25B8");
            glyph.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            glyph.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            border.AppendChild(glyph);

            var template = new ControlTemplate(typeof(ToggleButton)) { VisualTree = border };
            var expanded = new Trigger { Property = ToggleButton.IsCheckedProperty, Value = true };
            expanded.Setters.Add(new Setter(TextBlock.TextProperty, "\u25BE", "Glyph"));
            template.Triggers.Add(expanded);

            var style = new Style(typeof(ToggleButton));
            style.Setters.Add(new Setter(TemplateProperty, template));
            style.Setters.Add(new Setter(FocusableProperty, false));
            style.Setters.Add(new Setter(VerticalAlignmentProperty, VerticalAlignment.Center));
            style.Seal();
            return style;
        }
    }
}
