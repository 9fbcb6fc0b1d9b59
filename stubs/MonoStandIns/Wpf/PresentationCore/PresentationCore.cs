// Stand-in for Mono runs only (not a build reference): empty PresentationCore types, named as Obvilin.Client/ClientCommon and the
// Actipro/WPFLocalizeExtension stand-ins name them, so their type definitions load (EF6 scans the client assembly's types).
// Generated from the net48 reference assembly; WPF itself does not run here.
namespace System.Windows.Automation.Peers { public class AutomationPeer : global::System.Windows.Threading.DispatcherObject { } }
namespace System.Windows.Automation.Peers { public enum PatternInterface { } }
namespace System.Windows.Automation.Peers { public class UIElementAutomationPeer : global::System.Windows.Automation.Peers.AutomationPeer { } }
namespace System.Windows { public class Clipboard { } }
namespace System.Windows { public class ContentElement : global::System.Windows.DependencyObject { } }
namespace System.Windows { public struct Duration { } }
namespace System.Windows { public class EventManager { } }
namespace System.Windows { public enum FlowDirection { } }
namespace System.Windows { public struct FontWeight { } }
namespace System.Windows { public class FontWeights { } }
namespace System.Windows { public interface IInputElement { } }
namespace System.Windows.Input { public class CanExecuteRoutedEventArgs : global::System.Windows.RoutedEventArgs { } }
namespace System.Windows.Input { public delegate void CanExecuteRoutedEventHandler(object sender, object e); }
namespace System.Windows.Input { public class CommandBinding { } }
namespace System.Windows.Input { public class CommandBindingCollection { } }
namespace System.Windows.Input { public class CommandManager { } }
namespace System.Windows.Input { public class ExecutedRoutedEventArgs : global::System.Windows.RoutedEventArgs { } }
namespace System.Windows.Input { public delegate void ExecutedRoutedEventHandler(object sender, object e); }
namespace System.Windows.Input { public class InputDevice : global::System.Windows.Threading.DispatcherObject { } }
namespace System.Windows.Input { public class InputEventArgs : global::System.Windows.RoutedEventArgs { } }
namespace System.Windows.Input { public class Keyboard { } }
namespace System.Windows.Input { public class KeyboardDevice : global::System.Windows.Input.InputDevice { } }
namespace System.Windows.Input { public class KeyboardEventArgs : global::System.Windows.Input.InputEventArgs { } }
namespace System.Windows.Input { public class KeyboardFocusChangedEventArgs : global::System.Windows.Input.KeyboardEventArgs { } }
namespace System.Windows.Input { public class KeyEventArgs : global::System.Windows.Input.KeyboardEventArgs { } }
namespace System.Windows.Input { public delegate void KeyEventHandler(object sender, object e); }
namespace System.Windows.Input { public enum MouseButton { } }
namespace System.Windows.Input { public class MouseButtonEventArgs : global::System.Windows.Input.MouseEventArgs { } }
namespace System.Windows.Input { public delegate void MouseButtonEventHandler(object sender, object e); }
namespace System.Windows.Input { public class MouseEventArgs : global::System.Windows.Input.InputEventArgs { } }
namespace System.Windows.Input { public delegate void MouseEventHandler(object sender, object e); }
namespace System.Windows.Input { public class RoutedCommand { } }
namespace System.Windows.Input { public class TextCompositionEventArgs : global::System.Windows.Input.InputEventArgs { } }
namespace System.Windows.Input { public delegate void TextCompositionEventHandler(object sender, object e); }
namespace System.Windows.Media.Animation { public class Animatable : global::System.Windows.Freezable { } }
namespace System.Windows.Media.Animation { public class AnimationTimeline : global::System.Windows.Media.Animation.Timeline { } }
namespace System.Windows.Media.Animation { public class EasingFunctionBase : global::System.Windows.Freezable { } }
namespace System.Windows.Media.Animation { public enum EasingMode { } }
namespace System.Windows.Media.Animation { public interface IEasingFunction { } }
namespace System.Windows.Media.Animation { public class ParallelTimeline : global::System.Windows.Media.Animation.TimelineGroup { } }
namespace System.Windows.Media.Animation { public class QuadraticEase : global::System.Windows.Media.Animation.EasingFunctionBase { } }
namespace System.Windows.Media.Animation { public class Timeline : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media.Animation { public class TimelineCollection : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media.Animation { public class TimelineGroup : global::System.Windows.Media.Animation.Timeline { } }
namespace System.Windows.Media { public class Brush : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media { public class Brushes { } }
namespace System.Windows.Media { public struct Color { } }
namespace System.Windows.Media { public class Colors { } }
namespace System.Windows.Media { public class DashStyle : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media { public class DrawingContext : global::System.Windows.Threading.DispatcherObject { } }
namespace System.Windows.Media.Effects { public class DropShadowEffect : global::System.Windows.Media.Effects.Effect { } }
namespace System.Windows.Media.Effects { public class Effect : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media { public class FormattedText { } }
namespace System.Windows.Media { public class Geometry : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media { public class ImageSource : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media.Imaging { public class BitmapImage : global::System.Windows.Media.Imaging.BitmapSource { } }
namespace System.Windows.Media.Imaging { public class BitmapSource : global::System.Windows.Media.ImageSource { } }
namespace System.Windows.Media.Media3D { public class Visual3D : global::System.Windows.DependencyObject { } }
namespace System.Windows.Media { public class Pen : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows.Media { public enum PenLineCap { } }
namespace System.Windows.Media { public class RenderCapability { } }
namespace System.Windows.Media { public class SolidColorBrush : global::System.Windows.Media.Brush { } }
namespace System.Windows.Media { public class StreamGeometry : global::System.Windows.Media.Geometry { } }
namespace System.Windows.Media { public class StreamGeometryContext : global::System.Windows.Threading.DispatcherObject { } }
namespace System.Windows.Media { public enum Stretch { } }
namespace System.Windows.Media { public class Typeface { } }
namespace System.Windows.Media { public class Visual : global::System.Windows.DependencyObject { } }
namespace System.Windows.Media { public class VisualTreeHelper { } }
namespace System.Windows { public class RoutedEvent { } }
namespace System.Windows { public class RoutedEventArgs : global::System.EventArgs { } }
namespace System.Windows { public delegate void RoutedEventHandler(object sender, object e); }
namespace System.Windows { public enum RoutingStrategy { } }
namespace System.Windows { public class SizeChangedInfo { } }
namespace System.Windows { public enum SizeToContent { } }
namespace System.Windows { public enum TextDataFormat { } }
namespace System.Windows { public class TextDecoration : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows { public class TextDecorationCollection : global::System.Windows.Media.Animation.Animatable { } }
namespace System.Windows { public enum TextDecorationLocation { } }
namespace System.Windows { public enum TextDecorationUnit { } }
namespace System.Windows { public enum TextTrimming { } }
namespace System.Windows { public enum TextWrapping { } }
namespace System.Windows { public class UIElement : global::System.Windows.Media.Visual { } }
namespace System.Windows { public class UIPropertyMetadata : global::System.Windows.PropertyMetadata { } }
namespace System.Windows { public enum Visibility { } }
