using Obvilin.Console.Windows.Controls;

/// <summary>
/// Non-generic subclass, so XAML can host the generic ReactiveUserControl.
/// </summary>
public class RuleEditorViewBase : ReactiveUI.ReactiveUserControl<RuleEditorViewModel>
{
    public RuleEditorViewBase() : base() { }
}
