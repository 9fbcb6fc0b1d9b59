// Stand-in for Mono runs only (not a build reference): empty WindowsBase types, named as Obvilin.Client/ClientCommon and the
// Actipro/WPFLocalizeExtension stand-ins name them, so their type definitions load (EF6 scans the client assembly's types).
// Generated from the net48 reference assembly; WPF itself does not run here.
namespace System.Windows { public delegate void CoerceValueCallback(object sender, object e); }
namespace System.Windows { public class DependencyObject : global::System.Windows.Threading.DispatcherObject { } }
namespace System.Windows { public class DependencyProperty { } }
namespace System.Windows { public struct DependencyPropertyChangedEventArgs { } }
namespace System.Windows { public delegate void DependencyPropertyChangedEventHandler(object sender, object e); }
namespace System.Windows { public class DependencyPropertyKey { } }
namespace System.Windows { public class Expression { } }
namespace System.Windows { public class Freezable : global::System.Windows.DependencyObject { } }
namespace System.Windows.Input { public enum FocusNavigationDirection { } }
namespace System.Windows.Input { public enum Key { } }
namespace System.Windows.Input { public enum ModifierKeys { } }
namespace System.Windows.Input { public class TraversalRequest { } }
namespace System.Windows.Markup { public class InternalTypeHelper { } }
namespace System.Windows { public struct Point { } }
namespace System.Windows { public delegate void PropertyChangedCallback(object sender, object e); }
namespace System.Windows { public class PropertyMetadata { } }
namespace System.Windows { public struct Rect { } }
namespace System.Windows { public struct Size { } }
namespace System.Windows.Threading { public class Dispatcher { } }
namespace System.Windows.Threading { public class DispatcherObject { } }
namespace System.Windows.Threading { public class DispatcherOperation { } }
namespace System.Windows.Threading { public enum DispatcherPriority { } }
