using ReactiveUI;
using Obvilin.Console.Windows.Controls;

namespace Shell;

/// <nodoc/>
public class AccessReportView : ReactiveUserControl<AccessReportViewModel>
{
}
