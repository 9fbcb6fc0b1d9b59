using ReactiveUI;
using Obvilin.Console.Windows.Controls;

/// <summary>
/// Closes ReactiveUserControl over ReportRecipientsViewModel so the report recipients view's XAML
/// can derive from it.
/// </summary>
public abstract class ReactiveViewBase3 : ReactiveUserControl<ReportRecipientsViewModel>
{
}
