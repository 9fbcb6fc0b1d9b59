// Stand-in for Mono runs only (not a build reference): empty WindowsFormsIntegration types, named as Obvilin.Client/ClientCommon and the
// Actipro/WPFLocalizeExtension stand-ins name them, so their type definitions load (EF6 scans the client assembly's types).
// Generated from the net48 reference assembly; WPF itself does not run here.
namespace System.Windows.Forms.Integration { public class WindowsFormsHost : global::System.Windows.Interop.HwndHost { } }
