// Stand-in for Mono runs only (not a build reference): empty PresentationFramework types, named as Obvilin.Client/ClientCommon and the
// Actipro/WPFLocalizeExtension stand-ins name them, so their type definitions load (EF6 scans the client assembly's types).
// Generated from the net48 reference assembly; WPF itself does not run here.
namespace Microsoft.Win32 { public class CommonDialog { } }
namespace Microsoft.Win32 { public class FileDialog : global::Microsoft.Win32.CommonDialog { } }
namespace Microsoft.Win32 { public class SaveFileDialog : global::Microsoft.Win32.FileDialog { } }
namespace System.ComponentModel { public class DesignerProperties { } }
namespace System.Windows { public class Application : global::System.Windows.Threading.DispatcherObject { public int Run() { return 0; } } }
namespace System.Windows { public class ComponentResourceKey : global::System.Windows.ResourceKey { } }
namespace System.Windows { public class Condition { } }
namespace System.Windows { public class ConditionCollection { } }
namespace System.Windows.Controls { public class Border : global::System.Windows.Controls.Decorator { } }
namespace System.Windows.Controls { public class Button : global::System.Windows.Controls.Primitives.ButtonBase { } }
namespace System.Windows.Controls { public class CheckBox : global::System.Windows.Controls.Primitives.ToggleButton { } }
namespace System.Windows.Controls { public class ColumnDefinition : global::System.Windows.Controls.DefinitionBase { } }
namespace System.Windows.Controls { public class ColumnDefinitionCollection { } }
namespace System.Windows.Controls { public class ComboBox : global::System.Windows.Controls.Primitives.Selector { } }
namespace System.Windows.Controls { public class ComboBoxItem : global::System.Windows.Controls.ListBoxItem { } }
namespace System.Windows.Controls { public class ContentControl : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class ContentPresenter : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class ContextMenu : global::System.Windows.Controls.Primitives.MenuBase { } }
namespace System.Windows.Controls { public class Control : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class ControlTemplate : global::System.Windows.FrameworkTemplate { } }
namespace System.Windows.Controls { public class DataGrid : global::System.Windows.Controls.Primitives.MultiSelector { } }
namespace System.Windows.Controls { public class DataGridAutoGeneratingColumnEventArgs : global::System.EventArgs { } }
namespace System.Windows.Controls { public class DataGridBoundColumn : global::System.Windows.Controls.DataGridColumn { } }
namespace System.Windows.Controls { public class DataGridCell : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public struct DataGridCellInfo { } }
namespace System.Windows.Controls { public struct DataGridClipboardCellContent { } }
namespace System.Windows.Controls { public class DataGridColumn : global::System.Windows.DependencyObject { } }
namespace System.Windows.Controls { public class DataGridColumnEventArgs : global::System.EventArgs { } }
namespace System.Windows.Controls { public struct DataGridLength { } }
namespace System.Windows.Controls { public enum DataGridLengthUnitType { } }
namespace System.Windows.Controls { public class DataGridRow : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class DataGridRowClipboardEventArgs : global::System.EventArgs { } }
namespace System.Windows.Controls { public enum DataGridSelectionMode { } }
namespace System.Windows.Controls { public enum DataGridSelectionUnit { } }
namespace System.Windows.Controls { public class DataGridSortingEventArgs : global::System.Windows.Controls.DataGridColumnEventArgs { } }
namespace System.Windows.Controls { public delegate void DataGridSortingEventHandler(object sender, object e); }
namespace System.Windows.Controls { public class DataGridTemplateColumn : global::System.Windows.Controls.DataGridColumn { } }
namespace System.Windows.Controls { public class DataGridTextColumn : global::System.Windows.Controls.DataGridBoundColumn { } }
namespace System.Windows.Controls { public class DataTemplateSelector { } }
namespace System.Windows.Controls { public class DatePicker : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class Decorator : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class DefinitionBase : global::System.Windows.FrameworkContentElement { } }
namespace System.Windows.Controls { public enum Dock { } }
namespace System.Windows.Controls { public class DockPanel : global::System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class Grid : global::System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class GridViewColumn : global::System.Windows.DependencyObject { } }
namespace System.Windows.Controls { public class GridViewColumnCollection { } }
namespace System.Windows.Controls { public class GridViewColumnHeader : global::System.Windows.Controls.Primitives.ButtonBase { } }
namespace System.Windows.Controls { public class GridViewHeaderRowPresenter : global::System.Windows.Controls.Primitives.GridViewRowPresenterBase { } }
namespace System.Windows.Controls { public class GridViewRowPresenter : global::System.Windows.Controls.Primitives.GridViewRowPresenterBase { } }
namespace System.Windows.Controls { public class GroupBox : global::System.Windows.Controls.HeaderedContentControl { } }
namespace System.Windows.Controls { public class HeaderedContentControl : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class HeaderedItemsControl : global::System.Windows.Controls.ItemsControl { } }
namespace System.Windows.Controls { public class Image : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class ItemCollection : global::System.Windows.Data.CollectionView { } }
namespace System.Windows.Controls { public class ItemContainerGenerator { } }
namespace System.Windows.Controls { public class ItemsControl : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class ItemsPanelTemplate : global::System.Windows.FrameworkTemplate { } }
namespace System.Windows.Controls { public class Label : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class ListBox : global::System.Windows.Controls.Primitives.Selector { } }
namespace System.Windows.Controls { public class ListBoxItem : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class MenuItem : global::System.Windows.Controls.HeaderedItemsControl { } }
namespace System.Windows.Controls { public enum Orientation { } }
namespace System.Windows.Controls { public class Panel : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class PasswordBox : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls.Primitives { public class ButtonBase : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls.Primitives { public class DataGridCellsPresenter : global::System.Windows.Controls.ItemsControl { } }
namespace System.Windows.Controls.Primitives { public class DataGridColumnHeader : global::System.Windows.Controls.Primitives.ButtonBase { } }
namespace System.Windows.Controls.Primitives { public enum GeneratorStatus { } }
namespace System.Windows.Controls.Primitives { public class GridViewRowPresenterBase : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Controls.Primitives { public class MenuBase : global::System.Windows.Controls.ItemsControl { } }
namespace System.Windows.Controls.Primitives { public class MultiSelector : global::System.Windows.Controls.Primitives.Selector { } }
namespace System.Windows.Controls.Primitives { public enum PlacementMode { } }
namespace System.Windows.Controls.Primitives { public class Popup : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Controls.Primitives { public class RangeBase : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls.Primitives { public class ScrollBar : global::System.Windows.Controls.Primitives.RangeBase { } }
namespace System.Windows.Controls.Primitives { public class Selector : global::System.Windows.Controls.ItemsControl { } }
namespace System.Windows.Controls.Primitives { public class TextBoxBase : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls.Primitives { public class Thumb : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls.Primitives { public class ToggleButton : global::System.Windows.Controls.Primitives.ButtonBase { } }
namespace System.Windows.Controls { public class ProgressBar : global::System.Windows.Controls.Primitives.RangeBase { } }
namespace System.Windows.Controls { public class RadioButton : global::System.Windows.Controls.Primitives.ToggleButton { } }
namespace System.Windows.Controls { public class RowDefinition : global::System.Windows.Controls.DefinitionBase { } }
namespace System.Windows.Controls { public class RowDefinitionCollection { } }
namespace System.Windows.Controls { public class ScrollChangedEventArgs : global::System.Windows.RoutedEventArgs { } }
namespace System.Windows.Controls { public delegate void ScrollChangedEventHandler(object sender, object e); }
namespace System.Windows.Controls { public class ScrollViewer : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class SelectionChangedEventArgs : global::System.Windows.RoutedEventArgs { } }
namespace System.Windows.Controls { public delegate void SelectionChangedEventHandler(object sender, object e); }
namespace System.Windows.Controls { public enum SelectionMode { } }
namespace System.Windows.Controls { public class Separator : global::System.Windows.Controls.Control { } }
namespace System.Windows.Controls { public class StackPanel : global::System.Windows.Controls.Panel { } }
namespace System.Windows.Controls { public class TabControl : global::System.Windows.Controls.Primitives.Selector { } }
namespace System.Windows.Controls { public class TabItem : global::System.Windows.Controls.HeaderedContentControl { } }
namespace System.Windows.Controls { public class TextBlock : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Controls { public class TextBox : global::System.Windows.Controls.Primitives.TextBoxBase { } }
namespace System.Windows.Controls { public class TextChangedEventArgs : global::System.Windows.RoutedEventArgs { } }
namespace System.Windows.Controls { public delegate void TextChangedEventHandler(object sender, object e); }
namespace System.Windows.Controls { public class ToolTip : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class ToolTipService { } }
namespace System.Windows.Controls { public class TreeView : global::System.Windows.Controls.ItemsControl { } }
namespace System.Windows.Controls { public class TreeViewItem : global::System.Windows.Controls.HeaderedItemsControl { } }
namespace System.Windows.Controls { public class UIElementCollection { } }
namespace System.Windows.Controls { public class UserControl : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows.Controls { public class WebBrowser : global::System.Windows.Interop.ActiveXHost { } }
namespace System.Windows.Data { public class Binding : global::System.Windows.Data.BindingBase { } }
namespace System.Windows.Data { public class BindingBase : global::System.Windows.Markup.MarkupExtension { } }
namespace System.Windows.Data { public class BindingExpressionBase : global::System.Windows.Expression { } }
namespace System.Windows.Data { public enum BindingMode { } }
namespace System.Windows.Data { public class BindingOperations { } }
namespace System.Windows.Data { public class CollectionView : global::System.Windows.Threading.DispatcherObject { } }
namespace System.Windows.Data { public interface IValueConverter { } }
namespace System.Windows.Data { public class RelativeSource : global::System.Windows.Markup.MarkupExtension { } }
namespace System.Windows.Data { public enum RelativeSourceMode { } }
namespace System.Windows { public class DataTemplate : global::System.Windows.FrameworkTemplate { } }
namespace System.Windows { public class DataTrigger : global::System.Windows.TriggerBase { } }
namespace System.Windows.Documents { public class Bold : global::System.Windows.Documents.Span { } }
namespace System.Windows.Documents { public class Hyperlink : global::System.Windows.Documents.Span { } }
namespace System.Windows.Documents { public class Inline : global::System.Windows.Documents.TextElement { } }
namespace System.Windows.Documents { public class InlineCollection { } }
namespace System.Windows.Documents { public class InlineUIContainer : global::System.Windows.Documents.Inline { } }
namespace System.Windows.Documents { public class Run : global::System.Windows.Documents.Inline { } }
namespace System.Windows.Documents { public class Span : global::System.Windows.Documents.Inline { } }
namespace System.Windows.Documents { public class TextElement : global::System.Windows.FrameworkContentElement { } }
namespace System.Windows.Documents { public class TextElementCollection<T0> { } }
namespace System.Windows { public class FrameworkContentElement : global::System.Windows.ContentElement { } }
namespace System.Windows { public class FrameworkElement : global::System.Windows.UIElement { } }
namespace System.Windows { public class FrameworkElementFactory { } }
namespace System.Windows { public class FrameworkPropertyMetadata : global::System.Windows.UIPropertyMetadata { } }
namespace System.Windows { public enum FrameworkPropertyMetadataOptions { } }
namespace System.Windows { public class FrameworkTemplate : global::System.Windows.Threading.DispatcherObject { } }
namespace System.Windows { public struct GridLength { } }
namespace System.Windows { public enum GridUnitType { } }
namespace System.Windows { public enum HorizontalAlignment { } }
namespace System.Windows.Interop { public class ActiveXHost : global::System.Windows.Interop.HwndHost { } }
namespace System.Windows.Interop { public class HwndHost : global::System.Windows.FrameworkElement { } }
namespace System.Windows.Interop { public class WindowInteropHelper { } }
namespace System.Windows { public class LogicalTreeHelper { } }
namespace System.Windows.Markup { public interface IStyleConnector { void Connect(int connectionId, object target); } }
namespace System.Windows.Media.Animation { public class Storyboard : global::System.Windows.Media.Animation.ParallelTimeline { } }
namespace System.Windows.Media.Animation { public class ThicknessAnimation : global::System.Windows.Media.Animation.ThicknessAnimationBase { } }
namespace System.Windows.Media.Animation { public class ThicknessAnimationBase : global::System.Windows.Media.Animation.AnimationTimeline { } }
namespace System.Windows { public class MessageBox { } }
namespace System.Windows { public enum MessageBoxButton { } }
namespace System.Windows { public enum MessageBoxImage { } }
namespace System.Windows { public enum MessageBoxResult { } }
namespace System.Windows { public class MultiDataTrigger : global::System.Windows.TriggerBase { } }
namespace System.Windows.Navigation { public class NavigatingCancelEventArgs : global::System.ComponentModel.CancelEventArgs { } }
namespace System.Windows.Navigation { public delegate void NavigatingCancelEventHandler(object sender, object e); }
namespace System.Windows { public class PropertyPath { } }
namespace System.Windows { public enum ResourceDictionaryLocation { } }
namespace System.Windows { public class ResourceKey : global::System.Windows.Markup.MarkupExtension { } }
namespace System.Windows { public class RoutedPropertyChangedEventArgs<T0> : global::System.Windows.RoutedEventArgs { } }
namespace System.Windows { public delegate void RoutedPropertyChangedEventHandler<T0>(object sender, object e); }
namespace System.Windows { public class Setter : global::System.Windows.SetterBase { } }
namespace System.Windows { public class SetterBase { } }
namespace System.Windows { public class SetterBaseCollection { } }
namespace System.Windows.Shapes { public class Ellipse : global::System.Windows.Shapes.Shape { } }
namespace System.Windows.Shapes { public class Path : global::System.Windows.Shapes.Shape { } }
namespace System.Windows.Shapes { public class Shape : global::System.Windows.FrameworkElement { } }
namespace System.Windows { public enum ShutdownMode { } }
namespace System.Windows { public class SizeChangedEventArgs : global::System.Windows.RoutedEventArgs { } }
namespace System.Windows { public delegate void SizeChangedEventHandler(object sender, object e); }
namespace System.Windows { public class StartupEventArgs : global::System.EventArgs { } }
namespace System.Windows { public delegate void StartupEventHandler(object sender, object e); }
namespace System.Windows { public class Style : global::System.Windows.Threading.DispatcherObject { } }
namespace System.Windows { public class SystemColors { } }
namespace System.Windows { public class SystemParameters { } }
namespace System.Windows { public class TemplatePartAttribute : global::System.Attribute { } }
namespace System.Windows { public class ThemeInfoAttribute : global::System.Attribute { } }
namespace System.Windows { public struct Thickness { } }
namespace System.Windows { public class Trigger : global::System.Windows.TriggerBase { } }
namespace System.Windows { public class TriggerBase : global::System.Windows.DependencyObject { } }
namespace System.Windows { public class TriggerCollection { } }
namespace System.Windows { public enum VerticalAlignment { } }
namespace System.Windows { public class Window : global::System.Windows.Controls.ContentControl { } }
namespace System.Windows { public enum WindowStartupLocation { } }
namespace System.Windows { public enum WindowState { } }
