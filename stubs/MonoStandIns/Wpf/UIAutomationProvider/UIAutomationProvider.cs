// Stand-in for Mono runs only (not a build reference): empty UIAutomationProvider types, named as Obvilin.Client/ClientCommon and the
// Actipro/WPFLocalizeExtension stand-ins name them, so their type definitions load (EF6 scans the client assembly's types).
// Generated from the net48 reference assembly; WPF itself does not run here.
namespace System.Windows.Automation.Provider { public interface IInvokeProvider { } }
